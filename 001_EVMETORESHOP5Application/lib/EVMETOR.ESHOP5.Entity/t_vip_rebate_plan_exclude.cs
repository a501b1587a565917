/*
 * Keys each excluded item by plan_no and item_no together, so an item appears at most once per
 * plan.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Item a rebate plan excludes.
    /// </summary>
    public class t_vip_rebate_plan_exclude
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }

        [Key, Column(Order = 1)]
        public string item_no { get; set; }
    }
}
