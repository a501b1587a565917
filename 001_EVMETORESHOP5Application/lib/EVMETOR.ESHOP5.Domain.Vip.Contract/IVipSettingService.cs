namespace EVMETOR.ESHOP5.Domain.Vip.Contract
{
    /// <summary>
    /// Member (VIP) settings.
    /// </summary>
    public interface IVipSettingService
    {
    }
}
