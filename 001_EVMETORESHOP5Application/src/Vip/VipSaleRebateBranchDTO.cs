/*
 * Branch row of a rebate plan. CreateBranchDetails keeps only the trimmed branch_no and drops
 * branch_name.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;

    public class VipSaleRebateBranchDTO
    {
        public string plan_no { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }
    }
}
