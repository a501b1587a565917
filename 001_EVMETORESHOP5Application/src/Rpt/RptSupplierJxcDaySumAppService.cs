/*
 * Builds the supplier daily summary query for the base report service. It returns one row per
 * branch, main supplier and operating day from the daily sums table, with purchase receipt and
 * return amounts joined in from the stock flow table. GetSqlString and GetParams test the same
 * four condition keys, so each WHERE placeholder has its parameter. When no condition is set, the
 * query has no WHERE clause.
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
    public class RptSupplierJxcDaySumAppService : BaseReportAppService<RptSupplierJxcDaySumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Subquery d first reduces PI and RO flow rows to one row per item, four-character
            // branch, supplier and yyyy-mm-dd day, so joining it matches at most one row per daily
            // row. Daily rows without flow count as 0 through isnull. pos_profit is the margin on
            // retail sales: pos_amt 200 and pos_cost 150 give (200 - 150) / 200 = 0.25, and zero
            // pos_amt gives 0.
            string sql = @"select a.branch_no,c.branch_name,a.main_sup,b.sup_name,a.oper_date,
                sum(a.init_qty) as init_qty,
                sum(isnull(d.pi_amt,0)) as pi_amt,
                sum(isnull(d.ro_amt,0)) as ro_amt,
                sum(a.pos_qty * a.cost_price) as pos_cost, 
                sum(pos_amt) as pos_amt, 
                case sum(pos_amt) when 0 then 0 else (sum(pos_amt) - sum(a.pos_qty * a.cost_price)) / sum(pos_amt) end as pos_profit
                from t_da_jxc_daysum a left join t_bd_supcust_info b on a.main_sup = b.supcust_no and b.supcust_flag = 'S'
                left join t_bd_branch_info c on a.branch_no = c.branch_no
                left join (select item_no, LEFT(branch_no,4) as branch_no,supcust_no,CONVERT(varchar(10),oper_date,121) as oper_date,sum(case trans_no when 'PI' then sheet_amt else 0 end) as pi_amt,sum(case trans_no when 'RO' then sheet_amt else 0 end) as ro_amt from t_im_flow where trans_no in ('PI','RO') group by item_no, LEFT(branch_no,4),supcust_no,CONVERT(varchar(10),oper_date,121)) d on a.item_no = d.item_no and a.branch_no = d.branch_no and a.main_sup = d.supcust_no and a.oper_date = d.oper_date
                {0}
                group by a.branch_no,c.branch_name,a.main_sup,b.sup_name,a.oper_date";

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
                // The branch filter matches full branch numbers, and grouping keeps branch_no
                // whole, so each branch reports separately.
                sb.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
            {
                // This report filters on the main_sup stored on the daily rows, not on the item's
                // supplier.
                sb.Append(" AND a.main_sup like @sup_no");
            }
            // WHERE 1=1 lets every fragment begin with AND. sql goes through String.Format, so any
            // literal brace added to it must be doubled.
            String where = sb.Length > 0 ? String.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            return String.Format(sql, where);
        }

        protected override string GetSumSqlString()
        {
            return "SUM(init_qty) AS init_qty,SUM(pi_amt) AS pi_amt,SUM(ro_amt) AS ro_amt,SUM(pos_cost) AS pos_cost,SUM(pos_amt) AS pos_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,main_sup,oper_date";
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
