using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// Suppliers.
    /// </summary>
    public interface ISupplyService
    {
        /// <summary>
        /// The supplier, or null when there is none with this number.
        /// </summary>
        t_bd_supcust_info GetSupply(string supcustNo);
    }
}
