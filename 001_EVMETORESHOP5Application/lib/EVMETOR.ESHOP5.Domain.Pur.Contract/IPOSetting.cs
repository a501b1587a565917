namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// Purchase-order settings.
    /// </summary>
    public interface IPOSetting
    {
        /// <summary>
        /// The setting pur_tax_input: "1" when purchase prices are entered with tax, "0" (the
        /// default) when without.
        /// </summary>
        string PurTaxInput();
    }
}
