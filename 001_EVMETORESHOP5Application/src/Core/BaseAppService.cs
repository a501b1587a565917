using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Root of the application services: the repository, the settings and grant services, and
    /// the branches an operator may see.
    /// </summary>
    public class BaseAppService
    {
        public BaseAppService()
        {
            Repository = new EvmetorRepository();
            SysSettingSrv = new SysSettingService();
            GrantSrv = new OperGrantService();
        }

        protected EvmetorRepository Repository { get; private set; }

        protected ISysSettingService SysSettingSrv { get; private set; }

        protected IOperGrantService GrantSrv { get; private set; }

        /// <summary>
        /// The 4-character branch units the login may see: the units of its area for an area
        /// login, every unit for the head office, else the login's own unit. An operator who
        /// belongs to another unit than the head office sees only that unit, and an unknown
        /// operator sees nothing. An empty operId (the stock reports with Look_Other_Stock on)
        /// leaves out the operator and the login's own unit, so a branch login sees every unit.
        /// </summary>
        protected List<string> GetGrantBranchList(string operId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var units = Repository.t_bd_branch_info.AsQueryable();
            if (isAreaLogin)
            {
                string area = (currentAreaNo ?? string.Empty).Trim();
                units = units.Where(b => b.branch_clsno.StartsWith(area));
            }
            else if (!string.IsNullOrEmpty(operId) && (currentBranchNo ?? string.Empty).Trim() != "0000")
            {
                string unit = Unit(currentBranchNo);
                units = units.Where(b => b.branch_no.Substring(0, 4) == unit);
            }
            if (!string.IsNullOrEmpty(operId))
            {
                var oper = Repository.t_sys_operator.FirstOrDefault(o => o.oper_id == operId);
                if (oper == null)
                {
                    return new List<string>();
                }
                string operUnit = Unit(oper.branch_no);
                if (operUnit != "0000")
                {
                    units = units.Where(b => b.branch_no.Substring(0, 4) == operUnit);
                }
            }
            return units.Select(b => b.branch_no.Substring(0, 4)).Distinct().OrderBy(b => b).ToList();
        }

        /// <summary>
        /// GetGrantBranchList as a SQL list of quoted branch numbers ('0001','0002'), or "" when
        /// nothing is granted. With withHead false the head office "0000" is left out.
        /// </summary>
        protected string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool withHead)
        {
            var list = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (!withHead)
            {
                list.Remove("0000");
            }
            return string.Join(",", list.Select(b => "'" + b.Replace("'", "''") + "'"));
        }

        /// <summary>
        /// Appends the item conditions of the operator's grants to a stock query (aliases a, b
        /// and c). Operators carry no item grants in this schema, so every item stays visible.
        /// </summary>
        protected void SetItemGrant(string operId, StringBuilder where)
        {
        }

        /// <summary>
        /// The value of a LIKE parameter: a prefix match when isPart, else the exact value.
        /// </summary>
        protected string GetExactOrPartParam(string value, bool isPart)
        {
            return isPart ? value + "%" : value;
        }

        /// <summary>
        /// Writes the rows to a new file {name}_{time}_{id} under ~/ExportFiles (.xlsx from 65535 rows,
        /// else .xls) and returns its path relative to the site root. Needs a live HttpContext.
        /// </summary>
        protected static string WriteExportFile(List<object> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string name)
        {
            bool is2007 = rows.Count >= 65535;
            string fileName = string.Format("{0}_{1}_{2}.{3}", name, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), Guid.NewGuid().ToString("N"), is2007 ? "xlsx" : "xls");
            string serverExportPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            Directory.CreateDirectory(serverExportPath);
            string path = Path.GetFullPath(Path.Combine(serverExportPath, fileName));
            if (!path.StartsWith(Path.GetFullPath(serverExportPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("导出文件名无效！");
            }
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX(rows, columns, formatters, styles, path, false);
            }
            else
            {
                ExcelHelper.GenerateExcel(rows, columns, formatters, styles, path, false);
            }
            return "ExportFiles/" + fileName;
        }

        private static string Unit(string branchNo)
        {
            string no = (branchNo ?? string.Empty).Trim();
            return no.Length > 4 ? no.Substring(0, 4) : no;
        }
    }
}
