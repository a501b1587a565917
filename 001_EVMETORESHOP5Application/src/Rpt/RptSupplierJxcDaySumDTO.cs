/*
 * Row of the supplier daily summary report. Every column the summary query selects has a property
 * of the same name, and oper_date is held as a string.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierJxcDaySumDTO : BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String main_sup { get; set; }
        public String sup_name { get; set; }
        public String oper_date { get; set; }
        public Decimal? init_qty { get; set; }
        public Decimal? init_amt { get; set; }
        public Decimal? pi_qty { get; set; }
        public Decimal? pi_amt { get; set; }
        public Decimal? ro_qty { get; set; }
        public Decimal? ro_amt { get; set; }
        public Decimal? pos_cost { get; set; }
        public Decimal? pos_amt { get; set; }
        public Decimal? pos_profit { get; set; }
    }

}
