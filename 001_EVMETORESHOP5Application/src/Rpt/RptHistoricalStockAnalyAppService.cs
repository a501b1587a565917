/*
 * Serves the historical stock analysis report: each query sends one SQL batch that first executes
 * the stored procedure pr_rpt_his_stock_analyse and then reads the global temporary table
 * ##RptHistoricalStockAnaly through a CTE. GetSPParams turns the JSON filter conditions into the
 * procedure's named parameters, and Query and CreateReportSum each add @beginPosition and
 * @endPosition before building their batch. Query returns one page of rows, numbered with
 * ROW_NUMBER over the chosen sort, while CreateReportSum returns the row count and the column
 * totals listed in GetSumSqlString. Both rely on the base-class helpers GetFilter, CheckSort and
 * SyncPropertyValue and on the repository's database connection.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 历史库存查询
    /// </summary>
    public class RptHistoricalStockAnalyAppService : BaseReportAppService<RptHistoricalStockAnalyDTO>
    {
        #region ProCode1-15
        /// <summary>
        /// Each ProCode getter calls ConfigManager.GetDBConfig on every access instead of keeping
        /// the value in a field, passing "0" as the default argument.
        /// </summary>
        public string ProCode1
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code1", "0"); }
        }

        public string ProCode2
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code2", "0"); }
        }

        public string ProCode3
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code3", "0"); }
        }

       

        public string ProCode4
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code4", "0"); }
        }

        public string ProCode5
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code5", "0"); }
        }

        public string ProCode6
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code6", "0"); }
        }

        public string ProCode7
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code7", "0"); }
        }

        public string ProCode8
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code8", "0"); }
        }

        public string ProCode9
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_code9", "0"); }
        }

        /// <summary>
        /// From ProCode10 on, the configuration keys end in the letters F, G, H, J, M and N as
        /// written rather than in the property's number, so ProCode10 reads item_pro_codeF.
        /// </summary>
        public string ProCode10
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_codeF", "0"); }
        }

        public string ProCode11
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_codeG", "0"); }
        }

        public string ProCode12
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_codeH", "0"); }
        }

        public string ProCode13
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_codeJ", "0"); }
        }

        public string ProCode14
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_codeM", "0"); }
        }

        public string ProCode15
        {
            get { return ConfigManager.GetDBConfig<string>("item_pro_codeN", "0"); }
        }
        #endregion

        /// <summary>
        /// Ignores every argument and selects the whole global temporary table; Query and
        /// CreateReportSum put this text inside a CTE that follows the EXEC of the procedure in the
        /// same batch, so the table is read only after the procedure has run.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return "select * from ##RptHistoricalStockAnaly  ";
        }


        /// <summary>
        /// Used by Query only when the caller passes no sort; it is then emitted with no ASC or
        /// DESC, so both columns sort in SQL Server's default ascending order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no,branch_no";
        }

        //汇总字段
        protected override string GetSumSqlString()
        {

            // Column list appended after COUNT(1) in CreateReportSum; each alias repeats a
            // RptHistoricalStockAnalyDTO property name. DTO fields not listed here, such as
            // init_qty, cost_price or pos_profit_amt, get no total.
            return @" sum(pos_amt) pos_amt, sum(all_in_qty) all_in_qty, sum(pos_real_qty) pos_real_qty,sum(di_qty) di_qty, sum(di_amt) di_amt, sum(do_qty) do_qty, sum(do_amt) do_amt, sum(oo_qty) oo_qty, sum(oo_amt) oo_amt, 
                    sum(pi_qty) pi_qty, sum(pi_amt) pi_amt, sum(ro_qty) ro_qty, sum(ro_amt) ro_amt, sum(jh_qty) jh_qty, sum(jh_amt) jh_amt, sum(pi_sale_amt) pi_sale_amt, sum(pos_qty) pos_qty, sum(pos_cost_amt) pos_cost_amt, sum(pos_sale_amt) pos_sale_amt, sum(pos_ret_qty) pos_ret_qty,  
                    sum(stock_qty) stock_qty, sum(onway_stock_qty) onway_stock_qty, sum(all_stock_qty) all_stock_qty ";
        }


        /// <summary>
        /// 存储过程
        /// </summary>
        /// <returns></returns>
        protected override string GetSPSqlString()
        {
            // Positional EXEC whose arguments are all named SQL parameters, so every name here
            // must be in the parameter list at execution; GetSPParams does not create
            // @beginPosition and @endPosition, which is why each caller appends them.
            return @" Exec pr_rpt_his_stock_analyse @branch_clsno, @branch_no,@start_date, @end_date, @item_clsno,@item_brand,@item_no, @supcust_no ,@year_no,@season_id, @price_feature_id,@age_id,
                        @build_start_date,@build_end_date,@oper_id,@beginPosition,@endPosition,@pro_code1,@pro_code2,@pro_code3,@pro_code4,@pro_code5,@pro_code6,@pro_code7,@pro_code8,@pro_code9,@pro_code10,
                        @pro_code11,@pro_code12,@pro_code13,@pro_code14,@pro_code15";
        }

        /// <summary>
        /// Builds the procedure's named parameters from the JSON conditions. Dates fall back to
        /// wide defaults, branch_no and the four code filters become DBNull when blank, and the
        /// remaining filters are always sent as strings, empty when the key is missing. The time
        /// argument only matters for an end date of today or later; both callers in this class pass
        /// null.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            //开始日期

            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);

            // A begin date is used only when the key exists, its trimmed text is non-empty and it
            // converts to a DateTime; otherwise the earliest default set above stays.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }
            }

            // Formatted as yyyy-MM-dd, so any time of day in the condition is dropped before it
            // reaches the procedure.
            parms.Add(new SqlParameter("@start_date", beginDate.ToString("yyyy-MM-dd")));
            //结束日期
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    // An end date on or after today is replaced by the supplied time only when one
                    // is given; otherwise it becomes 23:59:59 of that day. Because the value is
                    // then formatted with yyyy-MM-dd, the procedure receives only the date either
                    // way: a past end date D becomes D 23:59:59 and is sent as D.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            parms.Add(new SqlParameter("@end_date", endDate.ToString("yyyy-MM-dd")));
            //branch_no服饰门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no is sent as the exact trimmed value with no wildcard, unlike the code
                // filters below; a missing or blank value becomes DBNull.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            else
            {
                parms.Add(new SqlParameter("@branch_no", DBNull.Value));
            }
            //商品控制码
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing % turns the class code into a prefix pattern, so "01" is sent as
                // "01%"; brand, item number and branch class code below get the same suffix.
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@item_brand", DBNull.Value));
            }

            // 商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@item_no", DBNull.Value));
            }
            //服饰门店控制码
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@branch_clsno", DBNull.Value));
            }
            //年份
            parms.Add(new SqlParameter("@oper_id", currentOperId));
            // @oper_id, added just above, comes from the caller, not the conditions. From here
            // each filter reuses strTemp, reset to empty before each key, so an absent key is sent
            // as an empty string rather than DBNull, and the token's ToString text is used without
            // the non-empty check applied above.
            string strTemp = string.Empty;

            if (conditions.ContainsKey("year_no"))
                strTemp = conditions["year_no"].ToString().Trim();

            parms.Add(new SqlParameter("@year_no", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("supcust_no"))
                strTemp = conditions["supcust_no"].ToString().Trim();

            parms.Add(new SqlParameter("@supcust_no", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("price_feature_id"))
                strTemp = conditions["price_feature_id"].ToString().Trim();

            parms.Add(new SqlParameter("@price_feature_id", strTemp));
            strTemp = string.Empty;
            // Build dates are passed as trimmed text and not parsed, so whatever format the client
            // sends reaches the procedure unchanged.
            if (conditions.ContainsKey("build_start_date"))
                strTemp = conditions["build_start_date"].ToString().Trim();

            parms.Add(new SqlParameter("@build_start_date", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("build_end_date"))
                strTemp = conditions["build_end_date"].ToString().Trim();

            parms.Add(new SqlParameter("@build_end_date", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("season_id"))
                strTemp = conditions["season_id"].ToString().Trim();

            parms.Add(new SqlParameter("@season_id", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("age_id"))
                strTemp = conditions["age_id"].ToString().Trim();

            parms.Add(new SqlParameter("@age_id", strTemp));
            strTemp = string.Empty;
            // Condition keys pro_code1 to pro_code15 map one to one onto @pro_code1 to
            // @pro_code15.
            if (conditions.ContainsKey("pro_code1"))
                strTemp = conditions["pro_code1"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code1", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code2"))
                strTemp = conditions["pro_code2"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code2", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code3"))
                strTemp = conditions["pro_code3"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code3", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code4"))
                strTemp = conditions["pro_code4"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code4", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code5"))
                strTemp = conditions["pro_code5"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code5", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code6"))
                strTemp = conditions["pro_code6"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code6", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code7"))
                strTemp = conditions["pro_code7"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code7", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code8"))
                strTemp = conditions["pro_code8"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code8", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code9"))
                strTemp = conditions["pro_code9"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code9", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code10"))
                strTemp = conditions["pro_code10"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code10", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code11"))
                strTemp = conditions["pro_code11"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code11", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code12"))
                strTemp = conditions["pro_code12"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code12", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code13"))
                strTemp = conditions["pro_code13"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code13", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code14"))
                strTemp = conditions["pro_code14"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code14", strTemp));
            strTemp = string.Empty;
            if (conditions.ContainsKey("pro_code15"))
                strTemp = conditions["pro_code15"].ToString().Trim();

            parms.Add(new SqlParameter("@pro_code15", strTemp));

            // Returned without paging parameters; each caller appends them before running the
            // batch.
            return parms;
        }

        /// <summary>
        /// Returns one page of report rows for the given sort, direction and conditions.
        /// </summary>
        public override List<RptHistoricalStockAnalyDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string spSqlString = GetSPSqlString();
            // time is not forwarded here, so an end date of today or later always takes the
            // 23:59:59 branch in GetSPParams.
            List<SqlParameter> parms = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // Positions reach the procedure as strings, with "0" when absent, while the rn bounds
            // below are added only when a position is given.
            parms.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            parms.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));

            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            GetParams(conditions, time);
            //默认排序字段
            string defaultSort = GetDefaultSort();
            //过滤器
            string filter = string.Empty;
            // Optional free-text filter, turned into a WHERE fragment by GetFilter.
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            //如果传入的排序字段为空是用默认的排序字段
            string realSort = defaultSort;
            // Only a caller-supplied sort goes through CheckSort; the default sort is used as is.
            if (!string.IsNullOrEmpty(sort))
            {
                realSort = CheckSort(sort);
            }
            // The batch is the EXEC, a CTE det over the temp table, a CTE ret that numbers rows by
            // the sort and applies the filter, then the rn range; the semicolon ends the EXEC
            // before WITH. ASC or DESC is added only when sort was passed. For beginPosition 1 and
            // endPosition 20 the tail reads AND rn >= 1 AND rn <= 20, so both bounds are
            // inclusive.
            string sql = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                spSqlString,
                sqlString,
                realSort,
                !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                GetFilter(filter, parms),
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );
            // parms.ToArray runs after string.Format, so any parameter GetFilter added to the list
            // is sent as well.
            return Repository.Database.SqlQuery<RptHistoricalStockAnalyDTO>(sql, parms.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the row count and column totals for the whole filtered result, with no paging.
        /// </summary>
        public override ReportSumDTO<RptHistoricalStockAnalyDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptHistoricalStockAnalyDTO> result = new ReportSumDTO<RptHistoricalStockAnalyDTO>();
            string sqlString = GetSPSqlString();
            List<SqlParameter> parms = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // Paging parameters are DBNull here, whereas Query sends "0" when none is given.
            parms.Add(new SqlParameter("@beginPosition", DBNull.Value));
            parms.Add(new SqlParameter("@endPosition", DBNull.Value));

            string innerSqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumColumm = GetSumSqlString();
            //过滤器
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }
            if (string.IsNullOrEmpty(innerSqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // COUNT(1) is always selected as total; the sum columns follow only when
            // GetSumSqlString returns text, and the WHERE fragment comes from the same GetFilter
            // call Query uses.
            var sql = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                sqlString,
                innerSqlString,
                !string.IsNullOrEmpty(sumColumm) ? "," + sumColumm : "",
                GetFilter(filter, parms)
                );

            // Uses a SqlCommand on the repository's connection with a 600-second timeout and reads
            // the result into a DataTable through a SqlDataAdapter.
            SqlCommand cmd = new SqlCommand(sql, Repository.Database.Connection as SqlConnection);
            cmd.Parameters.AddRange(parms.ToArray());
            cmd.CommandTimeout = 600;
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            try
            {
                // Fill opens the connection if it is closed and returns it to that state
                // afterwards; the finally block disposes adapter and command even when the query
                // throws.
                da.Fill(dt);
            }
            finally
            {
                da.Dispose();
                cmd.Dispose();
            }
            // Only the first row is read: total is converted with TryInt and the remaining columns
            // are copied into result.row, whose level is set to 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                result.total = dt.Rows[0]["total"].TryInt();
                SyncPropertyValue(result.row, row);
                result.row.level = 0;
            }
            // time records when the totals were produced and is set even when no row came back.
            result.time = DateTime.Now;
            return result;
        }



    }
}
