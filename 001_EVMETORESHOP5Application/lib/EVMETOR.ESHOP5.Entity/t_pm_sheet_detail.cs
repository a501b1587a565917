using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Line of a purchase sheet.
    /// </summary>
    public class t_pm_sheet_detail : BaseBusinessDetail
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int flow_id { get; set; }

        public string sheet_no { get; set; }

        public string item_no { get; set; }

        /// <summary>
        /// Ordered quantity.
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// Gift quantity.
        /// </summary>
        public decimal? send_qty { get; set; }
    }
}
