/*
 * Seeds one shared set of branches, suppliers, items, day sums, stock flows, operators and grid
 * settings, then checks each report service against numbers worked out by hand from it. Each test
 * builds its conditions with Cond, calls a service's Query for rows and CreateReportSum for the
 * total row, and compares text joined from the fields. Amounts pass through N so that they compare
 * as short text. Every test passes the same operator and branch arguments unless it varies them on
 * purpose.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// Supplier sales and daily reports, new-item sales per warehouse, historical stock analysis
    /// and the report grid columns, on branches 8601 (with sub-branch 860101) and 8602, items
    /// Q86I1 (new, supplier Q86S1) and Q86I2 (old, supplier Q86S2) and operators 8601 to 8605.
    /// </summary>
    public class RptReportGridColumnTests
    {
        /// <summary>
        /// Runs once before the class is first used, so every test reads the same rows. Branch
        /// 860101 has class 8601, and the reports fold it into 8601. Branch 8602 has class 87,
        /// which the branch_area case relies on. The 8701/Q87I1 rows lie outside prefix 86 and
        /// serve only the case where one day has both a purchase and a return.
        /// </summary>
        static RptReportGridColumnTests()
        {
            Db.Exec(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, is_sup_visible)
VALUES ('8601', N'甲仓', '86', '1'), ('860101', N'甲仓一柜', '8601', '1'), ('8602', N'乙仓', '87', '0')
INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name) VALUES ('Q86S1', 'S', N'供一'), ('Q86S2', 'S', N'供二')
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, main_supcust, price, sale_price, build_date, pro_code1)
VALUES ('Q86I1', N'新品', '8601', 'Q86S1', 6, 25, '2024-05-10', 'RED'), ('Q86I2', N'旧品', '8602', 'Q86S2', 12, 20, '2000-01-01', NULL)
INSERT INTO t_rm_daysum (branch_no, oper_date, item_no, sale_qty, ret_qty, sale_amt, ret_amt, cost_price)
VALUES ('860101', '2024-05-01', 'Q86I1', 10, 2, 200, 40, 15), ('8601', '2024-05-02', 'Q86I1', 5, 0, 100, 0, 15),
('8602', '2024-05-01', 'Q86I2', 1, 0, 20, 0, 12), ('8601', '2024-06-01', 'Q86I2', 3, 0, 60, 0, 12)
INSERT INTO t_da_jxc_daysum (branch_no, oper_date, item_no, main_sup, init_qty, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, cost_price)
VALUES ('8601', '2024-05-01', 'Q86I1', 'Q86S1', 5, 2, 40, 0, 0, 15), ('8601', '2024-05-02', 'Q86I1', 'Q86S1', 3, 1, 20, 0, 0, 15),
('8601', '2024-05-03', 'Q86I1', 'Q86S1', 2, 4, 80, 1, 20, 15), ('8602', '2024-05-02', 'Q86I1', 'Q86S1', 4, 0, 0, 0, 0, 15),
('8602', '2024-05-02', 'Q86I2', 'Q86S2', 1, 1, 20, 0, 0, 12), ('8701', '2024-05-01', 'Q87I1', 'Q87S1', 5, 2, 40, 0, 0, 15)
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty) VALUES ('8601', 'Q86I1', 50), ('8602', 'Q86I1', 7), ('8602', 'Q86I2', 2)
INSERT INTO t_im_flow (branch_no, item_no, supcust_no, oper_date, trans_no, sheet_qty, sheet_amt)
VALUES ('860101', 'Q86I1', 'Q86S1', '2024-05-01 10:00', 'PI', 10, 100), ('8601', 'Q86I1', 'Q86S1', '2024-05-05 10:00', 'PI', 40, 240),
('8601', 'Q86I1', 'Q86S1', '2024-05-06 10:00', 'RO', 5, 30), ('8601', 'Q86I1', NULL, '2024-05-07 10:00', 'DO', 2, 12),
('8601', 'Q86I1', NULL, '2024-05-08 10:00', 'OO', -1, -6), ('8601', 'Q86I1', 'Q86S1', '2024-06-10 10:00', 'PI', 10, 60),
('8701', 'Q87I1', 'Q87S1', '2024-05-01 09:00', 'PI', 10, 100), ('8701', 'Q87I1', 'Q87S1', '2024-05-01 11:00', 'RO', 3, 30)
INSERT INTO t_sys_operator (oper_id, branch_no) VALUES ('8601', '8601'), ('8602', '8602'), ('8603', '0000'), ('8604', '8602'), ('8605', '8602')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('8601', 'Sale'), ('8601', 'sale'), ('8603', 'Cost'), ('8603', 'cost'), ('8603', 'Gross'),
('8604', 'Sale'), ('8604', 'Cost'), ('8605', 'Sales'), ('8605', 'Inventory')
INSERT INTO t_sys_grid_column_setting (flag, operId, field, title, width, formatter, orderIndex)
VALUES ('RptSupplierBranchStock', '', 'branch_no', N'门店', 80, '', 1), ('RptSupplierBranchStock', '', 'cost_amt', N'库存金额', 80, 'amount', 6),
('RptSupplierBranchSale', '', 'branch_no', N'门店', 80, '', 1), ('RptSupplierBranchSale', '8603', 'sup_name', N'供应商', 80, '', 9),
('RptSupplierJxcDaySum', '', 'branch_no', N'门店', 80, '', 1), ('RptDaysumAnalysis', '', 'branch_no', N'门店', 80, '', 1),
('RptHistoricalStockAnaly', '', 'branch_no', N'门店', 80, '', 1), ('RptHistoricalStockAnaly', '', 'cost_price', N'成本价', 80, 'price', 18)
UPDATE t_sys_system SET sys_var_value = N'1/颜色' WHERE sys_var_id = 'item_pro_code1'");
        }

        /// <summary>
        /// Builds the condition dictionary from alternating key and value arguments; each string
        /// becomes a JToken through Newtonsoft's implicit conversion. An odd number of arguments
        /// makes pairs[i + 1] run past the end and throw, and a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, JToken> Cond(params string[] pairs)
        {
            var conditions = new Dictionary<string, JToken>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                conditions[pairs[i]] = pairs[i + 1];
            }
            return conditions;
        }

        /// <summary>
        /// Prints at most two decimals with no trailing zeros, so 13.0000 prints as 13 and 0.2500
        /// as 0.25. A missing value prints as null, so an assert can tell it from zero.
        /// </summary>
        private static string N(decimal? value)
        {
            return value.HasValue ? value.Value.ToString("0.##") : "null";
        }

        /// <summary>
        /// For Q86S1 at 8601 the report folds in the 860101 row: quantity 10 − 2 + 5 = 13, sales
        /// 200 − 40 + 100 = 260, cost 13 × 15 = 195, gross 260 − 195 = 65 and profit 65 / 260 =
        /// 0.25. The day sums name no supplier, so the supplier comes from the item's main_supcust.
        /// The row past the end date is left out.
        /// </summary>
        [Fact]
        public void Supplier_branch_sales_fold_sub_branches_net_of_returns_and_sum()
        {
            var service = new RptSupplierBranchSaleAppService();
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-31", "branch_no", "86");
            var rows = service.Query(null, null, null, true, conditions, "1001", "0000", "0", false, "", null);
            Assert.Equal(new[] { "1 Q86S1 供一 8601 甲仓 13 195 260 65 0.25", "2 Q86S2 供二 8602 乙仓 1 12 20 8 0.4" },
                rows.Select(r => string.Join(" ", r.rn, r.main_sup, r.sup_name, r.branch_no, r.branch_name, N(r.sale_qnty), N(r.cost_amt), N(r.sale_amt), N(r.sale_gross), N(r.sale_profit))));
            // The sum row adds both rows (13 + 1, 195 + 12, 260 + 20, 65 + 8) and counts them in
            // total, but leaves sale_profit null and level 0.
            var sum = service.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            Assert.Equal("2 14 207 280 73 null 0", string.Join(" ", sum.total, N(sum.row.sale_qnty), N(sum.row.cost_amt), N(sum.row.sale_amt), N(sum.row.sale_gross), N(sum.row.sale_profit), sum.row.level));
        }

        /// <summary>
        /// The base Query: sort by the given column and direction, 1-based inclusive positions
        /// (null leaves an end open), and the client's filter on the rows; the sums take the filter.
        /// </summary>
        [Theory]
        [InlineData("sale_amt", true, 2, 2, "", "Q86S1", 2)]
        [InlineData("sale_amt", false, 2, null, "", "Q86S2", 2)]
        [InlineData(null, true, null, null, "sale_amt > 100", "Q86S1", 1)]
        public void Report_query_sorts_pages_and_filters(string sort, bool asc, int? begin, int? end, string filter, string expected, int total)
        {
            var service = new RptSupplierBranchSaleAppService();
            // Ascending by sale_amt puts Q86S2 (20) before Q86S1 (260), so positions 2 to 2 give
            // Q86S1. Descending with only a begin of 2 gives Q86S2. The filter keeps only the 260
            // row.
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-31", "branch_no", "86", "filter", filter);
            Assert.Equal(expected, string.Join(",", service.Query(begin, end, sort, asc, conditions, "1001", "0000", "0", false, "", null).Select(r => r.main_sup)));
            // The total counts every row the filter keeps and ignores the positions, so it stays 2
            // in the paged cases.
            Assert.Equal(total, service.CreateReportSum(conditions, "1001", "0000", "0", false, "").total);
        }

        /// <summary>
        /// The base and the reports with their own queries take a sort or a filter only on their
        /// columns; the sums take the filter too.
        /// </summary>
        [Theory]
        [InlineData("no_such_column", "")]
        [InlineData(null, "no_such_column > 1")]
        public void Report_queries_refuse_a_sort_or_filter_on_no_column_of_the_report(string sort, string filter)
        {
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-31", "filter", filter);
            var queries = new List<Action>
            {
                () => new RptSupplierBranchSaleAppService().Query(null, null, sort, true, conditions, "1001", "0000", "0", false, "", null),
                () => new RptHistoricalStockAnalyAppService().Query(null, null, sort, true, conditions, "1001", "0000", "0", false, "", null),
                () => new RptYearOnYearBasisAnalysisAppService().Query(null, null, sort, true, conditions, "1001", "0000", "0", false, "", null)
            };
            // CreateReportSum takes no sort, so the sum calls are checked only in the filter case.
            if (sort == null)
            {
                queries.Add(() => new RptSupplierBranchSaleAppService().CreateReportSum(conditions, "1001", "0000", "0", false, ""));
                queries.Add(() => new RptHistoricalStockAnalyAppService().CreateReportSum(conditions, "1001", "0000", "0", false, ""));
                queries.Add(() => new RptYearOnYearBasisAnalysisAppService().CreateReportSum(conditions, "1001", "0000", "0", false, ""));
            }
            foreach (var query in queries)
            {
                Assert.Throws<ArgumentException>(query);
            }
        }

        /// <summary>
        /// At branch 8601, supplier prefix Q86, over two days: the first day has an opening of 5,
        /// sales of 2 for 40 at cost 15 (30), and the 10-for-100 purchase flow of sub-branch
        /// 860101, which counts toward its day although it is booked at 10:00. The third day lies
        /// past the end date. init_amt stays null on both rows.
        /// </summary>
        [Fact]
        public void Supplier_daily_totals_join_purchases_and_keep_the_whole_end_day()
        {
            var service = new RptSupplierJxcDaySumAppService();
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-02", "branch_no", "8601", "sup_no", "Q86");
            var rows = service.Query(1, 10, null, true, conditions, "1001", "0000", "0", false, "", null);
            Assert.Equal(new[] { "8601 甲仓 Q86S1 供一 2024-05-01 5 100 0 30 40 0.25 null", "8601 甲仓 Q86S1 供一 2024-05-02 3 0 0 15 20 0.25 null" },
                rows.Select(r => string.Join(" ", r.branch_no, r.branch_name, r.main_sup, r.sup_name, r.oper_date, N(r.init_qty), N(r.pi_amt), N(r.ro_amt), N(r.pos_cost), N(r.pos_amt), N(r.pos_profit), N(r.init_amt))));
            // Sums over the 2 rows: opening 5 + 3 = 8, purchases 100, cost 30 + 15 = 45, sales 40
            // + 20 = 60.
            var sum = service.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            Assert.Equal("2 8 100 0 45 60", string.Join(" ", sum.total, N(sum.row.init_qty), N(sum.row.pi_amt), N(sum.row.ro_amt), N(sum.row.pos_cost), N(sum.row.pos_amt)));
            // A day with both a purchase and a return is one row.
            var both = service.Query(null, null, null, true, Cond("branch_no", "8701", "sup_no", "Q87"), "1001", "0000", "0", false, "", null).Single();
            // With no dates, branch 8701 has a purchase of 100 at 09:00 and a return of 30 at
            // 11:00 on one day, beside the day sum's opening 5 and sales 40 at cost 2 × 15 = 30.
            Assert.Equal("5 100 30 30 40", string.Join(" ", N(both.init_qty), N(both.pi_amt), N(both.ro_amt), N(both.pos_cost), N(both.pos_amt)));
        }

        /// <summary>
        /// Q86I1 was built 21 days before the end date, inside the default 30 days, while Q86I2 is
        /// far older, so only Q86I1 counts. At 8601 the t_da_jxc_daysum rows net 2 + 1 + 4 − 1 = 6
        /// sold for 40 + 20 + 80 − 20 = 120, cost 6 × 15 = 90, profit 30 and rate 30 / 120 = 0.25.
        /// 8602 holds 7 with no sales.
        /// </summary>
        [Fact]
        public void New_item_sales_are_summed_per_warehouse()
        {
            var service = new RptNewItemSaleWhSummaryAppService();
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-31", "branch_no", "86");
            var rows = service.Query(null, null, null, true, conditions, "1001", "0000", "0", false, "", null);
            Assert.Equal(new[] { "8601 50 6 120 90 30 0.25 1", "8602 7 0 0 0 0 0 1" },
                rows.Select(r => string.Join(" ", r.wh_no, N(r.stock_qty), N(r.so_qty), N(r.so_amt), N(r.avg_cost_amt), N(r.avg_profit_amt), N(r.avg_rate), r.level)));
            // Stock adds to 50 + 7 = 57; the sales are 8601's, the only ones.
            var sum = service.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            Assert.Equal("2 57 6 120 90 30 0.25", string.Join(" ", sum.total, N(sum.row.stock_qty), N(sum.row.so_qty), N(sum.row.so_amt), N(sum.row.avg_cost_amt), N(sum.row.avg_profit_amt), N(sum.row.avg_rate)));
        }

        /// <summary>
        /// New items are those built within Day days (30 when not given) before the end date;
        /// branch_area matches the warehouse's branch class exactly.
        /// </summary>
        [Theory]
        [InlineData("Day", "5", "")]
        [InlineData("branch_area", "86", "8601")]
        public void New_item_sales_take_the_new_item_window_and_the_exact_area(string key, string value, string expected)
        {
            // With Day 5 the window begins after Q86I1's build date, so no item is new and no row
            // comes back. With branch_area 86 only 8601, of class 86, is kept; 8602 is class 87.
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-31", "branch_no", "86", key, value);
            var rows = new RptNewItemSaleWhSummaryAppService().Query(null, null, null, true, conditions, "1001", "0000", "0", false, "", null);
            Assert.Equal(expected, string.Join(",", rows.Select(r => r.wh_no)));
        }

        /// <summary>
        /// Q86I1 at 8601 has 50 now; the purchase of 10 after the end date leaves 40 at the end.
        /// The period's flows at 8601 alone, +40 PI, −5 RO, −2 DO, −1 OO and −5 sold, net 27, so
        /// the opening is 40 − 27 = 13, valued at price 6 as 78. The 860101 purchase isn't counted
        /// here.
        /// </summary>
        [Fact]
        public void Historical_stock_is_worked_back_from_the_current_stock_then_paged_and_summed()
        {
            var service = new RptHistoricalStockAnalyAppService();
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-31", "item_no", "Q86");
            var row = service.Query(1, 2, null, true, conditions, "1001", "0000", "0", false, "", null).First();
            // jh is PI less RO (40 − 5 = 35, 240 − 30 = 210). Selling 5 for 100 costs 5 × 15 = 75
            // and is worth 5 × 25 = 125 at sale price, giving profit 25, sale_per 100 / 125 =
            // 80.00% and profit_per 25 / 100 = 25.00%. settle_amt2 is 40 × 25 = 1000.
            Assert.Equal("1 Q86I1 8601 甲仓 供一 13 78 40 240 5 30 35 210 2 12 -1 5 100 75 125 25 80.00% 25.00% 40 240 1000 50 2024-05-05 2024-05-02",
                string.Join(" ", row.rn, row.item_no, row.branch_no, row.branch_name, row.sup_name, N(row.init_qty), N(row.init_amt), N(row.pi_qty), N(row.pi_amt), N(row.ro_qty), N(row.ro_amt), N(row.jh_qty), N(row.jh_amt),
                    N(row.do_qty), N(row.do_amt), N(row.oo_qty), N(row.pos_qty), N(row.pos_amt), N(row.pos_cost_amt), N(row.pos_sale_amt), N(row.pos_profit_amt), row.sale_per, row.profit_per,
                    N(row.settle_qty), N(row.settle_amt), N(row.settle_amt2), N(row.stock_qty), row.first_di_date, row.last_sale_date));
            Assert.Equal("Q86I1 8602,Q86I2 8602", string.Join(",", service.Query(2, 3, null, true, conditions, "1001", "0000", "0", false, "", null).Select(r => r.item_no + " " + r.branch_no)));
            // The sum spans all three rows: stock 50 + 7 + 2 = 59, sold 5 + 1 = 6 for 100 + 20 =
            // 120; only 8601 has purchases.
            var sum = service.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            Assert.Equal("3 59 40 35 6 120 0", string.Join(" ", sum.total, N(sum.row.stock_qty), N(sum.row.pi_qty), N(sum.row.jh_qty), N(sum.row.pos_qty), N(sum.row.pos_amt), sum.row.level));
        }

        /// <summary>
        /// The procedure's filters, the operator's unit (head office sees all, an unknown operator
        /// nothing) and the client's filter on the filled table.
        /// </summary>
        [Theory]
        [InlineData("1001", "branch_no", "8602", "Q86I1 8602,Q86I2 8602")]
        [InlineData("1001", "branch_clsno", "86", "Q86I1 8601")]
        [InlineData("1001", "item_clsno", "8602", "Q86I2 8602")]
        [InlineData("1001", "supcust_no", "Q86S2", "Q86I2 8602")]
        [InlineData("1001", "build_start_date", "2024-01-01", "Q86I1 8601,Q86I1 8602")]
        [InlineData("1001", "pro_code1", "RED", "Q86I1 8601,Q86I1 8602")]
        [InlineData("1001", "filter", "stock_qty > 5", "Q86I1 8601,Q86I1 8602")]
        [InlineData("1001", "filter", "branch_no = '8602' and (stock_qty > 5 or sup_name like N'%二')", "Q86I1 8602,Q86I2 8602")]
        [InlineData("8602", "", "", "Q86I1 8602,Q86I2 8602")]
        [InlineData("8699", "", "", "")]
        public void Historical_stock_takes_the_filters_and_the_operators_branches(string operId, string key, string value, string expected)
        {
            // Each case adds one condition: a branch class, an item class, a supplier, a build
            // start date that drops the old Q86I2, Q86I1's pro_code1, or a SQL filter over the
            // report's columns. Operator 8602 sits at branch 8602 and sees only it, 8699 has no
            // operator row and sees nothing, and 1001 sees every branch.
            var conditions = Cond("beginDate", "2024-05-01", "endDate", "2024-05-31", "item_no", "Q86", key, value);
            var rows = new RptHistoricalStockAnalyAppService().Query(null, null, null, true, conditions, operId, "0000", "0", false, "", null);
            Assert.Equal(expected, string.Join(",", rows.Select(r => r.item_no + " " + r.branch_no)));
        }

        /// <summary>
        /// The operator's own columns, else the shared ones, without the stored amount and price
        /// columns, plus the columns the report's rights allow, ordered by orderIndex.
        /// </summary>
        [Theory]
        [InlineData("RptSupplierBranchStock", "8601", "branch_no,stpos_amt")]
        [InlineData("RptSupplierBranchSale", "8603", "cost_amt,sup_name")]
        [InlineData("RptSupplierJxcDaySum", "8601", "branch_no,pos_cost,pos_amt")]
        [InlineData("RptSupplierJxcDaySum", "8603", "branch_no,pi_amt,ro_amt,pos_cost")]
        [InlineData("RptSupplierJxcDaySum", "8604", "branch_no,pos_cost,pos_amt")]
        [InlineData("RptDaysumAnalysis", "8602", "branch_no,olevel_clsno,olevel_clsnname,tlevel_clsno,tlevel_clsnname,age_id,year_no,season_no,price_property,first_pi_date,last_pi_date")]
        [InlineData("RptDaysumAnalysis", "8605", "branch_no,init_amt2,pos_amt,pos_ret_amt,pos_send_amt,settle_amt,compute_settle_amt,nosettle_amt,settle_amt2,oo_amt,avg_cost_amt,avg_profit_amt,cost_price,sale_price,cost_change_amt,olevel_clsno,olevel_clsnname,tlevel_clsno,tlevel_clsnname,age_id,year_no,season_no,price_property,avg_rate,first_pi_date,last_pi_date")]
        [InlineData("RptHistoricalStockAnaly", "8601", "branch_no,pro_code_name1:颜色,sale_price,init_amt2,pi_sale_amt,pos_sale_amt,sale_per,settle_amt2")]
        public void Grid_columns_follow_the_operators_price_rights(string flag, string operId, string expected)
        {
            // 8603's own sup_name row replaces the shared rows, whose operId is empty. The stored
            // cost_amt and cost_price columns are dropped and the rights add columns, e.g. Sale
            // adds stpos_amt and Cost adds cost_amt ahead of sup_name's orderIndex 9. A grant
            // stored twice in different case adds its columns once. pro_code_name1's title is the
            // text after the slash in item_pro_code1.
            var cols = new GridColumnAppService().GetGridColumns(flag, operId);
            Assert.Equal(expected, string.Join(",", cols.Select(c => c.field.StartsWith("pro_code_name") ? c.field + ":" + c.title : c.field)));
        }
    }
}
