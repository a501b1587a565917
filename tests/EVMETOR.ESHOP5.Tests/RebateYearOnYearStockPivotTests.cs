/*
 * Calls the member rebate, year-on-year and branch stock pivot report services in process, on rows
 * seeded once with a 93 prefix. Each test builds a condition dictionary with Cond and calls Query
 * or DynamicQuery, then checks either rows or the summary from CreateReportSum or
 * CreateDynamicReportSum. The login arguments (operator, branch, area flag and area number) decide
 * which branches the reports may show. One theory changes the system value Look_Other_Stock and
 * restores it afterwards, because the other pivot tests expect its value to be 0.
 */
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// Member rebate reports, year-on-year analysis and the branch-by-branch stock pivot, on
    /// branches 9301 and 9302 (area R93) and 93C3 (area R94, under 9301).
    /// </summary>
    public class RebateYearOnYearStockPivotTests
    {
        /// <summary>
        /// Branch 93C3 has 9301 as its header, and sales of the sub-branch 930101 appear in the
        /// payment flows and stock rows. Operators 9390 to 9394 hold different stock flags and
        /// price grants.
        /// </summary>
        static RebateYearOnYearStockPivotTests()
        {
            Db.Exec(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, trade_type, branch_header, IsClose)
VALUES ('9301', N'R店一', 'R93', '0', '0000', '0'), ('9302', N'R店二', 'R93', '0', '0000', '0'), ('93C3', N'R店三', 'R94', '0', '9301', '0')
INSERT INTO t_sys_operator (oper_id, branch_no, super_grant_flag, stock_flag, other_stock_flag)
VALUES ('9390', '0000', '0', '1', '1'), ('9391', '9302', '0', '1', '0'), ('9392', '9302', '0', '0', '1'), ('9393', '9301', '0', '0', '0'), ('9394', '9302', '1', '1', '1')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('9391', 'InitPriceGrant'), ('9392', 'Sale'), ('9393', 'BatchModifyPriceGrant')
INSERT INTO t_rm_vip_info (card_id, vip_name) VALUES ('R930001', N'张三丰'), ('R930002', N'李')
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, card_id)
VALUES ('RF9301', 1, '930101', 'R930001'), ('RF9301', 2, '930101', 'R930001'), ('RF9302', 1, '9302', 'R930002'), ('RF93C3', 1, '93C3', 'R930002')
INSERT INTO t_vip_rebate_sale_compute (flow_no, plan_no, oper_date, sale_amt, rebate_amt, rebate_status)
VALUES ('RF9301', 'RP931', '2021-03-01 10:00', 100, 5, '0'), ('RF9301', 'RP932', '2021-03-01 10:00', 100, 3, '1'),
('RF9302', 'RP931', '2021-03-02 09:00', 50, 2, '1'), ('RF93C3', 'RP931', '2021-03-02 09:00', 40, 1, '0'), ('RF9302', 'RP933', '2021-03-03 09:00', 70, 9, '0')
INSERT INTO t_da_jxc_daysum (branch_no, oper_date, item_no, pos_amt, pos_ret_amt, pos_qty, pos_ret_qty, pos_send_qty, cost_price)
VALUES ('9301', '2021-03-01', 'R93I1', 100, 0, 10, 0, 0, 6), ('9301', '2021-03-31', 'R93I1', 60, 10, 6, 1, 1, 5),
('9301', '2021-04-01', 'R93I1', 1000, 0, 1, 0, 0, 1), ('9301', '2020-03-01', 'R93I1', 100, 0, 10, 0, 0, 8), ('9301', '2020-02-29', 'R93I1', 1000, 0, 1, 0, 0, 1)
INSERT INTO t_bd_season_code (season_id, season_name) VALUES ('R93S', N'春')
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, season_no, sale_price) VALUES ('R93I1', 'R93B1', N'货一', 'R93S', 2), ('R93I2', 'R93B2', N'货二', 'R93S', 3)
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty)
VALUES ('9301', 'R93I1', 5), ('930101', 'R93I1', 2), ('9302', 'R93I1', 3), ('9302', 'R93I2', 4), ('93C3', 'R93I2', 1)
INSERT INTO t_pc_branch_price (branch_no, item_no, sale_flag) VALUES ('9301', 'R93I1', '1'), ('9302', 'R93I1', '1'), ('9302', 'R93I2', '2'), ('93C3', 'R93I2', '2')");
        }

        /// <summary>
        /// Pairs up the arguments as key, value, key, value. An odd count throws on the missing
        /// value, and a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, JToken> Cond(params string[] pairs)
        {
            var conditions = new Dictionary<string, JToken>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                // Each string becomes a JToken by implicit conversion.
                conditions[pairs[i]] = pairs[i + 1];
            }
            return conditions;
        }

        [Fact]
        public void Rebate_detail_lists_first_pay_lines_per_flow_with_masked_names_and_sums_them()
        {
            var service = new RptVipSaleRebateDetailAppService();
            var conditions = Cond("beginDate", "2021-03-01", "endDate", "2021-03-02", "branch_no", "93");
            // The two days cover RF9301, RF9302 and RF93C3; RF9302's RP933 line falls on 03-03 and
            // drops out. RF9301's two plans sum to 5 + 3 = 8, with 5 not yet rebated and 3 already
            // paid.
            var rows = service.Query(null, null, null, true, conditions, "1001", "0000", "0", false, "", null);
            // A three-character name keeps only its first character, while a one-character name is
            // shown unchanged.
            Assert.Equal(new[] { "2021-03-02 RF9302 9302 R店二 李 2 0 2 1", "2021-03-02 RF93C3 93C3 R店三 李 1 1 0 2", "2021-03-01 RF9301 9301 R店一 张** 8 5 3 3" },
                rows.Select(r => string.Join(" ", r.oper_date, r.flow_no, r.branch_no, r.branch_name, r.vip_name, r.rebate_amt.Value.ToString("0"), r.need_rebate_amt.Value.ToString("0"), r.already_rebate_amt.Value.ToString("0"), r.rn)));
            // Under the rebate_amt order, the amounts are 1, 2 and 8, and rows 2 to 2 hold the 2
            // of RF9302.
            Assert.Equal("RF9302", service.Query(2, 2, "rebate_amt", true, conditions, "1001", "0000", "0", false, "", null).Single().flow_no);
            var sum = service.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            // Three rows with rebates 2 + 1 + 8 = 11, of which 0 + 1 + 5 = 6 are still due and 2 +
            // 0 + 3 = 5 are paid.
            Assert.Equal("3 11 6 5 0", string.Join(" ", sum.total, sum.row.rebate_amt.Value.ToString("0"), sum.row.need_rebate_amt.Value.ToString("0"), sum.row.already_rebate_amt.Value.ToString("0"), sum.row.level));
        }

        [Fact]
        public void Rebate_sum_totals_sales_and_rebates_per_day_and_branch_of_one_plan()
        {
            var service = new RptVipSaleRebateSumAppService();
            // Filtering on plan RP931 leaves out RP932 and RP933, even though RP933 falls inside
            // the dates.
            var conditions = Cond("beginDate", "2021-03-01", "endDate", "2021-03-03", "branch_no", "93", "plan_no", "RP931");
            var rows = service.Query(null, null, null, true, conditions, "1001", "0000", "0", false, "", null);
            Assert.Equal(new[] { "2021-03-01 9301 R店一 100 5", "2021-03-02 9302 R店二 50 2", "2021-03-02 93C3 R店三 40 1" },
                rows.OrderBy(r => r.oper_date + r.branch_no).Select(r => string.Join(" ", r.oper_date, r.branch_no, r.branch_name, r.sale_amt.Value.ToString("0"), r.rebate_amt.Value.ToString("0"))));
            var sum = service.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            // Sales 100 + 50 + 40 = 190 and rebates 5 + 2 + 1 = 8.
            Assert.Equal("3 190 8", string.Join(" ", sum.total, sum.row.sale_amt.Value.ToString("0"), sum.row.rebate_amt.Value.ToString("0")));
        }

        /// <summary>
        /// 1001 sees every branch; a head office login the units under the head office; a branch
        /// login its unit; an area login the granted units of its area, limited to the operator's
        /// unit when the operator belongs to one.
        /// </summary>
        [Theory]
        [InlineData("1001", "0000", false, "", "9301 9302 93C3")]
        [InlineData("9390", "0000", false, "", "9301 9302")]
        [InlineData("9390", "9302", false, "", "9302")]
        [InlineData("9390", "0000", true, "R93", "9301 9302")]
        [InlineData("9393", "0000", true, "R93", "9301")]
        public void Rebate_reports_show_the_branches_the_login_is_granted(string operId, string branchNo, bool isArea, string areaNo, string expected)
        {
            var conditions = Cond("beginDate", "2021-03-01", "endDate", "2021-03-02", "branch_no", "93");
            // The head office login 0000 reaches 9301 and 9302, whose header is 0000, but not
            // 93C3, which sits under 9301. Area R93 likewise excludes 93C3, which is in area R94,
            // and operator 9393 belongs to 9301.
            var sums = new RptVipSaleRebateSumAppService().Query(null, null, null, true, conditions, operId, branchNo, "0", isArea, areaNo, null);
            var details = new RptVipSaleRebateDetailAppService().Query(null, null, null, true, conditions, operId, branchNo, "0", isArea, areaNo, null);
            Assert.Equal(expected, string.Join(" ", sums.Select(r => r.branch_no).Distinct().OrderBy(b => b)));
            Assert.Equal(expected, string.Join(" ", details.Select(r => r.branch_no).Distinct().OrderBy(b => b)));
        }

        /// <summary>
        /// Cumulative sales from the start of beginDate to the end of endDate, both days included,
        /// against the same days one year before.
        /// </summary>
        [Fact]
        public void Year_on_year_compares_this_years_sales_and_profit_with_last_years()
        {
            var service = new RptYearOnYearBasisAnalysisAppService();
            // The 15:00 start still counts the whole of 03-01, and 04-01 is outside. This year is
            // 100 + (60 − 10) = 150 against last year's 100, since 2020-02-29 is outside; the
            // basis is (150 − 100) / 100 = 0.5.
            var conditions = Cond("beginDate", "2021-03-01 15:00", "endDate", "2021-03-31", "branch_no", "93");
            var rows = service.Query(null, null, null, true, conditions, "1001", "0000", "0", false, "", null);
            // Profit is 60 against 100 − 10 × 8 = 20, giving a basis of 2. The rates are 60 / 150
            // = 0.4 and 20 / 100 = 0.2, giving a rate basis of 1. Branches with no sales show
            // zeros rather than failing on division by zero.
            Assert.Equal(new[] { "9301 R店一 150 100 0.5 60 20 2 0.4 0.2 1 1", "9302 R店二 0 0 0 0 0 0 0 0 0 2", "93C3 R店三 0 0 0 0 0 0 0 0 0 3" },
                rows.Select(r => string.Join(" ", r.branch_no, r.branch_name, r.thisyear_salesum.Value.ToString("0.####"), r.lastyear_salesum.Value.ToString("0.####"), r.salesum_basis.Value.ToString("0.####"),
                    r.thisyear_profit.Value.ToString("0.####"), r.lastyear_profit.Value.ToString("0.####"), r.profit_basis.Value.ToString("0.####"),
                    r.thisyear_profitrate.Value.ToString("0.####"), r.lastyear_profitrate.Value.ToString("0.####"), r.profitrate_basis.Value.ToString("0.####"), r.rn)));
            var sum = service.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            Assert.Equal("3 150 100 60 20 0", string.Join(" ", sum.total, sum.row.thisyear_salesum.Value.ToString("0"), sum.row.lastyear_salesum.Value.ToString("0"),
                sum.row.thisyear_profit.Value.ToString("0"), sum.row.lastyear_profit.Value.ToString("0"), sum.row.level));
            // Rows 2 to 2 of the default order give the second branch, 9302.
            Assert.Equal("9302", service.Query(2, 2, null, true, conditions, "1001", "0000", "0", false, "", null).Single().branch_no);
            // With no dates in the conditions, the query still lists all three branches.
            Assert.Equal(3, service.Query(null, null, null, true, Cond("branch_no", "93"), "1001", "0000", "0", false, "", null).Count);
        }

        /// <summary>
        /// Formats decimals with up to two places and writes other cells as they are. A missing key
        /// throws.
        /// </summary>
        private static string Cells(IDictionary<string, object> row, params string[] keys)
        {
            return string.Join(" ", keys.Select(k => row[k] is decimal d ? d.ToString("0.##") : row[k]));
        }

        [Fact]
        public void Stock_pivot_shows_each_items_stock_per_granted_branch_and_the_totals()
        {
            var service = new RptStockSummaryBranchHorizontalAppService();
            var conditions = Cond("item_no", "R93I");
            // The 93 prefix keeps only the seeded branches from the full grant list of 1001.
            var branches = service.GetGrantBranchInfo("1001", "0000", false, "").Where(b => b.branch_no.StartsWith("93"));
            Assert.Equal("9301 R店一,9302 R店二,93C3 R店三", string.Join(",", branches.OrderBy(b => b.branch_no).Select(b => b.branch_no + " " + b.branch_name)));
            var rows = service.DynamicQuery(1, 10, null, true, conditions, "1001", "0000", "0", false, "").Cast<IDictionary<string, object>>().ToList();
            // Branch columns are named by branch number. Sub-branch 930101's stock of 2 is counted
            // under 9301, which gives 5 + 2 = 7, so R93I1 totals 7 + 3 = 10 and R93I2 totals 4 + 1
            // = 5.
            Assert.Equal(new[] { "1 R93I1 货一 春 2 7 3 0 10", "2 R93I2 货二 春 3 0 4 1 5" },
                rows.Select(r => Cells(r, "rn", "item_no", "item_name", "season_name", "sale_price", "9301", "9302", "93C3", "total_qty")));
            // false sorts total_qty as 10, then 5, so row 2 is R93I2.
            Assert.Equal("R93I2", ((IDictionary<string, object>)service.DynamicQuery(2, 2, "total_qty", false, conditions, "1001", "0000", "0", false, "").Single())["item_no"]);
            var sum = service.CreateDynamicReportSum(conditions, "1001", "0000", "0", false, "");
            // Two items; the column sums are 7, 3 + 4 = 7, 1 and 15.
            Assert.Equal("2 7 7 1 15", sum.total + " " + Cells((IDictionary<string, object>)sum.row, "9301", "9302", "93C3", "total_qty"));
        }

        /// <summary>
        /// Rights of operators at branch 9302: own stock keeps only the login branch, other stock
        /// drops it and needs Look_Other_Stock to see other branches; super users see all.
        /// </summary>
        [Theory]
        [InlineData("9391", "0", "9302")]
        [InlineData("9392", "0", "")]
        [InlineData("9392", "1", "9301 93C3")]
        [InlineData("9393", "1", "")]
        [InlineData("9394", "0", "9301 9302 93C3")]
        public void Stock_pivot_shows_the_branches_of_the_operators_stock_rights(string operId, string lookOtherStock, string expected)
        {
            var service = new RptStockSummaryBranchHorizontalAppService();
            // The system value is shared by every test, so it is set only inside this theory.
            Db.Exec("UPDATE t_sys_system SET sys_var_value = @v WHERE sys_var_id = 'Look_Other_Stock'", new SqlParameter("@v", lookOtherStock));
            try
            {
                var branches = service.GetGrantBranchInfo(operId, "9302", false, "").Select(b => b.branch_no).Where(b => b.StartsWith("93")).OrderBy(b => b);
                Assert.Equal(expected, string.Join(" ", branches));
                var sum = service.CreateDynamicReportSum(Cond("item_no", "R93I"), operId, "9302", "0", false, "");
                // Both items have stock at some seeded branch, so any visible branch gives 2 rows,
                // and no branch gives 0.
                Assert.Equal(expected == "" ? 0 : 2, sum.total);
            }
            finally
            {
                // Runs even when an assertion fails, putting back the 0 that the other pivot tests
                // expect.
                Db.Exec("UPDATE t_sys_system SET sys_var_value = '0' WHERE sys_var_id = 'Look_Other_Stock'");
            }
        }

        /// <summary>
        /// Sale flags 0 to 3 filter on the branch price; stale items hidden with flag 2 give
        /// nothing; any other value is ignored.
        /// </summary>
        [Theory]
        [InlineData("1", null, "R93I1")]
        [InlineData("2", "0", "")]
        [InlineData("2", "1", "R93I2")]
        [InlineData("7", null, "R93I1 R93I2")]
        public void Stock_pivot_filters_items_by_sale_flag(string saleFlag, string obsolete, string expected)
        {
            // R93I1 has sale flag 1 at its branches and R93I2 has flag 2.
            var conditions = Cond("item_no", "R93I", "sale_flag", saleFlag);
            if (obsolete != null)
            {
                // The key is added only when a value is given, so the flag 1 and flag 7 cases send
                // no obsolete_item.
                conditions["obsolete_item"] = obsolete;
            }
            var rows = new RptStockSummaryBranchHorizontalAppService().DynamicQuery(null, null, null, true, conditions, "1001", "0000", "0", false, "");
            Assert.Equal(expected, string.Join(" ", rows.Cast<IDictionary<string, object>>().Select(r => r["item_no"])));
        }

        [Theory]
        [InlineData("9391", true)]
        [InlineData("9393", true)]
        [InlineData("9392", false)]
        public void Price_grant_needs_batch_or_opening_price_right(string operId, bool expected)
        {
            // 9391 holds InitPriceGrant and 9393 holds BatchModifyPriceGrant; 9392's Sale grant
            // does not count.
            Assert.Equal(expected, new RptStockSummaryBranchHorizontalAppService().GetPriceGrant(operId));
        }
    }
}
