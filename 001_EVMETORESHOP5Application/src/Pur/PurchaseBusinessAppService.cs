using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购业务单据基础服务: base of the services of purchase sheets. The type parameters name
    /// the sheet's header, line, list-row, item and barcode-quantity DTOs and its header and
    /// line entities; the repository and the settings and grant services come from
    /// BaseAppService.
    /// </summary>
    public abstract class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeQtyDTO, TMaster, TDetail> : BaseAppService
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
    }
}
