using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Header of a purchase order (t_pm_sheet_master, trans_no "PO").
    /// </summary>
    public class POMasterDTO : BaseBusinessMasterDTO
    {
        public string sheet_no { get; set; }

        public string branch_name { get; set; }

        public string sup_name { get; set; }

        public DateTime? oper_date { get; set; }
    }

    /// <summary>
    /// Line of a purchase order. Quantities and amounts are nullable; real_qty is the ordered
    /// quantity, send_qty the gift quantity, sub_amt the line amount.
    /// </summary>
    public class PODetailDTO : BaseBusinessDetailDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? send_qty { get; set; }

        public decimal? valid_price { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? sale_price { get; set; }

        /// <summary>
        /// Sale price times real_qty.
        /// </summary>
        public decimal? sale_total { get; set; }

        /// <summary>
        /// The line's quantities per colour and size; null or empty for an item without them.
        /// </summary>
        public List<POItemDTO> ItemBarcodes { get; set; }
    }

    /// <summary>
    /// Row of the purchase-order list: the header with the names of its branch and supplier.
    /// </summary>
    public class POOrderDTO
    {
        public string sheet_no { get; set; }

        public bool? approved { get; set; }

        public string branch_name { get; set; }

        public string sup_name { get; set; }

        public DateTime? oper_date { get; set; }

        public decimal? sheet_amt { get; set; }
    }

    /// <summary>
    /// Quantity of a purchase-order line for one colour and size.
    /// </summary>
    public class POItemDTO
    {
        public string color_name { get; set; }

        public string size_name { get; set; }

        public decimal? real_qty { get; set; }
    }
}
