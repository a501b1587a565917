namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订货服务
    /// </summary>
    public interface IPOAppService
    {
    }
}
