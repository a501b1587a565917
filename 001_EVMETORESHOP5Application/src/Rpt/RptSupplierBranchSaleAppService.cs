/*
 * Builds the supplier-by-branch sales query for the base report service, grouped by main supplier
 * and by the first four characters of the branch number. GetSqlString and GetParams test the same
 * four condition keys, so each WHERE placeholder has a matching parameter. When no condition is
 * set, the query has no WHERE clause and covers all rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web.Caching;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierBranchSaleAppService : BaseReportAppService<RptSupplierBranchSaleDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Figures are net of returns, and cost uses each row's own cost_price. Example:
            // sale_qty 10, ret_qty 2, cost_price 5, sale_amt 100 and ret_amt 20 give sale_qnty 8,
            // cost_amt 40, sale_amt 80, sale_gross 40 and sale_profit 0.5. Zero net sales give
            // sale_profit 0. The supplier flag is in the join condition, so items with no matching
            // supplier row keep their sales and get a null sup_name.
            string sql = @"select i.main_supcust as main_sup,b.sup_name,left(a.branch_no,4) as branch_no,c.branch_name,
                sum(a.sale_qty - a.ret_qty) as sale_qnty,
                sum((a.sale_qty - a.ret_qty) * a.cost_price) as cost_amt,
                sum(a.sale_amt - a.ret_amt) as sale_amt, 
                sum((a.sale_amt - a.ret_amt) - (a.sale_qty - a.ret_qty) * a.cost_price) as sale_gross,
                case sum(a.sale_amt - a.ret_amt) when 0 then 0 else sum((a.sale_amt - a.ret_amt) - (a.sale_qty - a.ret_qty) * a.cost_price) / sum(a.sale_amt - a.ret_amt) end as sale_profit
                from t_rm_daysum a left join t_bd_item_info i on a.item_no = i.item_no
                left join t_bd_supcust_info b on i.main_supcust = b.supcust_no and b.supcust_flag = 'S' 
                left join t_bd_branch_info c on left(a.branch_no,4) = c.branch_no
                {0}
                group by i.main_supcust,b.sup_name,left(a.branch_no,4),c.branch_name";

            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The branch filter matches the full branch_no, while rows are grouped by its
                // four-character prefix, so every matching branch adds into its four-character
                // group.
                sb.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
            {
                sb.Append(" AND i.main_supcust like @sup_no");
            }
            // WHERE 1=1 lets every fragment begin with AND. The result fills {0} through
            // String.Format, so any literal brace added to sql must be doubled.
            String where = sb.Length > 0 ? String.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            return String.Format(sql, where);
        }

        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty,SUM(cost_amt) AS cost_amt,SUM(sale_amt) AS sale_amt,SUM(sale_gross) AS sale_gross";
        }

        protected override string GetDefaultSort()
        {
            return "main_sup,branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime d1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    d1 = beginTime.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", d1));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime d2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end date of today or later uses the supplied time when present. Otherwise
                    // the bound is 23:59:59 of that day, because oper_date is compared with <=
                    // directly.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        d2 = time.Value;
                    }
                    else
                    {
                        d2 = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", d2));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match on branch_no.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<String>().Trim() + "%"));
            }
            return sqlParams;
        }
    }
}
