/*
 * Excluded item row of a rebate plan. CreateExtDetails copies only item_no into the stored row,
 * not item_name.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;

    public class VipSaleRebateExcludeDTO
    {
        public string plan_no { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }
    }
}
