using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Branch a rebate plan applies to.
    /// </summary>
    public class t_vip_rebate_plan_branch
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }

        [Key, Column(Order = 1)]
        public string branch_no { get; set; }
    }
}
