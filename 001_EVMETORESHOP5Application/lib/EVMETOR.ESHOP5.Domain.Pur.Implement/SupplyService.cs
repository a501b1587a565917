/*
 * Fetches one supplier by number, skipping rows with the same number whose supcust_flag is not
 * "S".
 */
using System.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// Reads suppliers (supcust_flag "S") from t_bd_supcust_info.
    /// </summary>
    public class SupplyService : ISupplyService
    {
        public t_bd_supcust_info GetSupply(string supcustNo)
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                // Gives null when no row has both that number and flag "S", so a record with the
                // same number but another flag is never returned.
                return repository.t_bd_supcust_info.FirstOrDefault(s => s.supcust_no == supcustNo && s.supcust_flag == "S");
            }
        }
    }
}
