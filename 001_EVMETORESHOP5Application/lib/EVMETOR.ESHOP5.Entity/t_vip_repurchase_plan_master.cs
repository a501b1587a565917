/*
 * Maps one repeat-purchase plan row: its key, dates, the branches it applies to, the check flags,
 * the purchase count and the rewards, plus the create, confirm and stop stamps. The reward and
 * count fields are nullable decimals, so unset values read as null rather than 0.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Repeat-purchase reward plan (重复购买营销); approve_flag "0" new, "1" approved, "2" stopped.
    /// </summary>
    public class t_vip_repurchase_plan_master
    {
        /// <summary>
        /// The coupon rows in t_vip_repurchase_plan_cert refer to the plan by this value; on
        /// modify, the sheet service deletes and re-adds them by it.
        /// </summary>
        [Key]
        public string plan_no { get; set; }

        public string plan_name { get; set; }

        public string plan_memo { get; set; }

        /// <summary>
        /// ApproveSheet and StopSheet rewrite this row through CreateApproveMaster and
        /// CreateStopMaster.
        /// </summary>
        public string approve_flag { get; set; }

        public DateTime? begin_date { get; set; }

        public DateTime? end_date { get; set; }

        /// <summary>
        /// Branch numbers separated by "|".
        /// </summary>
        public string branch_list { get; set; }

        public string oper_man { get; set; }

        public DateTime? oper_date { get; set; }

        public string vip_type { get; set; }

        public string chk_amt { get; set; }

        public string chk_acc { get; set; }

        public string chk_cert { get; set; }

        public string chk_jc { get; set; }

        public decimal? purchase_num { get; set; }

        public decimal? send_acc { get; set; }

        public decimal? send_amt { get; set; }

        public string confirm_man { get; set; }

        public DateTime? confirm_date { get; set; }

        public string stop_man { get; set; }

        public DateTime? stop_date { get; set; }
    }
}
