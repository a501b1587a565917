using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Sys
{
    /// <summary>
    /// 审核基础设置: which sheet kinds approve under audit grants (t_sys_audit_base_set).
    /// </summary>
    public class AuditBaseSetAppService : BaseAppService
    {
        /// <summary>
        /// Whether audit grants are on for the sheet kind (e.g. "PO"); off when it has no row.
        /// </summary>
        public bool GetAuGrantBySheetId(string sheetId)
        {
            return Repository.Database.SqlQuery<string>(
                "SELECT is_open FROM t_sys_audit_base_set WHERE sheet_id = @sheet_id",
                new SqlParameter("@sheet_id", sheetId)).FirstOrDefault() == "1";
        }
    }
}
