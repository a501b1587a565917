/*
 * Range row of a rebate plan. CreateRangeDetails copies only code_no into the stored row, not
 * code_name.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;

    public class VipSaleRebateRangeDTO
    {
        public string plan_no { get; set; }

        public string code_no { get; set; }

        public string code_name { get; set; }
    }
}
