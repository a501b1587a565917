/*
 * Runs the stock in/out detail report and its branch lookups against a second SQL Server database,
 * whose connection settings come from system values through _sysSetSrv. Query builds a WHERE
 * clause from the conditions it finds, GetParams builds the matching parameters, GetViewData opens
 * a fresh connection and fills a DataTable, and DataTableToDTO maps each row to a
 * RptImflowQueryDTO. CreateReportSum runs Query once with the current time and totals the quantity
 * and amount columns. QueryBranches and QueryBranchById use the same connection path to read
 * branches by branch number prefix.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.SQS
{

    /// <summary>
    /// 进销明晰表查询
    /// </summary>
    public class RptImflowQueryAppService : BaseReportAppService<RptImflowQueryDTO>
    {
        /// <summary>
        /// Builds the SQL from a template whose {0} is the WHERE clause, with {1} and {2} fixed to
        /// "oper_date" and "desc", so rn numbers rows from newest to oldest. The time argument is
        /// passed only to GetParams, where it can become the end bound.
        /// </summary>
        public override List<RptImflowQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,DateTime? time)
        {
            string sql = "select ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn,* from v_report_imflow {0}";

            StringBuilder sb = new StringBuilder();

            // Each condition is added only when its key is present and its trimmed text is not
            // empty. GetParams repeats these same tests, so a clause here and its parameter there
            // appear together; changing one test without the other leaves the SQL naming a
            // parameter that was never sent.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin bound is inclusive and the end bound strict.
                sb.Append(" and oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" and oper_date<@endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The three like filters are prefix matches, because GetParams appends "%" to the
                // trimmed value. For example, a branch_no of " 01 " becomes "01%" and matches 01
                // and 0102.
                sb.Append(" and branch_no like @branch_no");
            }
            if (conditions.ContainsKey("Item_no") && !string.IsNullOrEmpty(conditions["Item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" and Item_no like @Item_no");
            }
            if (conditions.ContainsKey("trans_name") && !string.IsNullOrEmpty(conditions["trans_name"].ToObject<string>().Trim()))
            {
                sb.Append(" and trans_name like @trans_name");
            }
            // "where 1=1" is always emitted so every appended clause can start with " and". With
            // no conditions, the result ends in "from v_report_imflow where 1=1".
            sql = string.Format(sql, sb.Length > 0 ? " where 1=1" + sb.ToString() : "where 1=1", "oper_date", "desc");

            try
            {
                DataTable _dt = GetViewData(sql, GetParams(conditions, time));
                return DataTableToDTO(_dt);
            }
            catch (Exception ex)
            {
                // Any failure here, whether in connecting, running the SQL or mapping columns,
                // reaches the caller as this prompt to finish the old-ledger configuration, with
                // the original exception as its inner exception.
                throw new Exception("请在旧账薄--旧账薄配置 中完成配置再做查询", ex);
            }
        }
        /// <summary>
        /// Totals the report rows into one summary row. It stamps reportSum.time with DateTime.Now
        /// first and passes that value to Query, so when the end date is today or later the rows
        /// are cut at this same moment.
        /// </summary>
        public override ReportSumDTO<RptImflowQueryDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptImflowQueryDTO> reportSum = new ReportSumDTO<RptImflowQueryDTO>();
            RptImflowQueryDTO rowSum = new RptImflowQueryDTO();
            reportSum.time = DateTime.Now;
            var dtolist = Query(0, 0, "oper_date", true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, reportSum.time);
            if (dtolist != null)
            {
                // With no rows, total and row keep their default values from a new ReportSumDTO.
                if (dtolist.Count > 0)
                {
                    // Only quantities and amounts are totalled; the per-row prices and tax rates
                    // (in_price, out_price, purchase_tax, sale_tax) stay null in the summary row.
                    // A null value counts as zero, so rows with values 2, null and 3 sum to 5.
                    rowSum.in_qty = dtolist.Sum(x => (x.in_qty == null ? 0m : x.in_qty));
                    rowSum.in_amt = dtolist.Sum(x => (x.in_amt == null ? 0m : x.in_amt));
                    rowSum.in_cost_amt = dtolist.Sum(x => (x.in_cost_amt == null ? 0m : x.in_cost_amt));
                    rowSum.in_tax_amt = dtolist.Sum(x => (x.in_tax_amt == null ? 0m : x.in_tax_amt));
                    rowSum.purchase_tax_amt = dtolist.Sum(x => (x.purchase_tax_amt == null ? 0m : x.purchase_tax_amt));
                    rowSum.out_qty = dtolist.Sum(x => (x.out_qty == null ? 0m : x.out_qty));
                    rowSum.out_amt = dtolist.Sum(x => (x.out_amt == null ? 0m : x.out_amt));
                    rowSum.out_cost_amt = dtolist.Sum(x => (x.out_cost_amt == null ? 0m : x.out_cost_amt));
                    rowSum.out_tax_amt = dtolist.Sum(x => (x.out_tax_amt == null ? 0m : x.out_tax_amt));
                    rowSum.in_amt_sale_price = dtolist.Sum(x => (x.in_amt_sale_price == null ? 0m : x.in_amt_sale_price));
                    rowSum.differ_amt = dtolist.Sum(x => (x.differ_amt == null ? 0m : x.differ_amt));

                    reportSum.total = dtolist.Count;
                    reportSum.row = rowSum;
                }
            }
            return reportSum;
        }

        #region 查询SQS数据
        /// <summary>
        /// Opens a new connection for each call and disposes it in the finally block, even if Fill
        /// throws. The ip, port, user and password settings are DES-decrypted before use; the
        /// database name is used as stored.
        /// </summary>
        private DataTable GetViewData(string sqlQuery, List<SqlParameter> cmdParams)
        {
            string ip = this._sysSetSrv.GetSystemValByVarId("prodid_ip", "").DESDecrypt("DES_KEY_PLACEHOLDER");
            string port = this._sysSetSrv.GetSystemValByVarId("prodid_port", "").DESDecrypt("DES_KEY_PLACEHOLDER");
            string dbname = this._sysSetSrv.GetSystemValByVarId("prodid_svname", "");
            string user = this._sysSetSrv.GetSystemValByVarId("prodid_name", "").DESDecrypt("DES_KEY_PLACEHOLDER");
            string password = this._sysSetSrv.GetSystemValByVarId("prodid_pwd", "").DESDecrypt("DES_KEY_PLACEHOLDER");
            string connstr = "";
            // SQL Server's default port needs no suffix. Any other port is written after the host
            // with a comma, so host and port 1500 give "Data Source=host,1500".
            if (port.Equals("1433"))
            {
                // The connection timeout is 5 seconds, and the local host name is sent as the
                // Workstation ID.
                connstr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=5;Workstation ID={4};Application Name={5}", ip, dbname, user, password, Dns.GetHostName().Trim(), "getViewData");
            }
            else
            {
                connstr = string.Format("Data Source={0},{1};Initial Catalog={2};User ID={3};Password={4};Connect Timeout=5;Workstation ID={5};Application Name={6}", ip, port, dbname, user, password, Dns.GetHostName().Trim(), "getViewData");
            }
            SqlConnection connection = new SqlConnection(connstr);
            try
            {
                DataTable dt = new DataTable();
                SqlCommand cmd = new SqlCommand(sqlQuery, connection);
                PrepareCommand(cmd, connection, null, sqlQuery, cmdParams);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                connection.Open();
                sda.Fill(dt);
                connection.Close();
                return dt;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// Sets text, type and a 120-second command timeout. The transaction is attached only when
        /// one is passed; the callers in this class all pass null.
        /// </summary>
        private void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, List<SqlParameter> cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = CommandType.Text;
            //设置超时时间
            cmd.CommandTimeout = 120;
            if (cmdParms != null)
            {
                foreach (SqlParameter parameter in cmdParms)
                {
                    // A parameter whose Value is null is not added to the command. Any SQL that
                    // names it then fails when it runs.
                    if (parameter.Value != null)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                }
            }
        }
        /// <summary>
        /// Maps every row by column name with Field&lt;T&gt;. A missing column or a wrong type
        /// throws, and inside Query that exception is rewrapped as the configuration message.
        /// </summary>
        private List<RptImflowQueryDTO> DataTableToDTO(DataTable dt)
        {
            List<RptImflowQueryDTO> dtos = new List<RptImflowQueryDTO>();
            if (dt == null)
            {
                return dtos;
            }
            if (dt.Rows.Count == 0)
            {
                return dtos;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dtos.Add(new RptImflowQueryDTO()
                {
                    rn = dt.Rows[i].Field<Int64>("rn"),
                    branch_no = dt.Rows[i].Field<string>("branch_no"),
                    branch_name = dt.Rows[i].Field<string>("branch_name"),
                    item_no = dt.Rows[i].Field<string>("item_no"),
                    item_subno = dt.Rows[i].Field<string>("item_subno"),
                    item_name = dt.Rows[i].Field<string>("item_name"),
                    trans_name = dt.Rows[i].Field<string>("trans_name"),
                    oper_date = dt.Rows[i].Field<DateTime?>("oper_date"),
                    in_qty = dt.Rows[i].Field<decimal?>("in_qty"),
                    in_price = dt.Rows[i].Field<decimal?>("in_price"),
                    in_amt = dt.Rows[i].Field<decimal?>("in_amt"),
                    in_cost_amt = dt.Rows[i].Field<decimal?>("in_cost_amt"),
                    in_tax_amt = dt.Rows[i].Field<decimal?>("in_tax_amt"),
                    purchase_tax = dt.Rows[i].Field<decimal?>("purchase_tax"),
                    purchase_tax_amt = dt.Rows[i].Field<decimal?>("purchase_tax_amt"),
                    out_qty = dt.Rows[i].Field<decimal?>("out_qty"),
                    out_price = dt.Rows[i].Field<decimal?>("out_price"),
                    out_amt = dt.Rows[i].Field<decimal?>("out_amt"),
                    out_cost_amt = dt.Rows[i].Field<decimal?>("out_cost_amt"),
                    sale_tax = dt.Rows[i].Field<decimal?>("sale_tax"),
                    out_tax_amt = dt.Rows[i].Field<decimal?>("out_tax_amt"),
                    in_amt_sale_price = dt.Rows[i].Field<decimal?>("in_amt_sale_price"),
                    differ_amt =dt.Rows[i].Field<decimal?>("differ_amt"),
                    sheet_no = dt.Rows[i].Field<string>("sheet_no")
                });
            }
            return dtos;
        }
        #endregion

        #region 重载方法
        /// <summary>
        /// Returns an empty string. This class builds its report SQL in Query and passes it to
        /// GetViewData itself.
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
        /// Builds one parameter for each clause that Query adds, using the same keys and the same
        /// non-empty tests.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // 1900-01-01 is the begin bound when the value converts to null.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime != null)
                    _beginTime = beginTime.Value;
                param.Add(new SqlParameter("@beginDate", _beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // 9999-01-01 is the end bound when the value converts to null.
                DateTime _etime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime != null)
                {
                    // An end date of today or later, with a time given, is replaced by that time.
                    // For example, an end date of today and a time of 14:30 today keep only rows
                    // before 14:30. Without a time, for instance when Query is called with null,
                    // the value moves to the next day instead.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        _etime = time.Value;
                    }
                    else
                    {
                        // Extends a date to the end of its day. A date-only value D becomes the
                        // next midnight, and with the strict < bound this keeps the whole of D.
                        _etime = endTime.Value.AddDays(1);
                    }
                }

                param.Add(new SqlParameter("@endDate", _etime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and then given a trailing "%" for the prefix like in Query.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("Item_no") && !string.IsNullOrEmpty(conditions["Item_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@Item_no", conditions["Item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trans_name") && !string.IsNullOrEmpty(conditions["trans_name"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@trans_name",  conditions["trans_name"].ToObject<string>().Trim() + "%"));
            }
            return param;
        }

        /// <summary>
        /// 转换leadSQS机构
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<BranchDTO> DataTableToBranchDTO(DataTable dt)
        {
            List<BranchDTO> dtos = new List<BranchDTO>();
            if (dt == null)
            {
                return dtos;
            }
            if (dt.Rows.Count == 0)
            {
                return dtos;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dtos.Add(new BranchDTO()
                {
                    id = dt.Rows[i].Field<string>("branch_no"),
                    name = dt.Rows[i].Field<string>("branch_name"),
                    man = dt.Rows[i].Field<string>("branch_man"),
                    tel = dt.Rows[i].Field<string>("branch_tel")
                });
            }
            return dtos;
        }
        /// <summary>
        /// Lists branches from v_rpt_branch, limited to branch numbers that start with the trimmed
        /// "query" value when one is given; otherwise it returns all of them. Like Query, it pairs
        /// a clause with its parameter under the same test.
        /// </summary>
        public List<BranchDTO> QueryBranches(Dictionary<string, JToken> conditions)
        {
            string sql = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch {0}";

            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                sb.Append(" and branch_no like @query");
            }
            sql = string.Format(sql, sb.Length > 0 ? " where 1=1  " + sb.ToString() : " where 1=1  ");
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                cmdParams.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim() + "%"));
            }
            DataTable _dt = GetViewData(sql, cmdParams);
            return DataTableToBranchDTO(_dt);
        }
        /// <summary>
        /// Matches by prefix, so it can return more than one branch: "01" also returns "010" and
        /// "0102". A null branch_no concatenates to "%" and so matches every branch.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string branch_no)
        {
            string sql = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch  where   branch_no like @branch_no";
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            cmdParams.Add(new SqlParameter("@branch_no", branch_no + "%"));
            DataTable _dt = GetViewData(sql, cmdParams);
            return DataTableToBranchDTO(_dt);
        }
        #endregion
    }
    /// <summary>
    /// Holds one row of the v_report_imflow view, with columns named as in the view; DataTableToDTO
    /// fills it by those names. Every amount, price, quantity and date is nullable, so a database
    /// null stays null here, while CreateReportSum counts such nulls as zero.
    /// </summary>
    public class RptImflowQueryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }

        public string item_name { get; set; }
        public string trans_name { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? in_qty { get; set; }
        public decimal? in_price { get; set; }
        public decimal? in_amt { get; set; }
        public decimal? in_cost_amt { get; set; }
        public decimal? in_tax_amt { get; set; }
        public decimal? purchase_tax { get; set; }

        public decimal? purchase_tax_amt { get; set; }
        public decimal? out_qty { get; set; }
        public decimal? out_price { get; set; }
        public decimal? out_amt { get; set; }
        public decimal? out_cost_amt { get; set; }
        public decimal? sale_tax { get; set; }
        public decimal? out_tax_amt { get; set; }
        public decimal? in_amt_sale_price { get; set; }
        public decimal? differ_amt { get; set; }
        public string sheet_no { get; set; }
    }

}
