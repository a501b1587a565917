/*
 * Drives the purchase-order controller over HTTP through one shared HttpClient. Each test posts
 * JSON parsed from relaxed text and reads the reply as a JToken. The static constructor seeds
 * branches, suppliers, items, prices, stock targets, sheets and the POGrid column settings once,
 * before the first test, with every code starting with P7. Export tests read the written workbook
 * from the WebApi site folder that FindSite finds by walking up from the test output. The limit
 * tests change t_sys_system rows through SetLimitSettings before they post.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// The purchase-order API (PO/...) of the WebApi host that scripts/test.sh starts on 127.0.0.1:8080.
    /// </summary>
    public class POControllerTests
    {
        /// <summary>
        /// All requests go under PO/ relative to this base address.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
        private static readonly string Site = FindSite();

        static POControllerTests()
        {
            // P703 has the departments P70301 and P70302 (trade type 5). P7L4 is a PI sheet, not a
            // PO; P7L3 has a NULL approve flag; P7A2 is already approved; and P7A3 has a line with
            // quantity 0. The POGrid settings hide real_qty, and auditing is turned on for PO.
            Db.Exec(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('P701', N'甲店', '0'), ('P702', N'乙店', '0'), ('P703', N'丙店', '0'), ('P70301', N'丙店一部', '5'), ('P70302', N'丙店二部', '5');
INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name) VALUES ('P7S1', 'S', N'供应商一'), ('P7S2', 'S', N'供应商二');
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, price, sale_price) VALUES ('P7I1', 'P7X1', N'苹果', 10, 15), ('P7I2', 'P7X2', N'香蕉', 2.5, 4);
INSERT INTO t_pc_branch_price (branch_no, item_no, price) VALUES ('P701', 'P7I2', 2.2);
INSERT INTO t_im_stock_target (branch_no, item_no, max_qty) VALUES ('P70301', 'P7I1', 50);
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty) VALUES ('P70301', 'P7I1', 40);
INSERT INTO t_pm_sheet_master (sheet_no, trans_no, branch_no, supcust_no, order_status, approve_flag, oper_date, sheet_amt) VALUES
('P7L1', 'PO', 'P701', 'P7S1', '0', '0', '2026-03-01 10:00', 100), ('P7L2', 'PO', 'P701', 'P7S2', '1', '1', '2026-03-05 10:00', 50),
('P7L3', 'PO', 'P702', 'P7S1', '0', NULL, '2026-03-09 10:00', 30), ('P7L4', 'PI', 'P701', 'P7S1', '0', '0', '2026-03-02 10:00', 1),
('P7D1', 'PO', 'P701', 'P7S1', '0', '0', '2026-03-01 10:00', 100), ('P7A1', 'PO', 'P701', 'P7S1', '0', '0', NULL, 0),
('P7A2', 'PO', 'P701', 'P7S1', '0', '1', NULL, 0), ('P7A3', 'PO', 'P701', 'P7S1', '0', '0', NULL, 0),
('P7V1', 'PO', 'P70301', 'P7S1', '0', '0', NULL, 0), ('P7V2', 'PO', 'P70301', 'P7S1', '0', '0', NULL, 0);
INSERT INTO t_pm_sheet_detail (sheet_no, item_no, real_qty, send_qty, valid_price, sub_amt) VALUES ('P7D1', 'P7I1', 5, 1, 10, 50), ('P7D1', 'P7I2', 20, 0, 2.5, 50),
('P7A1', 'P7I1', 1, 0, 10, 10), ('P7A3', 'P7I1', 1, 0, 10, 10), ('P7A3', 'P7I2', 0, 0, 2.5, 0), ('P7V1', 'P7I1', 5, 0, 10, 50), ('P7V2', 'P7I1', 8, 4, 10, 80);
INSERT INTO t_pm_sheet_barcode (sheet_no, item_no, color_name, size_name, real_qty) VALUES ('P7D1', 'P7I2', N'红', 'M', 12), ('P7D1', 'P7I2', N'蓝', 'L', 8);
INSERT INTO t_sys_grid_column_setting (flag, operId, field, title, width, hidden, orderIndex) VALUES ('POGrid', '', 'item_no', N'货号', 80, '0', 1),
('POGrid', '', 'item_name', N'品名', 80, '0', 2), ('POGrid', '', 'price', N'进价', 80, '0', 3), ('POGrid', '', 'real_qty', N'数量', 80, '1', 4), ('POGrid', '', 'sale_total', N'售价金额', 80, '0', 5);
INSERT INTO t_sys_audit_base_set (sheet_id, is_open) VALUES ('PO', '1')");
        }

        [Fact]
        public void QueryOrders_gives_a_sorted_page_of_purchase_orders_with_names_and_total()
        {
            // Sorted by sheet_amt descending, the POs are P7L1 (100), P7L2 (50) and P7L3 (30).
            // With one row per page, page 2 is P7L2. total counts all 3 matches, since P7L4 is a
            // PI sheet and is left out.
            var page = Post("QueryOrders", "{rows:1,page:2,sort:'sheet_amt',order:'desc',sheetNos:['P7L1','P7L2','P7L3','P7L4']}");
            var row = page["rows"].Single();
            Assert.Equal("P7L2 True 甲店 供应商二", string.Join(" ", new[] { "sheet_no", "approved", "branch_name", "sup_name" }.Select(k => row[k])));
            Assert.Equal(3, (int)page["total"]);
            // loadAll returns every match despite rows:1. Without a sort, the list comes newest
            // first by oper_date.
            var all = Post("QueryOrders", "{rows:1,page:1,loadAll:true,sheetNos:['P7L1','P7L2','P7L3']}");
            Assert.Equal("P7L3,P7L2,P7L1", SheetNos(all));
            Assert.Equal(3, (int)all["total"]);
        }

        /// <summary>
        /// orderStatus '' matches no sheet. hasAction false leaves out P7L2, the approved sheet
        /// with status 1. toDate keeps its whole day, so P7L2, at 10:00 on that day, is found.
        /// </summary>
        [Theory]
        [InlineData("{orderStatus:'0'}", "P7L1,P7L3")]
        [InlineData("{orderStatus:''}", "")]
        [InlineData("{supplyNo:'P7S1'}", "P7L1,P7L3")]
        [InlineData("{branchNo:'P701'}", "P7L1,P7L2")]
        [InlineData("{fromDate:'2026-03-02',toDate:'2026-03-05'}", "P7L2")]
        [InlineData("{hasAction:false}", "P7L1,P7L3")]
        public void QueryOrders_filters_purchase_orders(string filters, string expected)
        {
            // Each case merges its filters into the same base request. Replace makes an array in
            // the filters replace the base array instead of being merged with it.
            var data = JObject.Parse("{rows:10,page:1,sort:'sheet_no',order:'asc',sheetNos:['P7L1','P7L2','P7L3','P7L4']}");
            data.Merge(JObject.Parse(filters), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            Assert.Equal(expected, SheetNos(Post("QueryOrders", data.ToString())));
        }

        [Fact]
        public void ExportQuery_writes_the_list_to_an_Excel_file_under_ExportFiles()
        {
            // No column settings are seeded for P7List, so the header shows field names, while
            // approved is written as 是. The file has three sheets plus the header, with P7L2 at
            // row 2 in sheet_no order.
            var sheet = ReadExport(Post("ExportQuery", "{gridFlag:'P7List',sort:'sheet_no',order:'asc',sheetNos:['P7L1','P7L2','P7L3']}"));
            Assert.Equal("sheet_no,approved,branch_name,sup_name,oper_date,sheet_amt", Row(sheet, 0));
            Assert.Equal(3, sheet.LastRowNum);
            Assert.StartsWith("P7L2,是,甲店,供应商二,", Row(sheet, 2));
            // A list with no matching sheet gives the no-data message instead of a file.
            var none = Post("ExportQuery", "{gridFlag:'P7List',sheetNos:['P7NONE']}");
            Assert.Equal("没有数据导出！", (string)none["message"]);
        }

        [Fact]
        public void ExportDetail_writes_the_lines_with_the_columns_of_POGrid_by_default()
        {
            // Without a gridFlag the POGrid settings apply. real_qty is hidden, so four columns
            // follow in orderIndex order. For P7I2, sale_total is 20 × 4 = 80.
            var sheet = ReadExport(Post("ExportDetail", "{sheetNo:'P7D1'}"));
            Assert.Equal("货号,品名,进价,售价金额", Row(sheet, 0));
            Assert.Equal("P7I2,香蕉,2.5,80", Row(sheet, 2));
        }

        [Fact]
        public void QuerySupply_gives_the_supplier()
        {
            Assert.Equal("供应商二", (string)Post("QuerySupply", "{supcust_no:'P7S2'}")["data"]["sup_name"]);
        }

        [Theory]
        [InlineData("P7I1", "P7I1")]
        [InlineData("P7X2", "P7I2")]
        [InlineData("P7NO", null)]
        public void ItemConvert_gives_the_item_number_of_an_item_number_or_self_code(string code, string expected)
        {
            // The code may be an item number or an item_subno. An unknown code fails with a
            // message that names it.
            var ret = Post("ItemConvert", "{itemNo:'" + code + "'}");
            Assert.Equal(expected != null, (bool)ret["success"]);
            // itemNo is read on success and message on failure.
            Assert.Equal(expected ?? "商品[P7NO]不存在！", (string)(ret["itemNo"] ?? ret["message"]));
        }

        /// <summary>
        /// The limit in the message, 50.0000, is P70301's max_qty for P7I1. The message ending says
        /// whether saving stops or may go on.
        /// </summary>
        [Theory]
        [InlineData("P703", "1", "0", "0", 8, 4, "，保存失败！")]
        [InlineData("P703", "1", "1", "0", 8, 4, "，是否继续？")]
        [InlineData("P703", "1", "0", "0", 5, 4, null)]
        [InlineData("P70301", "0", "0", "1", 8, 4, "，保存失败！")]
        [InlineData("P70301", "1", "0", "0", 8, 4, null)]
        public void VerifyItemLimit_checks_the_stock_limit_by_the_settings_of_the_branch_kind(string branchNo, string limit, string onlyPrompt, string purLimit, int realQty, int sendQty, string messageEnd)
        {
            // A 4-character branch follows DySheet_in_limit/Dy_only_prompt and the limits of its
            // departments (trade type 5: P703 has two); a longer one Purchase_in_limit/Pur_only_prompt.
            SetLimitSettings(limit, onlyPrompt, purLimit, "0");
            // Pur_only_prompt is always 0 here. limit and onlyPrompt fill the DySheet pair, and
            // purLimit fills Purchase_in_limit.
            var ret = Post("VerifyItemLimit", "{branchNo:'" + branchNo + "',details:[{item_no:'P7I1',real_qty:" + realQty + ",send_qty:" + sendQty + "}]}");
            Assert.Equal(messageEnd == null, (bool)ret["success"]);
            Assert.Equal(messageEnd == null ? null : "商品P7I1库存量将超过设置的商品存量指标(50.0000)" + messageEnd, (string)ret["message"]);
            // A prompt-only result also names field F for the page to focus; otherwise focus is
            // absent.
            Assert.Equal(onlyPrompt == "1" ? "F" : null, (string)ret.SelectToken("focus.field"));
        }

        [Fact]
        public void VerifyItemsLimit_names_the_sheets_over_the_stock_limit()
        {
            // Only Purchase_in_limit is on. Of the department sheets P7V1 and P7V2, the check
            // names only P7V2.
            SetLimitSettings("0", "0", "1", "0");
            var ret = Post("VerifyItemsLimit", "{sheetNoList:['P7V1','P7V2']}");
            Assert.Equal("[P7V2]库存量将超过设置的商品存量指标，不可保存！", (string)ret["message"]);
        }

        [Fact]
        public void QueryOrderSystemSetting_gives_the_purchase_order_settings()
        {
            // Compared as compact JSON text, so key order and value types must match exactly; the
            // single quotes become double quotes first.
            Assert.Equal("{'poValidDay':7,'useMainSupply':false,'promptInPriceLargerCost':false,'promptInPriceLargerInfoIn':false,'autoCalcPrice':false,'purtaxinput':'0','isOpenAuditGrant':true,'repeatItemNo':false,'getItemsFirstBySupply':true}".Replace('\'', '"'),
                Post("QueryOrderSystemSetting", "{}")["data"].ToString(Formatting.None));
        }

        [Fact]
        public void QueryItemsValidPrice_takes_the_branch_price_before_the_item_price()
        {
            var rows = Post("QueryItemsValidPrice", "{branchNo:'P701',itemNos:['P7I1','P7I2']}")["rows"];
            // P701's branch price of 2.2 replaces P7I2's item price of 2.5, while P7I1 keeps 10.
            // The format 0.## drops the trailing zeros of the decimals.
            Assert.Equal("P7I1 苹果 10 15,P7I2 香蕉 2.2 4", string.Join(",", rows.Select(r => string.Format("{0} {1} {2:0.##} {3:0.##}", (string)r["item_no"], (string)r["item_name"], (decimal)r["valid_price"], (decimal)r["sale_price"]))));
        }

        [Fact]
        public void BeforeApproveSheets_names_the_sheets_with_a_line_without_quantity()
        {
            // Of the two sheets, only P7A3 has a line with quantity 0.
            Assert.Equal("P7A3", (string)Post("BeforeApproveSheets", "{sheetNoList:['P7A1','P7A3']}")["message"]);
        }

        [Fact]
        public void ApproveSheets_stops_at_the_first_failure_and_names_the_sheets_approved()
        {
            // P7A1 is approved, then P7A2 fails as already approved and the run stops, so P7A3
            // stays unapproved until the second call. The message puts the failure first, then the
            // sheets approved.
            var ret = Post("ApproveSheets", "{sheetNoList:['P7A1','P7A2','P7A3']}");
            Assert.False((bool)ret["success"]);
            Assert.Equal("单据[P7A2]已审核！单据[P7A1]审核成功。", (string)ret["message"]);
            Assert.Equal("单据[P7NO]不存在！单据[P7A3]审核成功。", (string)Post("ApproveSheets", "{sheetNoList:['P7A3','P7NO']}")["message"]);
            // After both calls all three sheets are approved, P7A2 from its seed.
            Assert.Equal("P7A1,P7A2,P7A3", string.Join(",", Db.Query("SELECT sheet_no FROM t_pm_sheet_master WHERE sheet_no LIKE 'P7A%' AND approve_flag = '1' ORDER BY sheet_no").Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
        }

        [Fact]
        public async Task GetDetailDtoForApprove_gives_the_lines_with_their_colours_and_sizes()
        {
            // Each line carries ItemBarcodes: none for P7I1, and the two colour and size rows for
            // P7I2.
            var lines = JToken.Parse(await Http.GetStringAsync("PO/GetDetailDtoForApprove?sheetNo=P7D1"));
            Assert.Equal("P7I1 苹果 0,P7I2 香蕉 2", string.Join(",", lines.Select(l => l["item_no"] + " " + l["item_name"] + " " + l["ItemBarcodes"].Count())));
        }

        [Theory]
        [InlineData("1001", "<td align=\"right\">50.00</td>", "合计金额：100.00")]
        [InlineData("P7OP", "<td align=\"right\">***</td>", "合计金额：***")]
        public void PosPrint_prints_quantities_and_amounts_only_with_price_rights(string operId, string amountCell, string totalAmt)
        {
            // The parts to find differ only in their amount cells: operator 1001 sees 50.00 and
            // 100.00, and P7OP sees ***.
            string html = (string)Post("PosPrint", "{sheetNo:'P7D1'}", operId)["data"];
            // P7I1's line shows real_qty 5 with its send_qty 1 in brackets. The total quantity of
            // 26 is 5 + 20 + 1, counting send_qty as well.
            foreach (string part in new[] { "【P7I1】苹果", "5.00(赠:1.00)</td>" + amountCell, "花色：红 尺码：M", "合计数量：26.00", totalAmt })
            {
                Assert.Contains(part, html);
            }
        }

        [Fact]
        public void The_scheduled_jobs_run_when_the_host_starts()
        {
            // Log lines written before this test process started, less one second, are ignored, so
            // a log from an earlier host run cannot pass the test.
            DateTime since = Process.GetCurrentProcess().StartTime.AddSeconds(-1);
            // Any request touches the host, so it is running before the polling starts.
            Post("QueryOrderSystemSetting", "{}");
            bool ran = false;
            // Polls up to 40 times, 250 ms apart, about ten seconds in all.
            for (int i = 0; i < 40 && !ran; i++, Thread.Sleep(250))
            {
                // Each log line starts with a 23-character timestamp that DateTime.Parse reads,
                // and the job name marks a run.
                ran = Directory.Exists(Path.Combine(Site, "log")) && Directory.GetFiles(Path.Combine(Site, "log"), "*.log").SelectMany(File.ReadAllLines)
                    .Any(l => l.Contains("Execute VipMarketingGroupJob") && DateTime.Parse(l.Substring(0, 23)) >= since);
            }
            Assert.True(ran);
        }

        private static JToken Post(string action, string json, string operId = "1001")
        {
            // Re-serialising turns the relaxed JSON, with unquoted keys and single quotes, into
            // strict JSON for the body.
            var request = new HttpRequestMessage(HttpMethod.Post, "PO/" + action) { Content = new StringContent(JObject.Parse(json).ToString(), Encoding.UTF8, "application/json") };
            // Every request names an operator and branch 0000 in its headers.
            request.Headers.Add("operId", operId);
            request.Headers.Add("branchNo", "0000");
            // Waits synchronously for the reply. The status code is not checked, only the body
            // parsed as JSON.
            return JToken.Parse(Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        private static void SetLimitSettings(string dyLimit, string dyPrompt, string purLimit, string purPrompt)
        {
            // One UPDATE sets all four rows, and the CASE falls through to @pp for
            // Pur_only_prompt. Rows missing from t_sys_system are not created.
            Db.Exec(@"UPDATE t_sys_system SET sys_var_value = CASE sys_var_id WHEN 'DySheet_in_limit' THEN @dl WHEN 'Dy_only_prompt' THEN @dp WHEN 'Purchase_in_limit' THEN @pl ELSE @pp END
WHERE sys_var_id IN ('DySheet_in_limit', 'Dy_only_prompt', 'Purchase_in_limit', 'Pur_only_prompt')",
                new System.Data.SqlClient.SqlParameter("@dl", dyLimit), new System.Data.SqlClient.SqlParameter("@dp", dyPrompt),
                new System.Data.SqlClient.SqlParameter("@pl", purLimit), new System.Data.SqlClient.SqlParameter("@pp", purPrompt));
        }

        private static string SheetNos(JToken grid)
        {
            // An empty rows array gives an empty string, which the theory's no-match case expects.
            return string.Join(",", grid["rows"].Select(r => (string)r["sheet_no"]));
        }

        private static ISheet ReadExport(JToken ret)
        {
            // Shows the service's message when the export fails.
            Assert.True((bool)ret["success"], (string)ret["message"]);
            using (var file = File.OpenRead(Path.Combine(Site, (string)ret["filePath"])))
            {
                // Exports are read only as .xls here, through HSSFWorkbook.
                return new HSSFWorkbook(file).GetSheetAt(0);
            }
        }

        private static string Row(ISheet sheet, int index)
        {
            // A numeric cell becomes its double's ToString, such as 80 or 2.5; any other cell is
            // read as a string.
            return string.Join(",", sheet.GetRow(index).Cells.Select(c => c.CellType == CellType.Numeric ? c.NumericCellValue.ToString() : c.StringCellValue));
        }

        private static string FindSite()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test output toward the root until it finds a folder that holds the
            // WebApi project.
            while (!Directory.Exists(Path.Combine(dir.FullName, "003_EVMETORESHOP5WebApiPur")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "003_EVMETORESHOP5WebApiPur");
        }
    }
}
