/*
 * Builds and runs read-only SQL Server queries for a per-item sales-flow report and its lookup
 * lists of branches, operators, item classes and brands. The report path starts in Query, which
 * builds a WHERE clause from the conditions dictionary. GetParams supplies the matching
 * parameters, GetViewData opens a connection from system settings and fills a DataTable, and
 * DataTableToDTO maps the rows. CreateReportSum reuses Query and totals four money and quantity
 * columns in memory. The lookup methods follow the same pattern: build the SQL, bind prefix-match
 * parameters, call GetViewData, then map the rows with one of the DataTableTo* helpers.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Linq;
using System.Text;
using System.Data;

namespace EVMETOR.ESHOP5.Application.SQS
{
    /// <summary>
    /// Each method here reads from the database reached through the prodid_* system settings, not
    /// through the base class's own SQL hooks; the three Get*String overrides return empty strings.
    /// </summary>
    public class RptItemSaleQueryAppService : BaseReportAppService<RptItemSaleQueryDTO>
    {
        /// <summary>
        /// Returns every row of v_report_saleflow that passes the filters, numbered by ROW_NUMBER
        /// in descending oper_date order; the sort, asc and position arguments do not change the
        /// SQL built here. The time argument is passed on to GetParams, where it can cap the end
        /// date.
        /// </summary>
        public override List<RptItemSaleQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Placeholder {0} takes the WHERE clause, {1} the ORDER BY column and {2} the
            // direction; all three are filled by the string.Format call below, before any user
            // value is bound through parameters.
            var sql = "select ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn,* from v_report_saleflow {0}";
            // Each filter is appended only when its key is present and its value is non-empty
            // after trimming, so a value made only of spaces counts as absent. Every clause added
            // here must have a parameter under the same condition in GetParams, or the SQL
            // references an undeclared variable.
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" and oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" and oper_date<@endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" and branch_no like @branch_no");
            }
            if (conditions.ContainsKey("Item_no") && !string.IsNullOrEmpty(conditions["Item_no"].ToObject<string>().Trim()))
            {
                where.Append(" and Item_no like @Item_no");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" and card_no like @card_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                where.Append(" and card_id like @card_id");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                where.Append(" and oper_id like @oper_id");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" and item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" and item_brand like @item_brand");
            }
            // "where 1=1" lets every appended clause start with "and". For example, beginDate
            // "2020-03-01" with branch_no "01" gives "where 1=1 and oper_date>=@beginDate and
            // branch_no like @branch_no ... ORDER BY oper_date desc".
            sql = string.Format(sql, where.Length > 0 ? " where 1=1" + where.ToString() : "where 1=1", "oper_date", "desc");
            try
            {
                // Parameters are bound by name, so their order in GetParams does not need to match
                // the order of the clauses.
                var dt = this.GetViewData(sql, this.GetParams(conditions, time));
                return this.DataTableToDTO(dt);
            }
            catch (Exception ex)
            {
                // Any failure, whether from the connection, the SQL or the row mapping, is
                // shown as a single message telling the user to finish the legacy ledger
                // configuration, with the original exception as its inner exception.
                throw new Exception("请在旧账薄--旧账薄配置 中完成配置再做查询", ex);
            }
        }

        /// <summary>
        /// Computes the footer totals by running the full Query and summing in memory, so its cost
        /// grows with the number of matching rows. The sum.time stamp is taken once and passed as
        /// the cut-off for an end date of today or later.
        /// </summary>
        public override ReportSumDTO<RptItemSaleQueryDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sum = new ReportSumDTO<RptItemSaleQueryDTO>();
            RptItemSaleQueryDTO row = new RptItemSaleQueryDTO();
            sum.time = DateTime.Now;
            // The same time value stored on sum.time is given to Query, so the totals cover rows
            // up to that instant when the end date is today or later.
            var dbResult = this.Query(0, 0, "oper_date", true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, sum.time);
            if (dbResult != null && dbResult.Count > 0)
            {
                // Null quantities and amounts count as 0, so a row with missing values still adds
                // to total but not to the sums. For example, sale_qnty values 2, null and 3 sum to
                // 5.
                row.sale_qnty = dbResult.Sum(x => { if (!x.sale_qnty.HasValue) { return 0; } return x.sale_qnty; });
                row.sale_money = dbResult.Sum(x => { if (!x.sale_money.HasValue) { return 0; } return x.sale_money; });
                row.source_money = dbResult.Sum(x => { if (!x.source_money.HasValue) { return 0; } return x.source_money; });
                row.discount_money = dbResult.Sum(x => { if (!x.discount_money.HasValue) { return 0; } return x.discount_money; });
                // When there are no rows, total and row keep the defaults of a new ReportSumDTO,
                // and the empty row built above is not attached.
                sum.total = dbResult.Count;
                sum.row = row;
            }
            return sum;
        }

        /// <summary>
        /// Reads the connection settings from the system settings on every call, builds a SQL
        /// Server connection string, and returns the full result in a DataTable. The connection is
        /// opened and closed within this call.
        /// </summary>
        private DataTable GetViewData(string sqlQuery, List<SqlParameter> cmdParams)
        {
            // An empty string is the default when a setting is missing; the host, port, user and
            // password are then run through SIString.DESDecrypt before use.
            String dbip = _sysSetSrv.GetSystemValByVarId("prodid_ip", "");
            String dbport = _sysSetSrv.GetSystemValByVarId("prodid_port", "");
            String dbname = _sysSetSrv.GetSystemValByVarId("prodid_svname", "");
            string dbuser = _sysSetSrv.GetSystemValByVarId("prodid_name", "");
            string dbpwd = _sysSetSrv.GetSystemValByVarId("prodid_pwd", "");
            dbip = SIString.DESDecrypt(dbip, "<DES_KEY>");
            dbport = SIString.DESDecrypt(dbport, "<DES_KEY>");
            dbuser = SIString.DESDecrypt(dbuser, "<DES_KEY>");
            dbpwd = SIString.DESDecrypt(dbpwd, "<DES_KEY>");
            string connStr = "";
            // 1433 is the SQL Server default port, so the Data Source is the host alone; any other
            // port uses the SqlClient "host,port" form in the else branch. Workstation ID and
            // Application Name tag the session on the server; Connect Timeout is in seconds.
            if (dbport.Equals("1433"))
            {
                connStr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=5;Workstation ID={4};Application Name={5}"
                                    , dbip, dbname, dbuser, dbpwd, Dns.GetHostName().Trim(), "getViewData");
            }
            else
            {
                connStr = string.Format("Data Source={0},{1};Initial Catalog={2};User ID={3};Password={4};Connect Timeout=5;Workstation ID={5};Application Name={6}"
                                     , dbip, dbport, dbname, dbuser, dbpwd, Dns.GetHostName().Trim(), "getViewData");
            }

            // The using block disposes the connection even when Fill throws, so the explicit Close
            // only matters on success.
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                DataTable dt = new DataTable();
                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                // PrepareCommand sets the connection and text again, adds the parameters and sets
                // the timeout; the command must be prepared before it is wrapped by the adapter.
                PrepareCommand(cmd, conn, null, sqlQuery, cmdParams);
                System.Data.SqlClient.SqlDataAdapter ap = new System.Data.SqlClient.SqlDataAdapter(cmd);
                conn.Open();
                ap.Fill(dt);
                conn.Close();
                return dt;
            }
        }

        /// <summary>
        /// Sets up a text command on the given connection with an optional transaction; callers in
        /// this class always pass null for the transaction.
        /// </summary>
        private void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, List<SqlParameter> cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = CommandType.Text;
            // The command may run for up to 120 seconds, separate from the 5-second connect
            // timeout in the connection string.
            cmd.CommandTimeout = 120;
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                {
                    // A parameter whose Value is null is left out, so any SQL that references that
                    // name will fail to run; DBNull values are not null and are added.
                    if (parm.Value != null)
                    {
                        cmd.Parameters.Add(parm);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each row of the sales-flow view to a DTO by column name. Columns read with
        /// Field&lt;string&gt; or Field&lt;decimal?&gt; become null on DBNull, and a column missing
        /// from the view raises an error for the whole result.
        /// </summary>
        private List<RptItemSaleQueryDTO> DataTableToDTO(DataTable dt)
        {
            List<RptItemSaleQueryDTO> list = new List<RptItemSaleQueryDTO>();
            // A null or empty table gives an empty list, not null, so CreateReportSum's Count
            // check works either way.
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                // rn is read as long because ROW_NUMBER returns bigint; reading it as int would
                // throw an invalid cast.
                list.Add(new RptItemSaleQueryDTO()
                {
                    rn = row.Field<long>("rn"),
                    branch_no = row.Field<string>("branch_no"),
                    branch_name = row.Field<string>("branch_name"),
                    flow_no = row.Field<string>("flow_no"),
                    oper_date = row.Field<DateTime>("oper_date"),
                    item_no = row.Field<string>("item_no"),
                    item_name = row.Field<string>("item_name"),
                    item_subno = row.Field<string>("item_subno"),
                    item_clsno = row.Field<string>("item_clsno"),
                    item_clsname = row.Field<string>("item_clsname"),
                    item_brand = row.Field<string>("item_brand"),
                    brand_name = row.Field<string>("brand_name"),
                    item_size = row.Field<string>("item_size"),
                    sell_way = row.Field<string>("sell_way"),
                    sale_qnty = row.Field<decimal?>("sale_qnty"),
                    sale_money = row.Field<decimal?>("sale_money"),
                    source_money = row.Field<decimal?>("source_money"),
                    discount_money = row.Field<decimal?>("discount_money"),
                    discount_rate = row.Field<decimal?>("discount_rate"),
                    sale_price = row.Field<decimal?>("sale_price"),
                    source_price = row.Field<decimal?>("source_price"),
                    oper_id = row.Field<string>("oper_id"),
                    oper_name = row.Field<string>("oper_name"),
                    sale_man = row.Field<string>("sale_man"),
                    sale_name = row.Field<string>("sale_name"),
                    card_no = row.Field<string>("card_no"),
                    card_id = row.Field<string>("card_id"),
                    vip_name = row.Field<string>("vip_name"),
                });
            }
            return list;
        }

        /// <summary>
        /// Maps v_rpt_branch rows to id/name/man/tel; trade_type is selected by the callers but not
        /// copied.
        /// </summary>
        private List<BranchDTO> DataTableToBranchDTO(DataTable dt)
        {
            List<BranchDTO> list = new List<BranchDTO>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                list.Add(new BranchDTO()
                {
                    id = row.Field<string>("branch_no"),
                    name = row.Field<string>("branch_name"),
                    man = row.Field<string>("branch_man"),
                    tel = row.Field<string>("branch_tel"),
                });
            }
            return list;
        }

        /// <summary>
        /// Maps v_rpt_oper rows to id and name; an empty or null table gives an empty list.
        /// </summary>
        private List<OperDTO> DataTableToOperDTO(DataTable dt)
        {
            List<OperDTO> list = new List<OperDTO>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                list.Add(new OperDTO()
                {
                    id = row.Field<string>("oper_id"),
                    name = row.Field<string>("oper_name"),
                });
            }
            return list;
        }
        /// <summary>
        /// Maps v_rpt_item_clsno rows to id, name and pid, with pid taken from cls_parent so the
        /// caller can build a class tree.
        /// </summary>
        private List<ItemClassDTO> DataTableToItemClsDTO(DataTable dt)
        {
            List<ItemClassDTO> list = new List<ItemClassDTO>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                list.Add(new ItemClassDTO()
                {
                    id = row.Field<string>("item_clsno"),
                    name = row.Field<string>("item_clsname"),
                    pid = row.Field<string>("cls_parent"),
                });
            }
            return list;
        }

        /// <summary>
        /// Maps v_rpt_item_brand rows to id, name and pid, with pid taken from brand_parent.
        /// </summary>
        private List<ItemBrandDTO> DataTableToItemBrandDTO(DataTable dt)
        {
            List<ItemBrandDTO> list = new List<ItemBrandDTO>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                list.Add(new ItemBrandDTO()
                {
                    id = row.Field<string>("item_brand"),
                    name = row.Field<string>("item_brandname"),
                    pid = row.Field<string>("brand_parent"),
                });
            }
            return list;
        }

        /// <summary>
        /// Query builds its SQL on its own, so these base-class SQL hooks return empty strings.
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
        /// Builds the named parameters that match the clauses Query appends; each parameter is
        /// added under the same key check as its clause. The text filters become prefix patterns by
        /// appending "%", so branch_no "01" becomes "01%" and matches "01", "010", "0123" and so
        /// on.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // If beginDate is present but does not parse to a value, the lower bound falls
                // back to 1900-01-01. The filter uses greater-or-equal, so a row stamped
                // exactly at the begin instant is included.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) beginTime = date.Value;
                paras.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // When endDate is present but yields no DateTime, the upper bound falls back to
                // 9999-01-01, which leaves the range open at the top.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // For an end date of today or later, the bound is the time passed in, not
                    // midnight. For example, endDate 2020-03-05 on that day with time 14:30 keeps
                    // rows before 14:30. When time is null, the else branch adds a day instead.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                    }
                    else if (date.HasValue)
                    {

                        // For a past end date the bound becomes the start of the next day. For
                        // example, 2020-03-05 becomes 2020-03-06 00:00:00, so with
                        // oper_date<@endDate the whole of 2020-03-05 is included.
                        endTime = date.Value.AddDays(1);
                    }

                }
                paras.Add(new SqlParameter("@endDate", endTime));
            }
            // The user value is trimmed before the "%" is appended, so " 01 " becomes "01%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("Item_no") && !string.IsNullOrEmpty(conditions["Item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@Item_no", conditions["Item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand = conditions["item_brand"].ToObject<string>().Trim();
                // up6 is true only when the brand_one_level_6bit setting is exactly "1"; the
                // default "0" or any other value makes it false.
                bool up6 = ("1").Equals(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"));
                // GetExactOrPartParam receives the negation of up6, so its flag is true unless the
                // setting is "1".
                paras.Add(new SqlParameter("@item_brand", GetExactOrPartParam(brand, !up6)));//根据是否是6位的要求查询
            }
            return paras;
        }

        /// <summary>
        /// Lists branches for a picker, prefix-matching branch_no against the trimmed "query"
        /// condition; with no query every branch is returned.
        /// </summary>
        public List<BranchDTO> QueryBranches(Dictionary<string, JToken> conditions)
        {
            var sql = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch {0}";
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                where.Append(" and branch_no like @query");
            }
            // The parameter below is added under the same check as the clause, so @query exists
            // exactly when the SQL uses it.
            sql = string.Format(sql, where.Length > 0 ? " where 1=1  " + where.ToString() : " where 1=1  ");
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                cmdParams.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim() + "%"));
            }
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToBranchDTO(dt);
        }

        /// <summary>
        /// Prefix-matches branch_no with the value as given, without trimming. A null branch_no
        /// becomes "%" after concatenation and matches every branch.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string branch_no)
        {
            var sql = "select branch_no,branch_name,trade_type,branch_man,branch_tel from v_rpt_branch "
                    + " where   branch_no like @branch_no";
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            cmdParams.Add(new SqlParameter("@branch_no", branch_no + "%"));
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToBranchDTO(dt);

        }

        /// <summary>
        /// Looks up operators whose id starts with oper_id. Empty or whitespace input returns null
        /// rather than an empty list, and a null argument throws at Trim.
        /// </summary>
        public List<OperDTO> QueryOperById(string oper_id)
        {
            if (string.IsNullOrEmpty(oper_id.Trim()))
            {
                return null;
            }
            var sql = "select oper_id,oper_name from v_rpt_oper where  oper_id like @oper_id";
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            // The check trims, but the pattern is built from the untrimmed value, so surrounding
            // spaces stay part of the prefix.
            cmdParams.Add(new SqlParameter("@oper_id", oper_id + "%"));
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToOperDTO(dt);
        }

        /// <summary>
        /// Lists operators, filtered by oper_id prefix when query is non-empty; the value is not
        /// trimmed, so a query of only spaces still adds the filter.
        /// </summary>
        public List<OperDTO> QueryOpers(string query)
        {
            var sql = "select oper_id,oper_name from v_rpt_oper {0}";
            StringBuilder where = new StringBuilder();
            // Both the clause and the parameter use the same IsNullOrEmpty test, which keeps
            // @query bound exactly when it is referenced.
            if (!string.IsNullOrEmpty(query))
            {
                where.Append(" and oper_id like @query");
            }
            sql = string.Format(sql, where.Length > 0 ? " where 1=1  " + where.ToString() : " where 1=1  ");
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query))
            {
                cmdParams.Add(new SqlParameter("@query", query + "%"));
            }
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToOperDTO(dt);
        }

        /// <summary>
        /// Looks up item classes whose code starts with item_clsno. It returns null for empty or
        /// whitespace input and uses the untrimmed value in the pattern.
        /// </summary>
        public List<ItemClassDTO> QueryClsnoById(string item_clsno)
        {
            if (string.IsNullOrEmpty(item_clsno.Trim()))
            {
                return null;
            }
            var sql = "select item_clsno,item_clsname,cls_parent from v_rpt_item_clsno where  item_clsno like @item_clsno";
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            cmdParams.Add(new SqlParameter("@item_clsno", item_clsno + "%"));
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToItemClsDTO(dt);
        }

        /// <summary>
        /// Returns the classes whose cls_parent starts with pid, so the children of a node are
        /// found by parent code prefix. An empty pid returns every class, and a null pid throws at
        /// Trim.
        /// </summary>
        public List<ItemClassDTO> QueryItemClsParents(string pid)
        {
            var sql = "select item_clsno,item_clsname,cls_parent from v_rpt_item_clsno {0}";
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(pid.Trim()))
            {
                where.Append(" and cls_parent like @clsNo");
            }
            sql = string.Format(sql, where.Length > 0 ? " where 1=1  " + where.ToString() : " where 1=1  ");
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(pid.Trim()))
            {
                cmdParams.Add(new SqlParameter("@clsNo", pid.Trim() + "%"));
            }
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToItemClsDTO(dt);
        }

        /// <summary>
        /// Lists item classes by the "query" and "clsNo" conditions, both matched against
        /// item_clsno.
        /// </summary>
        public List<ItemClassDTO> QueryClsno(Dictionary<string, JToken> conditions)
        {
            var sql = "select item_clsno,item_clsname,cls_parent from v_rpt_item_clsno {0}";
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                where.Append(" and item_clsno like @query");
            }
            // When both conditions are given they are joined with AND, so a code must start with
            // both prefixes. For example, query "01" and clsNo "0102" keep only codes starting
            // with "0102".
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrEmpty(conditions["clsNo"].ToObject<string>().Trim()))
            {
                where.Append(" and item_clsno like @clsNo");
            }
            sql = string.Format(sql, where.Length > 0 ? " where 1=1  " + where.ToString() : " where 1=1  ");
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                cmdParams.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrEmpty(conditions["clsNo"].ToObject<string>().Trim()))
            {
                cmdParams.Add(new SqlParameter("@clsNo", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToItemClsDTO(dt);
        }


        /// <summary>
        /// Looks up brands whose code starts with item_brand. Empty or whitespace input returns
        /// null, and the pattern uses the untrimmed value.
        /// </summary>
        public List<ItemBrandDTO> QueryBrandById(string item_brand)
        {
            if (string.IsNullOrEmpty(item_brand.Trim()))
            {
                return null;
            }
            var sql = "select item_brand,item_brandname,brand_parent from v_rpt_item_brand where  item_brand like @item_brand";
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            cmdParams.Add(new SqlParameter("@item_brand", item_brand + "%"));
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToItemBrandDTO(dt);
        }

        /// <summary>
        /// Lists brands, prefix-matching item_brand against the trimmed "query" condition; without
        /// it every brand row is returned.
        /// </summary>
        public List<ItemBrandDTO> QueryBrand(Dictionary<string, JToken> conditions)
        {
            var sql = "select item_brand,item_brandname,brand_parent from v_rpt_item_brand {0}";
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                where.Append(" and item_brand like @query");
            }
            sql = string.Format(sql, where.Length > 0 ? " where 1=1  " + where.ToString() : " where 1=1  ");
            List<SqlParameter> cmdParams = new List<SqlParameter>();
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                cmdParams.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim() + "%"));
            }
            var dt = this.GetViewData(sql, cmdParams);
            return this.DataTableToItemBrandDTO(dt);
        }
    }

    /// <summary>
    /// One sales-flow row of the report; the property names match the column names that
    /// DataTableToDTO reads from v_report_saleflow.
    /// </summary>
    public class RptItemSaleQueryDTO : BaseReportDTO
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
        /// <summary>
        /// Declared nullable, but DataTableToDTO reads oper_date as a non-nullable DateTime, so a
        /// row reaching this property always has a value.
        /// </summary>
        public DateTime? oper_date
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
        public string item_subno
        {
            get;
            set;
        }
        public string item_clsno
        {
            get;
            set;
        }
        public string item_clsname
        {
            get;
            set;
        }
        public string item_brand
        {
            get;
            set;
        }
        public string brand_name
        {
            get;
            set;
        }
        public string item_size
        {
            get;
            set;
        }
        public string sell_way
        {
            get;
            set;
        }
        /// <summary>
        /// The quantity and money fields are nullable; CreateReportSum counts a null as 0 when it
        /// totals them.
        /// </summary>
        public decimal? sale_qnty
        {
            get;
            set;
        }
        public decimal? sale_money
        {
            get;
            set;
        }
        public decimal? source_money
        {
            get;
            set;
        }
        public decimal? discount_money
        {
            get;
            set;
        }
        public decimal? discount_rate
        {
            get;
            set;
        }
        public decimal? sale_price
        {
            get;
            set;
        }
        public decimal? source_price
        {
            get;
            set;
        }
        public string oper_id
        {
            get;
            set;
        }
        public string oper_name
        {
            get;
            set;
        }
        public string sale_man
        {
            get;
            set;
        }
        public string sale_name
        {
            get;
            set;
        }
        public string card_no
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
    }
}
