/*
 * Integration tests run the VIP sale-rebate (SR) and repurchase-marketing (RP) app services
 * against the database, then read the tables back through VipRebateComputeTests.Rows to check what
 * was stored. Each test creates its own plan through the service, so plan numbers never clash
 * between tests. The expected strings join one row's columns with "/" and separate rows with a
 * space. approve_flag moves from 0 on save, to 1 on approval, to 2 on stop, and a modify sets it
 * back to 0.
 */
using EVMETOR.ESHOP5.Application.Vip;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    public class VipRebatePlanTests
    {
        /// <summary>
        /// Seeds four VIP types when the class is first used. V6T1 is tied to area V6AREA and the
        /// others to ALL. V6T4 has saving_flag '0', which keeps it out of every type query below.
        /// </summary>
        static VipRebatePlanTests()
        {
            Db.Exec(@"INSERT INTO t_rm_vip_type (type_id, type_name, saving_flag, branch_clsno) VALUES
('V6T1', N'金卡', '1', 'V6AREA'), ('V6T2', N'银卡', '1', 'ALL'), ('V6T3', N'普卡', '1', 'ALL'), ('V6T4', N'停用', '0', 'ALL')");
        }

        // A new service (and context) per call, as one per request.
        private static VipSaleRebatePlanAppService Srv => new VipSaleRebatePlanAppService();

        /// <summary>
        /// Shared sink for the ref error of calls whose failure message the test does not check.
        /// Tests that assert a message use a local variable instead.
        /// </summary>
        private static string _error;

        /// <summary>
        /// Dates are day offsets from today. The default branch number has spaces around it, yet
        /// the Insert test expects V601 to be stored, so that assertion relies on the service
        /// trimming the value.
        /// </summary>
        private static VipSaleRebatePlanDetailDTO Plan(int begin, int end, string branchNo = " V601 ") => new VipSaleRebatePlanDetailDTO
        {
            plan_name = "V6plan", plan_limit = "True", begin_date = DateTime.Today.AddDays(begin), end_date = DateTime.Today.AddDays(end), reward_ratio = 5,
            branchdetail = new List<VipSaleRebateBranchDTO> { new VipSaleRebateBranchDTO { branch_no = branchNo } },
            rangedetail = new List<VipSaleRebateRangeDTO> { new VipSaleRebateRangeDTO { code_no = "V6C" } },
            extdetail = new List<VipSaleRebateExcludeDTO> { new VipSaleRebateExcludeDTO { item_no = "V6I3" } }
        };

        /// <summary>
        /// Returns a key DTO that holds only plan_no. ApproveSheet, StopSheet and Delete receive
        /// this key.
        /// </summary>
        private static VipSaleRebatePlanDTO Insert(int begin, int end) => new VipSaleRebatePlanDTO { plan_no = Srv.Insert(Plan(begin, end), "1001", "", "V601", "", ref _error).plan_no };

        /// <summary>
        /// Column order sets the expected string:
        /// approve_flag/plan_limit/oper_man/confirm_man/stop_man/begin_date/end_date.
        /// </summary>
        private static string Master(string planNo) => VipRebateComputeTests.Rows("SELECT approve_flag, plan_limit, oper_man, confirm_man, stop_man, begin_date, end_date FROM t_vip_rebate_plan_master WHERE plan_no = @plan_no", new SqlParameter("@plan_no", planNo));

        /// <summary>
        /// Branch, range and exclude rows are joined by commas, so an empty table leaves an empty
        /// segment. A fully deleted plan therefore reads ",,".
        /// </summary>
        private static string Details(string planNo) => VipRebateComputeTests.Rows("SELECT b.branch_no FROM t_vip_rebate_plan_branch b WHERE plan_no = @plan_no", new SqlParameter("@plan_no", planNo)) + "," +
            VipRebateComputeTests.Rows("SELECT code_no FROM t_vip_rebate_plan_range WHERE plan_no = @plan_no", new SqlParameter("@plan_no", planNo)) + "," + VipRebateComputeTests.Rows("SELECT item_no FROM t_vip_rebate_plan_exclude WHERE plan_no = @plan_no", new SqlParameter("@plan_no", planNo));

        [Fact]
        public void QueryVipTypes_pages_saving_levels_matching_the_text()
        {
            int total;
            // "v6t" matches all four types, but only the three saving types count, so total is 3.
            // Page 2 of size 2 then holds only the third match, V6T3.
            Assert.Equal("V6T3", Srv.QueryVipTypes("v6t", 2, 2, out total, null, null, false).Single().id);
            Assert.Equal(3, total);
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("ll", true)]
        [InlineData("V6T", false)]
        public void QueryVipTypes_offers_ALL_above_the_page_when_the_text_is_part_of_it(string query, bool all)
        {
            int total;
            // The trailing true asks for the ALL entry. It appears only when the text is part of
            // "ALL": "" and "ll" qualify (the second ignoring case) but "V6T" does not. The entry
            // sits above the page and does not use one of the two slots.
            var rows = Srv.QueryVipTypes(query, 1, 2, out total, null, null, false, true);
            Assert.Equal(all, rows[0].id == "ALL");
            Assert.True(rows.Count(r => r.id != "ALL") <= 2);
        }

        [Theory]
        [InlineData(null, "V6T1,V6T2,V6T3")]
        [InlineData("v6area", "V6T1")]
        [InlineData("V6NONE", "V6T2,V6T3")]
        public void QueryVipTypeById_uses_the_area_levels_else_the_ALL_levels(string area, string ids)
        {
            // A null area returns every saving type. "v6area" matches V6T1's area regardless of
            // case, leaving only V6T1. An unknown area falls back to the ALL types, V6T2 and V6T3.
            Assert.Equal(ids, string.Join(",", Srv.QueryVipTypeById("V6T", area).Select(t => t.id)));
        }

        [Fact]
        public void Insert_writes_an_SR_plan_with_its_branch_range_and_exclude_rows()
        {
            var dto = Srv.Insert(Plan(1, 2), "1001", "管理员", "V601", "", ref _error);
            Assert.Matches("^SRV601[0-9]{6}$", dto.plan_no);
            // plan_limit "True" is stored as 1 and oper_man is the 1001 argument. The end date
            // becomes the last second of the end day: Plan(1,2) ends at today+3 minus one second.
            Assert.Equal("0/1/1001///" + DateTime.Today.AddDays(1) + "/" + DateTime.Today.AddDays(3).AddSeconds(-1), Master(dto.plan_no));
            Assert.Equal("V601,V6C,V6I3", Details(dto.plan_no));
        }

        [Fact]
        public void Insert_refuses_a_begin_date_after_the_end_date_and_writes_nothing()
        {
            // The begin date is a day after the end date. The check that no master row carries the
            // plan name proves the failed insert wrote nothing.
            var dto = Plan(2, 1);
            dto.plan_name = "V6bad";
            string error = null;
            Assert.Null(Srv.Insert(dto, "1001", "", "V601", "", ref error));
            Assert.Equal("方案有效结束日期不得早于开始日期！", error);
            Assert.Equal("", VipRebateComputeTests.Rows("SELECT * FROM t_vip_rebate_plan_master WHERE plan_name = 'V6bad'"));
        }

        [Fact]
        public void Modify_replaces_the_details_and_needs_a_new_approval()
        {
            var key = Insert(0, 9);
            Srv.ApproveSheet(key, "1001", "", "", "", ref _error);
            var dto = Plan(0, 9, "V602");
            dto.plan_no = key.plan_no;
            dto.rangedetail = null;
            // After the modify, oper_man reads 9999, so it comes from the DTO rather than the 1001
            // argument.
            dto.oper_man = "9999";
            Assert.NotNull(Srv.Modify(dto, "1001", "", "", "", ref _error));
            Assert.StartsWith("0/1/9999/", Master(key.plan_no));
            // The null rangedetail leaves the range table empty, giving the empty middle segment.
            Assert.Equal("V602,,V6I3", Details(key.plan_no));
        }

        [Fact]
        public void Delete_removes_the_plan_and_its_details()
        {
            var key = Insert(0, 0);
            Assert.True(Srv.Delete(key, "1001", "", "", "", ref _error));
            // Master returns "" once the row is gone, so the whole string is just the empty
            // Details separators.
            Assert.Equal(",,", Master(key.plan_no) + Details(key.plan_no));
        }

        [Fact]
        public void ApproveSheet_then_StopSheet_move_the_state_once_each()
        {
            // The plan started five days ago and ends today, so approval is still allowed.
            // Stopping before approval fails.
            var key = Insert(-5, 0);
            string error = null;
            Assert.False(Srv.StopSheet(key, "1003", "", "", "", ref error));
            Assert.True(Srv.ApproveSheet(key, "1002", "", "", "", ref error));
            // The assertion expects today's date in begin_date even though the plan began five
            // days earlier, so approval moves the start to the approval day. confirm_man records
            // the approver, 1002.
            Assert.StartsWith("1/1/1001/1002//" + DateTime.Today + "/", Master(key.plan_no));
            Assert.False(Srv.ApproveSheet(key, "1002", "", "", "", ref error));
            Assert.Equal("单据状态不符合审核条件，请检查", error);
            Assert.True(Srv.StopSheet(key, "1003", "", "", "", ref error));
            Assert.StartsWith("2/1/1001/1002/1003/", Master(key.plan_no));
            Assert.False(Srv.StopSheet(key, "1003", "", "", "", ref error));
        }

        [Fact]
        public void ApproveSheet_refuses_a_plan_that_ended_before_today()
        {
            string error = null;
            // The plan ended yesterday, so approval is refused. Approval tolerates an end date of
            // today, as the previous test shows.
            Assert.False(Srv.ApproveSheet(Insert(-9, -1), "1001", "", "", "", ref error));
            Assert.Equal("单据有效结束日期不得早于当天", error);
        }
    }

    public class VipRepurchaseMarketingTests
    {
        private static VipRepurchaseMarketingAppService Srv => new VipRepurchaseMarketingAppService();

        private static string _error;

        /// <summary>
        /// branch_list is pipe-delimited here and is read back as "V601;V602". Each coupon line has
        /// send_num 2.
        /// </summary>
        private static VipRepurchaseMarketingDetailDTO Plan(params string[] certs) => new VipRepurchaseMarketingDetailDTO
        {
            plan_name = "V6rp", begin_date = DateTime.Today, end_date = DateTime.Today, branch_list = "|V601||V602|", purchase_num = 3,
            detail = certs.Select(c => new VipRepurchaseMarketingCertDTO { cert_code = c, send_num = 2 }).ToList()
        };

        /// <summary>
        /// Gives approve_flag, then a colon, then the coupon codes sorted so the expected order is
        /// fixed.
        /// </summary>
        private static string Rows(string planNo) => VipRebateComputeTests.Rows("SELECT approve_flag FROM t_vip_repurchase_plan_master WHERE plan_no = @plan_no", new SqlParameter("@plan_no", planNo)) + ":" +
            VipRebateComputeTests.Rows("SELECT cert_code FROM t_vip_repurchase_plan_cert WHERE plan_no = @plan_no ORDER BY cert_code", new SqlParameter("@plan_no", planNo));

        [Fact]
        public void Insert_writes_an_RP_plan_with_its_coupon_lines()
        {
            var dto = Srv.Insert(Plan("V6C1", "V6C2"), "1001", "", "V601", "", ref _error);
            Assert.Matches("^RPV601[0-9]{6}$", dto.plan_no);
            Assert.Equal("0:V6C1 V6C2", Rows(dto.plan_no));
            var read = Srv.QueryEntity(new List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Entity.t_vip_repurchase_plan_master, bool>>> { t => t.plan_no == dto.plan_no });
            // An end date of today is stored as the last second of today. purchase_num comes back
            // as a decimal, 3m.
            Assert.Equal(new object[] { "V601;V602", "1001", DateTime.Today.AddDays(1).AddSeconds(-1), 3m }, new object[] { read.branch_list, read.oper_man, read.end_date, read.purchase_num });
        }

        [Fact]
        public void Modify_replaces_the_coupon_lines_and_ApproveSheet_StopSheet_move_the_state_once_each()
        {
            var dto = Srv.Insert(Plan("V6C1", "V6C2"), "1001", "", "V601", "", ref _error);
            var key = new VipRepurchaseMarketingDTO { plan_no = dto.plan_no };
            string error = null;
            Assert.False(Srv.StopSheet(key, "1001", "", "", "", ref error));
            Assert.Equal("单据状态不符合终止条件，请检查！", error);
            Assert.True(Srv.ApproveSheet(key, "1001", "", "", "", ref error));
            Assert.False(Srv.ApproveSheet(key, "1001", "", "", "", ref error));
            Assert.Equal("1:V6C1 V6C2", Rows(dto.plan_no));
            var changed = Plan("V6C2", "V6C3");
            changed.plan_no = dto.plan_no;
            // Modifying an approved plan succeeds, sets the flag back to 0 and replaces all coupon
            // lines with the new set. It must then be approved again before it can be stopped.
            Assert.NotNull(Srv.Modify(changed, "1001", "", "", "", ref error));
            Assert.Equal("0:V6C2 V6C3", Rows(dto.plan_no));
            Assert.True(Srv.ApproveSheet(key, "1001", "", "", "", ref error) && Srv.StopSheet(key, "1001", "", "", "", ref error));
            Assert.Equal("2:V6C2 V6C3", Rows(dto.plan_no));
        }
    }
}
