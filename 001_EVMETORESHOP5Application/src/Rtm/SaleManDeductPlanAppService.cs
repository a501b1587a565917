using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 业务员拆零提成方案明细
    /// </summary>
    public class SaleManDeductPlanDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 构造器
        /// </summary>
        public SaleManDeductPlanDetailDTO()
        {
            // The list starts empty so a plan with no split rules serializes as an empty array
            // rather than null, and callers can add rows without a null check. Newtonsoft.Json
            // fills an existing list by default instead of replacing it, so deserialized rows land
            // in this instance.
            this.details = new List<SaleManDeductPlanDeductSetDTO>();
        }

        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 办事处
        /// </summary>
        public string oper_branch { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime begin_date { get; set; }
        /// <summary>
        /// 截至日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime end_date { get; set; }
        /// <summary>
        /// 制单日期
        /// </summary>
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 制单人名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 最近修改的日期
        /// </summary>
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 复核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 新条
        /// </summary>
        public string range_flag { get; set; }
        /// <summary>
        /// 提成类型
        /// </summary>
        public string deduct_type { get; set; }
        /// <summary>
        /// 拆零方式
        /// </summary>
        public string stop_id { get; set; }
        /// <summary>
        /// 拆零方式
        /// </summary>
        public string stop_man { get; set; }
        /// <summary>
        /// 拆零日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 审批标志
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public List<SaleManDeductPlanDeductSetDTO> details { get; set; }
    }

    /// <summary>
    /// 拆零明细表
    /// </summary>
    public class SaleManDeductPlanDeductSetDTO
    {
        /// <summary>
        /// 构造器
        /// </summary>
        public SaleManDeductPlanDeductSetDTO()
        {
            // Starts empty for the same reason as the plan's details list: a split rule with no
            // quantity bands carries an empty items list rather than null.
            this.items = new List<DeductValues>();
        }

        /// <summary>
        /// 拆分方式编码
        /// </summary>
        public string code_no { get; set; }
        /// <summary>
        /// 拆分方式名称
        /// </summary>
        public string code_name { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 行号
        /// </summary>
        public int row_id { get; set; }
        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 软件系列
        /// </summary>
        public string rule_para { get; set; }
        /// <summary>
        /// 商品细码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 起始数量
        /// </summary>
        public decimal num_begin { get; set; }
        /// <summary>
        /// 截至数量
        /// </summary>
        public decimal num_end { get; set; }
        /// <summary>
        /// 拆分方式
        /// </summary>
        public string dpfm_type { get; set; }
        /// <summary>
        /// 拆分数量
        /// </summary>
        public decimal dpfm_num { get; set; }
        /// <summary>
        /// 折分方式
        /// </summary>
        public List<DeductValues> items { get; set; }
    }

    /// <summary>
    /// 拆零明细表
    /// </summary>
    public class DeductValues
    {
        /// <summary>
        /// 行号
        /// </summary>
        public int row_id { get; set; }

        /// <summary>
        /// 起始数量
        /// </summary>
        public decimal num_begin { get; set; }
        /// <summary>
        /// 截至数量
        /// </summary>
        public decimal num_end { get; set; }
        /// <summary>
        /// 拆分方式
        /// </summary>
        public string dpfm_type { get; set; }
        /// <summary>
        /// 拆分数量
        /// </summary>
        public decimal dpfm_num { get; set; }

    }


    /// <summary>
    /// 业务员提成方案单头
    /// </summary>
    public class SaleManDeductPlanMasterDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime begin_date { get; set; }
        /// <summary>
        /// 截至日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime end_date { get; set; }
        /// <summary>
        /// 制单日期
        /// </summary>
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 最近修改的日期
        /// </summary>
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 复核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 提成类型  SALAPPOINT-业绩提成，SALGRPPOINT-毛利提成  tblCode: SYSA45-业绩点数    SYSA48-毛利点数
        /// </summary>
        public string deduct_type { get; set; }
        /// <summary>
        ///  拆零方式
        /// </summary>
        public string stop_id { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 审批标志 0-未审批 ,1-审批通过 ,2- 退回
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 方案状态 0-未启用,1-已启用
        /// </summary>
        public string stop_flag { get; set; }
    }





}
