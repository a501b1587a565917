using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace LibraryExample
{
    /// <summary>
    /// Calls the application library the way its web callers do: the branch picker, then one page
    /// and the total row of the supplier branch sales report, as operator 1001 at the head office.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            int total;
            var branches = new CommonAppService().QueryBranches("0000", "0", false, "", "", "", "", "", 1, 20, out total, "1001");
            Console.WriteLine("Branches:");
            foreach (var branch in branches)
            {
                Console.WriteLine("  {0} {1}", branch.id, branch.name);
            }

            var conditions = new Dictionary<string, JToken>
            {
                { "beginDate", DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd") },
                { "endDate", DateTime.Today.ToString("yyyy-MM-dd") }
            };
            var report = new RptSupplierBranchSaleAppService();
            var sum = report.CreateReportSum(conditions, "1001", "0000", "0", false, "");
            var rows = report.Query(1, 20, "", true, conditions, "1001", "0000", "0", false, "", sum.time);
            Console.WriteLine("Supplier branch sales, last month: {0} rows, sales {1:0.00}", sum.total, sum.row.sale_amt ?? 0);
            foreach (var row in rows)
            {
                Console.WriteLine("  {0} {1} {2} {3:0.00}", row.main_sup, row.branch_no, row.branch_name, row.sale_amt);
            }
        }
    }
}
