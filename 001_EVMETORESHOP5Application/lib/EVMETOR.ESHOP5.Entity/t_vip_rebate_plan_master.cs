/*
 * Maps one rebate plan row: its key, name, validity dates, conditions, member filters and reward
 * ratio, plus who created, confirmed and stopped it and when. Every date is nullable, so a stamp
 * that has not been set reads as null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Member sales rebate plan (返利方案); approve_flag "0" new, "1" approved, "2" stopped.
    /// </summary>
    public class t_vip_rebate_plan_master
    {
        [Key]
        public string plan_no { get; set; }

        public string plan_name { get; set; }

        public string approve_flag { get; set; }

        public DateTime? begin_date { get; set; }

        public DateTime? end_date { get; set; }

        /// <summary>
        /// "1": no date limit.
        /// </summary>
        public string plan_limit { get; set; }

        public string plan_conditions { get; set; }

        public string vip_group { get; set; }

        /// <summary>
        /// Not nullable, so a plan saved without a ratio stores 0.
        /// </summary>
        public decimal reward_ratio { get; set; }

        public string memo { get; set; }

        public string oper_man { get; set; }

        public DateTime? oper_date { get; set; }

        public string vip_type { get; set; }

        public string spec_flag { get; set; }

        public string check_flag { get; set; }

        public string check_items { get; set; }

        public string confirm_man { get; set; }

        public DateTime? confirm_date { get; set; }

        public string stop_man { get; set; }

        public DateTime? stop_date { get; set; }
    }
}
