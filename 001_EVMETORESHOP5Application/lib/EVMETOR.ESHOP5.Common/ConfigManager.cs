using System;
using System.Globalization;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Reads configuration kept in the database as system settings.
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// The system setting key converted to T, or defaultValue when it is unset or empty.
        /// </summary>
        public static T GetDBConfig<T>(string key, T defaultValue)
        {
            string value = new SysSettingService().GetSystemValByVarId(key, null);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
