/*
 * Builds the per-transaction rebate detail report. GetSqlString produces a grouped query over
 * rebate computations joined to payment flows, branch info and member info, and GetParams supplies
 * the SqlParameters that its optional filter clauses refer to. Both methods test the same
 * condition keys in the same way, so a clause is appended only when its parameter is also added.
 * Changing one method without the other leaves an undeclared or unused parameter. GetSumSqlString
 * and GetDefaultSort give the base report service the total columns and default ordering. Branch
 * scoping comes from the caller's login context and is added as literal SQL rather than as
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 扣率返利报表(商品)应用服务
    /// </summary>
    public class RptVipSaleRebateDetailAppService : BaseReportAppService<RptVipSaleRebateDetailDTO>
    {

        #region 重写;
        /// <summary>
        /// A key counts as present only when its value, once trimmed, is non-empty. A blank
        /// beginDate therefore adds no parameter at all, so no fallback bound is used for it.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, the fixed early fallback becomes the lower bound.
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
                    // When the end date is today or later and the caller passed a snapshot time,
                    // the bound is that time, so rows written after the snapshot are left out. An
                    // earlier end date D becomes D 23:59:59, which covers the whole day.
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
                // This is a prefix match: "01" becomes "01%" and matches any class number starting
                // with 01. The branch and plan values below are handled the same way.
                paras.Add(new SqlParameter("@area_no", conditions["area_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id matches anywhere in the number: "123" becomes "%123%".
                paras.Add(new SqlParameter("@card_id", "%" + conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }


        /// <summary>
        /// Returns the report query with every WHERE clause spliced into {0}. The SQL literal
        /// contains no other braces, which string.Format requires.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                               bool isAreaLogin, string currentAreaNo)
        {
            // Rows are grouped per day (style 121 cut to 10 characters gives yyyy-mm-dd), flow_no,
            // four-character branch prefix and member. need_rebate_amt sums only status '0' rows
            // and already_rebate_amt only status '1' rows, while rebate_amt sums every status, so
            // any other status shows up only in the total.
            string sql = @"SELECT CONVERT(VARCHAR(10),rebate.oper_date,121) AS oper_date,
                                  rebate.flow_no,left(pay.branch_no,4) as branch_no,info.branch_name,vip.card_id,dbo.fn_getName_Tel_Show('0',vip.vip_name) as vip_name,
                                  SUM(rebate.rebate_amt) AS rebate_amt,
                                  sum(CASE rebate.rebate_status WHEN '0' THEN rebate.rebate_amt ELSE 0 END) AS need_rebate_amt,
                                  sum(CASE rebate.rebate_status WHEN '1' THEN rebate.rebate_amt ELSE 0 END) AS already_rebate_amt
                           FROM t_vip_rebate_sale_compute rebate WITH(nolock),
                                dbo.t_rm_payflow pay WITH(nolock)
                                LEFT JOIN dbo.t_bd_branch_info AS info WITH(nolock) ON info.branch_no = left(pay.branch_no,4)
                                LEFT JOIN t_rm_vip_info vip WITH(nolock) ON pay.card_id = vip.card_id
                           WHERE rebate.flow_no=pay.flow_no AND pay.flow_id=1 {0} 
                           GROUP BY CONVERT(VARCHAR(10), rebate.oper_date, 121),rebate.flow_no,left(pay.branch_no,4),info.branch_name,vip.card_id,vip.vip_name";
            StringBuilder subSql = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                subSql.Append(" and rebate.oper_date>=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                subSql.Append(" and rebate.oper_date<=@endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" and pay.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" and rebate.plan_no like @plan_no ");
            }
            if (conditions.ContainsKey("area_no") && !string.IsNullOrEmpty(conditions["area_no"].ToObject<string>().Trim()))
            {
                // The area test reads branch info columns in the WHERE clause. With it set, rows
                // whose branch prefix has no branch info record are dropped, even though the join
                // is a LEFT JOIN.
                subSql.Append(" and info.branch_clsno like @area_no ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                subSql.Append(" and vip.card_id like @card_id ");
            }
            // The granted-branch text from GetGrantBranch is spliced into the IN list below. It is
            // computed even when that branch of the scope logic is not taken.
            string grantAreaNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator id "1001" gets no scope clause. Otherwise, area logins are limited to the
            // granted branches, and branch "0000" sees branches whose branch_header is "0000". Any
            // other branch sees only its own four-character prefix.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    subSql.Append(" and left(info.branch_no,4) in(" + grantAreaNo + ") ");
                }
                else if (currentBranchNo == "0000")
                {
                    subSql.Append("  and info.branch_header='0000'  ");
                }
                else
                {
                    // Single quotes are doubled so the branch number stays one SQL string literal.
                    // A null branch number becomes an empty literal.
                    subSql.Append(" and left(info.branch_no,4) = '" + (currentBranchNo ?? string.Empty).Replace("'", "''") + "' ");
                }
            }
            return string.Format(sql, subSql.ToString());
        }


        /// <summary>
        /// These names are the aliases produced by GetSqlString's select and must stay in step with
        /// it.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(rebate_amt) AS rebate_amt,SUM(need_rebate_amt) AS need_rebate_amt,SUM(already_rebate_amt) AS already_rebate_amt";
        }
        /// <summary>
        /// Newest day comes first, then flow_no ascending within each day.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date desc,flow_no";
        }
        #endregion
    }

    /// <summary>
    /// Property names mirror the column aliases of the query above and must keep matching them.
    /// branch_no holds only the four-character prefix.
    /// </summary>
    public class RptVipSaleRebateDetailDTO : BaseReportDTO
    {

        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 营销方案编号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 总扣率金额
        /// </summary>
        public Nullable<decimal> rebate_amt { get; set; }

        /// <summary>
        /// 未返金额
        /// </summary>
        public Nullable<decimal> need_rebate_amt { get; set; }

        /// <summary>
        /// 已返金额
        /// </summary>
        public Nullable<decimal> already_rebate_amt { get; set; }
    }
}
