using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Purchase sheet master; trans_no tells the kind of sheet, "PO" for purchase orders.
    /// </summary>
    public class t_pm_sheet_master : BaseBusinessMaster
    {
        [Key]
        public string sheet_no { get; set; }

        public string trans_no { get; set; }

        public string branch_no { get; set; }

        /// <summary>
        /// Supplier.
        /// </summary>
        public string supcust_no { get; set; }

        public string order_status { get; set; }

        public string approve_flag { get; set; }

        public DateTime? oper_date { get; set; }

        public decimal? sheet_amt { get; set; }
    }
}
