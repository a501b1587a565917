using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Ws.Pos.Dto;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购业务单据基础服务: base of the services of purchase sheets. The type parameters name
    /// the sheet's header, line, list-row, item and barcode-quantity DTOs and its header and
    /// line entities; the repository and the settings and grant services come from
    /// BaseAppService.
    /// </summary>
    public abstract class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeQtyDTO, TMaster, TDetail> : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeQtyDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        /// <summary>
        /// The list rows of the given headers, with the names of their branch and supplier.
        /// </summary>
        protected abstract IQueryable<TOrderDTO> SelectOrders(IQueryable<TMaster> masters);

        /// <summary>
        /// The sort of the list when the caller gives none.
        /// </summary>
        protected abstract Expression<Func<TOrderDTO, object>> DefaultOrderBy { get; }

        /// <summary>
        /// The sheet as HTML for a POS receipt printer; amounts show as "***" to an operator
        /// without purchase price rights.
        /// </summary>
        public abstract string GetPosPrintContent(string sheetNo, PosPrintDTO printDto, string operId);

        /// <summary>
        /// The query runs in the database: the headers are filtered, joined to their names,
        /// sorted and paged there. extra is not read: the purchase lists pass an empty string.
        /// </summary>
        public override List<TOrderDTO> GetOrdersByWhere(List<Expression<Func<TMaster, bool>>> wheres, string extra, int? page, int? rows, Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total)
        {
            IQueryable<TMaster> masters = Repository.Set<TMaster>();
            foreach (Expression<Func<TMaster, bool>> where in wheres)
            {
                masters = masters.Where(where);
            }
            IQueryable<TOrderDTO> orders = SelectOrders(masters);
            total = orders.Count();
            Expression<Func<TOrderDTO, object>> sort = orderBy ?? DefaultOrderBy;
            orders = asc ? orders.OrderBy(sort) : orders.OrderByDescending(sort);
            if (page.HasValue && rows.HasValue)
            {
                orders = orders.Skip((page.Value - 1) * rows.Value).Take(rows.Value);
            }
            return orders.ToList();
        }

        /// <summary>
        /// The grids of the purchase pages are exported under their page flag.
        /// </summary>
        public override string GetQueryGridName(string pageFlag)
        {
            return pageFlag;
        }

        /// <summary>
        /// Writes every column of the table, headed by its caption, to
        /// ~/ExportFiles/{queryGridName}_{time}_{id}.xls (.xlsx from 65535 rows) and returns
        /// "ExportFiles/" and the file name. Needs a live HttpContext.
        /// </summary>
        public override string CreateExcel(DataTable dt, Dictionary<string, JToken> sheetInfo)
        {
            string name = sheetInfo.ContainsKey("queryGridName") ? sheetInfo["queryGridName"].ToObject<string>() : "export";
            List<ExcelColumn> columns = dt.Columns.Cast<DataColumn>()
                .Select(c => new ExcelColumn { field = c.ColumnName, title = c.Caption, orderIndex = c.Ordinal }).ToList();
            List<object> rows = dt.Rows.Cast<DataRow>().Select(r => (object)r.ToDynamicObject()).ToList();
            return WriteExportFile(rows, columns, null, null, name);
        }
    }
}
