using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Base of the services of the sheets whose item, barcode and line slots are fixed to
    /// PFItemDTO, BaseBarcodeQtyDTO and BaseBusinessDetail (the services behind
    /// EVMETOR.ESHOP5.WebApi.Pur.PFBusinessController); each sheet chooses only its document types.
    /// </summary>
    public abstract class PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, PFItemDTO, BaseBarcodeQtyDTO, TMaster, BaseBusinessDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
    }

    /// <summary>
    /// Item of the sheets of PFBusinessAppService.
    /// </summary>
    public class PFItemDTO
    {
    }
}
