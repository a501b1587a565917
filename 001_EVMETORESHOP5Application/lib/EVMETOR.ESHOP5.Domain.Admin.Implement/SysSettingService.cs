/*
 * Reads t_sys_system rows as string settings. GetSystemValByVarId fetches one variable by id
 * through a SQL parameter. Each typed getter supplies only the variable id and the default used
 * when the value is missing or blank.
 */
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// Reads the system settings from t_sys_system on every call.
    /// </summary>
    public class SysSettingService : ISysSettingService
    {
        public string GetSystemValByVarId(string varId, string defaultValue)
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                // FirstOrDefault yields null when no row matches, and a NULL column also comes
                // back as null; both fall through to the default.
                string value = repository.Database.SqlQuery<string>(
                    "SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = @sys_var_id",
                    new SqlParameter("@sys_var_id", varId)).FirstOrDefault();
                // An empty stored value counts as unset: date_format stored as "" returns
                // "yyyy-MM-dd". A value of spaces only is not empty and is returned as it is.
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
        }

        public string GetDateFormat()
        {
            return GetSystemValByVarId("date_format", "yyyy-MM-dd");
        }

        public string GetQtyFormat()
        {
            return GetSystemValByVarId("qty_format", "0.00");
        }

        public string GetAmountFormat()
        {
            return GetSystemValByVarId("amount_format", "0.00");
        }

        public string GetPriceFormat()
        {
            return GetSystemValByVarId("price_format", "0.00");
        }

        public string GetRateFormat()
        {
            return GetSystemValByVarId("rate_format", "0.00");
        }

        public string DataBaseVersion()
        {
            // With an empty default, callers cannot tell a missing row from an empty stored value.
            return GetSystemValByVarId("database_version", string.Empty);
        }
    }
}
