/*
 * Checks the four old-ledger report services (member sales, pay flow, stock flow and item sales)
 * and their lookup helpers against rows seeded once in the catalog eshop5_old. Before a query,
 * Ledger writes the prodid_* connection settings into t_sys_system of the main catalog, encrypted
 * with the key that service expects; NoLedger deletes those settings. Q and Sum call Query and
 * CreateReportSum with conditions that C builds from alternating key and value strings. All other
 * arguments are fixed, so a test steers a query only through its conditions. Every expected list
 * reads newest first, the order the services return.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.SQS;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// The old-ledger (SQS) queries against catalog eshop5_old. Every service reads the same
    /// prodid_* settings but decrypts them with its own key, so these tests run one at a time.
    /// </summary>
    [Collection("prodid settings")]
    public class OldLedgerQueryTests
    {
        /// <summary>
        /// One key per service, in this order: member sale, pay flow, stock flow, item sale. The
        /// branch lookup theory picks a key by its index in this order.
        /// </summary>
        const string Vip = "CHANGEME", Pay = "CHANGEME", Imf = "DES_KEY_PLACEHOLDER", Item = "<DES_KEY>";

        /// <summary>
        /// Runs once, before the first test of the class. Every code starts with Q5, so prefix
        /// conditions select only these rows.
        /// </summary>
        static OldLedgerQueryTests()
        {
            // Q50101 is a department (trade type 5) named with Q501 as its prefix. Class Q5C1 and
            // brand Q5B1 are the parents of Q5C101, Q5C102 and Q5B10. F3 has no card and a NULL
            // sale_money, and P1's second pay line has NULL amounts, so the sums must skip those
            // values.
            Old(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, branch_man, branch_tel)
VALUES ('Q501', N'旧一店', '0', N'张三', '111'), ('Q50101', N'旧一店一部', '5', NULL, NULL), ('Q502', N'旧二店', '0', N'李四', '222')
INSERT INTO t_sys_operator (oper_id, oper_name) VALUES ('Q51', N'甲'), ('Q511', N'乙'), ('Q52', N'丙')
INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_memo, rate) VALUES ('Q5A', N'现金', '', 1), ('Q5AB', N'银行卡', '', 0.5), ('Q5B', N'券', '', 0)
INSERT INTO t_bd_item_cls (item_clsno, item_clsname, cls_parent) VALUES ('Q5C1', N'食品', ''), ('Q5C101', N'饼干', 'Q5C1'), ('Q5C102', N'糖果', 'Q5C1'), ('Q5C2', N'日用', '')
INSERT INTO t_bd_item_brand (item_brand, item_brandname, brand_parent) VALUES ('Q5B1', N'甲牌', ''), ('Q5B10', N'甲牌十', 'Q5B1'), ('Q5B2', N'乙牌', '')
INSERT INTO t_rm_saleflow (branch_no, branch_name, flow_no, oper_date, item_no, item_clsno, item_brand, sale_qnty, sale_money, source_money, discount_money, oper_id, card_no, card_id, vip_name, mobile)
VALUES ('Q501', N'旧一店', 'F1', '2021-03-05 10:00', 'Q5I1', 'Q5C101', 'Q5B1', 2, 10.5, 12, 1.5, 'Q51', 'Q5K1', 'Q5V1', N'王五', '139'),
('Q50101', N'旧一店一部', 'F2', '2021-03-06 09:00', 'Q5I2', 'Q5C102', 'Q5B10', 1, 4.5, 5, 0.5, 'Q511', 'Q5K2', 'Q5V2', N'赵六', NULL),
('Q501', N'旧一店', 'F3', '2021-03-06 11:00', 'Q5I1', 'Q5C101', 'Q5B1', 3, NULL, 3, NULL, 'Q52', NULL, NULL, NULL, NULL),
('Q502', N'旧二店', 'F4', '2021-03-07 08:00', 'Q5I3', 'Q5C2', 'Q5B2', 1, 7, 7, 0, 'Q52', 'Q5K1', 'Q5V1', N'王五', '139')
INSERT INTO t_rm_payflow (branch_no, flow_no, oper_date, sale_amount, pay_way, pay_amount, vip_no, card_id, oper_id)
VALUES ('Q501', 'P1', '2021-03-05 10:00', 15, 'Q5A', 10.5, 'Q5M1', 'Q5V1', 'Q51'), ('Q501', 'P1', '2021-03-05 10:00', NULL, 'Q5AB', NULL, 'Q5M1', 'Q5V1', 'Q51'),
('Q501', 'P2', '2021-03-06 10:00', 8, 'Q5AB', 4.5, NULL, NULL, 'Q52'), ('Q501', 'P3', '2021-03-06 12:00', 3, 'Q5B', 3, NULL, NULL, 'Q52'),
('Q502', 'P4', '2021-03-06 10:00', 9, 'Q5A', 9, NULL, NULL, 'Q52')
INSERT INTO t_im_flow (branch_no, item_no, trans_name, oper_date, in_qty, in_amt, out_qty, out_amt, sheet_no)
VALUES ('Q501', 'Q5I1', N'采购入库', '2021-03-05 10:00', 10, 100, NULL, NULL, 'PI1'), ('Q501', 'Q5I1', N'采购退货', '2021-03-06 10:00', NULL, NULL, 2, 20, 'RO1'),
('Q501', 'Q5I2', N'采购入库', '2021-03-07 10:00', 5, 50, NULL, NULL, 'PI2'), ('Q502', 'Q5I1', N'采购入库', '2021-03-07 10:00', 1, 10, NULL, NULL, 'PI3')");
        }

        [Fact]
        public void VipSale_lists_member_sales_newest_first_and_sums_them()
        {
            // The settings must be written with this service's key before it queries.
            Ledger(Vip);
            // branch_no matches by prefix, so Q501 also takes its department Q50101. F1 and F2 are
            // the member sales there; F3 has no card and drops out.
            var c = new[] { "beginDate", "2021-03-01", "endDate", "2021-03-31", "branch_no", "Q501" };
            var svc = new RptVipSaleQueryAppService();
            var rows = Q(svc, c);
            // F2's oper_date is later than F1's, and rn numbers the rows from 1 in that order.
            Assert.Equal(new[] { "F2", "F1" }, rows.Select(r => r.flow_no));
            Assert.Equal(new long?[] { 1, 2 }, rows.Select(r => r.rn));
            Assert.Equal("139", rows[1].mobile);
            var sum = Sum(svc, c);
            Assert.Equal(2, sum.total);
            // The sums cover F1 and F2: sale_money 10.5 + 4.5 = 15 and sale_qnty 2 + 1 = 3.
            Assert.Equal(15m, sum.row.sale_money);
            Assert.Equal(3m, sum.row.sale_qnty);
        }

        [Fact]
        public void PayFlow_lists_payments_by_pay_way_prefix_and_sums_them()
        {
            Ledger(Pay);
            // pay_way Q5A matches both Q5A and Q5AB, and oper_id Q5 matches every operator. That
            // leaves P1's two lines and P2 at Q501; P3 pays with Q5B and drops out.
            var c = new[] { "branch_no", "Q501", "pay_way", "Q5A", "oper_id", "Q5" };
            var svc = new RptPayFlowQueryAppService();
            var rows = Q(svc, c);
            Assert.Equal(new[] { "P2", "P1", "P1" }, rows.Select(r => r.flow_no));
            // Sum gets other conditions. vip_no Q5M and card_id Q5V1 select only P1's two lines,
            // and the NULL amounts on the second line leave the sums at 10.5 and 15.
            var sum = Sum(svc, "vip_no", "Q5M", "card_id", "Q5V1");
            Assert.Equal(2, sum.total);
            Assert.Equal(10.5m, sum.row.pay_amount);
            Assert.Equal(15m, sum.row.sale_amount);
        }

        [Fact]
        public void ImFlow_lists_stock_moves_of_an_item_and_sums_in_and_out()
        {
            Ledger(Imf);
            // At Q501, item Q5I1 has the receipt PI1 and the later return RO1. Q502's PI3 fails
            // the branch prefix.
            var c = new[] { "branch_no", "Q501", "Item_no", "Q5I1" };
            var svc = new RptImflowQueryAppService();
            var rows = Q(svc, c);
            Assert.Equal(new[] { "RO1", "PI1" }, rows.Select(r => r.sheet_no));
            var sum = Sum(svc, c);
            Assert.Equal(2, sum.total);
            // in_qty 10 comes from PI1 and out_amt 20 from RO1. The other side of each line is
            // NULL and adds nothing.
            Assert.Equal(10m, sum.row.in_qty);
            Assert.Equal(20m, sum.row.out_amt);
            // trans_name is also a prefix match: 采购入 finds both receipts at Q501, with PI2 newer
            // than PI1, and skips the return.
            Assert.Equal(new[] { "PI2", "PI1" }, Q(svc, "branch_no", "Q501", "trans_name", "采购入").Select(r => r.sheet_no));
        }

        [Fact]
        public void ItemSale_lists_item_sales_and_sums_them()
        {
            Ledger(Item);
            // Q50 covers Q501, Q50101 and Q502, but the end date comes before F4's day. F3, late
            // on the end day, is kept.
            var c = new[] { "beginDate", "2021-03-01", "endDate", "2021-03-06", "branch_no", "Q50" };
            var svc = new RptItemSaleQueryAppService();
            var rows = Q(svc, c);
            Assert.Equal(new[] { "F3", "F2", "F1" }, rows.Select(r => r.flow_no));
            var sum = Sum(svc, c);
            // The sums cover F1, F2 and F3: quantity 2 + 1 + 3 = 6, money 10.5 + 4.5 = 15 with
            // F3's NULL skipped, source 12 + 5 + 3 = 20, and discount 1.5 + 0.5 = 2.
            Assert.Equal(3, sum.total);
            Assert.Equal(6m, sum.row.sale_qnty);
            Assert.Equal(15m, sum.row.sale_money);
            Assert.Equal(20m, sum.row.source_money);
            Assert.Equal(2m, sum.row.discount_money);
        }

        /// <summary>
        /// Each key is matched as a prefix over all branches. Card Q5K1 belongs to F1 and F4,
        /// operator Q51 also takes Q511 on F2, and class Q5C1 reaches its subclasses on F1, F2 and
        /// F3.
        /// </summary>
        [Theory]
        [InlineData("Item_no", "Q5I1", "F3,F1")]
        [InlineData("card_no", "Q5K1", "F4,F1")]
        [InlineData("card_id", "Q5V2", "F2")]
        [InlineData("oper_id", "Q51", "F2,F1")]
        [InlineData("item_clsno", "Q5C1", "F3,F2,F1")]
        public void ItemSale_filters_by_prefix(string key, string value, string flows)
        {
            Ledger(Item);
            var rows = Q(new RptItemSaleQueryAppService(), key, value);
            Assert.Equal(flows, string.Join(",", rows.Select(r => r.flow_no)));
        }

        [Theory]
        [InlineData("0", "F3,F2,F1")]
        [InlineData("1", "F3,F1")]
        public void ItemSale_brand_is_exact_only_with_six_digit_brands(string sixBit, string flows)
        {
            Ledger(Item);
            // This setting lives in the main catalog and changes how the brand condition matches.
            // With 0, Q5B1 is a prefix and also takes Q5B10 on F2; with 1, the brand must be
            // equal, leaving F1 and F3.
            Db.Exec("UPDATE t_sys_system SET sys_var_value = @v WHERE sys_var_id = 'brand_one_level_6bit'", new SqlParameter("@v", sixBit));
            try
            {
                var rows = Q(new RptItemSaleQueryAppService(), "item_brand", "Q5B1");
                Assert.Equal(flows, string.Join(",", rows.Select(r => r.flow_no)));
            }
            finally
            {
                // Reset in finally so that a failing assert never leaves exact brand matching on
                // for later tests.
                Db.Exec("UPDATE t_sys_system SET sys_var_value = '0' WHERE sys_var_id = 'brand_one_level_6bit'");
            }
        }

        [Fact]
        public void Begin_date_keeps_its_first_instant_and_end_date_of_today_stops_at_the_snapshot_and_a_past_one_keeps_its_whole_day()
        {
            // Times are set relative to the start of yesterday y. D is at y's first instant, A two
            // seconds before its end, B half a second before its end, C two seconds before the end
            // of today, and X one second before y starts.
            DateTime y = DateTime.Today.AddDays(-1);
            Old("INSERT INTO t_rm_payflow (branch_no, flow_no, oper_date, pay_amount) VALUES ('Q509', 'D', @d, 1), ('Q509', 'A', @a, 1), ('Q509', 'B', @b, 1), ('Q509', 'C', @c, 1), ('Q509', 'X', @x, 1)",
                new SqlParameter("@d", y), new SqlParameter("@a", y.AddSeconds(86398)), new SqlParameter("@b", y.AddSeconds(86399.5)), new SqlParameter("@c", DateTime.Today.AddSeconds(86398)),
                new SqlParameter("@x", y.AddSeconds(-1)));
            Ledger(Pay);
            var svc = new RptPayFlowQueryAppService();
            string from = y.ToString("yyyy-MM-dd"), today = DateTime.Today.ToString("yyyy-MM-dd");
            Func<string, string> flows = end => string.Join(",", Q(svc, "branch_no", "Q509", "beginDate", from, "endDate", end).Select(r => r.flow_no));
            // A past end date keeps its whole day, including B's last half second. The begin date
            // keeps D at its first instant and drops X.
            Assert.Equal("B,A,D", flows(from));
            // With today as the end date, C, two seconds before tonight's midnight, is listed as
            // well.
            Assert.Equal("C,B,A,D", flows(today));
            // The sum over the same range counts 3 rows, one fewer than the list.
            Assert.Equal(3, Sum(svc, "branch_no", "Q509", "beginDate", from, "endDate", today).total);
        }

        [Fact]
        public void Queries_without_ledger_settings_ask_for_the_configuration()
        {
            // With no prodid_* rows, every service throws a plain Exception asking for the
            // old-ledger configuration instead of running a query.
            NoLedger();
            var queries = new Action[] { () => Q(new RptVipSaleQueryAppService()), () => Q(new RptPayFlowQueryAppService()), () => Q(new RptImflowQueryAppService()), () => Q(new RptItemSaleQueryAppService()) };
            foreach (var query in queries)
            {
                Assert.Equal("请在旧账薄--旧账薄配置 中完成配置再做查询", Assert.Throws<Exception>(query).Message);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void Branch_lookups_match_prefixes_and_reach_the_ledger_on_the_default_port_too(int service)
        {
            Func<Dictionary<string, JToken>, List<BranchDTO>> branches;
            Func<string, List<BranchDTO>> byId;
            // The service number selects both the service class below and its key.
            string key = new[] { Vip, Pay, Imf, Item }[service];
            Ledger(key);
            switch (service)
            {
                case 0: var v = new RptVipSaleQueryAppService(); branches = v.QueryBranches; byId = v.QueryBranchById; break;
                case 1: var p = new RptPayFlowQueryAppService(); branches = p.QueryBranches; byId = p.QueryBranchById; break;
                case 2: var m = new RptImflowQueryAppService(); branches = m.QueryBranches; byId = m.QueryBranchById; break;
                default: var i = new RptItemSaleQueryAppService(); branches = i.QueryBranches; byId = i.QueryBranchById; break;
            }
            // The query text is trimmed and matched as a prefix, so ' Q501 ' returns the store and
            // its department. The ids are sorted because the order is not under test.
            Assert.Equal(new[] { "Q501", "Q50101" }, branches(C("query", " Q501 ")).Select(b => b.id).OrderBy(x => x));
            // Empty conditions list every branch.
            Assert.Contains(branches(C()), b => b.id == "Q502");
            var q502 = byId("Q502").Single();
            Assert.Equal(new[] { "旧二店", "李四", "222" }, new[] { q502.name, q502.man, q502.tel });
            // Port 1433 is left out of the data source, so the port can come with the host.
            Ledger(key, "127.0.0.1,14330", "1433");
            Assert.Equal("Q502", byId("Q502").Single().id);
        }

        [Fact]
        public void Operator_and_pay_way_lookups_match_prefixes_and_give_null_for_a_blank_id()
        {
            Ledger(Pay);
            var pay = new RptPayFlowQueryAppService();
            // An id is matched as a prefix here too, so Q51 finds both Q51 and Q511.
            Assert.Equal(new[] { "Q51", "Q511" }, pay.QueryOperById("Q51").Select(o => o.id).OrderBy(x => x));
            // A blank id gives null rather than an empty list.
            Assert.Null(pay.QueryOperById(" "));
            Assert.Equal("丙", pay.QueryOpers("Q52").Single().name);
            // Q5A matches Q5A and Q5AB, whose rates come back as decimals 1 and 0.5.
            Assert.Equal(new decimal?[] { 1m, 0.5m }, pay.QueryPayWayById("Q5A").OrderBy(w => w.pay_way).Select(w => w.rate));
            Assert.Null(pay.QueryPayWayById(""));
            // A null query matches all three seeded pay ways.
            Assert.Equal(3, pay.QueryPayWay(null).Count);
            Assert.Equal("券", pay.QueryPayWay("Q5B").Single().pay_name);
            // The item-sale service needs its own key before its lookups work.
            Ledger(Item);
            var item = new RptItemSaleQueryAppService();
            Assert.Equal(3, item.QueryOpers("").Count);
            Assert.Equal("乙", item.QueryOperById("Q511").Single().name);
        }

        [Fact]
        public void Class_and_brand_lookups_match_prefixes_and_parents()
        {
            Ledger(Item);
            var svc = new RptItemSaleQueryAppService();
            // QueryClsnoById matches by prefix. QueryItemClsParents returns the two subclasses,
            // each carrying pid Q5C1.
            Assert.Equal(new[] { "Q5C1", "Q5C101", "Q5C102" }, svc.QueryClsnoById("Q5C1").Select(c => c.id).OrderBy(x => x));
            Assert.Null(svc.QueryClsnoById(" "));
            Assert.Equal(new[] { "Q5C1", "Q5C1" }, svc.QueryItemClsParents("Q5C1").Select(c => c.pid));
            // The query text and clsNo both narrow the result, and Q5C10 leaves only the two
            // subclasses.
            Assert.Equal(new[] { "Q5C101", "Q5C102" }, svc.QueryClsno(C("query", "Q5C", "clsNo", "Q5C10")).Select(c => c.id).OrderBy(x => x));
            Assert.Equal(new[] { "Q5B1", "Q5B10" }, svc.QueryBrandById("Q5B1").Select(b => b.id).OrderBy(x => x));
            Assert.Equal("乙牌", svc.QueryBrand(C("query", "Q5B2")).Single().name);
            // An empty brand query lists all three brands.
            Assert.Equal(3, svc.QueryBrand(C()).Count);
        }

        /// <summary>
        /// Fixes every argument except the conditions, so a test controls the query only through
        /// kv.
        /// </summary>
        static List<T> Q<T>(BaseReportAppService<T> svc, params string[] kv) where T : BaseReportDTO, new()
        {
            return svc.Query(null, null, null, true, C(kv), "1001", "0000", "0", false, "", null);
        }

        static ReportSumDTO<T> Sum<T>(BaseReportAppService<T> svc, params string[] kv) where T : BaseReportDTO, new()
        {
            return svc.CreateReportSum(C(kv), "1001", "0000", "0", false, "");
        }

        /// <summary>
        /// Reads kv as key, value, key, value. An odd count throws IndexOutOfRangeException on the
        /// last key, and a repeated key keeps its last value.
        /// </summary>
        static Dictionary<string, JToken> C(params string[] kv)
        {
            var c = new Dictionary<string, JToken>();
            for (int i = 0; i < kv.Length; i += 2)
            {
                c[kv[i]] = kv[i + 1];
            }
            return c;
        }

        /// <summary>
        /// Points the prodid_* settings at eshop5_old on this machine, encrypted with key as
        /// SIString.DESDecrypt reads them (DES-CBC, key and IV the first 8 bytes of the key).
        /// </summary>
        static void Ledger(string key, string ip = "127.0.0.1", string port = "14330")
        {
            // Deleting first means each setting ends up with exactly one row, whatever key wrote
            // it before.
            NoLedger();
            // prodid_svname is stored as plain text; ip, port, name and password are encrypted
            // with the key.
            Db.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('prodid_ip', @ip), ('prodid_port', @port), ('prodid_svname', 'eshop5_old'), ('prodid_name', @name), ('prodid_pwd', @pwd)",
                new SqlParameter("@ip", Enc(ip, key)), new SqlParameter("@port", Enc(port, key)), new SqlParameter("@name", Enc("sqs", key)), new SqlParameter("@pwd", Enc("sqs", key)));
        }

        static void NoLedger()
        {
            Db.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('prodid_ip', 'prodid_port', 'prodid_svname', 'prodid_name', 'prodid_pwd')");
        }

        static string Enc(string text, string key)
        {
            // The key's UTF-8 bytes are cut or zero-padded to the 8 bytes DES takes; for example,
            // a 10-byte key keeps its first 8.
            byte[] k = Encoding.UTF8.GetBytes(key);
            Array.Resize(ref k, 8);
            byte[] plain = Encoding.UTF8.GetBytes(text);
            using (DES des = DES.Create())
            using (ICryptoTransform enc = des.CreateEncryptor(k, k))
            {
                // DES.Create uses PKCS7 padding by default, and the cipher text is Base64-encoded
                // so it can be stored as text.
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        static void Old(string sql, params SqlParameter[] parameters)
        {
            // Uses the same server and login as Db, with only the catalog switched to eshop5_old.
            var b = new SqlConnectionStringBuilder(Db.ConnectionString) { InitialCatalog = "eshop5_old" };
            using (var conn = new SqlConnection(b.ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
