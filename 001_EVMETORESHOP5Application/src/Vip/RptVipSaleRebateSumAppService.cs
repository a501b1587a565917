/*
 * Builds the rebate summary report, one row per day and four-character branch prefix, with summed
 * rebate and sales amounts. GetSqlString nests the aggregation in a derived table and only then
 * joins branch info, so it has two placeholders. {0} takes filters on rebate and payment rows
 * inside the grouping, and {1} takes filters on branch info outside it. GetParams tests the same
 * keys, so it adds exactly the parameters the chosen clauses use. The caller's login context adds
 * branch scope as literal SQL in the outer part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{

    /// <summary>
    /// 扣率返利报表(汇总)应用服务
    /// </summary>
    public class RptVipSaleRebateSumAppService : BaseReportAppService<RptVipSaleRebateSumDTO>
    {

        #region 重写;
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // A blank or missing date key adds no parameter, and GetSqlString then adds no clause
            // for it. A value that converts to null falls back to the fixed early bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                paras.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {

                    // For an end date of today or later with a snapshot time, the bound is that
                    // time. Otherwise an end date D becomes D 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("area_no") && !string.IsNullOrEmpty(conditions["area_no"].ToObject<string>().Trim()))
            {
                // Area and branch values get a trailing "%" for prefix matching: "01" matches
                // "0101".
                paras.Add(new SqlParameter("@area_no", conditions["area_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // plan_no is kept exact here to pair with the "=" comparison in GetSqlString,
                // unlike the detail report's prefix match.
                paras.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim()));
            }
            return paras;
        }


        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                               bool isAreaLogin, string currentAreaNo)
        {
            // The inner query groups by day and branch prefix. The outer LEFT JOIN compares that
            // prefix with the full branch_no, so branch_name is filled only where a branch
            // record's number equals the four-character prefix; otherwise it is null.
            string sql = @" SELECT m.*,info.branch_name AS branch_name FROM (
                            SELECT CONVERT(VARCHAR(10),rebate.oper_date,121) AS oper_date,
                                   LEFT(pay.branch_no,4) AS branch_no,
                                   SUM(rebate_amt) AS rebate_amt,
                                   SUM(sale_amt) AS sale_amt
                            from dbo.t_vip_rebate_sale_compute rebate WITH(nolock),
                                 dbo.t_rm_payflow pay WITH(nolock)
                                 LEFT JOIN t_rm_vip_info vip WITH(nolock) ON pay.card_id = vip.card_id
                            WHERE rebate.flow_no=pay.flow_no AND pay.flow_id='1'
                            {0}
                            GROUP BY LEFT(pay.branch_no,4),CONVERT(VARCHAR(10),rebate.oper_date,121)
                            ) AS m
                            LEFT JOIN t_bd_branch_info info ON m.branch_no=info.branch_no
                            WHERE 1=1 {1}
                            ";
            StringBuilder subSql = new StringBuilder();
            // areaSql collects the clauses for {1}, which run after grouping because they test
            // branch info columns that exist only in the outer query.
            StringBuilder areaSql = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                subSql.Append(" and rebate.oper_date>=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                subSql.Append(" and rebate.oper_date<=@endDate ");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" and rebate.plan_no = @plan_no ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" and pay.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("area_no") && !string.IsNullOrEmpty(conditions["area_no"].ToObject<string>().Trim()))
            {
                // This test and every scope clause sit in the outer WHERE, so when any of them
                // applies, rows with no matching branch record are removed.
                areaSql.Append(" and info.branch_clsno like @area_no ");
            }
            string grantAreaNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no scope. Area logins see the granted branches, and branch
            // "0000" sees branches whose header is "0000". Any other branch sees only its own
            // branch number, with quotes doubled.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    areaSql.Append(" and info.branch_no in(" + grantAreaNo + ") ");
                }
                else if (currentBranchNo == "0000")
                {
                    areaSql.Append("  and info.branch_header='0000'  ");
                }
                else
                {
                    areaSql.Append(" and info.branch_no = '" + (currentBranchNo ?? string.Empty).Replace("'", "''") + "' ");
                }
            }
            // Both placeholders are filled even when empty, which still leaves a valid "WHERE
            // 1=1".
            return string.Format(sql, subSql.ToString(), areaSql.ToString());
        }

        /// <summary>
        /// Sums the aliases produced by the outer select.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_amt) AS sale_amt,SUM(rebate_amt) AS rebate_amt";
        }
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }
        #endregion
    }

    /// <summary>
    /// Properties mirror the outer select: m.* supplies oper_date, branch_no, rebate_amt and
    /// sale_amt, and the join adds branch_name.
    /// </summary>
    public class RptVipSaleRebateSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 扣率金额
        /// </summary>
        public Nullable<decimal> rebate_amt { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public Nullable<decimal> sale_amt { get; set; }
    }
}
