using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// The business layer behind the POS API, on the main database (connection string
    /// "issESHOP5"). It keeps no state, so one shared instance (PosService) serves every request.
    /// The parts: system values (here), member cards (.Vip), stored value and points (.Sav),
    /// recharges (.Recharge), items (.Item), reference data (.Base), operators (.Oper).
    /// </summary>
    public partial class PosServiceBll
    {
        private static readonly PosServiceBll _posService = new PosServiceBll();

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static PosServiceBll PosService
        {
            get { return _posService; }
        }

        /// <summary>
        /// The value of a system setting (t_sys_system), or defaultValue when it is missing or
        /// empty.
        /// </summary>
        public string GetSystemValue(string systemId, string defaultValue)
        {
            string value = Convert.ToString(Scalar("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = @sys_var_id",
                P("@sys_var_id", systemId)));
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// Every system setting, for the POS to keep.
        /// </summary>
        public DataTable GetSystemData()
        {
            return Query("SELECT sys_var_id, sys_var_value FROM t_sys_system ORDER BY sys_var_id");
        }

        private static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString; }
        }

        private static SqlParameter P(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = Open())
            {
                return Query(conn, null, sql, parameters);
            }
        }

        private static object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = Open())
            {
                return Scalar(conn, null, sql, parameters);
            }
        }

        private static int Execute(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = Open())
            {
                return Execute(conn, null, sql, parameters);
            }
        }

        private static DataTable Query(SqlConnection conn, SqlTransaction tran, string sql, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
            {
                cmd.Parameters.AddRange(parameters);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        private static object Scalar(SqlConnection conn, SqlTransaction tran, string sql, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
            {
                cmd.Parameters.AddRange(parameters);
                object value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        private static int Execute(SqlConnection conn, SqlTransaction tran, string sql, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
            {
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// An open connection, for work that runs in one transaction: a transaction disposed of
        /// without Commit is rolled back.
        /// </summary>
        private static SqlConnection Open()
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        private static decimal Dec(object value)
        {
            return value == null || value == DBNull.Value ? 0m : Convert.ToDecimal(value);
        }

        /// <summary>
        /// The number in value, 0 when it is none.
        /// </summary>
        private static decimal ParseDec(string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : 0m;
        }
    }
}
