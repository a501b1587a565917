/*
 * Tests CommonAppService.QueryBranches against four seeded branch rows, checking the text filter,
 * that the closed branch is left out, the apply-branch name lookup, paging with a full total, and
 * a branch-login variant.
 */
using EVMETOR.ESHOP5.Application.Common;
using System.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    public class CommonAppServiceTests
    {
        /// <summary>
        /// Runs once before the first test, so all three tests share these rows; 7002 is the only
        /// one with IsClose '1'.
        /// </summary>
        static CommonAppServiceTests()
        {
            Db.Exec(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, trade_type, branch_header, IsClose, apply_branch_no)
VALUES ('7001', N'甲店', '77', '0', '0000', '0', '7001'), ('700101', N'甲店一部', '7701', '5', '7001', '0', '7001'),
('7002', N'乙店', '78', '0', '0000', '1', NULL), ('7003', N'丙店', '77', '0', '0000', '0', NULL)");
        }

        [Fact]
        public void QueryBranches_finds_open_branches_by_text_with_their_apply_branch()
        {
            int total;
            // Text "700" matches all four ids, yet only the three open rows are expected.
            var rows = new CommonAppService().QueryBranches("0000", "0", false, "", "", "", "", "700", null, null, out total, "1001");
            Assert.Equal(new[] { "7001", "700101", "7003" }, rows.Select(r => r.id).OrderBy(x => x).ToArray());
            // 700101 has apply_branch_no 7001, so its apply_branch_name is 7001's name.
            Assert.Equal("甲店", rows.Single(r => r.id == "700101").apply_branch_name);
        }

        [Fact]
        public void QueryBranches_pages_the_matches_and_counts_them_all()
        {
            int total;
            // Three matches at two per page leave one row on page 2, while total still counts all
            // three.
            var rows = new CommonAppService().QueryBranches("0000", "0", false, "", "", "", "", "700", 2, 2, out total, "1001");
            Assert.Equal("7003", rows.Single().id);
            Assert.Equal(3, total);
        }

        [Fact]
        public void QueryBranches_for_reports_of_a_branch_login_keeps_the_text_filter_and_open_branches()
        {
            int total;
            // As login 7001 with the extra arguments, 700101 drops out and 7001 and 7003 remain.
            var rows = new CommonAppService().QueryBranches("7001", "0", false, "", "", "", "", "700", null, null, out total, "1001", "0", "1");
            Assert.Equal(new[] { "7001", "7003" }, rows.Select(r => r.id).OrderBy(x => x).ToArray());
        }
    }
}
