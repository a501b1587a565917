using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存临期报表DTO类（继承自BaseReportDTO）
    /// </summary>
    public class RptStockCareDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// 对应视图字段：store_no
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// 对应视图字段：store_name
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品编码
        /// 对应视图字段：code_plu
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// 对应视图字段：name
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品条码
        /// 对应视图字段：inner_code
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 生产日期
        /// 对应视图字段：produce_day
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 失效日期
        /// 对应视图字段：expiry_day
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 现存数量
        /// 对应视图字段：qty
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 剩余天数
        /// 对应视图字段：days
        /// </summary>
        public int? count_day { get; set; }

        /// <summary>
        /// 是否过期
        /// 对应视图字段：is_lost，值域（Y:是，N:否）
        /// </summary>
        public string is_expired { get; set; }

        /// <summary>
        /// 提示级别
        /// 对应视图字段：color
        /// 值域（red:红色，yellow:黄色，green:绿色）——对应最长保质期30，60，90天
        /// </summary>
        public string tips_level { get; set; }

        /// <summary>
        /// 类别1
        /// 对应视图字段：mt_code1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 类别2
        /// 对应视图字段：mt_code2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 类别3
        /// 对应视图字段：mt_code3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 类别4
        /// 对应视图字段：mt_code4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 类别5
        /// 对应视图字段：mt_code5
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 类别6
        /// 对应视图字段：mt_code6
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 效期限月
        /// 对应视图字段：limit_months，保质期
        /// </summary>
        public decimal? valid_days { get; set; }

        /// <summary>
        /// 切余比例
        /// 对应视图字段：val_dec，剩余保质期/总保质期值
        /// </summary>
        public int rest_days { get; set; }
    }
}
