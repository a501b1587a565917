namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// A branch in the rebate computation and payout lists: its row number, how many pending
    /// sales (or unpaid members) it has, and the first pending flow_id.
    /// </summary>
    public class RebateComputeBranchDTO
    {
        public long rows { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public int num { get; set; }

        public decimal? flow_id { get; set; }
    }

    /// <summary>
    /// A rebate setting read by its id.
    /// </summary>
    public class RebateRuleResponse
    {
        public string id { get; set; }

        public string value { get; set; }
    }

    /// <summary>
    /// A member that a marketing group's conditions select.
    /// </summary>
    public class VipMarketingGroupVipsFetchResponse
    {
        public string card_id { get; set; }

        public string vip_name { get; set; }
    }

    /// <summary>
    /// A short message to send.
    /// </summary>
    public class SMSInfo
    {
    }
}
