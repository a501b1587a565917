/*
 * Row shapes for the new-item sales report: a row per branch and item with sales, cost, price and
 * margin figures, and a subclass that adds warehouse and stock columns. Every column the warehouse
 * query selects has a property of the same name.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptNewItemSaleSummaryDTO : BaseReportDTO
    {
        public String branch_no { get; set; }
        public String item_no { get; set; }
        public String item_name { get; set; }
        public Decimal? so_qty { get; set; }
        public Decimal? so_amt { get; set; }
        public Decimal? avg_cost_amt { get; set; }
        public Decimal? sale_price { get; set; }
        public Decimal? avg_sale_price { get; set; }
        public Decimal? avg_profit_amt { get; set; }
        public Decimal? avg_rate { get; set; }
        public String build_date { get; set; }
    }

    public class RptNewItemSaleWhSummaryDTO : RptNewItemSaleSummaryDTO
    {
        public String wh_no { get; set; }
        public String wh_name { get; set; }
        public Decimal? stock_qty { get; set; }
    }
}
