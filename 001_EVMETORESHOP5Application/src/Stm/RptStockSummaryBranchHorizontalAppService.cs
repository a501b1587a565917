/*
 * Builds and runs a stock report that sums t_im_branch_stock per item and per four-character
 * branch prefix, then pivots it so each visible branch becomes its own column, followed by a
 * total_qty column. GetDynamicSqlString writes the SQL with {0} and {1} left open until
 * GetGrantBranchInfo has decided the branch list, and GetParams supplies the @ parameters for the
 * filters that the same conditions switch on. CreateDynamicReportSum runs the summed form for a
 * totals row. DynamicQuery wraps the detail form in ROW_NUMBER paging, and Export runs
 * DynamicQuery unpaged and appends the totals row before writing Excel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存汇总表-分区横向
    /// </summary>
    public partial class RptStockSummaryBranchHorizontalAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// 创建查询语句（多条动态列，不定条件），传空值
        /// </summary>
        /// <param name="conditions">条件字符串</param>
        /// <returns>空字符串</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Returns empty because this report's SQL depends on the per-branch column list, so it
            // is built in GetDynamicSqlString instead.
            return string.Empty;
        }

        /// <summary>
        /// 创建动态列查询语句
        /// </summary>
        /// <param name="conditions">条件字符串</param>
        /// <param name="currentOperId">登录操作员</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="currentBranchTradeType">当前机构业态</param>
        /// <param name="isAreaLogin">是否区域总部管理员登录</param>
        /// <param name="currentAreaNo">区域号</param>
        /// <param name="isSum">是否统计</param>
        /// <returns>查询语句</returns>
        protected string GetDynamicSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, bool isSum)
        {
            // Both forms of the SELECT keep {0} for the per-branch columns and {1} for the sum
            // expression, which the final string.Format fills once the branches are known. The
            // isSum form gives one aggregate row, whose total is COUNT(1) of the pivoted item
            // rows.
            StringBuilder sb = new StringBuilder();
            if (isSum)
            {
                sb.Append("SELECT 0 AS level, COUNT(1) AS total, {0}, SUM({1}) AS total_qty ");
            }
            else
            {
                sb.Append("SELECT a.item_no, b.item_subno, b.item_name, b.unit_no, b.item_size, b.year_no, c.season_name,\r\nb.price, b.sale_price, b.vip_price, b.item_picture,\r\n{0}, {1} AS total_qty\r\n");
            }
            // The inner query totals stock per item and per LEFT(branch_no, 4), so branches 000101
            // and 000102 both add into column 0001. c is joined on the same prefix, so the
            // sale_flag filter applies per item and prefix.
            sb.Append("FROM (\r\n  SELECT a.item_no, LEFT(a.branch_no, 4) AS branch_no, SUM(a.stock_qty) AS stock_qty\r\n  FROM t_im_branch_stock a WITH(NOLOCK)\r\n  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n  LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no\r\n");
            // isNone marks that the result must be empty; sbWhere then holds the marker [NULL]
            // instead of clauses.
            bool isNone = false;
            StringBuilder sbWhere = new StringBuilder();
            //机构号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Every clause starts with "AND " so the first one can be cut off by Substring(3)
                // below. Each @ name must match what GetParams adds under the same key and
                // non-empty test.
                sbWhere.Append("AND a.branch_no LIKE @branch_no ");
            }
            //商品代码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND a.item_no LIKE @item_no ");
            }
            //商品条码
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_subno LIKE @item_subno ");
            }
            //大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_clsno LIKE @item_clsno ");
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_brand LIKE @item_brand ");
            }
            //厂商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.main_supcust LIKE @supcust_no ");
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.year_no = @year_no ");
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.season_no = @season_id ");
            }
            //只显示有效库存
            if (conditions.ContainsKey("valid_stock") && conditions["valid_stock"].ToString().Trim() == "1")
            {
                // Filters raw stock rows before grouping, so zero-quantity rows are dropped, but
                // rows that cancel out within one prefix still leave a column value of 0.
                sbWhere.Append("AND a.stock_qty <> 0 ");
            }
            // sale_flag is used only when it is "0", "1", "2" or "3"; any other non-empty value is
            // cleared and no flag filter is added, so only these four digits reach the
            // AppendFormat below.
            string saleFlagValue = string.Empty;
            if (conditions.ContainsKey("sale_flag"))
            {
                saleFlagValue = conditions["sale_flag"].ToString().Trim();
                if (saleFlagValue.Length > 0 && !(saleFlagValue == "0" || saleFlagValue == "1" || saleFlagValue == "2" || saleFlagValue == "3"))
                {
                    saleFlagValue = string.Empty;
                }
            }
            // When obsolete_item is present but not "1", a sale_flag of "2" becomes the "null"
            // marker, which empties the whole report; e.g. sale_flag "2" with obsolete_item "0"
            // gives WHERE 1 = 2. Without the obsolete_item key, sale_flag is left unchanged.
            if (conditions.ContainsKey("obsolete_item")) // 是否显示过季商品（不显示滞销商品）
            {
                var obsolete = conditions["obsolete_item"].ToString().Trim();
                if (obsolete != "1" && saleFlagValue == "2")
                {
                    saleFlagValue = "null";
                }
            }
            //销售状态
            if (!string.IsNullOrEmpty(saleFlagValue))
            {
                if (saleFlagValue == "null")
                {
                    // The marker replaces any clauses collected so far, because the query must
                    // return no rows whatever the other filters are.
                    isNone = true;
                    sbWhere.Clear();
                    sbWhere.Append("[NULL]");
                }
                else
                {
                    sbWhere.AppendFormat("AND c.sale_flag = '{0}' ", saleFlagValue);
                }
            }
                         
            //按数据权限过滤机构
            List<t_bd_branch_info> listBranch = new List<t_bd_branch_info>();
            // The grant lookup is skipped once the result is already known to be empty.
            if (!isNone)
            {
                listBranch = GetGrantBranchInfo(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (listBranch.Count > 0)
                {
                    // Limits stock rows to the granted prefixes, e.g. IN ('0001','0002'). The same
                    // list becomes the pivot columns, so stock under other prefixes never reaches
                    // the report.
                    sbWhere.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", string.Join(",", listBranch.Select(b => string.Format("'{0}'", b.branch_no))));
                    
                    // SetItemGrant is handed this same WHERE builder, so anything it appends
                    // becomes part of this WHERE.
                    SetItemGrant(currentOperId, sbWhere);
                }
                else
                {
                    isNone = true;
                    sbWhere.Clear();
                    sbWhere.Append("[NULL]");
                }
            }
            // PIVOT needs at least one column in its IN list, so an empty branch list gets a
            // placeholder column "0000". This only happens when isNone is set, and WHERE 1 = 2
            // then keeps the result empty.
            if (listBranch.Count == 0)
            {
                var b = new t_bd_branch_info();
                b.branch_no = "0000";
                listBranch.Add(b);
            }
            
            string where = sbWhere.ToString();
            if (where.Length > 0)
            {
                if (where == "[NULL]")
                {
                    sb.Append("WHERE 1 = 2 ");
                }
                else
                {
                    // Substring(3) drops the leading "AND" of the first clause; e.g. "AND
                    // a.item_no LIKE @item_no " becomes "WHERE  a.item_no LIKE @item_no ". With no
                    // filters at all, the WHERE is left out.
                    sb.AppendFormat("WHERE {0}", where.Substring(3));
                }
            }
            // The pivot list puts each branch in brackets, e.g. [0001],[0002]. The outer joins
            // then add item details and the season name to each pivoted row.
            sb.AppendFormat("GROUP BY a.item_no, LEFT(a.branch_no, 4)\r\n) t\r\nPIVOT (SUM(stock_qty) FOR branch_no IN ({0})\r\n) a\r\nINNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\nLEFT JOIN t_bd_season_code c WITH(NOLOCK) ON b.season_no = c.season_id\r\n", string.Join(",", listBranch.Select(b => string.Format("[{0}]", b.branch_no))));

            var colBranch = string.Empty;
            // For branches 0001 and 0002, sumCol is ISNULL([0001], 0)+ISNULL([0002], 0) and the
            // detail colBranch is ISNULL([0001], 0) AS [0001],ISNULL([0002], 0) AS [0002]. The sum
            // form wraps each column in SUM so the totals row has one value per branch. ISNULL
            // turns a branch with no stock for an item into 0.
            var sumCol = string.Join("+", listBranch.Select(b => string.Format("ISNULL([{0}], 0)", b.branch_no)));
            if (isSum)
            {
                colBranch = string.Join(",", listBranch.Select(b => string.Format("SUM(ISNULL([{0}], 0)) AS [{0}]", b.branch_no)));
            }
            else
            {
                colBranch = string.Join(",", listBranch.Select(b => string.Format("ISNULL([{0}], 0) AS [{0}]", b.branch_no)));
            }

            // The placeholders are filled only here, so the SQL text built above must contain no
            // other braces.
            return string.Format(sb.ToString(), colBranch, sumCol);
        }

        /// <summary>
        /// 按数据权限过滤机构
        /// </summary>
        /// <param name="currentOperId">操作员</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="isAreaLogin">是否区域总部管理员登录</param>
        /// <param name="currentAreaNo">区域号</param>
        public List<t_bd_branch_info> GetGrantBranchInfo(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Returns the four-character branch prefixes, with names, that hold stock and that the
            // operator may see. An empty list makes GetDynamicSqlString return no rows.
            var list = new List<t_bd_branch_info>();
                var hasStockRight = GrantSrv.HasStockRight(currentOperId);
                var hasOtherStockRight = GrantSrv.HasOtherStockRight(currentOperId);
                // Without either stock right, nothing is visible.
                if (!hasStockRight && !hasOtherStockRight)
                {
                    return list;
                }
                var lookBranchList = new List<string>();
                // Operator "1001" and super-grant operators skip this block and leave
                // lookBranchList empty, which means the query below has no branch filter.
                if (currentOperId != "1001")
                {
                    var superUserFlag = GrantSrv.SuperGrant_flag(currentOperId);
                    if (!superUserFlag)
                    {
                        // When the Look_Other_Stock setting is "1", GetGrantBranchList is called
                        // with an empty operator id instead of the current one.
                        var lookOtherStock = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";
                        var operId = lookOtherStock ? string.Empty : currentOperId;
                        lookBranchList = GetGrantBranchList(operId, currentBranchNo, isAreaLogin, currentAreaNo);
                        if (lookOtherStock && currentBranchNo != "0000")//总部机构登录权限固定查看总部和其他机构库存
                        {
                            lookBranchList.Remove("0000");//不查看总部
                        }
                        if (lookBranchList == null || lookBranchList.Count == 0)
                        {
                            return list;
                        }
                    }
                }

                StringBuilder sb = new StringBuilder();
                // Lists each distinct four-character prefix found in stock, narrowed to
                // lookBranchList when it has entries. The LEFT JOIN keeps prefixes that have no
                // branch_info row; their name then reads as an empty string.
                sb.Append("SELECT a.branch_no, b.branch_name\r\nFROM (\r\n SELECT DISTINCT LEFT(branch_no, 4) AS branch_no\r\n FROM t_im_branch_stock WITH(NOLOCK)\r\n");
                if (lookBranchList.Count > 0)
                {
                    sb.AppendFormat("WHERE LEFT(branch_no, 4) IN ({0}) ", string.Join(",", lookBranchList.Select(b => string.Format("'{0}'", b))));
                }
                sb.Append(") a\r\nLEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no");

                using (var dt = Repository.Database.SqlQueryForDatatable(sb.ToString(), CommandType.Text, new SqlParameter[0]))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            var branch = new t_bd_branch_info();
                            branch.branch_no = dr["branch_no"].ToString().Trim();
                            branch.branch_name = dr["branch_name"].ToString().Trim();
                            list.Add(branch);
                        }
                    }
                }
                if(list.Count == 0)
                {
                    return list;
                }
                // The two rights split the list: HasStockRight covers the current branch and
                // HasOtherStockRight covers the rest. The match is on the four-character prefix,
                // so the current branch is found only when currentBranchNo equals one of them.
                if (!hasStockRight)                
                {
                    list.RemoveAll(b => b.branch_no == currentBranchNo);
                }
                if (!hasOtherStockRight)
                {
                    list.RemoveAll(b => b.branch_no != currentBranchNo);
                }
            return list;
        }

        /// <summary>
        /// 创建用于报表的合计语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // No fixed totals SQL; CreateDynamicReportSum builds the totals row from
            // GetDynamicSqlString instead.
            return string.Empty;
        }

        /// <summary>
        /// 查询条件中后端固定的排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            // No fixed sort; DynamicQuery falls back to item_no when no sort is given.
            return string.Empty;
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds a parameter under the same key and non-empty test that GetDynamicSqlString uses
            // for its clause, so each @ name in the SQL gets a value. Branch, class and brand
            // match by prefix (e.g. "0101" becomes "0101%"). Item code, barcode and supplier match
            // anywhere ("%value%"), and year and season match exactly.
            string value = string.Empty;
            List<SqlParameter> result = new List<SqlParameter>();
            //机构号
            if (conditions.ContainsKey("branch_no"))
            {
                value = conditions["branch_no"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@branch_no", value + "%"));
                }
            }
            //商品代码
            if (conditions.ContainsKey("item_no"))
            {
                value = conditions["item_no"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@item_no", "%" + value + "%"));
                }
            }
            //商品条码
            if (conditions.ContainsKey("item_subno"))
            {
                value = conditions["item_subno"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@item_subno", "%" + value + "%"));
                }
            }
            //大类
            if (conditions.ContainsKey("item_clsno"))
            {
                value = conditions["item_clsno"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@item_clsno", value + "%"));
                }
            }
            //品牌
            if (conditions.ContainsKey("item_brand"))
            {
                value = conditions["item_brand"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@item_brand", value + "%"));
                }
            }
            //厂商
            if (conditions.ContainsKey("supcust_no"))
            {
                value = conditions["supcust_no"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@supcust_no", "%" + value + "%"));
                }
            }
            //年份
            if (conditions.ContainsKey("year_no"))
            {
                value = conditions["year_no"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@year_no", value));
                }
            }
            //季节
            if (conditions.ContainsKey("season_id"))
            {
                value = conditions["season_id"].ToObject<string>().Trim();
                if (value.Length > 0)
                {
                    result.Add(new SqlParameter("@season_id", value));
                }
            }
            return result;
        }


        /// <summary>
        /// 创建sum动态报表
        /// </summary>
        public ReportDynamicSumDTO<object> CreateDynamicReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Runs the summed SQL with the same parameters as the detail query. total is the item
            // row count, and row holds the per-branch and total_qty sums. With no result row,
            // total and row keep their defaults, but time is still set.
            ReportDynamicSumDTO<object> sum = new ReportDynamicSumDTO<object>();
            string strSql = GetDynamicSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, true);
            List<SqlParameter> paramList = GetParams(conditions, null);
            using (var dt = Repository.Database.SqlQueryForDatatable(strSql, CommandType.Text, paramList.ToArray()))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    sum.total = dt.Rows[0]["total"].TryInt();
                    sum.row = dt.Rows[0].ToDynamicObject();
                }
            }
            sum.time = DateTime.Now;
            return sum;
        }

        /// <summary>
        /// 动态报表分页查询
        /// </summary>
        /// <param name="beginPosition">起始行号</param>
        /// <param name="endPosition">结束行号</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">升序排序</param>
        /// <returns>查询结果行</returns>
        public List<object> DynamicQuery(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // An empty sort falls back to item_no. Any pivot column can be used, including a
            // branch column such as 0001, because the name is put in brackets with ] doubled.
            sort = string.IsNullOrEmpty(sort) ? "item_no" : sort;
            string order = asc ? "ASC" : "DESC";
            string innerSql = GetDynamicSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, false);
            StringBuilder sb = new StringBuilder();
            // Wraps the detail query in a CTE and numbers its rows in the chosen order; rn starts
            // at 1.
            sb.AppendFormat("SET ARITHABORT ON;\r\nWITH t1 AS (\r\n{0}),\r\nt2 AS (\r\nSELECT ROW_NUMBER() OVER(ORDER BY [{1}] {2}) AS rn, *\r\nFROM t1\r\n)\r\nSELECT * FROM t2\r\n", innerSql, sort.Replace("]", "]]"), order);
            string keyword = "WHERE";
            // Paging bounds are inclusive: beginPosition 21 and endPosition 40 give WHERE rn >= 21
            // AND rn <= 40. Only endPosition gives WHERE rn <= 40, and neither returns every row.
            if (beginPosition.HasValue)
            {
                sb.AppendFormat("{0} rn >= {1} ", keyword, beginPosition.Value);
                keyword = "AND";
            }
            if (endPosition.HasValue)
            {
                sb.AppendFormat("{0} rn <= {1} ", keyword, endPosition.Value);
            }
            sb.Append("; SET ARITHABORT OFF;");
            List<object> result = new List<object>();
            // The parameters are built from the same conditions, so they match the inner query.
            List<SqlParameter> paramList = GetParams(conditions, null);
            using (var dt = Repository.Database.SqlQueryForDatatable(sb.ToString(), CommandType.Text, paramList.ToArray()))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        result.Add(dr.ToDynamicObject());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 动态报表导出
        /// </summary>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">升序排序</param>
        /// <param name="sum">sum动态报表数据</param>
        /// <param name="columns">报表的表头</param>
        /// <returns>是否导出成功</returns>
        public bool Export(string sort, bool asc, ReportDynamicSumDTO<object> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // Null positions fetch every row in the requested order.
                List<object> details = DynamicQuery(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                if (details.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // The totals row goes last, so it appears under the detail rows in the sheet.
                if (sum != null && sum.row != null)
                {
                    details.Add(sum.row);
                }
                var formatters = CreateExcelColumnFormatterDic();
                var styles = CreateExcelColumnStyleDic();
                filePath = CreateExcel(details, columns, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is reported through error and the method returns false; filePath is
                // set only on success.
                error = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// 判断是否有权限读取价格
        /// 期初物价权限批量调价 修批价
        /// </summary>
        /// <param name="operId"></param>
        public bool GetPriceGrant(string operId)
        {
            // Returns true when the operator's price rights include batch price change or initial
            // price, and false for any other set. A new OperGrantService is created on each call.
            var grantService = new Domain.Admin.Implement.OperGrantService();
            //获取调价权限集合
            var opergrantTypeLst = grantService.GetPriceRights(operId);
            //判断有没有批量调价权限
            if (opergrantTypeLst.Contains(Domain.Admin.Contract.PriceGrantType.BatchModifyPriceGrant))
            {
                return true;
            }
            //判断有没有期初物价权限
            if (opergrantTypeLst.Contains(Domain.Admin.Contract.PriceGrantType.InitPriceGrant))
            {
                return true;
            }
            return false;
        }
    }
}
