using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Stock limit (存量指标) of an item in a branch.
    /// </summary>
    public class t_im_stock_target
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }

        [Key, Column(Order = 1)]
        public string item_no { get; set; }

        public decimal max_qty { get; set; }
    }
}
