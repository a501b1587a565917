using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Category code a rebate plan applies to.
    /// </summary>
    public class t_vip_rebate_plan_range
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }

        [Key, Column(Order = 1)]
        public string code_no { get; set; }
    }
}
