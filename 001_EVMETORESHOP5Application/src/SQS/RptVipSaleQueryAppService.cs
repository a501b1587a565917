/*
 * Runs a member sales report and branch lookups against a separately configured SQL Server
 * database rather than the application's own store. Query builds a WHERE clause from the request
 * conditions, GetParams builds the matching SqlParameter list, and GetViewData opens a short-lived
 * connection from encrypted system settings and fills a DataTable. DataTableToDTO and
 * DataTableToBranchDTO map the rows to DTOs. CreateReportSum reruns Query with a single timestamp
 * and totals quantity and money. The filter keys checked in Query and GetParams must stay
 * identical, because each placeholder in the SQL needs its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain;
using System.Text;
using System.Net;

namespace EVMETOR.ESHOP5.Application.SQS
{
    /// <summary>
    /// 销售查询报表 AppService service implementation.
    /// </summary>
    public class RptVipSaleQueryAppService : BaseReportAppService<RptVipSaleQueryDTO>
    {
     
        /// <summary>
        /// Builds the numbered SQL over v_report_vipsale, runs it with GetParams' list and maps
        /// every returned row; rows are numbered by oper_date descending.
        /// </summary>
        public override List<RptVipSaleQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string strSql = "select ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn,* from v_report_vipsale {0}";
            StringBuilder sqlWhere = new StringBuilder();


            // Each filter is added only when its key exists and its trimmed text is non-empty, the
            // same test GetParams uses, so every placeholder appended here gets a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" and oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" and oper_date<@endDate");
            }
            // The branch, card and item filters use LIKE because GetParams appends '%', making
            // each a prefix match.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" and branch_no like @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" and card_id like @card_id");
            }
            if (conditions.ContainsKey("Item_no") && !string.IsNullOrEmpty(conditions["Item_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" and Item_no like @Item_no");
            }

            // Fills {0} with the where clause, {1} with oper_date and {2} with desc; "1=1" lets
            // every appended filter begin with " and", including when none were added.
            strSql = string.Format(strSql, sqlWhere.Length > 0 ? " where 1=1" + sqlWhere.ToString() : "where 1=1" , "oper_date", "desc");

            try
            {

                DataTable dt = this.GetViewData(strSql, this.GetParams(conditions, time));

                return DataTableToDTO(dt);
            }
            catch (Exception ex)
            {
                 // Any failure, bad SQL or a wrong parameter included, is shown to the user as a
                 // configuration message; the original exception is kept as its inner exception.
                 throw new Exception("请在旧账薄--旧账薄配置 中完成配置再做查询", ex);

            }

        }

        /// <summary>
        /// Stamps one moment on the summary and passes it to Query as time. With an end date of
        /// today or later, that moment becomes the upper bound, so the totals cover exactly the
        /// rows up to the stamped time.
        /// </summary>
        public override ReportSumDTO<RptVipSaleQueryDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptVipSaleQueryDTO> rs = new ReportSumDTO<RptVipSaleQueryDTO>();
            rs.time = System.DateTime.Now;

            List<RptVipSaleQueryDTO> rows = Query(0, 0, "oper_date", true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, rs.time);
            RptVipSaleQueryDTO row = new RptVipSaleQueryDTO();
            // With no rows, total and row keep their defaults from the new ReportSumDTO.
            if (rows != null && rows.Count > 0)
            {
                // Null quantities and amounts count as zero; for values 2, null and 3 the sum is
                // 5.
                row.sale_qnty = rows.Sum(x => x.sale_qnty == null ? 0 : x.sale_qnty);
                row.sale_money = rows.Sum(x => x.sale_money == null ? 0 : x.sale_money); 
                rs.total = rows.Count;
                rs.row = row;
            }

            return rs;
        }




        /// <summary>
        /// Reads host, port, login and password from system settings, decrypting all but the
        /// database name, and runs the query on a new connection each call.
        /// </summary>
        private DataTable GetViewData(string sqlQuery, List<SqlParameter> cmdParams)
        {

            string ip = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_ip", ""), "CHANGEME");
            string sqlPort = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_port", ""), "CHANGEME");
            string dbName = _sysSetSrv.GetSystemValByVarId("prodid_svname", "");
            string userName = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_name", ""), "CHANGEME");
            string pass = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_pwd", ""), "CHANGEME");
            string conn = "";
            // Port 1433 leaves the port out of Data Source; any other value is written as
            // "host,port". The connect timeout is 5 seconds.
            if (sqlPort.Equals("1433"))
                conn = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=5;Workstation ID={4};Application Name={5}", ip, dbName, userName, pass, Dns.GetHostName().Trim(), "getViewData");
            else
                conn = string.Format("Data Source={0},{5};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=5;Workstation ID={4};Application Name={6}", ip, dbName, userName, pass, Dns.GetHostName().Trim(), sqlPort, "getViewData");

            SqlConnection connection = new SqlConnection(conn);
            // The finally block disposes the connection even when Open or Fill throws, so the
            // explicit Close runs only on success.
            try
            {
                DataTable dt = new DataTable();
                SqlCommand cmd = new SqlCommand(sqlQuery, connection);
                PrepareCommand(cmd, connection, null, sqlQuery, cmdParams);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                connection.Open();
                da.Fill(dt);
                connection.Close();
                return dt;
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }
        }

        /// <summary>
        /// Sets text, type, optional transaction and a 120-second command timeout, then adds only
        /// parameters whose Value is not null.
        /// </summary>
        private void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, List<SqlParameter> cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 120;
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    if (parm.Value != null)
                        cmd.Parameters.Add(parm);
            }
        }

        /// <summary>
        /// Returns an empty list for a null or empty table; otherwise one DTO per row, in table
        /// order.
        /// </summary>
        private List<RptVipSaleQueryDTO> DataTableToDTO(DataTable dt)
        {
            List<RptVipSaleQueryDTO> rows = new List<RptVipSaleQueryDTO>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return rows;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                // rn is read as long because ROW_NUMBER yields a bigint; oper_date is read as a
                // non-nullable DateTime although the DTO property is nullable.
                RptVipSaleQueryDTO rowDTO = new RptVipSaleQueryDTO{ 
                    rn= row.Field<long>("rn"),
                    branch_no= row.Field<string>("branch_no"),
                    branch_name= row.Field<string>("branch_name"),
                    flow_no= row.Field<string>("flow_no"),
                    oper_date=row.Field<DateTime> ("oper_date"),
                    item_clsno=  row.Field<string> ("item_clsno"),
                    item_no= row.Field<string> ("item_no"),
                    item_name= row.Field<string> ("item_name"),
                    source_price= row.Field<decimal?> ("source_price"),
                    sale_price= row.Field<decimal?>("sale_price"),
                    sale_qnty= row.Field<decimal?> ("sale_qnty"),
                    sale_money= row.Field<decimal?> ("sale_money"),
                    oper_id= row.Field<string> ("oper_id"),
                    sale_man= row.Field<string> ("sale_man"),
                    card_id= row.Field<string> ("card_id"),
                    vip_name= row.Field<string> ("vip_name"),
                    mobile= row.Field<string>("mobile")
                };
                rows.Add(rowDTO);
            }
            return rows;

        }

        /// <summary>
        /// Returns an empty string; Query here builds its own SQL instead.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return "";
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "";
        }

        /// <summary>
        /// Builds one parameter per active filter, using the same presence and non-empty test as
        /// Query.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                // If the text does not yield a date, the lower bound falls back to midnight of 1
                // January 1900.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginTime = (DateTime)beginDate;
                sqlParams.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Without a parsed date the upper bound falls back to 9999-01-01.
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, when a time is given, is replaced by that
                    // time. An earlier day D becomes midnight after D, so "oper_date < @endDate"
                    // still includes all of D.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time!=null)
                        endTime = (DateTime)time;
                    else
                        endTime = ((DateTime)endDate).AddDays(1);

                }
                sqlParams.Add(new SqlParameter("@endDate", endTime));

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed text plus '%': "01" becomes "01%", matching "010" and "0123".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("Item_no") && !string.IsNullOrEmpty(conditions["Item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@Item_no", conditions["Item_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }

        /// <summary>
        /// Maps branch_no, branch_name, branch_man and branch_tel to id, name, man and tel;
        /// trade_type is selected but not mapped.
        /// </summary>
        private List<BranchDTO> DataTableToBranchDTO(DataTable dt)
        {
            List<BranchDTO> rows = new List<BranchDTO>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return rows;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                BranchDTO rowDTO = new BranchDTO
                {
                    id = row.Field<string>("branch_no"),
                    name = row.Field<string>("branch_name"),
                    man = row.Field<string>("branch_man"),
                    tel = row.Field<string>("branch_tel"),

                };
                rows.Add(rowDTO);
            }
            return rows;

        }
        /// <summary>
        /// Lists branches from v_rpt_branch, filtered by a branch_no prefix when the "query"
        /// condition is present and non-empty.
        /// </summary>
        public List<BranchDTO> QueryBranches(Dictionary<string, JToken> conditions)
        {
            string strSql = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch {0}";
            StringBuilder sqlWhere = new StringBuilder();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" and branch_no like @query");
            }

            // With no filter the clause is just "where 1=1", so every branch in the view is
            // returned.
            strSql = string.Format(strSql, sqlWhere.Length > 0 ? " where 1=1  " + sqlWhere.ToString() : " where 1=1  ");


            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim() + "%"));
            }
            DataTable dt = this.GetViewData(strSql, sqlParams);

            return DataTableToBranchDTO(dt);
        }

        /// <summary>
        /// Appends '%' to the given number, so this is a prefix match that can return several
        /// branches. A null argument becomes "%" by string concatenation and matches every branch.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string  branch_no)
        {
            string strSql = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch " +
                " where " +
                "   branch_no like @branch_no";

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@branch_no", branch_no + "%"));
            DataTable dt = this.GetViewData(strSql, sqlParams);

            return DataTableToBranchDTO(dt);
        }

    }

    /// <summary>
    /// 销售查询报表 DTO类
    /// </summary>
    public class RptVipSaleQueryDTO : BaseReportDTO
    {

        public string branch_no
        {
            get;
            set;
        }
        public string branch_name
        {
            get;
            set;
        }
        public string flow_no
        {
            get;
            set;
        }
        public DateTime? oper_date
        {
            get;
            set;
        }
        public string item_clsno
        {
            get;
            set;
        }
        public string item_no
        {
            get;
            set;
        }
        public string item_name
        {
            get;
            set;
        }
        public decimal? source_price
        {
            get;
            set;
        }
        public decimal? sale_price
        {
            get;
            set;
        }
        /// <summary>
        /// May be null; CreateReportSum treats null as zero when totalling.
        /// </summary>
        public decimal? sale_qnty
        {
            get;
            set;
        }
        /// <summary>
        /// May be null; CreateReportSum treats null as zero when totalling.
        /// </summary>
        public decimal? sale_money
        {
            get;
            set;
        }
        public string oper_id
        {
            get;
            set;
        }
        public string sale_man
        {
            get;
            set;
        }
        public string card_id
        {
            get;
            set;
        }
        public string vip_name
        {
            get;
            set;
        }
        public string mobile
        {
            get;
            set;
        }

    }

}
