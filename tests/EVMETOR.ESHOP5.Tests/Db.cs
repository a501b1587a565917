/*
 * Each call opens and closes its own connection from the issESHOP5 connection string, so the
 * helpers share no state between tests. Exec runs a statement for its side effects, and Query
 * fills a DataTable with the rows a statement returns.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// Runs the SQL a test needs to set up its rows, on the issESHOP5 catalog.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// The value is read from the test assembly's configuration on every access. The ASP.NET
        /// test site and the old-ledger catalog both build their connections from this value.
        /// </summary>
        public static string ConnectionString => ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString;

        public static void Exec(string sql, params SqlParameter[] parameters)
        {
            using (var conn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            using (var conn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                var dt = new DataTable();
                // Fill opens and closes the connection itself, which is why Query, unlike Exec,
                // never calls Open.
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }
    }
}
