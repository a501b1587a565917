using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Stock of an item in a branch.
    /// </summary>
    public class t_im_branch_stock
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }

        [Key, Column(Order = 1)]
        public string item_no { get; set; }

        public decimal? stock_qty { get; set; }
    }
}
