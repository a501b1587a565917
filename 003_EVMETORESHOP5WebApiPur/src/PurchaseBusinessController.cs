using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Ws.Pos.Dto;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// Base of the controllers of purchase sheets: the business-sheet actions on a
    /// PurchaseBusinessAppService, the lists' store restrictions and the POS print.
    /// </summary>
    public abstract class PurchaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        protected PurchaseBusinessController(PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> appSrv)
            : base(appSrv)
        {
        }

        /// <summary>
        /// The purchase service given to the constructor.
        /// </summary>
        protected PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> PurAS
        {
            get { return (PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>)BaseAS; }
        }

        /// <summary>
        /// 加盟店只能查询本店的单据. No branch of this program is a franchise store, so the
        /// condition lets every sheet through.
        /// </summary>
        protected Expression<Func<TMaster, bool>> JiaMengWhereExpression()
        {
            return m => true;
        }

        /// <summary>
        /// The suppliers whose sheets a supermarket login may see; empty means no restriction.
        /// The operators of this program log in for branches, never for a supplier, so the list
        /// is always empty.
        /// </summary>
        protected IList<string> SupermarketWhereExpression()
        {
            return new List<string>();
        }

        /// <summary>
        /// 小票打印: the sheet as HTML for a POS receipt printer: data { sheetNo, fontSize? (CSS,
        /// "12px" when absent) }. Amounts show only to an operator with purchase price rights.
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<string> PosPrint([FromBody]JObject data)
        {
            QueryOneResponseDTO<string> retDTO = new QueryOneResponseDTO<string>();
            try
            {
                if (data == null || data["sheetNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, data == null ? "data" : "sheetNo");
                    return retDTO;
                }
                PosPrintDTO printDto = new PosPrintDTO { fontSize = data["fontSize"] != null ? data["fontSize"].ToObject<string>() : "12px" };
                retDTO.data = PurAS.GetPosPrintContent(data["sheetNo"].ToObject<string>(), printDto, CurrentOperId);
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }
    }
}
