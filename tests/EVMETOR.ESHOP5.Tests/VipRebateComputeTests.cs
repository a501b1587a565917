/*
 * Checks the member sale rebate service against seeded branches, member account flows, sale lines,
 * plans and existing rebate rows. GetBranchList finds branches with member sales not yet computed,
 * and ComputeBranch computes them by the approved plans and moves the branch's rebate_break mark.
 * GetBranchRebateList and RebateBranch pay unpaid rebates into member balances. Rows turns query
 * results into text and serves TimingJobTests too.
 */
using EVMETOR.ESHOP5.Application.Vip;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    public class VipRebateComputeTests
    {
        /// <summary>
        /// The start-date row is inserted only when none exists, so a start date already set is
        /// kept.
        /// </summary>
        static VipRebateComputeTests()
        {
            // Member sales ('0'/'2' with a sale text) from the start date 2020-01-01 on; V622's
            // first sale lies under its rebate_break mark, its third one is computed already. V6PA's
            // ranges are categories: V6I4's brand V6B, a range code, doesn't bring it in.
            Db.Exec(@"IF NOT EXISTS (SELECT 1 FROM t_vip_rebate_system_set WHERE sys_var_id = 'sale_vip_rebate' AND branch_no = '0000')
    INSERT INTO t_vip_rebate_system_set (sys_var_id, branch_no, oper_date) VALUES ('sale_vip_rebate', '0000', '2020-01-01')
INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('V611', N'V6算'), ('V621', N'V6甲'), ('V622', N'V6 East Mall'), ('V631', N'V6返')
INSERT INTO t_sys_operator (oper_id, branch_no) VALUES ('V6OP', 'V621')
INSERT INTO t_rm_vip_info (card_id, vip_name, vip_type, rebate_balance) VALUES ('V6M1', N'甲', 'V6L1', NULL), ('V6M2', N'乙', 'V6L2', 1), ('V6M3', N'丙', 'V6L3', NULL)
INSERT INTO t_rm_vip_acclist (branch_no, flow_no, oper_type, ope_date, oper_des, card_id) VALUES
('V621', 'V6F01', '0', '2024-05-01', N'会员消费', 'V6M1'),
('V622', 'V6F02', '0', '2024-05-01', N'会员消费', 'V6M1'), ('V622', 'V6F03', '2', '2024-05-01', N'会员消费积分', 'V6M1'),
('V622', 'V6F04', '0', '2024-05-01', N'会员消费', 'V6M1'), ('V622', 'V6F05', '1', '2024-05-01', N'会员充值', 'V6M1'),
('V622', 'V6F06', '0', '2019-12-31', N'会员消费', 'V6M1'), ('V622', 'V6F07', '2', '2024-05-02', N'会员消费', 'V6M1'),
('V611', 'V6F11', '0', '2024-05-01', N'会员消费', 'V6M1'), ('V611', 'V6F13', '2', '2024-05-02', N'会员消费积分', 'V6M2'), ('V611', 'V6F14', '0', '2024-05-03', N'会员消费', 'V6M3')
INSERT INTO t_vip_rebate_system_set (sys_var_id, branch_no, flow_id) SELECT 'rebate_break', 'V622', flow_id FROM t_rm_vip_acclist WHERE flow_no = 'V6F02'
INSERT INTO t_vip_rebate_sale_compute (flow_no, plan_no, branch_no, card_id, rebate_amt, rebate_status) VALUES ('V6F04', 'V6P0', 'V622', 'V6M1', 1, '1'),
('V6F31', 'V6P0', 'V631', 'V6M2', 1, '0'), ('V6F32', 'V6P0', 'V631', 'V6M2', 2, '0'), ('V6F33', 'V6P0', 'V631', 'V6M3', 4, '0'), ('V6F34', 'V6P0', 'V631', 'V6M1', 8, '1')
INSERT INTO t_bd_item_info (item_no, item_clsno, item_brand) VALUES ('V6I1', 'V6C01', 'B1'), ('V6I2', 'V6C02', 'V6B'), ('V6I3', 'V6C01', 'B1'), ('V6I4', 'X1', 'V6B')
INSERT INTO t_rm_saleflow (flow_no, flow_id, item_no, sale_money) VALUES ('V6F11', 1, 'V6I1', 100), ('V6F11', 2, 'V6I2', 50), ('V6F11', 3, 'V6I3', 30),
('V6F11', 4, 'V6I4', 20), ('V6F13', 1, 'V6I1', 10), ('V6F14', 1, 'V6I4', 40)
INSERT INTO t_vip_rebate_plan_master (plan_no, approve_flag, begin_date, end_date, plan_limit, reward_ratio, vip_type) VALUES
('V6PA', '1', '2024-05-01', '2024-05-02 23:59:59', '0', 10, 'V6L1,V6L2'), ('V6PB', '1', NULL, NULL, '1', 5, 'ALL'), ('V6PC', '0', NULL, NULL, '1', 5, 'ALL')
INSERT INTO t_vip_rebate_plan_branch (plan_no, branch_no) VALUES ('V6PA', 'V611'), ('V6PB', 'V611'), ('V6PC', 'V611')
INSERT INTO t_vip_rebate_plan_range (plan_no, code_no) VALUES ('V6PA', 'V6C'), ('V6PA', 'V6B')
INSERT INTO t_vip_rebate_plan_exclude (plan_no, item_no) VALUES ('V6PA', 'V6I3')");
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so no test shares this service object.
        /// </summary>
        private readonly VipSaleRebateComputeAppServerice _srv = new VipSaleRebateComputeAppServerice();

        private int _count;

        /// <summary>
        /// Joins each row's values with '/' and the rows with a space; DBNull prints as empty text,
        /// as in V6F33/0/.
        /// </summary>
        internal static string Rows(string sql, params SqlParameter[] parameters) => string.Join(" ", Db.Query(sql, parameters).Rows.Cast<DataRow>().Select(r => string.Join("/", r.ItemArray)));

        /// <summary>
        /// Under V62, branch V622 has two pending sales, V6F03 and V6F07: V6F02 is its mark, V6F04
        /// is already computed, V6F05 is oper_type 1 and V6F06 lies before the start date. flow_id
        /// is V6F03's. V621 has V6F01 only.
        /// </summary>
        [Fact]
        public void GetBranchList_pages_the_branches_with_pending_member_sales()
        {
            int count = 0;
            var first = _srv.GetBranchList("1001", "0000", "V62", 1, 1, "", "0", false, ref count).Single();
            Assert.Equal(2, count);
            Assert.Equal(new object[] { "V622", 2, Db.Query("SELECT flow_id FROM t_rm_vip_acclist WHERE flow_no = 'V6F03'").Rows[0][0] }, new object[] { first.branch_no, first.num, first.flow_id });
            Assert.Equal("V621", _srv.GetBranchList("1001", "0000", "V62", 2, 1, "", "0", false, ref count).Single().branch_no);
            // Operator V6OP sees only its own branch, and the search text also matches a branch
            // name.
            Assert.Equal("V621", _srv.GetBranchList("V6OP", "V621", "V62", 1, 9, "", "0", false, ref count).Single().branch_no);
            Assert.Equal("V622", _srv.GetBranchList("1001", "0000", "V6 East", 1, 9, "", "0", false, ref count).Single().branch_no);
        }

        /// <summary>
        /// V6PA covers classes starting V6C, so V6I1 100 + V6I2 50 = 150 (V6I3 excluded, V6I4 in
        /// X1), and 10% gives 15. V6PB covers all lines, 100 + 50 + 30 + 20 = 200, and 5% gives 10.
        /// V6PC is unapproved.
        /// </summary>
        [Fact]
        public void ComputeBranch_rebates_the_pending_sales_by_the_approved_plans_and_moves_the_mark()
        {
            var pending = _srv.GetBranchList("1001", "0000", "V611", 1, 9, "", "0", false, ref _count).Single();
            // With 1 only V6F11 is computed, leaving V6F13 and V6F14 pending.
            Assert.True(_srv.ComputeBranch("V611", pending.flow_id.Value, 1));
            Assert.Equal("V6F11/V6PA/150.0000/15.0000/0 V6F11/V6PB/200.0000/10.0000/0", Rows("SELECT flow_no, plan_no, sale_amt, rebate_amt, rebate_status FROM t_vip_rebate_sale_compute WHERE branch_no = 'V611' ORDER BY flow_no, plan_no"));
            Assert.Equal(2, _srv.GetBranchList("1001", "0000", "V611", 1, 9, "", "0", false, ref _count).Single().num);
            pending = _srv.GetBranchList("1001", "0000", "V611", 1, 9, "", "0", false, ref _count).Single();
            // With 0 the rest are computed: V6M2 fits V6PA's types and dates, while V6M3, of type
            // V6L3, fits only V6PB.
            Assert.True(_srv.ComputeBranch("V611", pending.flow_id.Value, 0));
            Assert.Equal("V6F11/V6PA V6F11/V6PB V6F13/V6PA V6F13/V6PB V6F14/V6PB", Rows("SELECT flow_no, plan_no FROM t_vip_rebate_sale_compute WHERE branch_no = 'V611' ORDER BY flow_no, plan_no"));
            Assert.Empty(_srv.GetBranchList("1001", "0000", "V611", 1, 9, "", "0", false, ref _count));
            Assert.Equal("V6F14", Rows("SELECT a.flow_no FROM t_vip_rebate_system_set s, t_rm_vip_acclist a WHERE s.sys_var_id = 'rebate_break' AND s.branch_no = 'V611' AND a.flow_id = s.flow_id"));
        }

        /// <summary>
        /// V631 owes V6M2 1 and 2 and V6M3 4, so two members; V6F34 is paid already. With 1 only
        /// V6M2 is paid, stamped 1001, and with 0 the rest. V6M2 goes 1 + 1 + 2 = 4, V6M3 from null
        /// to 4, and V6M1 is untouched.
        /// </summary>
        [Fact]
        public void RebateBranch_pays_the_unpaid_rebates_of_the_listed_members_into_their_balance()
        {
            int count = 0;
            Assert.Equal(2, _srv.GetBranchRebateList("1001", "0000", "V631", 1, 9, "", "0", false, ref count).Single().num);
            Assert.True(_srv.RebateBranch("1001", "V631", 1));
            Assert.Equal("V6F31/1/1001 V6F32/1/1001 V6F33/0/ V6F34/1/", Rows("SELECT flow_no, rebate_status, rebate_oper FROM t_vip_rebate_sale_compute WHERE branch_no = 'V631' ORDER BY flow_no"));
            Assert.True(_srv.RebateBranch("1001", "V631", 0));
            Assert.Empty(_srv.GetBranchRebateList("1001", "0000", "V631", 1, 9, "", "0", false, ref count));
            Assert.Equal("V6M1/ V6M2/4.0000 V6M3/4.0000", Rows("SELECT card_id, rebate_balance FROM t_rm_vip_info WHERE card_id LIKE 'V6M%' ORDER BY card_id"));
        }

        [Fact]
        public void GetRebateRuleByKeys_reads_the_settings_of_the_keys()
        {
            Db.Exec("INSERT INTO t_vip_rebate_system_set (sys_var_id, branch_no, sys_var_value) VALUES ('V6K1', '0000', 'a'), ('V6K2', '0000', 'b')");
            // The null key finds nothing; the result order isn't relied on, hence OrderBy.
            var rules = _srv.GetRebateRuleByKeys(new List<string> { "V6K2", "V6K1", null });
            Assert.Equal("V6K1=a V6K2=b", string.Join(" ", rules.OrderBy(r => r.id).Select(r => r.id + "=" + r.value)));
            Assert.Empty(_srv.GetRebateRuleByKeys(new List<string>()));
        }
    }
}
