using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Supplier or customer; supcust_flag "S" marks a supplier.
    /// </summary>
    public class t_bd_supcust_info
    {
        [Key, Column(Order = 0)]
        public string supcust_no { get; set; }

        [Key, Column(Order = 1)]
        public string supcust_flag { get; set; }

        public string sup_name { get; set; }
    }
}
