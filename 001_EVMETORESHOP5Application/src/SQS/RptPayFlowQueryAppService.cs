/*
 * Runs a payment-flow report against a separate SQL Server whose address and login come from
 * system settings, which are read and decrypted again on each call. Query turns the filter
 * conditions into WHERE clauses, and GetParams builds the matching parameters from the same keys.
 * GetViewData opens a new connection, runs the command and returns a DataTable, which
 * DataTableToDTO maps to row objects. CreateReportSum reruns Query to total the sale and pay
 * amounts. The public lookup methods feed branch, operator and payment-way pickers with prefix
 * matches on the same server.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Common;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.Common;
using System.Net;

namespace EVMETOR.ESHOP5.Application.SQS
{
    //支付流水统计账--START-支付流水登记账需要额外操作数据库
    public class RptPayFlowQueryAppService : BaseReportAppService<RptPayFlowQueryDTO>
    {
        /// <summary>
        /// Each filter key adds its clause only when its trimmed value is non-blank, using the same
        /// test that GetParams uses for its parameter. The two must stay in step, since SQL Server
        /// rejects a query whose placeholder has no supplied parameter.
        /// </summary>
        public override List<RptPayFlowQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // {0} takes the WHERE clause, and {1} and {2} set the order in which ROW_NUMBER
            // numbers the rows into rn. With oper_date desc, rn 1 is the latest flow.
            string sqlString = "select ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn,* from v_report_payflow {0}";
            StringBuilder innerSql = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin bound is inclusive and the end bound strict.
                innerSql.Append(@" and oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                innerSql.Append(@" and oper_date<@endDate");
            }

            // The text filters are prefix matches, because GetParams appends % to the value:
            // branch_no 01 matches both 01 and 0105.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                innerSql.Append(@" and branch_no like @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                innerSql.Append(@" and oper_id like @oper_id");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                innerSql.Append(@" and vip_no like @vip_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                innerSql.Append(@" and card_id like @card_id");
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                innerSql.Append(@" and pay_way like @pay_way");
            }

            // With no filters the clause is just where 1=1, which matches every row. The 1=1 lets
            // each appended filter begin with and.
            sqlString = string.Format(sqlString, innerSql.Length > 0 ? " where 1=1" + innerSql.ToString() : "where 1=1","oper_date","desc");


            try
            {
                // GetParams reads the same conditions plus time, which becomes the end bound when
                // the end date is today or later.
                DataTable dt = GetViewData(sqlString, GetParams(conditions, time));
                return DataTableToDTO(dt);
            }
            catch (Exception ex)
            {
                // Any failure, including a bad setting, a refused connection or a timeout, is
                // shown as this one message, with the original exception as its inner exception.
                throw new Exception("请在旧账薄--旧账薄配置 中完成配置再做查询", ex);
            }
            
        }
       
        /// <summary>
        /// Builds the summary by rerunning the full query and adding up its amounts. The summary's
        /// own timestamp is passed as time, so an end date of today or later stops at the same
        /// moment recorded in reportSum.time. When no rows match, total and row keep their
        /// defaults.
        /// </summary>
        public override ReportSumDTO<RptPayFlowQueryDTO> CreateReportSum(
           Dictionary<string, JToken> conditions, string currentOperId,
           string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptPayFlowQueryDTO> reportSum = new ReportSumDTO<RptPayFlowQueryDTO>();

            reportSum.time = DateTime.Now;
            RptPayFlowQueryDTO row = new RptPayFlowQueryDTO();

            List<RptPayFlowQueryDTO> queryResult = Query(0, 0, "oper_date", true, conditions, currentOperId,
              currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, reportSum.time);
            if (queryResult != null && queryResult.Count > 0)
            {
                // Missing amounts count as zero, so sale amounts of 10, null and 5.5 give 15.5.
                row.sale_amount = queryResult.Sum(x => { if (x.sale_amount == null) return 0; return x.sale_amount; });
                row.pay_amount = queryResult.Sum(x => {if (x.pay_amount == null) return 0; return x.pay_amount;});
                
                // total is the number of matching flow rows, not a sum of amounts.
                reportSum.total = queryResult.Count;
                reportSum.row = row;
            }
            return reportSum;
        }
        #region sqlserver数据操作方法
        /// <summary>
        /// Builds a fresh connection string on each call from five system settings. The address,
        /// port, user and password are DES-decrypted, while the database name is used as stored. It
        /// fills a DataTable with the result and disposes the connection whether the query succeeds
        /// or throws.
        /// </summary>
        private DataTable GetViewData(string sqlQuery, List<SqlParameter> cmdParams)
        {
            string ip = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_ip", ""), "CHANGEME");
            string port = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_port", ""), "CHANGEME");
            string database = _sysSetSrv.GetSystemValByVarId("prodid_svname", "");
            string uid = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_name", ""), "CHANGEME");
            string password = SIString.DESDecrypt(_sysSetSrv.GetSystemValByVarId("prodid_pwd", ""), "CHANGEME");
            string conStr = "";
            // Port 1433 is the SQL Server default, so it is left out of Data Source. Any other
            // port is written after the host with a comma, as in host,1500.
            if (port.Equals("1433"))
            {
                // A Connect Timeout of 5 seconds makes an unreachable server fail quickly. The
                // local host name is sent as Workstation ID so the session can be identified on
                // the server.
                conStr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=5;Workstation ID={4};Application Name={5}", ip, database, uid, password, Dns.GetHostName().Trim(), "getViewData");
            }
            else
            {
                conStr = string.Format("Data Source={0},{1};Initial Catalog={2};User ID={3};Password={4};Connect Timeout=5;Workstation ID={5};Application Name={6}", ip, port, database, uid, password, Dns.GetHostName().Trim(), "getViewData");
            }
            SqlConnection sqlConn = new SqlConnection(conStr);
            try
            {
                DataTable result = new DataTable();
                SqlCommand cmd = new SqlCommand(sqlQuery, sqlConn);
                // Binds the parameters and sets the 120-second command timeout before the adapter
                // runs the command.
                PrepareCommand(cmd, sqlConn, null, sqlQuery, cmdParams);
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd);
                sqlConn.Open();
                sqlAdapter.Fill(result);
                sqlConn.Close();
                return result;
            }
            finally
            {
                // Disposal runs in every case, so a failed Open or Fill does not leave the
                // connection open.
                if (sqlConn != null) sqlConn.Dispose();
            }
        }

        /// <summary>
        /// Sets the text, connection, command type, timeout and optional transaction on the
        /// command, then adds the listed parameters. A parameter whose Value is null is not added
        /// at all. Every caller shown passes null for the transaction.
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
            // 120 seconds for the query itself, separate from the 5-second connect timeout in the
            // connection string.
            cmd.CommandTimeout = 120;
            if (cmdParms != null)
            {
                foreach (SqlParameter parameter in cmdParms)
                {
                    if (parameter.Value != null)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                }
            }
        }
        /// <summary>
        /// Maps each row of v_report_payflow to a DTO by column name. A null or empty table gives
        /// an empty list, and a column missing from the result makes Field throw.
        /// </summary>
        private List<RptPayFlowQueryDTO> DataTableToDTO(DataTable dt)
        {
            List<RptPayFlowQueryDTO> result = new List<RptPayFlowQueryDTO>();
            
            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < dt.Rows.Count; i++) {
           
                // rn is read as long because ROW_NUMBER yields bigint. oper_date is read as a
                // non-nullable DateTime, so a null date in the view makes Field throw. The amounts
                // are read as decimal? and may be null.
                result.Add(new RptPayFlowQueryDTO
                {
                    rn= dt.Rows[i].Field<long>("rn"),
                    branch_no = dt.Rows[i].Field<string>("branch_no"),
                    branch_name = dt.Rows[i].Field<string>("branch_name"),
                    flow_no = dt.Rows[i].Field<string>("flow_no"),
                    oper_date = dt.Rows[i].Field<DateTime>("oper_date"),
                    sell_way = dt.Rows[i].Field<string>("sell_way"),
                    sale_amount = dt.Rows[i].Field<decimal?>("sale_amount"),
                    pay_way = dt.Rows[i].Field<string>("pay_way"),
                    pay_amount = dt.Rows[i].Field<decimal?>("pay_amount"),
                    card_no = dt.Rows[i].Field<string>("card_no"),
                    card_id = dt.Rows[i].Field<string>("card_id"),
                    vip_no = dt.Rows[i].Field<string>("vip_no"),
                    vip_name = dt.Rows[i].Field<string>("vip_name"),
                    oper_id=dt.Rows[i].Field<string>("oper_id"),
                    oper_name = dt.Rows[i].Field<string>("oper_name"),
                    sale_man = dt.Rows[i].Field<string>("sale_man"),
                    sale_name = dt.Rows[i].Field<string>("sale_name"),
                    voucher_no = dt.Rows[i].Field<string>("voucher_no")
                });
            }
            return result;
        }
        /// <summary>
        /// Maps branch rows from v_rpt_branch. trade_type is selected by the branch queries but is
        /// not copied into the DTO.
        /// </summary>
        private List<BranchDTO> DataTableToBranchDTO(DataTable dt)
        {
            List<BranchDTO> result = new List<BranchDTO>();

            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                result.Add(new BranchDTO
                {
                 id= dt.Rows[i].Field<string>("branch_no"),
                name= dt.Rows[i].Field<string>("branch_name"),
                man= dt.Rows[i].Field<string>("branch_man"),
                tel = dt.Rows[i].Field<string>("branch_tel")
                });
            }
            return result;
        }
        /// <summary>
        /// Maps operator rows to id and name pairs. A null or empty table gives an empty list.
        /// </summary>
        private List<OperDTO> DataTableToOperDTO(DataTable dt)
        {
            List<OperDTO> result = new List<OperDTO>();

            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                result.Add(new OperDTO
                {
                    id = dt.Rows[i].Field<string>("oper_id"),
                    name= dt.Rows[i].Field<string>("oper_name")
                });
            }
            return result;
        }
        /// <summary>
        /// Maps payment-way rows. rate stays null when the view has no value for it.
        /// </summary>
        private List<PayWayDTO> DataTableToPayWayDTO(DataTable dt)
        {
            List<PayWayDTO> result = new List<PayWayDTO>();

            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                result.Add(new PayWayDTO
                {
                    pay_way = dt.Rows[i].Field<string>("pay_way"),
                    pay_memo = dt.Rows[i].Field<string>("pay_memo"),
                    pay_name= dt.Rows[i].Field<string>("pay_name"),
                    rate= dt.Rows[i].Field<decimal?>("rate")
                });
            }
            return result;
        }
        #endregion
        #region
        /// <summary>
        /// Query builds its own SQL and sort order, so these three overrides return empty strings.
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
        /// Adds one parameter for each condition that Query turned into a clause, using the same
        /// key test, so the placeholders and the list match. Text values are trimmed and given a
        /// trailing % for prefix LIKE matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // The fallback bound is used only when the value converts to no date.
                DateTime realBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    realBeginDate = beginDate.Value;
                }
                paList.Add(new SqlParameter("@beginDate", realBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime realEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When time is given, an end date of today or later ends at that exact moment.
                    // A report run at 14:30 with an end date of today keeps rows before 14:30, and
                    // an end date next week is also cut off at 14:30 today.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        realEndDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the whole end day counts: an end date of 2020-03-05 becomes
                        // 2020-03-06 00:00:00, which the strict "<" leaves out.
                        realEndDate = endDate.Value.AddDays(1);
                    }
                }

                paList.Add(new SqlParameter("@endDate", realEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A branch_no of 01 is sent as 01%. Later key tests retrim the same value, so the
                // parameter always matches a clause Query added.
                paList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                paList.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                paList.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim() + "%"));
            }
            return paList;
        }
        #endregion
        #region ref
        /// <summary>
        /// Lists branches whose number starts with the trimmed query condition. It lists every
        /// branch when the key is absent or blank.
        /// </summary>
        public List<BranchDTO> QueryBranches(Dictionary<string, JToken> conditions)
        {
            string sqlString = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch {0}";
            StringBuilder innerSql = new StringBuilder();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                innerSql.Append(@" and branch_no like @query");
            }
            sqlString = string.Format(sqlString, innerSql.Length > 0 ? " where 1=1  " + innerSql.ToString() : " where 1=1  ");
          
            List<SqlParameter> paList = new List<SqlParameter>();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                paList.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim() + "%"));
            }

            DataTable dt = GetViewData(sqlString, paList);
            return DataTableToBranchDTO(dt);
        }
        /// <summary>
        /// This is a prefix match, so 01 returns 01 and every branch beginning with 01. A null
        /// branch_no becomes "%" and matches all branches.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string branch_no)
        {

            string sqlString = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch  where   branch_no like @branch_no";
            
            List<SqlParameter> paList = new List<SqlParameter>();
            paList.Add(new SqlParameter("@branch_no", branch_no + "%"));

            DataTable dt = GetViewData(sqlString, paList);
            return DataTableToBranchDTO(dt);
        }
        /// <summary>
        /// Returns null, not an empty list, when oper_id is blank after trimming. Otherwise it
        /// returns the operators whose id starts with the untrimmed oper_id.
        /// </summary>
        public List<OperDTO> QueryOperById(string oper_id)
        {
            if (string.IsNullOrEmpty(oper_id.Trim()))
            {
                return null;
            }
            string sqlString = "select oper_id,oper_name from v_rpt_oper where  oper_id like @oper_id";
            List<SqlParameter> paList = new List<SqlParameter>();
            paList.Add(new SqlParameter("@oper_id", oper_id + "%"));

            DataTable dt = GetViewData(sqlString, paList);
            return DataTableToOperDTO(dt);
        }
        /// <summary>
        /// query is not trimmed, unlike in QueryBranches, so a query of spaces is matched
        /// literally. A null or empty query lists every operator.
        /// </summary>
        public List<OperDTO> QueryOpers(string query)
        {
            string sqlString = "select oper_id,oper_name from v_rpt_oper {0}";
            StringBuilder innerSql = new StringBuilder();

            if (!string.IsNullOrEmpty(query))
            {
                innerSql.Append(@" and oper_id like @query");
            }
            sqlString = string.Format(sqlString, innerSql.Length > 0 ? " where 1=1  " + innerSql.ToString() : " where 1=1  ");
            List<SqlParameter> paList = new List<SqlParameter>();
           
            if (!string.IsNullOrEmpty(query))
            {
                paList.Add(new SqlParameter("@query", query + "%"));
            }

            DataTable dt = GetViewData(sqlString, paList);
            return DataTableToOperDTO(dt);
        }

        /// <summary>
        /// Returns null for a blank pay_way. Otherwise it returns every payment way whose code
        /// starts with the untrimmed value.
        /// </summary>
        public List<PayWayDTO> QueryPayWayById(string pay_way)
        {
            if (string.IsNullOrEmpty(pay_way.Trim()))
            {
                return null;
            }
            string sqlString = "select pay_way,pay_name,pay_memo,rate from v_rpt_payway where  pay_way like @pay_way";
            List<SqlParameter> paList = new List<SqlParameter>();
            paList.Add(new SqlParameter("@pay_way", pay_way + "%"));

            DataTable dt = GetViewData(sqlString, paList);
            return DataTableToPayWayDTO(dt);
        }
        /// <summary>
        /// A null or empty query lists every payment way. Any other value, spaces included, is used
        /// untrimmed as a code prefix.
        /// </summary>
        public List<PayWayDTO> QueryPayWay(string query)
        {
            string sqlString = "select pay_way,pay_name,pay_memo,rate from v_rpt_payway {0}";
            StringBuilder innerSql = new StringBuilder();

            if (!string.IsNullOrEmpty(query))
            {
                innerSql.Append(@" and pay_way like @query");
            }
            sqlString = string.Format(sqlString, innerSql.Length > 0 ? " where 1=1  " + innerSql.ToString() : " where 1=1  ");
            List<SqlParameter> paList = new List<SqlParameter>();

            if (!string.IsNullOrEmpty(query))
            {
                paList.Add(new SqlParameter("@query", query + "%"));
            }

            DataTable dt = GetViewData(sqlString, paList);
            return DataTableToPayWayDTO(dt);
        }
        #endregion
    }
    //支付流水统计账--END
}
