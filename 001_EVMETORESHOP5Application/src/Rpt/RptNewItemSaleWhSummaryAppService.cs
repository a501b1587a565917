/*
 * Builds the per-warehouse new-item sales report for the grouped-report base class: a detail
 * query, a totals expression, a default sort, a group field and a parameter list.
 * GetDetailSqlString and GetParams read the same condition keys, so each optional filter is in the
 * WHERE clause exactly when its parameter is added. @beginDate, @endDate and @create_day are
 * always referenced and always supplied. Margins are worked out per row inside the query and again
 * from summed columns for totals.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.Caching;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptNewItemSaleWhSummaryAppService : BaseGroupReportAppService<RptNewItemSaleWhSummaryDTO>
    {
        /// <summary>
        /// Sales of new items per warehouse (the branch's 4-character unit), branch and item: items
        /// built within @create_day days before @endDate, sold between @beginDate and @endDate.
        /// </summary>
        protected override string GetDetailSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each filter starts with AND because it follows the fixed date conditions.
            // branch_area is compared exactly, and the others use the prefix pattern that
            // GetParams builds.
            string where = "";
            where += HasValue(conditions, "branch_no") ? " AND s.branch_no LIKE @branch_no" : "";
            where += HasValue(conditions, "item_brand") ? " AND i.item_brand LIKE @item_brand" : "";
            where += HasValue(conditions, "item_clsno") ? " AND i.item_clsno LIKE @item_clsno" : "";
            where += HasValue(conditions, "sup_no") ? " AND i.main_supcust LIKE @sup_no" : "";
            where += HasValue(conditions, "branch_area") ? " AND w.branch_clsno = @branch_area" : "";
            // The outer query derives profit, average price and margin from the inner sums and
            // guards each divisor against zero. Example: so_qty 4, so_amt 100 and avg_cost_amt 60
            // give avg_profit_amt 40, avg_sale_price 25 and avg_rate 0.4, while so_qty 0 gives
            // avg_sale_price 0.0. stock_qty uses MAX because the stock join repeats the same stock
            // row for every day row of a branch and item, so SUM would multiply it by the number
            // of days. Dates are compared as yyyy-mm-dd text (style 120), which drops the time
            // part of @endDate.
            return @"SELECT x.*, x.so_amt - x.avg_cost_amt AS avg_profit_amt,
CASE WHEN x.so_qty = 0 THEN 0.0 ELSE x.so_amt / x.so_qty END AS avg_sale_price,
CASE WHEN x.so_amt = 0 THEN 0.0 ELSE (x.so_amt - x.avg_cost_amt) / x.so_amt END AS avg_rate
FROM (SELECT LEFT(s.branch_no, 4) AS wh_no, w.branch_name AS wh_name, s.branch_no, i.item_no, i.item_name, i.build_date,
MAX(ISNULL(k.stock_qty, 0)) AS stock_qty, MAX(i.sale_price) AS sale_price,
SUM(ISNULL(s.pos_qty, 0) - ISNULL(s.pos_ret_qty, 0)) AS so_qty,
SUM(ISNULL(s.pos_amt, 0) - ISNULL(s.pos_ret_amt, 0)) AS so_amt,
SUM((ISNULL(s.pos_qty, 0) - ISNULL(s.pos_ret_qty, 0)) * ISNULL(s.cost_price, 0)) AS avg_cost_amt
FROM t_da_jxc_daysum s WITH(NOLOCK)
JOIN t_bd_item_info i WITH(NOLOCK) ON i.item_no = s.item_no
LEFT JOIN t_bd_branch_info w WITH(NOLOCK) ON w.branch_no = LEFT(s.branch_no, 4)
LEFT JOIN t_im_branch_stock k WITH(NOLOCK) ON k.branch_no = s.branch_no AND k.item_no = s.item_no
WHERE s.oper_date BETWEEN CONVERT(char(10), @beginDate, 120) AND CONVERT(char(10), @endDate, 120)
AND i.build_date >= CONVERT(char(10), DATEADD(day, -@create_day, @endDate), 120)" + where + @"
GROUP BY LEFT(s.branch_no, 4), w.branch_name, s.branch_no, i.item_no, i.item_name, i.build_date) x";
        }

        /// <summary>
        /// True only when the key exists and its trimmed value is non-empty, so an all-blank value
        /// counts as absent, as in the checks GetParams makes.
        /// </summary>
        private static bool HasValue(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !String.IsNullOrEmpty(conditions[key].ToObject<String>().Trim());
        }

        /// <summary>
        /// Totals recompute avg_rate from summed profit and sales instead of averaging row rates.
        /// Rows with so_amt 100 and profit 40 and with so_amt 300 and profit 30 give 70 / 400 =
        /// 0.175, not the 0.25 mean of 0.4 and 0.1.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,
SUM(so_qty) AS so_qty, SUM(so_amt) AS so_amt,
SUM(avg_cost_amt) AS avg_cost_amt, SUM(avg_profit_amt) AS avg_profit_amt,
CASE WHEN SUM(so_amt) = 0 THEN 0.0 ELSE SUM(avg_profit_amt) / SUM(so_amt) END AS avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "wh_no, item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            DateTime d1 = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime d2 = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTime.HasValue)
                {
                    d1 = beginTime.Value;
                }
            }
            sqlParams.Add(new SqlParameter("@beginDate", d1));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                if (endTime.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when there is
                    // one. An earlier end date is stretched to 23:59:59 of that day so the whole
                    // day is included.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        d2 = time.Value;
                    }
                    else
                    {
                        d2 = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", d2));
            // Day must be an integer string, and Int32.Parse throws for anything else, such as
            // "7.5". A Day of 7 keeps items whose build date is no earlier than 7 days before the
            // end date.
            if (conditions.ContainsKey("Day") && !String.IsNullOrEmpty(conditions["Day"].ToObject<String>().Trim()))
            {
                Int32 day = Int32.Parse(conditions["Day"].ToObject<String>());
                sqlParams.Add(new SqlParameter("@create_day", day));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@create_day", 30));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match, so branch_no "01" matches every
                // branch number starting with "01".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                // No wildcard is added here because the query compares branch area with =.
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<String>().Trim() + "%"));
            }
            return sqlParams;
        }

        protected override List<string> GetGroupByFields()
        {
            // Groups by the four-character warehouse key that the detail query takes from
            // branch_no.
            return new List<string> { "wh_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            return new List<string>();
        }

        /// <summary>
        /// One total expression per numeric column, keyed by column name. avg_rate divides summed
        /// profit by summed sales with a zero-sales guard and does not sum the row rates.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>() 
            {
                {"stock_qty",new SumExpression("SUM(stock_qty)")}
                ,{"so_qty",new SumExpression("SUM(so_qty)")}
                ,{"so_amt",new SumExpression("SUM(so_amt)")}
                ,{"avg_cost_amt",new SumExpression("SUM(avg_cost_amt)")}
                ,{"avg_profit_amt",new SumExpression("SUM(avg_profit_amt)")}
                ,{"avg_rate",new SumExpression(SumType.AVG,"iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))")}
            };
        }
    }
}
