using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// The steps of a back-office login after the operator is authenticated.
    /// </summary>
    public class LogInAppService : BaseAppService
    {
        /// <summary>
        /// Checks the machine the login runs on: a login whose machine has no readable network
        /// address (mac empty) fails. A failed login is returned as it is.
        /// </summary>
        public AuthResult CheckMac(AuthResult auth, string mac)
        {
            if (auth.Success && string.IsNullOrEmpty(mac))
            {
                auth.Success = false;
                auth.Message = "无法获取本机网卡地址";
            }
            return auth;
        }

        /// <summary>
        /// The trade versions the licence is asked for: the setting TradeVersions, "1" when unset.
        /// </summary>
        public string GetTradeVersions()
        {
            return SysSettingSrv.GetSystemValByVarId("TradeVersions", "1");
        }
    }
}
