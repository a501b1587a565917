/*
 * Runs the point-of-sale HTTP API end to end: a static constructor seeds branches, member cards,
 * card types, payment ways, recharge rules, items, codes and operators, all keyed with a P8
 * prefix, and each test then posts to the host and checks what comes back. Every request goes
 * through Call, which posts an optional JSON body and fails the test on a non-success status.
 * Call<T> parses the answer as JSON, and Table goes one step further, unpacking a JSON string of
 * base64 into a binary-serialized DataTable. Col and Card read columns and card rows out of those
 * tables. Several tests move card balances or points and read them back, so the steps inside a
 * test must run in the order written.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// The POS API (002) over HTTP, against the host scripts/test.sh starts on 127.0.0.1:8081.
    /// </summary>
    public class PosApiTests
    {
        /// <summary>
        /// One shared client for every test; the relative URLs in the tests are resolved against
        /// this base address.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8081/") };

        /// <summary>
        /// Runs once, before the first test of the class. The rows it inserts are the ones the
        /// later assertions expect the API to return, so a value changed here changes the expected
        /// numbers below.
        /// </summary>
        static PosApiTests()
        {
            Db.Exec(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, IsClose) VALUES ('P801', N'八一店', 'P8A1', '0'),
('P80101', N'八一店一部', 'P8A1', '0'), ('P80102', N'八一店二部', 'P8A1', '1'), ('P802', N'八二店', 'P8B', '0')
INSERT INTO t_rm_vip_type (type_id, type_name, saving_flag, branch_clsno, discount) VALUES ('P8S', N'储值卡', '1', 'ALL', 0.9), ('P8M', N'区域卡', '0', 'P8A', 0.95)
INSERT INTO t_rm_vip_type_discount (type_id, acc_num, discount) VALUES ('P8S', 100, 0.85), ('P8S', 500, 0.8)
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, vip_type, card_status, pre_flag, vip_end_date, residual_amt, acc_num, total_acc_num, com_flag) VALUES
('P8C01', 'P8N01', N'张三', 'P8S', '0', NULL, NULL, 0, 120, 600, '1'), ('P8C02', 'P8N02', N'李四', 'P8S', '2', NULL, NULL, 0, 0, 0, '1'),
('P8C03', 'P8N03', N'王五', 'P8S', '0', NULL, '2000-01-01', 0, 0, 0, '1'), ('P8C04', 'P8N04', N'赵六', 'P8M', '0', NULL, NULL, 0, 0, 0, '1'),
('P8P01', 'P8NP1', NULL, 'P8S', '0', '1', NULL, 0, 0, 0, '1'), ('P8C05', 'P8N05', NULL, 'P8S', '0', NULL, NULL, 0, 0, 0, '0'),
('P8C10', 'P8N10', NULL, 'P8S', '0', NULL, NULL, 100, 0, 0, '1'), ('P8C11', 'P8N11', NULL, 'P8S', '0', NULL, NULL, 0, 0, 0, '1'),
('P8C20', 'P8N20', NULL, 'P8S', '0', NULL, NULL, 0, 0, 0, '1'), ('P8C21', 'P8N21', NULL, 'P8S', '0', NULL, NULL, 0, 0, 0, '1')
INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, acc_flag) VALUES ('P8R', N'现金', '0', '1'), ('P8V', N'储值', '1', '1'), ('P8Q', N'券', '0', '0')
INSERT INTO t_rm_vip_recharge_rule (rule_no, branch_no, vip_type, end_date, min_amt, send_amt, send_acc, acc_type, send_cnt) VALUES
('P8R1', 'P803', NULL, NULL, 100, 10, 5, '0', 1), ('P8R2', 'P803', NULL, NULL, 500, 80, 2, '1', 3),
('P8R3', 'P803', 'P8M', NULL, 200, 30, 0, '0', 0), ('P8R4', 'P803', NULL, '2000-01-01', 300, 99, 0, '0', 0)
INSERT INTO t_bd_item_info (item_no, item_name, sale_price) VALUES ('P8K0001', N'甲', 10), ('P8K0003', N'乙', 10), ('99980', N'称重', 10), ('P8I900', N'丙', 20)
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('P8K', N'饮料')
INSERT INTO t_bd_base_code (type_no, code_id, code_name, parent_id) VALUES ('PP', 'P8B1', N'品牌', NULL), ('CZ', 'P8M1', N'棉', NULL),
('LL', 'P8L1', N'里料', NULL), ('YSZ', 'P8YG', N'颜色组', NULL), ('YS', 'P8Y1', N'红', 'P8YG'), ('YS', 'P8Y2', N'蓝', 'P8YX'),
('CMZ', 'P8SG', N'尺码组', NULL), ('CM', 'P8S1', N'XL', 'P8SG')
INSERT INTO t_bd_season_code (season_id, season_name) VALUES ('P8S1', N'春')
INSERT INTO t_bd_counter (counter_no, counter_name, counter_type, status) VALUES ('P8G1', N'一柜', 'P8T', '0'), ('P8G2', N'二柜', 'P8T', '1')
INSERT INTO t_rm_vip_type_item (type_id, item_no, vip_price) VALUES ('P8S', 'P8I900', 18)
INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name, sale_way) VALUES ('P8SUP', 'S', N'供应商', '3')
INSERT INTO t_sys_role (role_id, role_name, area_flag) VALUES ('P8R1', N'区域', '1'), ('P8R2', N'总部', '0')
INSERT INTO t_sys_role_grant (role_id, func_id) VALUES ('P8R1', 'F1'), ('P8R1', 'F2')
INSERT INTO t_sys_operator (oper_id, branch_no, oper_name, role_id) VALUES ('P8O1', 'P801', N'收银员', 'P8R1'), ('P8O2', '0000', N'总部员', 'P8R2')");
        }

        /// <summary>
        /// Posts to url and returns the raw response text. A null body posts with no content at
        /// all, which the bodyless payment test relies on.
        /// </summary>
        private static string Call(string url, object body = null)
        {
            var content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // Blocks on the task, so each call finishes before the next step of a test starts.
            var rsp = Http.PostAsync(url, content).Result;
            string text = rsp.Content.ReadAsStringAsync().Result;
            // The text is read before the assertion so that a failing status shows the server's
            // answer in the test message.
            Assert.True(rsp.IsSuccessStatusCode, url + ": " + text);
            return text;
        }

        /// <summary>
        /// GET variant that returns the raw text. GetStringAsync throws on a non-success status, so
        /// no separate status check is needed here.
        /// </summary>
        private static string Get(string url)
        {
            return Http.GetStringAsync(url).Result;
        }

        /// <summary>
        /// Deserializes the JSON answer. With T as string, the result is the base64 text that Table
        /// decodes.
        /// </summary>
        private static T Call<T>(string url, object body = null)
        {
            return JsonConvert.DeserializeObject<T>(Call(url, body));
        }

        /// <summary>
        /// Decodes a DataTable answer as POSControllerBase.ConvertTODTOrDS does.
        /// </summary>
        private static DataTable Table(string url)
        {
            // The binder restricts deserialization to framework assemblies, so any other type in
            // the payload makes the test fail instead of being loaded.
            var formatter = new BinaryFormatter { Binder = new FrameworkOnlyBinder() };
            using (var stream = new MemoryStream(Convert.FromBase64String(Call<string>(url))))
            {
                return (DataTable)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Maps each serialized type name to a type, allowing only the four framework assemblies
        /// listed below.
        /// </summary>
        private sealed class FrameworkOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Compares only the short assembly name, so version, culture and key token in the
                // full name are ignored.
                if (!new[] { "mscorlib", "System", "System.Data", "System.Xml" }.Contains(new AssemblyName(assemblyName).Name))
                {
                    throw new SerializationException(typeName);
                }
                // The second argument makes GetType throw rather than return null when the type
                // cannot be found.
                return Type.GetType(typeName + ", " + assemblyName, true);
            }
        }

        /// <summary>
        /// Returns one column of every row as strings, in row order. Convert.ToString turns a
        /// DBNull cell into an empty string.
        /// </summary>
        private static string[] Col(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }

        /// <summary>
        /// First row of the card lookup. Rows[0] throws if the card is not found, so a missing card
        /// fails the test here.
        /// </summary>
        private static DataRow Card(string cardId)
        {
            return Table("Tools/GetVipInfoByCardID?cardId=" + cardId).Rows[0];
        }

        [Fact]
        public void Connectivity_and_system_values()
        {
            Assert.Equal("true", Get("POS/TestConnection"));
            Assert.True(Call<bool>("POS/TestConnection"));
            // A known system id returns its stored value; the unknown p8_none falls back to the
            // strSystemValue argument, x.
            Assert.Equal("yyyy-MM-dd", Call<string>("POS/GetDBSystemValue?systemId=date_format&strSystemValue=x"));
            Assert.Equal("x", Call<string>("POS/GetDBSystemValue?systemId=p8_none&strSystemValue=x"));
            // Called twice: once to check the catalog name is present, once to check no password
            // appears in the answer.
            Assert.Contains("Initial Catalog=eshop5", Call<string>("POS/GetConnection"));
            Assert.DoesNotContain("Password", Call<string>("POS/GetConnection"));
            Assert.Contains("date_format", Col(Table("Tools/GetSystemData"), "sys_var_id"));
        }

        [Theory]
        [InlineData("0", 0.9)]
        [InlineData("1", 0.85)]
        [InlineData("2", 0.8)]
        public void Card_lookup_gives_the_discount_of_the_type_or_of_the_points_level(string dctType, decimal discount)
        {
            // Card P8C01 has type P8S (discount 0.9), current points 120 and total points 600.
            // Type 0 gives the type discount 0.9. Type 1 matches the 100-point level on current
            // points, giving 0.85. Type 2 matches the 500-point level on total points, giving 0.8.
            var card = Table("POSVip/GetSingleVipCard?cardId=P8C01&isManageByArea=false&vipFlag=1&branchNo=P801&vipAccDctType=" + dctType);
            Assert.Equal("GetSingleVipCard", card.TableName);
            Assert.Equal(discount, card.Rows.Cast<DataRow>().Single()["discount"]);
            // Passes the same card figures directly: nowAccNum is the current points and accNum
            // the total points.
            Assert.Equal(discount, Table("Tools/GetVipTypeDiscountByCardNo?cardType=P8S&nowAccNum=120&accNum=600&vipAccDctType=" + dctType).Rows[0]["discount"]);
        }

        [Theory]
        [InlineData("P8C02", 1)]
        [InlineData("P8C03", 1)]
        [InlineData("P8P01", 0)]
        public void Only_the_all_lookups_find_stopped_and_expired_cards_and_none_finds_premade_ones(string cardId, int allRows)
        {
            // P8C02 has status 2, P8C03 ended in 2000, and P8P01 has pre_flag 1.
            // GetSingleAllVipCard finds the first two, while GetSingleVipCard finds none of the
            // three.
            const string args = "&isManageByArea=false&vipFlag=0&vipAccDctType=0";
            Assert.Equal(allRows, Table("POSVip/GetSingleAllVipCard?branch_no=P801&cardId=" + cardId + args).Rows.Count);
            Assert.Equal(0, Table("POSVip/GetSingleVipCard?branchNo=P801&cardId=" + cardId + args).Rows.Count);
        }

        [Fact]
        public void Card_lookup_keeps_to_stored_value_cards_and_to_the_area_of_the_card_type()
        {
            // cardNo=true looks up by card number, so P8N04 finds card P8C04. That card's type,
            // P8M, is not stored value and is limited to branch class P8A.
            const string card = "POSVip/GetSingleAllVipCardOther?cardId=P8N04&cardNo=true&vipAccDctType=0";
            // P801 is in class P8A1, which begins with P8A, so area management lets the card
            // through. P802, in class P8B, gets nothing.
            Assert.Equal(new[] { "P8C04" }, Col(Table(card + "&isManageByArea=true&vipFlag=0&branch_no=P801"), "card_id"));
            Assert.Empty(Table(card + "&isManageByArea=true&vipFlag=0&branch_no=P802").Rows);
            // With vipFlag=1, only stored value types pass, so P8M is refused even without area
            // management.
            Assert.Empty(Table(card + "&isManageByArea=false&vipFlag=1&branch_no=P802").Rows);
            Assert.Single(Table("POSVip/GetSingleVipCardOther?cardId=P8N04&cardNo=true&vipAccDctType=0&isManageByArea=false&branchNo=P802").Rows);
            // cardNo=false treats P8N04 as a card id; no card has that id, so the table is empty.
            Assert.Empty(Table("POSVip/GetSingleVipCardOther?cardId=P8N04&cardNo=false&vipAccDctType=0&isManageByArea=false&branchNo=P802").Rows);
        }

        [Fact]
        public void Tools_list_member_types_and_cards_by_type_number_and_key_word()
        {
            Assert.Contains("P8S", Col(Table("Tools/GetVipType"), "type_id"));
            // The id range P8C00 to P8C09 and the name keyword narrow the type P8S down to the one
            // card.
            Assert.Equal(new[] { "P8C01" }, Col(Table("Tools/GetVipInfoByType?cardType=P8S&comFlag=1&minId=P8C00&maxId=P8C09&keyWord=" + Uri.EscapeDataString("张")), "card_id"));
            // Empty filters together with isPreCard=true return only the premade card P8P01.
            Assert.Equal(new[] { "P8P01" }, Col(Table("Tools/GetVipInfoByType?cardType=P8S&comFlag=&minId=&maxId=&keyWord=&isPreCard=true"), "card_id"));
            Assert.Equal("2", Card("P8C02")["card_status"]);
            Assert.Equal(new[] { "P8C03" }, Col(Table("Tools/GetVipInfoByCardNo?cardNo=P8N03"), "card_id"));
        }

        [Fact]
        public void Com_flag_is_set_when_the_pos_has_the_card_and_cleared_when_the_card_changes()
        {
            // P8C05 is seeded with com_flag 0.
            Assert.Equal("0", Call<string>("Tools/GetOneVipComflag?cardID=P8C05"));
            // With isPreCard=true, the lookup fails for P8C05, which is not a premade card, so
            // nothing is set and the call returns false.
            Assert.False(Call<bool>("Tools/UpdateComFlag?cardID=P8C05&isPreCard=true"));
            Assert.True(Call<bool>("Tools/UpdateComFlag?cardID=P8C05"));
            Assert.Equal("1", Call<string>("Tools/GetOneVipComflag?cardID=P8C05"));
            Assert.Equal("1", Call<string>("Tools/GetOneVipComflag?cardID=P8P01&isPreCard=true"));
            // An unknown card id gives an empty string, not an error.
            Assert.Equal("", Call<string>("Tools/GetOneVipComflag?cardID=P8C99"));
            // A top-up counts as a change to the card, which resets the flag checked on the next
            // line.
            Call("POSVip/SavCardPlusAmtBySpecial?mess=", new { card_id = "P8C05", plus_amt = 1 });
            Assert.Equal("0", Call<string>("Tools/GetOneVipComflag?cardID=P8C05"));
        }

        [Fact]
        public void Stored_value_payment_refund_and_top_up_keep_the_balance()
        {
            // P8C10 starts with a balance of 100, so paying 30 leaves 70. The message echoes the
            // mess query argument.
            var pay = Call<JObject>("POSVip/SavCardAddAmtBySpecial?mess=ok", new { card_id = "P8C10", flow_no = "P8F1", pay_amt = 30, memo = "m1" });
            Assert.Equal(70m, (decimal)pay["Result"]);
            Assert.Equal("ok", (string)pay["message"]);
            // The posted string is the memo. The check matches flow P8F1 against the amount paid,
            // so 30 passes and 31 does not.
            Assert.True(Call<bool>("POSVip/CheckSavPay?flowNO=P8F1&payAmt=30", "m1"));
            Assert.False(Call<bool>("POSVip/CheckSavPay?flowNO=P8F1&payAmt=31", "m1"));
            // 80 is more than the balance of 70, so the answer carries Result −1 with an error
            // message, and the balance is left at 70.
            pay = Call<JObject>("POSVip/SavCardAddAmtBySpecial?mess=", new { card_id = "P8C10", flow_no = "P8F2", pay_amt = 80 });
            Assert.Equal(new object[] { -1m, "储值余额不足" }, new object[] { (decimal)pay["Result"], (string)pay["message"] });
            // Flow P8F1 paid 30, so a refund of 40 is refused. A refund of 20 is then accepted,
            // bringing 70 up to 90.
            var refund = Call<JObject>("POSVip/SavCardRerutnAddAmtBySpecial", new { card_id = "P8C10", flow_no = "P8F1", ret_amt = 40 });
            Assert.Equal("退款金额超过原消费金额", (string)refund["message"]);
            Assert.Equal(90m, (decimal)Call<JObject>("POSVip/SavCardRerutnAddAmtBySpecial", new { card_id = "P8C10", flow_no = "P8F1", ret_amt = 20 })["Result"]);
            // Topping up 10 brings 90 back to 100, which the stored card row confirms.
            Assert.Equal(100m, (decimal)Call<JObject>("POSVip/SavCardPlusAmtBySpecial?mess=", new { card_id = "P8C10", plus_amt = 10 })["Result"]);
            Assert.Equal(100m, Card("P8C10")["residual_amt"]);
        }

        [Theory]
        [InlineData("P8C02", "卡已挂失或停用")]
        [InlineData("P8C03", "卡已过期")]
        [InlineData("P8P01", "卡号不存在")]
        public void Unusable_cards_cannot_pay(string cardId, string message)
        {
            // Each seeded card fails a different check (status 2, an end date in 2000, or
            // premade), and each gets Result −1 with its own message.
            var pay = Call<JObject>("POSVip/SavCardAddAmtBySpecial?mess=", new { card_id = cardId, flow_no = "P8F9", pay_amt = 1 });
            Assert.Equal(new object[] { -1m, message }, new object[] { (decimal)pay["Result"], (string)pay["message"] });
        }

        [Fact]
        public void Bodyless_payment_calls_answer_without_work()
        {
            // Without a body, each endpoint answers with the name of its missing DTO followed by
            // :null, and does no other work.
            Assert.Equal("savDTO:null", (string)Call<JObject>("POSVip/SavCardPlusAmtBySpecial?mess=x")["message"]);
            Assert.Equal("SavCardAddAmtBySpecialDTO:null", (string)Call<JObject>("POSVip/SavCardAddAmtBySpecial?mess=x")["message"]);
            Assert.Equal("SavCardRerutnAddAmtBySpecialDTO:null", (string)Call<JObject>("POSVip/SavCardRerutnAddAmtBySpecial")["message"]);
            var rsp = Call<JObject>("POSVip/CreateSavePay");
            Assert.Equal(new[] { false, true }, new[] { (bool)rsp["Success"], (bool)rsp["IsError"] });
        }

        [Fact]
        public void Points_are_booked_earned_and_paid_with()
        {
            // The query string builds the whole points entry; only card_id is appended, so the
            // same entry is tried for a real card and for an unknown one.
            const string acc = "POSVip/InsertVipAccList?card_no=P8N11&vip_type=P8S&branch_no=P801&flow_no=P8F3&acc_num=50&oper_id=1001&oper_date=2024-05-01%2010:00:00&sale_amount=50&card_id=";
            Assert.True(Call<bool>(acc + "P8C11"));
            Assert.False(Call<bool>(acc + "P8C99"));
            // P8C11 now has 50 points, so paying 30 succeeds and leaves 20.
            var pay = Call<WsAnswer>("POSVip/CreateSavePay", new { card_id = "P8C11", flow_no = "P8F4", pay_acc = 30, pay_amt = 3 });
            Assert.True(pay.Success);
            // 21 is more than the 20 points left, so the second payment fails even though it uses
            // the same flow number.
            Assert.Equal("积分不足", Call<WsAnswer>("POSVip/CreateSavePay", new { card_id = "P8C11", flow_no = "P8F4", pay_acc = 21, pay_amt = 2 }).Message);
            // Spending lowers acc_num to 20 but leaves total_acc_num at the 50 earned.
            Assert.Equal(new[] { 20m, 50m }, new[] { (decimal)Card("P8C11")["acc_num"], (decimal)Card("P8C11")["total_acc_num"] });
        }

        /// <summary>
        /// Only the two answer fields the tests read. Json.NET matches names without regard to case
        /// and ignores the other fields.
        /// </summary>
        private class WsAnswer
        {
            public bool Success { get; set; }

            public string Message { get; set; }
        }

        [Theory]
        [InlineData(false, 60)]
        [InlineData(true, 90)]
        public void Sale_points_leave_out_payments_without_points_and_stored_value_unless_it_counts(bool isStore, decimal points)
        {
            // Sales total 100, and payments are P8R 60, P8V 30 and P8Q 10. P8Q has acc_flag 0, so
            // it never earns points, and the stored value way P8V earns only when isStore is true:
            // 60 without it, 60 + 30 = 90 with it.
            var sale = new
            {
                dataTableOne = new[] { new { sale_money = 70m }, new { sale_money = 30m } },
                dataTableTwo = new[] { new { pay_way = "P8R", pay_amount = 60m }, new { pay_way = "P8V", pay_amount = 30m }, new { pay_way = "P8Q", pay_amount = 10m } }
            };
            Assert.Equal(points, Call<decimal>("POSVip/GetVipCurConsumeAcc?isStore=" + isStore, sale));
        }

        [Theory]
        [InlineData(50, "P803", "", 0)]
        [InlineData(100, "P80301", "", 10)]
        [InlineData(300, "P803", "", 10)]
        [InlineData(600, "P803", "", 80)]
        [InlineData(200, "P803", "P8M", 30)]
        [InlineData(200, "P802", "", 0)]
        public void Recharge_bonus_comes_from_the_highest_rule_in_force_for_branch_and_type(decimal amount, string branchNo, string cardType, decimal sendAmt)
        {
            // All rules belong to P803, and the card type narrows them. 50 is below every minimum.
            // P80301 falls under P803, so 100 gives 10. At 300, the 300 rule expired in 2000, so
            // the 100 rule's 10 applies. 600 reaches the 500 rule, giving 80. 200 with type P8M
            // picks that type's rule, giving 30. P802 has no rule, so it gets 0.
            Assert.Equal(sendAmt, Call<decimal>("Tools/GetSendAmt?cardId=P8C20&storeMoney=" + amount + "&branchNo=" + branchNo + "&cardType=" + cardType));
        }

        [Fact]
        public void Recharge_rule_points_type_and_uses_belong_to_the_rule_of_the_bonus()
        {
            // The rule is found by branch, recharge amount and bonus amount together.
            const string args = "?branchNo=P803&rechareAmt=";
            Assert.Equal(5m, Call<decimal>("Tools/GetRechargeSentAcc" + args + "100&sendAmt=10"));
            // The 500 rule has acc_type 1, so its send_acc of 2 is counted per unit of recharge: 2
            // × 600 = 1200. The 100 rule, with acc_type 0, gives its flat 5.
            Assert.Equal(1200m, Call<decimal>("Tools/GetRechargeSentAcc" + args + "600&sendAmt=80"));
            Assert.Equal(1m, Call<decimal>("Tools/GetRechargeSentAccType" + args + "600&sendAmt=80"));
            Assert.Equal(3m, Call<decimal>("Tools/GetRechargeSendCnt" + args + "600&sendAmt=80"));
            // Only the expired rule has a bonus of 99, so no rule in force matches and the count
            // is 0.
            Assert.Equal(0m, Call<decimal>("Tools/GetRechargeSendCnt" + args + "600&sendAmt=99"));
        }

        [Fact]
        public void Recharges_credit_the_card_with_their_bonus()
        {
            // P8C20 starts at 0. A recharge of 100 at P803 matches the 100 rule: balance 100 + 10
            // = 110, one use, and 5 points.
            var rsp = Call<JObject>("Tools/SaveMoney?saveMoney=0&operId=1001", new { card_id = "P8C20", branch_no = "P803", save_amt = 100, pay_way = "P8R" });
            Assert.Equal("充值成功,余额:110.00,赠送金额10,赠送积分5,赠送次数1", (string)rsp["Result"]);
            Assert.Equal(new[] { 110m, 1m, 5m }, new[] { "residual_amt", "residual_cnt", "acc_num" }.Select(c => (decimal)Card("P8C20")[c]));
            // Here the bonus amounts are passed in rather than looked up. realAmt is 190 and
            // saveMoney is 200 on every call.
            const string args = "&realAmt=190&payType=P8R&branchNo=P803&operId=1001&sendCnt=0&saveMoney=200&sendAcc=";
            rsp = Call<JObject>("Tools/SaveMoneyNew?sendAmt=15" + args + "7", new { card_id = "P8C21" });
            Assert.Equal(new object[] { true, "赠送金额15,赠送积分7" }, new object[] { (bool)rsp["success"], (string)rsp["Result"] });
            // The first call credited 200 + 15 = 215, and this one credits 200, giving a balance
            // of 415.
            Assert.Equal("充值成功,余额:415.00", (string)Call<JObject>("Tools/SaveMoneyNew?sendAmt=0" + args + "0", new { card_id = "P8C21" })["Result"]);
            // P8C04's type is not stored value, so success is false.
            rsp = Call<JObject>("Tools/SaveMoneyNew?sendAmt=0" + args + "0", new { card_id = "P8C04" });
            Assert.Equal(new object[] { false, "非储值卡" }, new object[] { (bool)rsp["success"], (string)rsp["Result"] });
        }

        [Fact]
        public void Items_are_checked_added_and_updated_with_their_mnemonic_code()
        {
            var item = new { item_no = "P8I001", item_name = "可口可乐P8", barcode = "P8690001", item_clsno = "P8K", sale_price = 3.5m };
            Assert.True(Call<bool>("Tools/InsertItemInfoFS", item));
            // Inserting the same item a second time returns false.
            Assert.False(Call<bool>("Tools/InsertItemInfoFS", item));
            Assert.True(Call<bool>("Tools/ExistItemNo?itemNo=P8I001"));
            Assert.True(Call<bool>("Tools/ExistItemName?itemName=" + Uri.EscapeDataString("可口可乐P8")));
            // ExistBarCode also matches an item number, so P8I001 counts as existing; P8690002
            // does not.
            Assert.Equal(new[] { true, true, false }, new[] { "P8690001", "P8I001", "P8690002" }.Select(c => Call<bool>("Tools/ExistBarCode?barCode=" + c)));
            Assert.True(Call<bool>("Tools/UpdateItemInfoFS", new { item_no = "P8I001", item_name = "雪碧", barcode = "P8690001" }));
            // An unknown item number updates nothing and returns false.
            Assert.False(Call<bool>("Tools/UpdateItemInfoFS", new { item_no = "P8I099", item_name = "雪碧" }));
            var row = Db.Query("SELECT item_name, item_zjm, build_date FROM t_bd_item_info WHERE item_no = 'P8I001'").Rows[0];
            // The update regenerated the mnemonic code from the new name, and the insert stamped
            // today's date as build_date.
            Assert.Equal(new[] { "雪碧", "XB", DateTime.Today.ToString("yyyy-MM-dd") }, row.ItemArray.Select(Convert.ToString));
            // Chinese characters become their initial letters, latin letters are upper-cased, and
            // the space and hyphen are dropped.
            Assert.Equal("KKKLP8X", Call<string>("Tools/GetZJMCode?strChar=" + Uri.EscapeDataString("可口可乐 p8-x")));
        }

        [Fact]
        public void Automatic_item_numbers_follow_class_supplier_and_numbering_mode()
        {
            // Class P8K holds P8K0001 and P8K0003. AutoItemNo continues after the highest (0004),
            // while newAutoFunc=1 fills the first gap (0002).
            Assert.Equal("P8K0004", Call<string>("Tools/AutoItemNo?supSet=0&clsNo=P8K&autoFlg=1"));
            Assert.Equal("P8K0002", Call<string>("Tools/AutoItemNoNew?supSet=0&clsNo=P8K&autoFlg=1&supNo=&newAutoFunc=1"));
            // In supplier mode, the number is the class, then the supplier number, then a
            // four-digit sequence.
            Assert.Equal("P8KS90001", Call<string>("Tools/AutoItemNoNew?supSet=1&clsNo=P8K&autoFlg=1&supNo=S9&newAutoFunc=0"));
            // Weighed items use numbers starting at 99980, which is already seeded, so the next
            // one is 99981.
            Assert.Equal("99981", Call<string>("Tools/AutoWeightNoCustomApp"));
        }

        [Theory]
        [InlineData("Tools/GetItemCls", "item_clsno", "P8K")]
        [InlineData("Tools/GetItemClsByID?itemCls=P8K", "item_clsname", "饮料")]
        [InlineData("Tools/GetItemBrand", "code_id", "P8B1")]
        [InlineData("Tools/GetBrandByID?itemBrand=P8B1", "code_name", "品牌")]
        [InlineData("Tools/GetItemSeason", "season_id", "P8S1")]
        [InlineData("Tools/GetItemMater", "code_id", "P8M1")]
        [InlineData("Tools/Getlining", "code_id", "P8L1")]
        [InlineData("Tools/GetColorGroup", "code_id", "P8YG")]
        [InlineData("Tools/GetSizeGroup", "code_id", "P8SG")]
        [InlineData("Tools/GetSupCustInfoByID?supcustNo=P8SUP", "sup_name", "供应商")]
        [InlineData("Tools/GetLeaguerTypeItemList?typeNo=P8S", "vip_price", "18.0000")]
        public void Reference_data_comes_as_tables_the_pos_decodes(string url, string column, string value)
        {
            // vip_price comes back as a decimal carrying four places, so its text is 18.0000.
            Assert.Contains(value, Col(Table(url), column));
        }

        [Fact]
        public void Reference_data_filters_by_group_status_and_condition()
        {
            // Red is under group P8YG; blue's parent P8YX is a different group, so only P8Y1 is
            // listed.
            Assert.Equal(new[] { "P8Y1" }, Col(Table("Tools/GetColorGroupDetail?colorGroup=P8YG"), "code_id"));
            Assert.Equal(new[] { "P8S1" }, Col(Table("Tools/GetSizeGroupDetail?sizeGroup=P8SG"), "code_id"));
            Assert.Equal(new[] { "P8G1" }, Col(Table("Tools/GetNormalCounterByStatus?strStatus=0&strType=P8T"), "counter_no"));
            // strWhere is sent as a raw condition, so it is escaped for the URL. Only P8V has
            // pay_flag 1.
            var pays = Col(Table("Tools/GetPaymentInfo?strWhere=" + Uri.EscapeDataString("pay_flag = '1'")), "pay_way");
            Assert.Equal(new[] { true, false }, new[] { pays.Contains("P8V"), pays.Contains("P8R") });
            Assert.Equal("3", Call<string>("Tools/GetSupSaleWay?supcustNo=P8SUP"));
        }

        [Fact]
        public void Operators_get_their_branches_grants_and_sheet_numbers()
        {
            Assert.Equal("收银员", Table("Tools/GetCashierInfo?operId=P8O1").Rows[0]["oper_name"]);
            // P8O1 has an area role at P801, so it gets P801 and the open P80101; P80102 is closed
            // and is left out.
            Assert.Equal(new[] { "P801", "P80101" }, Col(Table("Tools/GetBranchByOperId?operId=P8O1"), "branch_no"));
            // The head office operator's list contains at least these three branches; other rows
            // may also appear.
            Assert.Superset(new[] { "0000", "P801", "P802" }.ToHashSet(), Col(Table("Tools/GetBranchByOperId?operId=P8O2"), "branch_no").ToHashSet());
            Assert.Equal(new[] { "F1", "F2" }, Col(Table("Tools/GetGrantByOperId?operId=P8O1"), "func_id"));
            Assert.Equal(new[] { true, false }, new[] { "P8O1", "P8O2" }.Select(o => Call<bool>("Tools/IsAreaRoleByOperId?operId=" + o)));
            // The sheet number is the type, the branch and a six-digit counter that grows by one
            // on each call.
            Assert.Equal("P8P801000001", Call<string>("Tools/GetSheetNo?sheetType=P8&branchNo=P801"));
            Assert.Equal("P8P801000002", Call<string>("Tools/GetSheetNo?sheetType=P8&branchNo=P801"));
        }
    }
}
