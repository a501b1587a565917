using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ISHOP4.DAL
{
    /// <summary>
    /// Plain SQL access to the main database (connection string "issESHOP5").
    /// </summary>
    public static class DBHelper
    {
        /// <summary>
        /// Runs sql and returns its first result set. The connection is opened and closed here.
        /// </summary>
        public static DataTable GetData(string sql)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter da = new SqlDataAdapter(sql, ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString))
            {
                da.Fill(dt);
            }
            return dt;
        }
    }
}
