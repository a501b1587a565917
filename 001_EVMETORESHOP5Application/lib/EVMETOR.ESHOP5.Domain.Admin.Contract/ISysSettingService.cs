namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// System settings (t_sys_system), one value per setting id.
    /// </summary>
    public interface ISysSettingService
    {
        /// <summary>
        /// The value of the setting, or defaultValue when the setting is missing or empty.
        /// </summary>
        string GetSystemValByVarId(string varId, string defaultValue);

        /// <summary>
        /// Excel format of dates, e.g. "yyyy-MM-dd".
        /// </summary>
        string GetDateFormat();

        /// <summary>
        /// Excel number format of quantities, e.g. "0.00".
        /// </summary>
        string GetQtyFormat();

        /// <summary>
        /// Excel number format of amounts.
        /// </summary>
        string GetAmountFormat();

        /// <summary>
        /// Excel number format of prices.
        /// </summary>
        string GetPriceFormat();

        /// <summary>
        /// Excel number format of rates.
        /// </summary>
        string GetRateFormat();

        /// <summary>
        /// The version of the database.
        /// </summary>
        string DataBaseVersion();
    }
}
