/*
 * Runs the two timed jobs against real files and seeded rows and checks what they leave behind.
 * NewFile makes backdated files for CleanerJob. The member-group tests seed rows, switch vafunc_19
 * on or leave it off, and read the groups back through VipRebateComputeTests.Rows.
 */
using EVMETOR.ESHOP5.Application.Timingtask;
using System;
using System.IO;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    public class TimingJobTests
    {
        /// <summary>
        /// Creates the folder when needed, writes length x characters and backdates both the
        /// creation and last-write times by daysOld days, so the file's age is the same whichever
        /// time is read.
        /// </summary>
        private static string NewFile(string folder, string name, int length, int daysOld)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, new string('x', length));
            File.SetCreationTime(path, DateTime.Now.AddDays(-daysOld));
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            return path;
        }

        [Fact]
        public void CleanerJob_deletes_files_older_than_their_folders_limit_also_in_nested_folders_and_empty_subfolders()
        {
            // The job's own paths: on Linux single folders whose names hold backslashes (and, as this
            // runner's BaseDirectory lacks the trailing separator, beside the output folder).
            string log = AppDomain.CurrentDomain.BaseDirectory + "log\\", zip = AppDomain.CurrentDomain.BaseDirectory + "webservice\\zip\\";
            string old = NewFile(log, "v6old.log", 5, 61), young = NewFile(log, "v6young.log", 5, 10);
            string nested = NewFile(Path.Combine(log, "v6sub"), "v6young.log", 5, 10), zipped = NewFile(zip, "v6young.zip", 0, 10);
            string deep = NewFile(Path.Combine(log, "v6tree", "v6deep"), "v6old.log", 5, 61);
            Directory.CreateDirectory(Path.Combine(log, "v6empty"));
            new CleanerJob().Execute(null);
            // The 61-day files go at any depth, the 10-day logs stay, the empty subfolder is
            // removed, and the empty 10-day zip file is removed too.
            Assert.Equal(new[] { false, true, true, false, false, false },
                new[] { File.Exists(old), File.Exists(young), File.Exists(nested), Directory.Exists(Path.Combine(log, "v6empty")), File.Exists(zipped), File.Exists(deep) });
        }

        [Fact]
        public void VipMarketingGroupJob_replaces_each_groups_members_and_counts_them()
        {
            // V6G1's group has branch V69: V6N1 at V691 joins and V6N2 at V680 doesn't. The second
            // group lists two types and no branch, taking V6N3. V6OLD is planted to show that
            // members are replaced, not added to.
            Db.Exec(@"INSERT INTO t_rm_vip_info (card_id, vip_name, vip_type, branch_no) VALUES ('V6N1', N'甲', 'V6G1', 'V691'), ('V6N2', N'乙', 'V6G1', 'V680'), ('V6N3', N'丙', 'V6G2', 'V680')
INSERT INTO t_vip_marketing_group_master (vip_type, branch_no) VALUES ('V6G1', 'V69'), ('V6G2,V6G9', NULL)
INSERT INTO t_vip_marketing_group_vip (group_no, card_id) SELECT flow_id, 'V6OLD' FROM t_vip_marketing_group_master WHERE vip_type = 'V6G1'
UPDATE t_sys_system SET sys_var_value = '1' WHERE sys_var_id = 'vafunc_19'");
            // The setting is switched back off in finally, so a failing job can't leave member
            // functions on for later tests.
            try
            {
                new VipMarketingGroupJob().Execute(null);
            }
            finally
            {
                Db.Exec("UPDATE t_sys_system SET sys_var_value = '0' WHERE sys_var_id = 'vafunc_19'");
            }
            Assert.Equal("V6G1/1/V6N1 V6G2,V6G9/1/V6N3", VipRebateComputeTests.Rows(@"SELECT g.vip_type, g.vip_count, v.card_id FROM t_vip_marketing_group_master g, t_vip_marketing_group_vip v
WHERE v.group_no = g.flow_id AND g.vip_type IN ('V6G1', 'V6G2,V6G9') ORDER BY g.vip_type"));
        }

        [Fact]
        public void VipMarketingGroupJob_does_nothing_while_member_functions_are_off()
        {
            // vafunc_19 isn't switched on here, so the job is expected to leave the group's
            // vip_count unset.
            Db.Exec("INSERT INTO t_rm_vip_info (card_id, vip_type) VALUES ('V6N8', 'V6G8') INSERT INTO t_vip_marketing_group_master (vip_type) VALUES ('V6G8')");
            new VipMarketingGroupJob().Execute(null);
            Assert.Equal("", VipRebateComputeTests.Rows("SELECT vip_count FROM t_vip_marketing_group_master WHERE vip_type = 'V6G8'"));
        }
    }
}
