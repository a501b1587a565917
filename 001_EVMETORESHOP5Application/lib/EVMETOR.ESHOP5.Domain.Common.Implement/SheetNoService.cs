using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// Counts sheets in t_sys_sheet_no, one counter row per sheet type and branch. A number is
    /// the type, the branch and the counter to 6 digits: the third "SR" sheet of branch 0001 is
    /// "SR0001000003".
    /// </summary>
    public class SheetNoService : ISheetNoService
    {
        public string GetSheetNo(string sheetType, string branchNo)
        {
            return sheetType + branchNo + NextValue(sheetType, branchNo).ToString("D6");
        }

        /// <summary>
        /// Counts one up in its own transaction and returns the new count. The update locks the
        /// counter row until the commit, so concurrent callers each read their own value; the
        /// number stays used even if the caller's own work is rolled back.
        /// </summary>
        private int NextValue(string sheetType, string branchNo)
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            using (DbContextTransaction trans = repository.Database.BeginTransaction())
            {
                int rows = repository.Database.ExecuteSqlCommand(
                    "UPDATE t_sys_sheet_no SET sheet_value = sheet_value + 1 WHERE sheet_type = @sheet_type AND branch_no = @branch_no",
                    new SqlParameter("@sheet_type", sheetType), new SqlParameter("@branch_no", branchNo));
                if (rows == 0)
                {
                    repository.Database.ExecuteSqlCommand(
                        "INSERT INTO t_sys_sheet_no (sheet_type, branch_no, sheet_value) VALUES (@sheet_type, @branch_no, 1)",
                        new SqlParameter("@sheet_type", sheetType), new SqlParameter("@branch_no", branchNo));
                }
                int value = repository.Database.SqlQuery<int>(
                    "SELECT sheet_value FROM t_sys_sheet_no WHERE sheet_type = @sheet_type AND branch_no = @branch_no",
                    new SqlParameter("@sheet_type", sheetType), new SqlParameter("@branch_no", branchNo)).First();
                trans.Commit();
                return value;
            }
        }
    }
}
