using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Base of the controllers of business sheets: the sheet list and its export, the export of
    /// a sheet's lines, the lines to approve, the order settings and the items' valid prices.
    /// Actions take their arguments as a JSON body; a request names its operator and its login
    /// branch in the headers operId and branchNo.
    /// </summary>
    public abstract class BaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> : ApiController
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        /// <summary>
        /// The sheet service given to the constructor.
        /// </summary>
        protected readonly BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> _sheetAS;

        protected BaseBusinessController(BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> busAS)
        {
            _sheetAS = busAS;
        }

        /// <summary>
        /// The service given to the constructor.
        /// </summary>
        protected BaseAppService BaseAS
        {
            get { return _sheetAS; }
        }

        /// <summary>
        /// The service given to the constructor, for the exports.
        /// </summary>
        protected BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> BusAS
        {
            get { return _sheetAS; }
        }

        /// <summary>
        /// The operator of the request (header operId); null without the header.
        /// </summary>
        protected string CurrentOperId
        {
            get { return GetHeader("operId"); }
        }

        /// <summary>
        /// The login branch of the request (header branchNo); null without the header.
        /// </summary>
        protected string CurrentBranchNo
        {
            get { return GetHeader("branchNo"); }
        }

        #region 列表查询

        /// <summary>
        /// One page of the sheet list: data { rows, page, loadAll?, sort?, order?, and the
        /// filters of CreateWhereExpression }.
        /// </summary>
        [HttpPost]
        public abstract GridResponseDTO<TOrderDTO> QueryOrders([FromBody]JObject data);

        /// <summary>
        /// The sheet list as an Excel file: data { gridFlag, and the filters and sort of QueryOrders }.
        /// </summary>
        [HttpPost]
        public abstract ExportResponseDTO ExportQuery([FromBody]JObject data);

        /// <summary>
        /// The filters every sheet list takes: sheetNos (sheet numbers), fromDate and toDate
        /// (the days of oper_date, both included) and hasAction (given as false, only the sheets
        /// not executed yet, order_status '0'). Absent or empty values filter nothing.
        /// </summary>
        protected virtual List<Expression<Func<TMaster, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<TMaster, bool>>> whereExps = new List<Expression<Func<TMaster, bool>>>();
            string[] sheetNos = data["sheetNos"] != null ? data["sheetNos"].ToObject<string[]>() : null;
            if (sheetNos != null && sheetNos.Length > 0)
            {
                whereExps.Add(MasterWhere<string>("sheet_no", v => sheetNos.Contains(v)));
            }
            string fromDate = data["fromDate"] != null ? data["fromDate"].ToObject<string>() : null;
            if (!string.IsNullOrEmpty(fromDate))
            {
                DateTime? from = DateTime.Parse(fromDate, CultureInfo.InvariantCulture).Date;
                whereExps.Add(MasterWhere<DateTime?>("oper_date", v => v >= from));
            }
            string toDate = data["toDate"] != null ? data["toDate"].ToObject<string>() : null;
            if (!string.IsNullOrEmpty(toDate))
            {
                DateTime? before = DateTime.Parse(toDate, CultureInfo.InvariantCulture).Date.AddDays(1);
                whereExps.Add(MasterWhere<DateTime?>("oper_date", v => v < before));
            }
            if (data["hasAction"] != null && !data["hasAction"].ToObject<bool>())
            {
                whereExps.Add(MasterWhere<string>("order_status", v => v == "0"));
            }
            return whereExps;
        }

        /// <summary>
        /// The sort of the list from data's sort and order ("asc" ascending); null for the
        /// service's default sort.
        /// </summary>
        protected abstract Expression<Func<TOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc);

        #endregion

        #region 导出

        /// <summary>
        /// The lines of a sheet as an Excel file: data { sheetNo, gridFlag }. The lines are those
        /// of GetDetailDtoForApprove, each re-summed by ResumDetailDTO, turned into a table by
        /// RebuildTable and cut to the grid's columns by FilterExportCols.
        /// </summary>
        [HttpPost]
        public virtual ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            ExportResponseDTO exportDTO = new ExportResponseDTO();
            try
            {
                foreach (string key in new[] { "sheetNo", "gridFlag" })
                {
                    if (data == null || data[key] == null)
                    {
                        exportDTO.success = false;
                        exportDTO.message = string.Format(Message.ArgNull, data == null ? "data" : key);
                        return exportDTO;
                    }
                }
                string sheetNo = data["sheetNo"].ToObject<string>();
                List<TDetailDTO> details = GetDetailDtoForApprove(sheetNo);
                if (details.Count == 0)
                {
                    exportDTO.success = false;
                    exportDTO.message = "没有数据导出！";
                    return exportDTO;
                }
                for (int i = 0; i < details.Count; i++)
                {
                    TDetailDTO item = details[i];
                    ResumDetailDTO(ref item);
                    details[i] = item;
                }
                DataTable dt = RebuildTable(details.ToDataTable());
                FilterExportCols(data, sheetNo, dt);
                Dictionary<string, JToken> sheetInfo = new Dictionary<string, JToken>();
                sheetInfo.Add("queryGridName", BusAS.GetQueryGridName(data["gridFlag"].ToObject<string>()));
                exportDTO.filePath = BusAS.CreateExcel(dt, sheetInfo);
                return exportDTO;
            }
            catch (Exception ex)
            {
                exportDTO.success = false;
                exportDTO.message = ex.Message;
                return exportDTO;
            }
        }

        /// <summary>
        /// Cuts the table to the columns that the grid data["gridFlag"] shows to the operator
        /// (GridColumnAppService: not hidden, in the grid's order, headed by their titles). A grid
        /// without stored columns keeps every column.
        /// </summary>
        protected virtual void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            string gridFlag = data["gridFlag"] != null ? data["gridFlag"].ToObject<string>() : null;
            List<t_sys_grid_column_setting> cols = new GridColumnAppService().GetGridColumns(gridFlag, CurrentOperId ?? string.Empty);
            if (cols.Count == 0)
            {
                return;
            }
            List<t_sys_grid_column_setting> shown = cols.Where(c => c.hidden != "1" && dt.Columns.Contains(c.field)).ToList();
            foreach (DataColumn column in dt.Columns.Cast<DataColumn>().ToList())
            {
                if (!shown.Any(c => c.field == column.ColumnName))
                {
                    dt.Columns.Remove(column);
                }
            }
            for (int i = 0; i < shown.Count; i++)
            {
                dt.Columns[shown[i].field].SetOrdinal(i);
                dt.Columns[shown[i].field].Caption = shown[i].title;
            }
        }

        /// <summary>
        /// Writes the yes/no columns of the list as 是 and 否.
        /// </summary>
        protected void FormatExportQueryData(string pageFlag, DataTable dt)
        {
            foreach (DataColumn column in dt.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(bool)).ToList())
            {
                DataColumn text = new DataColumn(column.ColumnName + "_text", typeof(string));
                dt.Columns.Add(text);
                text.SetOrdinal(column.Ordinal);
                foreach (DataRow row in dt.Rows)
                {
                    row[text] = row[column] is bool ? ((bool)row[column] ? "是" : "否") : (object)DBNull.Value;
                }
                dt.Columns.Remove(column);
                text.ColumnName = column.ColumnName;
            }
        }

        /// <summary>
        /// Turns the table of the lines (one column per property of the line DTO) into the
        /// table to export.
        /// </summary>
        [NonAction]
        public abstract DataTable RebuildTable(DataTable table);

        /// <summary>
        /// Recomputes the sums of a line; the base's lines carry none.
        /// </summary>
        protected virtual void ResumDetailDTO(ref TDetailDTO item)
        {
        }

        #endregion

        #region 审核

        /// <summary>
        /// The lines of the sheet, as the approval shows them (GET, sheetNo in the query).
        /// </summary>
        public abstract List<TDetailDTO> GetDetailDtoForApprove(string sheetNo);

        #endregion

        #region 编辑

        /// <summary>
        /// The settings of the sheet form (BuildSubOrderSystemSetting).
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<JObject> QueryOrderSystemSetting()
        {
            QueryOneResponseDTO<JObject> retDTO = new QueryOneResponseDTO<JObject>();
            try
            {
                JObject setting = new JObject();
                BuildSubOrderSystemSetting(setting);
                retDTO.data = setting;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        /// <summary>
        /// Adds the sheet's own settings; the base has none.
        /// </summary>
        protected virtual void BuildSubOrderSystemSetting(JObject setting)
        {
        }

        /// <summary>
        /// The items as lines with their valid prices for a branch: data { branchNo, itemNos:[string] };
        /// every field of data reaches CompleteItemsValidPriceInfo as a query parameter.
        /// </summary>
        [HttpPost]
        public virtual GridResponseDTO<TDetailDTO> QueryItemsValidPrice([FromBody]JObject data)
        {
            GridResponseDTO<TDetailDTO> retDTO = new GridResponseDTO<TDetailDTO>();
            try
            {
                foreach (string key in new[] { "branchNo", "itemNos" })
                {
                    if (data == null || data[key] == null)
                    {
                        retDTO.success = false;
                        retDTO.message = string.Format(Message.ArgNull, data == null ? "data" : key);
                        return retDTO;
                    }
                }
                Dictionary<string, object> queryParams = data.Properties().ToDictionary(p => p.Name, p => (object)p.Value);
                retDTO.rows.AddRange(CompleteItemsValidPriceInfo(data["branchNo"].ToObject<string>(), CurrentOperId, CurrentBranchNo, queryParams, data["itemNos"].ToObject<List<string>>()));
                retDTO.total = retDTO.rows.Count;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        /// <summary>
        /// One line per item, with its valid price for the branch.
        /// </summary>
        protected abstract List<TDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos);

        #endregion

        private string GetHeader(string key)
        {
            IEnumerable<string> values;
            return Request != null && Request.Headers.TryGetValues(key, out values) ? values.FirstOrDefault() : null;
        }

        /// <summary>
        /// m => test(m.property) on the header entity: the headers of every sheet kind carry the
        /// columns the base filters on.
        /// </summary>
        private static Expression<Func<TMaster, bool>> MasterWhere<TValue>(string property, Expression<Func<TValue, bool>> test)
        {
            ParameterExpression m = Expression.Parameter(typeof(TMaster), "m");
            Expression body = new ParameterReplacer(test.Parameters[0], Expression.Property(m, property)).Visit(test.Body);
            return Expression.Lambda<Func<TMaster, bool>>(body, m);
        }

        private sealed class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly Expression _to;

            public ParameterReplacer(ParameterExpression from, Expression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == _from ? _to : node;
            }
        }
    }
}
