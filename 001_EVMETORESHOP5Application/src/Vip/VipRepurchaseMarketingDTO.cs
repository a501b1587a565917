/*
 * Data shapes for repurchase marketing plans. VipRepurchaseMarketingDTO is the list row used for
 * ordering and export. VipRepurchaseMarketingDetailDTO carries one plan with its conditions and
 * certificate lines for editing, and VipRepurchaseMarketingCertDTO is one such line. The app
 * service copies detail fields into t_vip_repurchase_plan_master and each line into
 * t_vip_repurchase_plan_cert.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipRepurchaseMarketingDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }

        public string plan_name { get; set; }

        public string plan_memo { get; set; }

        /// <summary>
        /// Export replaces "1" with display text and any other value with an empty string.
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// Kept apart from approve_flag; export shows text only when it is "1".
        /// </summary>
        public string stop_flag { get; set; }

        public string oper_id { get; set; }

        public string oper_man { get; set; }

        public DateTime? oper_date { get; set; }

        public string confirm_man { get; set; }

        public DateTime? confirm_date { get; set; }

        public string stop_man { get; set; }

        public DateTime? stop_date { get; set; }

        public string push_type { get; set; }
    }

    public class VipRepurchaseMarketingDetailDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }

        public string plan_name { get; set; }

        public string plan_memo { get; set; }

        public decimal? purchase_num { get; set; }

        public DateTime? begin_date { get; set; }

        /// <summary>
        /// Required when a master is built; its time part is replaced with 23:59:59.
        /// </summary>
        public DateTime? end_date { get; set; }

        /// <summary>
        /// Stored with "|" between branch numbers, and QueryEntity returns it joined with ";".
        /// </summary>
        public string branch_list { get; set; }

        public string vip_type { get; set; }

        public string vip_type_name { get; set; }

        public string chk_amt { get; set; }

        public decimal? send_amt { get; set; }

        public string chk_acc { get; set; }

        public decimal? send_acc { get; set; }

        public string chk_cert { get; set; }

        public string chk_jc { get; set; }

        public string oper_man { get; set; }

        public string oper_man_name { get; set; }

        public DateTime? oper_date { get; set; }

        public string confirm_man { get; set; }

        public string confirm_man_name { get; set; }

        public DateTime? confirm_date { get; set; }

        public string stop_man { get; set; }

        public string stop_man_name { get; set; }

        public DateTime? stop_date { get; set; }

        public List<VipRepurchaseMarketingCertDTO> detail { get; set; }
    }

    public class VipRepurchaseMarketingCertDTO
    {
        public string cert_code { get; set; }

        public string cert_type { get; set; }

        public decimal? cert_amt { get; set; }

        public decimal? send_num { get; set; }
    }
}
