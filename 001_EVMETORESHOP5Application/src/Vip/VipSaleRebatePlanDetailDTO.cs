/*
 * The full rebate plan with its child lists; Insert takes it as input and returns the same object.
 * Insert turns branchdetail, rangedetail and extdetail into stored rows keyed by the new plan
 * number, and a null or empty list adds no rows. On success, plan_no, oper_man, oper_man_name and
 * oper_date are filled in on this object.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;

    public class VipSaleRebatePlanDetailDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }

        public string plan_name { get; set; }

        public string vip_type { get; set; }

        public string vip_type_name { get; set; }

        /// <summary>
        /// Read as text: "true" in any letter case is stored as "1", any other value as "0". It
        /// must not be null, since ToLower is called on it.
        /// </summary>
        public string plan_limit { get; set; }

        public DateTime? begin_date { get; set; }

        public DateTime? end_date { get; set; }

        public string plan_conditions { get; set; }

        public decimal reward_ratio { get; set; }

        public string approve_flag { get; set; }

        public DateTime? oper_date { get; set; }

        public string oper_man { get; set; }

        public string oper_man_name { get; set; }

        public DateTime? confirm_date { get; set; }

        public string confirm_man { get; set; }

        public string confirm_man_name { get; set; }

        public DateTime? stop_date { get; set; }

        public string stop_man { get; set; }

        public string stop_flag { get; set; }

        public string stop_man_name { get; set; }

        public string vip_group { get; set; }

        public string memo { get; set; }

        public string spec_flag { get; set; }

        public string check_flag { get; set; }

        public string check_items { get; set; }

        public List<VipSaleRebateBranchDTO> branchdetail { get; set; }

        public List<VipSaleRebateRangeDTO> rangedetail { get; set; }

        public List<VipSaleRebateExcludeDTO> extdetail { get; set; }
    }
}
