using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// How a column of a group row is aggregated: SUM sums the detail values, AVG is a ratio
    /// recomputed from sums.
    /// </summary>
    public enum SumType
    {
        SUM,
        AVG
    }

    /// <summary>
    /// The SQL expression that gives a column of a group row.
    /// </summary>
    public class SumExpression
    {
        public SumExpression(string expression) : this(SumType.SUM, expression)
        {
        }

        public SumExpression(SumType type, string expression)
        {
            Type = type;
            Expression = expression;
        }

        public SumType Type { get; private set; }

        public string Expression { get; private set; }
    }

    /// <summary>
    /// A report whose rows are groups of detail rows: one row per value of the group fields, each
    /// other column given by its sum expression, or NULL when it has none. The report gives the
    /// detail query (GetDetailSqlString); the totals are summed over the group rows.
    /// </summary>
    public abstract class BaseGroupReportAppService<T> : BaseReportAppService<T> where T : BaseReportDTO, new()
    {
        protected abstract List<string> GetGroupByFields();

        protected abstract List<string> GetOrderByFields();

        protected abstract Dictionary<string, SumExpression> GetSumDictionary();

        /// <summary>
        /// The detail rows that are grouped: one SELECT with every column of the report row.
        /// </summary>
        protected abstract string GetDetailSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo);

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            List<string> groups = GetGroupByFields();
            Dictionary<string, SumExpression> sums = GetSumDictionary();
            var columns = typeof(T).GetProperties()
                .Where(p => p.Name != "rn" && p.Name != "level")
                .Select(p => groups.Contains(p.Name) ? p.Name : sums.ContainsKey(p.Name) ? sums[p.Name].Expression + " AS " + p.Name : "NULL AS " + p.Name);
            return string.Format("SELECT {0}, 1 AS level FROM ({1}) d GROUP BY {2}",
                string.Join(", ", columns),
                GetDetailSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo),
                string.Join(", ", groups));
        }
    }
}
