/*
 * Holds one row of an online prize report, extending BaseReportDTO with stored prize and recipient
 * fields, plus two read-only properties that turn the accept flag and the prize type code into
 * Chinese display text.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptOnlinePrizeDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string user_name { get; set; }
        public string user_mobile { get; set; }
        public string order_no { get; set; }
        public string prize_type { get; set; }
        public string prize_name { get; set; }
        public bool is_accept_prize { get; set; }
        public DateTime? prize_date { get; set; }
        public DateTime? accept_prize_date { get; set; }
        /// <summary>
        /// Computed from is_accept_prize on each read, so it always matches the flag.
        /// </summary>
        public string is_accept_prize_str
        {
            get
            {
                return is_accept_prize ? "是" : "否";
            }
        }

        public string prize_type_str
        {
            get
            {
                string rtn = string.Empty;
                // Only "2" and "3" have their own labels; any other code, including null or an
                // empty string, falls to the default points label.
                switch (prize_type)
                {
                    case "2":rtn = "抽奖券";
                        break;
                    case "3": rtn = "自定义奖品";
                        break;
                    default: rtn = "积分";
                        break;
                }
                return rtn;
            }
        }
        public string open_id { get; set; }
        public string shop_id { get; set; }
        public string win_award_prize { get;set; }
    }
}
