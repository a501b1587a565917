/*
 * Row shapes for the supplier-by-branch stock and sales reports. The sales row's properties match
 * the column aliases of the supplier-branch sales query, and the stock row's money properties
 * match the fields that the stock grid adds by price right.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierBranchStockDTO : BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String main_sup { get; set; }
        public String sup_name { get; set; }
        public Decimal? stock_qty { get; set; }
        public Decimal? cost_amt { get; set; }
        public Decimal? stpos_amt { get; set; }
        public Decimal? stock_amt_notax { get; set; }
    }

    public class RptSupplierBranchSaleDTO : BaseReportDTO
    {
        /// <summary>
        /// Holds the four-character branch prefix that the sales query groups by.
        /// </summary>
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String main_sup { get; set; }
        public String sup_name { get; set; }
        public Decimal? sale_qnty { get; set; }
        public Decimal? cost_amt { get; set; }
        public Decimal? sale_amt { get; set; }
        public Decimal? sale_gross { get; set; }
        public Decimal? sale_profit { get; set; }
    }
}
