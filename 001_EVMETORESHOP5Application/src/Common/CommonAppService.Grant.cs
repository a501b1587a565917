/*
 * Stores GrantSrv's value once, at construction; later changes to GrantSrv are not seen through
 * _operGrant.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        private IOperGrantService _operGrant;

        public CommonAppService()
        {
            _operGrant = GrantSrv;
        }
    }
}
