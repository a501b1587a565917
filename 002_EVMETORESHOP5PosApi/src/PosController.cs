/*
 * Exposes POS endpoints for a reachability probe, a system value read through bll, and the
 * issESHOP5 connection string with its login keys removed; the calls share nothing but the
 * inherited bll.
 */
using JalviNo.eShop.FrameWorkLib;

using System.Web.Http;
using JalviNo.eShop.PosModel;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.WEBSERVICE;
using JalviNo.eShop.PosModel.common;
using System.Configuration;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.PosApi
{
    /// <summary>
    /// POS升级接口
    /// </summary>
    public class POSController : POSControllerBase
    {
        [HttpGet, HttpPost]
        public bool TestConnection()
        {
            // Returns true without touching bll or the database, over GET or POST.
            return true;
        }
        [Trace(TraceLevel = TraceLevel.Sys)]
        [HttpPost]
        public string GetDBSystemValue(string systemId,string strSystemValue)
        {
            return bll.GetSystemValue(systemId, strSystemValue);
        }

        /// <summary>
        /// The database connection without its credentials, which no unauthenticated caller gets.
        /// </summary>
        [HttpPost]
        public string GetConnection()
        {
            SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString);
            // Remove ignores absent keys, so a string without them comes back unchanged; a missing
            // issESHOP5 entry throws earlier.
            connection.Remove("User ID");
            connection.Remove("Password");
            return connection.ConnectionString;
        }

    }
}
