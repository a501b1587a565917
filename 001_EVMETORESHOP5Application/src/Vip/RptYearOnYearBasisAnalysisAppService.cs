/*
 * Produces a per-branch comparison of cumulative sales, gross profit and profit rate for a chosen
 * date range against the same range one year earlier. The figures are built in a temporary table,
 * so Query and CreateReportSum are overridden. Each sends GetSqlPreString's batch, which fills
 * #__RptYearOnYearBasisAnalysis, in one command with GetSqlString's select from that table, so the
 * temp table is still visible to the select. GetParams always supplies both date parameters the
 * batch declares, plus an optional branch prefix. Query adds row-number paging and filtering,
 * while QuerySum counts rows and totals the amount columns on its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 同比-累计销售分析应用服务
    /// </summary>
    public class RptYearOnYearBasisAnalysisAppService : BaseReportAppService<RptYearOnYearBasisAnalysisDTO>
    {
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RptYearOnYearBasisAnalysisAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        #region 重写
        /// <summary>
        /// 准备SQl
        /// </summary>
        protected virtual string GetSqlPreString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                               bool isAreaLogin, string currentAreaNo)
        {
            // The batch derives both ranges on the server: dateadd(year,-1) moves begin and end
            // back one year. The char(10) style 120 strings keep only the date part for the
            // comparison with ds.oper_date. Any existing temp table is dropped first, so a second
            // run on the same session does not fail at SELECT INTO.
            StringBuilder sql = new StringBuilder();

            // bd limits branches to the listed trade types plus clause {0}. Each year's CTE left
            // joins daily sums to bd, so a branch with no sales still gets a row with sales and
            // profit of 0. Profit is sales (pos_amt minus pos_ret_amt) minus (sold minus returned
            // plus sent quantity) times cost_price, and rate is profit over sales, or 0 when sales
            // is 0. Each basis is (this minus last) over last, rounded to 4 places, or 0 when last
            // is 0: 120 against 100 gives 0.2000.
            sql.Append(@"
declare @dtYearBegin datetime, @dtYearEnd datetime, @sYearBegin char(10), @sYearEnd char(10);
declare @dtLastBegin datetime, @dtLastEnd datetime, @sLastBegin char(10), @sLastEnd char(10);
select @dtYearBegin = dbo.fn_get_time(@dtYearBeginParam,0);
select @dtYearEnd = dbo.fn_get_time(@dtYearEndParam,1);
select @dtLastBegin = dateadd(year,-1,@dtYearBegin), @dtLastEnd = dateadd(year,-1,@dtYearEnd);
select @sYearBegin = convert(char(10),@dtYearBegin,120), @sYearEnd = convert(char(10),@dtYearEnd,120);
select @sLastBegin = convert(char(10),@dtLastBegin,120), @sLastEnd = convert(char(10),@dtLastEnd,120);
--select @dtYearBegin, @dtYearEnd, @dtLastBegin, @dtLastEnd ;
if object_id('tempdb..#__RptYearOnYearBasisAnalysis') is not null drop table #__RptYearOnYearBasisAnalysis; 
;with bd as 
(
	select 
		branch_no,branch_name 
	from t_bd_branch_info as a  
	where a.trade_type in ('0','3','2','8','1') 
	{0}
),
thisyear as 
(
	select a.branch_no,a.branch_name,
	convert(numeric(16,4), round(a.thisyear_salesum,4)) as thisyear_salesum,
	convert(numeric(16,4), round(a.thisyear_profit,4)) as thisyear_profit,
	--今年毛利率累计
	convert(numeric(16,4),round((CASE a.thisyear_salesum WHEN 0 THEN 0 ELSE a.thisyear_profit / a.thisyear_salesum END),4)) as thisyear_profitrate
	from (
		select 
			a.branch_no,a.branch_name,
			--今年销售额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt),0) as thisyear_salesum,
			--今年毛利额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt - ( ds.pos_qty - ds.pos_ret_qty + ds.pos_send_qty ) * ds.cost_price),0.00) as thisyear_profit 
		from bd as a left join t_da_jxc_daysum as ds on ds.branch_no = a.branch_no and ds.oper_date between @sYearBegin and @sYearEnd 
		left join t_bd_item_info as b on b.item_no = ds.item_no 
		where (1=1) {1}
		group by a.branch_no,a.branch_name 
	 ) as a 
),
lastyear as 
(
	select a.branch_no,a.branch_name,
	convert(numeric(16,4), round(a.lastyear_salesum,4)) as lastyear_salesum,
	convert(numeric(16,4), round(a.lastyear_profit,4)) as lastyear_profit,
	--今年毛利率累计
	convert(numeric(16,4),round((CASE a.lastyear_salesum WHEN 0 THEN 0 ELSE a.lastyear_profit / a.lastyear_salesum END),4)) as lastyear_profitrate
	from (
		select 
			a.branch_no,a.branch_name,
			--今年销售额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt),0) as lastyear_salesum,
			--今年毛利额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt - ( ds.pos_qty - ds.pos_ret_qty + ds.pos_send_qty ) * ds.cost_price),0.00) as lastyear_profit 
		from bd as a left join t_da_jxc_daysum as ds on ds.branch_no = a.branch_no and ds.oper_date between @sLastBegin and @sLastEnd 
		left join t_bd_item_info as b on b.item_no = ds.item_no 
		where (1=1) {1}
		group by a.branch_no,a.branch_name 
	 ) as a 
)
select a.branch_no,a.branch_name,
t.thisyear_salesum, l.lastyear_salesum, 
--销售额同比
convert(numeric(16,4), round((case when l.lastyear_salesum != 0 then (t.thisyear_salesum - l.lastyear_salesum)/ l.lastyear_salesum else 0.00 end),4)) as salesum_basis,
t.thisyear_profit,l.lastyear_profit,
--毛利额同比
convert(numeric(16,4), round((case when l.lastyear_profit != 0 then (t.thisyear_profit - l.lastyear_profit)/ l.lastyear_profit else 0.00 end),4)) as profit_basis,
t.thisyear_profitrate,l.lastyear_profitrate,
--毛利率同比 
convert(numeric(16,4), round((case when l.lastyear_profitrate != 0 then (t.thisyear_profitrate - l.lastyear_profitrate)/ l.lastyear_profitrate else 0.00 end),4)) as profitrate_basis 
into #__RptYearOnYearBasisAnalysis 
from bd as a
left join thisyear as t on a.branch_no = t.branch_no 
left join lastyear as l on a.branch_no = l.branch_no ");


            // subSql fills {0} inside bd, so the branch filter narrows the branch list itself and
            // through it both years' rows. areaSql fills {1} inside each year's grouping.
            StringBuilder subSql = new StringBuilder();
            StringBuilder areaSql = new StringBuilder();
            // The null-conditional Trim lets a null branch_no value count as absent instead of
            // throwing.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // GetParams adds @branch_no with a trailing "%" under the same condition, so the
                // two must change together.
                subSql.Append(" AND a.branch_no LIKE @branch_no");
            }
            // The literal must contain no braces besides {0} and {1}, or string.Format fails.
            var resSql = string.Format(sql.ToString(), subSql, areaSql);
            return resSql;
        }

        /// <summary>
        /// 查询语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                                        bool isAreaLogin, string currentAreaNo)
        {
            // Reads the finished rows from the temp table. It works only after GetSqlPreString's
            // batch has run in the same session, which Query and QuerySum ensure by sending both
            // in one command.
            string sql = @" 
select a.branch_no,a.branch_name,a.thisyear_salesum,a.lastyear_salesum,a.salesum_basis,a.thisyear_profit,a.lastyear_profit,a.profit_basis,a.thisyear_profitrate,a.lastyear_profitrate,a.profitrate_basis  
from #__RptYearOnYearBasisAnalysis as a ";
            return sql;
        }

        /// <summary>
        /// 统计查询
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Only amounts are totalled; the rate and basis columns are not summed into the total
            // row.
            return @"SUM(thisyear_salesum) AS thisyear_salesum,SUM(lastyear_salesum) AS lastyear_salesum,
                     SUM(thisyear_profit) AS thisyear_profit,SUM(lastyear_profit) AS lastyear_profit 
                     ";
        }

        /// <summary>
        /// 获取参数列表
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            // Unlike the other reports, both date parameters are always added, because the batch
            // refers to @dtYearBeginParam and @dtYearEndParam unconditionally. A missing or blank
            // date falls back to the fixed earliest or latest bound.
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                paras.Add(new SqlParameter("@dtYearBeginParam", beginTime));
            }
            else
            {
                paras.Add(new SqlParameter("@dtYearBeginParam", new DateTime(1900, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later with a snapshot time uses that time. Otherwise
                    // an end date D becomes D 23:59:59 before the batch passes it to fn_get_time.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@dtYearEndParam", endTime));
            }
            else
            {
                paras.Add(new SqlParameter("@dtYearEndParam", new DateTime(9999, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        #endregion

        #region 重写查询方法


        /// <summary>
        /// 获得方法，可构建sql查询条件和规则
        /// </summary>
        public override List<RptYearOnYearBasisAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,
                                                    Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                                    bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The prelude and the main query are built from the same conditions. The parameters
            // use the caller's snapshot time.
            string sqlPre = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> paras = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // A caller's sort replaces the default and goes through CheckSort before being spliced
            // in. ASC or DESC is appended only for a caller's sort, so the default "branch_no"
            // orders ascending.
            string sortStr = defaultSort;
            if (!string.IsNullOrEmpty(sort))
            {
                sortStr = CheckSort(sort);
            }
            // The ";" after the prelude ends its SELECT INTO, so WITH starts a new statement, as
            // SQL Server requires for a CTE. The filter is applied inside ret, so numbering covers
            // only matching rows. The range is inclusive: begin 21 and end 40 return rows 21 to
            // 40, and a missing bound leaves that side open.
            var wrapSql = string.Format("set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
                                            sqlPre,
                                            sql,
                                            sortStr,
                                            !string.IsNullOrEmpty(sort) ? (asc == true ? "ASC" : "DESC") : "",
                                            GetFilter(filter, paras),
                                            beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                                            endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                                            );

            // The whole batch runs in a read-uncommitted transaction on the repository's
            // connection. Commit comes after ToList has read every row; any failure rolls back and
            // rethrows.
            var transaction = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var list = this.Repository.Database.SqlQuery<RptYearOnYearBasisAnalysisDTO>(wrapSql, paras.ToArray()).ToList();
                transaction.Commit();
                return list;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                // The transaction is disposed on both the success and failure paths.
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// 获得方法，可构建sql查询条件和规则(统计)
        /// </summary>
        public override ReportSumDTO<RptYearOnYearBasisAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId,
                                                                   string currentBranchNo, string currentBranchTradeType,
                                                                   bool isAreaLogin, string currentAreaNo)
        {
            // Totals come from QuerySum's single row: total is the row count, and the remaining
            // columns go to SyncPropertyValue for reportSum.row, which is marked level 0. With no
            // row, total and row keep their defaults, but time is always stamped.
            ReportSumDTO<RptYearOnYearBasisAnalysisDTO> reportSum = new ReportSumDTO<RptYearOnYearBasisAnalysisDTO>();
            //统计汇总
            var sumData = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            if (sumData != null && sumData.Rows.Count > 0)
            {
                DataRow row = sumData.Rows[0];
                reportSum.total = row["total"].TryInt();
                base.SyncPropertyValue(reportSum.row, row);
                reportSum.row.level = 0;
            }
            reportSum.time = DateTime.Now;
            return reportSum;
        }

        /// <summary>
        /// 统计查询
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                   bool isAreaLogin, string currentAreaNo)
        {
            string sqlPre = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            // Parameters here are built with a null time, so an end date of today or later always
            // becomes that day at 23:59:59. Query may stop at the caller's snapshot time instead,
            // so for such end dates the totals can use a later cut-off than the listed rows.
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }
            //获取参数列表
            List<SqlParameter> paras = GetParams(conditions, null);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Yields one row: COUNT(1) as total, followed by the GetSumSqlString columns after a
            // comma, over the filtered temp-table rows, in the same batch as the prelude.
            var wrapSql = string.Format("set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
                                           sqlPre,
                                           sql,
                                           !string.IsNullOrEmpty(sumSql) ? ("," + sumSql) : "",
                                           GetFilter(filter, paras)
                                           );

            // Runs on a separate SqlConnection opened from the repository's connection string and
            // disposed in finally. A newly created connection is closed, so it is always opened
            // here.
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            var transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(wrapSql, conn, transaction);
                // The timeout is 360 seconds. GetParams builds fresh SqlParameter objects on each
                // call, which matters because a SqlParameter can belong to only one command's
                // collection.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(paras.ToArray());
                DataTable sumData = new DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(sumData);
                // Commit follows Fill, so the table is complete before the transaction ends;
                // errors roll back and rethrow.
                transaction.Commit();
                return sumData;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
                conn.Dispose();
            }
        }
        #endregion
    }
    /// <summary>
    /// 同比-累计销售分析DTO
    /// </summary>
    public class RptYearOnYearBasisAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 销售金额累计-今年
        /// </summary>
        public Nullable<decimal> thisyear_salesum { get; set; }
        /// <summary>
        /// 销售金额累计-去年
        /// </summary>
        public Nullable<decimal> lastyear_salesum { get; set; }
        /// <summary>
        /// 销售金额累计-同比率
        /// </summary>
        public Nullable<decimal> salesum_basis { get; set; }

        /// <summary>
        /// 毛利额累计-今年
        /// </summary>
        public Nullable<decimal> thisyear_profit { get; set; }
        /// <summary>
        /// 毛利额累计-去年
        /// </summary>
        public Nullable<decimal> lastyear_profit { get; set; }
        /// <summary>
        /// 毛利额累计-同比率
        /// </summary>
        public Nullable<decimal> profit_basis { get; set; }


        /// <summary>
        /// 毛利率-今年
        /// </summary>
        public Nullable<decimal> thisyear_profitrate { get; set; }
        /// <summary>
        /// 毛利率累计-去年
        /// </summary>
        public Nullable<decimal> lastyear_profitrate { get; set; }
        /// <summary>
        /// 毛利率-同比率
        /// </summary>
        public Nullable<decimal> profitrate_basis { get; set; }
        
    }
}
