using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// Purchase-order settings, read from the system settings.
    /// </summary>
    public class POSetting : IPOSetting
    {
        public string PurTaxInput()
        {
            return new SysSettingService().GetSystemValByVarId("pur_tax_input", "0");
        }
    }
}
