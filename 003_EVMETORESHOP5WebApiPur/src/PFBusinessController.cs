/*
 * Abstract generic controller base that takes a PF-specific business application service, passes
 * it to the shared business controller base, and exposes it again under its specific type so
 * subclasses can reach its PF members.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public abstract class PFBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        : BaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, PFItemDTO, BaseBarcodeQtyDTO, TMaster, BaseBusinessDetail>
        where TMasterDTO    : BaseBusinessMasterDTO
        where TDetailDTO    : BaseBusinessDetailDTO, new()
        where TMaster       : BaseBusinessMaster, new()
        where TDetail       : BaseSheetDetail
    {
        /// <summary>
        /// PFBusAS relies on BaseAS returning this service with its PF type.
        /// </summary>
        public PFBusinessController(PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> busAS)
            : base(busAS)
        {
        }

        protected PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> PFBusAS
        {
            get
            {
                // A cast, not an as-conversion, so any other service type throws
                // InvalidCastException.
                return (PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>)this.BaseAS;
            }
        }
    }
}
