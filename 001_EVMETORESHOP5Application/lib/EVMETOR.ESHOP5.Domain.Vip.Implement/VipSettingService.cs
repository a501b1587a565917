using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// Member (VIP) settings.
    /// </summary>
    public class VipSettingService : IVipSettingService
    {
    }
}
