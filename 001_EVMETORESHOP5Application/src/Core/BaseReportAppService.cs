using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Base of the SQL reports. A report gives its detail query (GetSqlString), its sums, its
    /// default sort and its parameters; the base pages the detail rows and builds the total row.
    /// </summary>
    public abstract class BaseReportAppService<T> : BaseAppService where T : BaseReportDTO, new()
    {
        protected ISysSettingService _sysSetSrv;

        public BaseReportAppService()
        {
            _sysSetSrv = SysSettingSrv;
        }

        /// <summary>
        /// The detail query: one SELECT that can stand as the body of a CTE.
        /// </summary>
        protected abstract string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo);

        /// <summary>
        /// The sum columns of the total row, without a leading comma.
        /// </summary>
        protected abstract string GetSumSqlString();

        /// <summary>
        /// The sort used when the caller gives none; it may carry its own direction.
        /// </summary>
        protected abstract string GetDefaultSort();

        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            return new List<SqlParameter>();
        }

        /// <summary>
        /// A statement run before the detail query, such as a procedure that fills a temp table.
        /// </summary>
        protected virtual string GetSPSqlString()
        {
            return string.Empty;
        }

        protected virtual List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            return new List<SqlParameter>();
        }

        /// <summary>
        /// One page of the detail rows. The positions are 1-based and inclusive; a null position
        /// leaves that end open. filter is a condition of the client's, applied to the rows (see
        /// GetFilter), and sort names columns of the rows.
        /// </summary>
        public virtual List<T> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            List<SqlParameter> paras = GetParams(conditions, time);
            string realSort = string.IsNullOrEmpty(sort) ? GetDefaultSort() : CheckSort(sort);
            string wrapSql = string.Format("WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}",
                sql,
                realSort,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                GetFilter(GetFilterCondition(conditions), paras),
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            return Repository.Database.SqlQuery<T>(wrapSql, paras.ToArray()).ToList();
        }

        /// <summary>
        /// The total row: the count of the detail rows as total and the sum columns in row, with
        /// level 0, taken at time.
        /// </summary>
        public virtual ReportSumDTO<T> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<T> result = new ReportSumDTO<T>();
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string sumSql = GetSumSqlString();
            List<SqlParameter> paras = GetParams(conditions, null);
            string wrapSql = string.Format("WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2}",
                sql,
                !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "",
                GetFilter(GetFilterCondition(conditions), paras));
            SqlCommand cmd = new SqlCommand(wrapSql, Repository.Database.Connection as SqlConnection);
            cmd.Parameters.AddRange(paras.ToArray());
            cmd.CommandTimeout = 600;
            DataTable dt = new DataTable();
            new SqlDataAdapter(cmd).Fill(dt);
            if (dt.Rows.Count > 0)
            {
                result.total = dt.Rows[0]["total"].TryInt();
                SyncPropertyValue(result.row, dt.Rows[0]);
                result.row.level = 0;
            }
            result.time = DateTime.Now;
            return result;
        }

        private static string GetFilterCondition(Dictionary<string, JToken> conditions)
        {
            return conditions.ContainsKey("filter") ? conditions["filter"].ToObject<string>() : string.Empty;
        }

        private static readonly string[] FilterWords = { "AND", "OR", "NOT", "LIKE", "IS", "NULL", "IN", "BETWEEN" };

        private static readonly string[] FilterSigns = { "=", "<>", "!=", "<", ">", "<=", ">=", "(", ")", ",", "-" };

        /// <summary>
        /// The client's filter as "AND ..." on the rows, empty when there is none. Its terms compare
        /// columns of the rows with 'text' or N'text' (quotes doubled inside), numbers or other
        /// columns, joined by AND, OR, NOT and brackets; each text goes into parameters as a value.
        /// Any other word or sign is refused.
        /// </summary>
        protected string GetFilter(string filter, List<SqlParameter> parameters)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return "";
            }
            StringBuilder sql = new StringBuilder("AND");
            foreach (Match token in Regex.Matches(filter, @"N?'((?:[^']|'')*)'|\d+(?:\.\d+)?|\w+|<>|!=|<=|>=|\S"))
            {
                string text = token.Value;
                if (token.Groups[1].Success)
                {
                    text = "@filter" + parameters.Count;
                    parameters.Add(new SqlParameter(text, token.Groups[1].Value.Replace("''", "'")));
                }
                else if (char.IsLetter(text[0]) || text[0] == '_')
                {
                    if (!FilterWords.Contains(text.ToUpper()))
                    {
                        CheckColumn(text);
                    }
                }
                else if (!char.IsDigit(text[0]) && !FilterSigns.Contains(text))
                {
                    throw new ArgumentException("查询条件无效：" + text);
                }
                sql.Append(" ").Append(text);
            }
            return sql.ToString();
        }

        /// <summary>
        /// The client's sort, a comma list of columns of the rows; any other text is refused.
        /// </summary>
        protected string CheckSort(string sort)
        {
            foreach (string column in sort.Split(','))
            {
                CheckColumn(column.Trim());
            }
            return sort;
        }

        private static void CheckColumn(string column)
        {
            if (typeof(T).GetProperty(column, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null)
            {
                throw new ArgumentException("查询条件无效：" + column);
            }
        }

        /// <summary>
        /// Copies each column of the row onto the property of the same name, converted to the
        /// property's type; DBNull becomes null and columns without a property are skipped.
        /// </summary>
        protected void SyncPropertyValue(object target, DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                var property = target.GetType().GetProperty(column.ColumnName);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }
                object value = row[column];
                if (value == DBNull.Value)
                {
                    property.SetValue(target, null, null);
                    continue;
                }
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(target, Convert.ChangeType(value, type), null);
            }
        }

        protected Dictionary<string, ExcelColumnFormatter> CreateExcelColumnFormatterDic()
        {
            return new Dictionary<string, ExcelColumnFormatter>();
        }

        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            return new Dictionary<string, string>
            {
                { "date", SysSettingSrv.GetDateFormat() },
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "outOfDate", SysSettingSrv.GetDateFormat() },
                { "qty", SysSettingSrv.GetQtyFormat() },
                { "amount", SysSettingSrv.GetAmountFormat() },
                { "price", SysSettingSrv.GetPriceFormat() },
                { "rate", SysSettingSrv.GetRateFormat() },
                { "percent", "0.00%" },
                { "dateNotBySetting", "yyyy-MM-dd" }
            };
        }

        /// <summary>
        /// Writes the rows, columns in orderIndex order, to a new export file named after the
        /// reportName condition and returns its path relative to the site root.
        /// </summary>
        protected string CreateExcel(IEnumerable<object> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            return WriteExportFile(rows.ToList(), columns.OrderBy(e => e.orderIndex).ToList(), formatters, styles, reportName);
        }
    }
}
