/*
 * A list and export row for rebate plans. HandleExportDatas overwrites approve_flag and stop_flag
 * with display text, where only "1" keeps a label. It fills valid_date with a fixed label when
 * plan_limit is "1", or with "yyyy-MM-dd~yyyy-MM-dd" from the two dates.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System;

    public class VipSaleRebatePlanDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }

        public string plan_name { get; set; }

        public string plan_limit { get; set; }

        public DateTime? begin_date { get; set; }

        public DateTime? end_date { get; set; }

        public string vip_type { get; set; }

        public string plan_conditions { get; set; }

        public decimal reward_ratio { get; set; }

        public string approve_flag { get; set; }

        public DateTime? oper_date { get; set; }

        public string oper_man { get; set; }

        public DateTime? confirm_date { get; set; }

        public string confirm_man { get; set; }

        public string stop_flag { get; set; }

        public DateTime? stop_date { get; set; }

        public string stop_man { get; set; }

        public string valid_date { get; set; }

        public string memo { get; set; }
    }
}
