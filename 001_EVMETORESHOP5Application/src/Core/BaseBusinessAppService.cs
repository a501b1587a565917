using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Base of the services of business sheets, as the sheet controllers
    /// (EVMETOR.ESHOP5.WebApi.BaseBusinessController) use them: the sheet list and its export.
    /// The type parameters name the sheet's header, line, list-row, item and barcode-quantity
    /// DTOs and its header and line entities.
    /// </summary>
    public abstract class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeQtyDTO, TMaster, TDetail> : BaseAppService
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        /// <summary>
        /// The list rows of the sheets that match every expression in wheres, sorted by orderBy
        /// (a null orderBy takes the service's default sort). With both page (1-based) and rows,
        /// only that page is returned; total is always the number of matches before paging.
        /// </summary>
        public abstract List<TOrderDTO> GetOrdersByWhere(List<Expression<Func<TMaster, bool>>> wheres, string extra, int? page, int? rows, Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total);

        /// <summary>
        /// The name under which a page's grid is exported.
        /// </summary>
        public abstract string GetQueryGridName(string pageFlag);

        /// <summary>
        /// Writes the table to a new Excel file on the site and returns its path relative to the
        /// site root. sheetInfo carries "queryGridName", the name of the file.
        /// </summary>
        public abstract string CreateExcel(DataTable dt, Dictionary<string, JToken> sheetInfo);
    }
}
