using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Adm
{
    /// <summary>
    /// The back-office login.
    /// </summary>
    public class LoginController : ApiController
    {
        /// <summary>
        /// The session facts of a login user.
        /// </summary>
        [NonAction]
        public GlobalVar CreateGvar(LoginUser user)
        {
            return new GlobalVar
            {
                TradeVersion = user.TradeVersion,
                LockKey = user.LockKey,
                LockSerialNo = user.LockSerialNo,
                ArrLockUser = (user.LockUserMessage ?? string.Empty).Split('\t')
            };
        }
    }
}
