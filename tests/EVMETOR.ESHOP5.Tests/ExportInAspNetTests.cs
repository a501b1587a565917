/*
 * Runs the VIP plan exports and the stock pivot export inside an ASP.NET host built over a
 * temporary site folder, then reads the written workbook back from that folder to check its rows
 * and cells. The site is built once, when the static Site field is first read: its bin points at
 * this test's output and its Web.config holds the test connection string. Each test seeds rows
 * with Db, creates a fresh host, and calls a Runner living in that host's domain. The Runner hands
 * back the file path and the error as two strings. Row 0 of every sheet is the header, so data
 * starts at row 1.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// The exports write under ~/ExportFiles through HttpContext.Current, so they run here inside an
    /// ASP.NET application domain whose site is a temporary folder (bin is this test's output).
    /// </summary>
    public class ExportInAspNetTests
    {
        /// <summary>
        /// Built once on first use of the class and shared by every test. ReadSheet resolves the
        /// relative paths the services return against this folder.
        /// </summary>
        private static readonly string Site = CreateSite();

        private static string CreateSite()
        {
            // The name is fixed, so later runs reuse the same folder and keep its bin link.
            string site = Path.Combine(Path.GetTempPath(), "eshop5-export-site");
            Directory.CreateDirectory(site);
            // ApplicationHost loads Runner's assembly from the site's bin, so bin must lead to the
            // output folder that holds it. The check keeps a later run from linking a second time.
            if (!Directory.Exists(Path.Combine(site, "bin")))
            {
                System.Diagnostics.Process.Start("ln", "-s \"" + AppDomain.CurrentDomain.BaseDirectory + "\" \"" + Path.Combine(site, "bin") + "\"").WaitForExit();
            }
            // Rewritten on every run so the hosted services read the same connection string as Db.
            File.WriteAllText(Path.Combine(site, "Web.config"), "<configuration><connectionStrings><add name=\"issESHOP5\" connectionString=\"" + Db.ConnectionString + "\" providerName=\"System.Data.SqlClient\" /></connectionStrings></configuration>");
            // The export folder is there as a deployed site has it: the services set an IIS group's
            // rights only when they create it, and that group does not exist under Mono.
            Directory.CreateDirectory(Path.Combine(site, "ExportFiles"));
            return site;
        }

        /// <summary>
        /// clientPath is relative to the site, as the services return it, for example
        /// ExportFiles/rebate_…xls. WorkbookFactory picks the workbook kind from the file content,
        /// so .xls and .xlsx files are read the same way.
        /// </summary>
        private static ISheet ReadSheet(string clientPath)
        {
            using (var stream = File.OpenRead(Path.Combine(Site, clientPath)))
            {
                return WorkbookFactory.Create(stream).GetSheetAt(0);
            }
        }

        [Fact]
        public void Rebate_plans_export_to_xls_with_display_text()
        {
            // Both plans share the prefix EXP9, so the export's filter selects only them. EXP9A
            // has approve_flag 1 and a date range; EXP9B has no dates and plan_limit 1.
            Db.Exec(@"INSERT INTO t_vip_rebate_plan_master (plan_no, plan_name, approve_flag, begin_date, end_date, plan_limit, reward_ratio)
VALUES ('EXP9A', N'导出甲', '1', '2026-01-01', '2026-12-31', '0', 5), ('EXP9B', N'导出乙', '2', NULL, NULL, '1', 3)");
            // Every test starts its own host on the same site. The returned Runner is a proxy, so
            // its string arrays come back across the domain boundary.
            var runner = (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", Site);
            string[] result = runner.ExportRebatePlans("EXP9");
            // An empty error means the export succeeded, and the path begins with the export
            // folder relative to the site.
            Assert.Equal("", result[1]);
            Assert.StartsWith("ExportFiles/rebate_", result[0]);
            Assert.EndsWith(".xls", result[0]);
            ISheet sheet = ReadSheet(result[0]);
            // LastRowNum is zero-based: the header at row 0 plus two plans gives 2.
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal("EXP9A", sheet.GetRow(1).GetCell(0).StringCellValue);
            // Cells hold display text, not stored codes: approve_flag 1 shows as 已审核, the
            // valid_date column joins the begin and end dates with ~, and EXP9B (plan_limit 1, no
            // dates) shows 不限.
            Assert.Equal("已审核", sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("2026-01-01~2026-12-31", sheet.GetRow(1).GetCell(2).StringCellValue);
            Assert.Equal("不限", sheet.GetRow(2).GetCell(2).StringCellValue);
        }

        [Fact]
        public void Repurchase_plans_export_switches_to_xlsx_from_65535_rows_and_refuses_no_rows()
        {
            // Four cross-joined copies of the 16 values give 65536 rows, and TOP 65535 keeps the
            // numbers 0 to 65534. Each number is padded to five digits after EXR: row 1 gives
            // '0000'+'0' cut to '00000', so EXR00000, and the last row gives EXR65534.
            Db.Exec(@"WITH hex (d) AS (SELECT d FROM (VALUES (0), (1), (2), (3), (4), (5), (6), (7), (8), (9), (10), (11), (12), (13), (14), (15)) v(d))
INSERT INTO t_vip_repurchase_plan_master (plan_no, plan_name, approve_flag)
SELECT TOP 65535 'EXR' + RIGHT('0000' + CAST(ROW_NUMBER() OVER (ORDER BY a.d, b.d, c.d, e.d) - 1 AS varchar(5)), 5), N'复购', '0'
FROM hex a CROSS JOIN hex b CROSS JOIN hex c CROSS JOIN hex e");
            var runner = (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", Site);
            string[] result = runner.ExportRepurchasePlans("EXR");
            // With 65535 matching plans the service writes .xlsx, and LastRowNum 65535 is the
            // header plus every plan.
            Assert.EndsWith(".xlsx", result[0]);
            Assert.Equal(65535, ReadSheet(result[0]).LastRowNum);
            // A prefix with no plans gives an empty path and the no-data message in the error
            // slot.
            Assert.Equal(new[] { "", "没有数据导出！" }, runner.ExportRepurchasePlans("NOSUCHPLAN"));
        }

        [Fact]
        public void Stock_pivot_exports_its_rows_and_the_total_row()
        {
            // The pivot has one column per branch. EX01 is the branch column the Runner asks for,
            // and the item has 12 in stock there.
            Db.Exec("INSERT INTO t_bd_item_info (item_no, item_name) VALUES ('EXI1', N'导出品'); INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty) VALUES ('EX01', 'EXI1', 12)");
            var runner = (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", Site);
            string[] result = runner.ExportStockPivot();
            Assert.Equal("", result[1]);
            ISheet sheet = ReadSheet(result[0]);
            // Other items in the catalog may also appear, so the test asks only for at least one
            // data row plus the total row, and then looks for EXI1 in column 0.
            Assert.True(sheet.LastRowNum >= 2);
            // The ?. covers rows whose first cell was never written.
            Assert.Contains(Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i).GetCell(0)?.ToString()), v => v == "EXI1");
        }

        /// <summary>
        /// Runs an export in the ASP.NET domain, within a request, and hands back [filePath, error].
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            /// <summary>
            /// Each title equals its field name, and orderIndex follows the argument order, so the
            /// sheet columns come out in the order given.
            /// </summary>
            private static List<ExcelColumn> Columns(params string[] fields)
            {
                return fields.Select((f, i) => new ExcelColumn { field = f, title = f, orderIndex = i }).ToList();
            }

            private static Dictionary<string, JToken> Conditions(string reportName)
            {
                // The services reach the export folder through HttpContext.Current, so a minimal
                // request context is installed in this domain before each export. Its response
                // output goes to a writer that nothing reads.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
                return new Dictionary<string, JToken> { { "reportName", reportName } };
            }

            public string[] ExportRebatePlans(string prefix)
            {
                string filePath = "", error = "";
                // The service takes a list of filters over its DTO. Here a single prefix test on
                // plan_no keeps other tests' plans out of the file.
                var exps = new List<Expression<Func<VipSaleRebatePlanDTO, bool>>> { e => e.plan_no.StartsWith(prefix) };
                new VipSaleRebatePlanAppService().Export(exps, Columns("plan_no", "approve_flag", "valid_date"), Conditions("rebate"), null, true, ref filePath, ref error);
                return new[] { filePath, error };
            }

            public string[] ExportRepurchasePlans(string prefix)
            {
                string filePath = "", error = "";
                var exps = new List<Expression<Func<VipRepurchaseMarketingDTO, bool>>> { e => e.plan_no.StartsWith(prefix) };
                new VipRepurchaseMarketingAppService().Export(exps, Columns("plan_no", "plan_name"), Conditions("repurchase"), null, true, ref filePath, ref error);
                return new[] { filePath, error };
            }

            public string[] ExportStockPivot()
            {
                string filePath = "", error = "";
                var conditions = Conditions("stock");
                var service = new RptStockSummaryBranchHorizontalAppService();
                // The sum row is built first and handed to Export, which writes it as the total
                // row. Both calls get the same conditions and the same trailing arguments.
                var sum = service.CreateDynamicReportSum(conditions, "1001", "0000", "0", false, "");
                service.Export("item_no", true, sum, Columns("item_no", "EX01"), conditions, "1001", "0000", "0", false, "", ref filePath, ref error);
                return new[] { filePath, error };
            }
        }
    }
}
