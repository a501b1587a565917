/*
 * Looks up one operator by id, with a repository that is opened and disposed within each call.
 */
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// Reads operators from t_sys_operator.
    /// </summary>
    public class OperService : IOperService
    {
        public t_sys_operator GetOperator(string operId)
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                // Gives null when no row has that oper_id; no order is given, so if several match,
                // the database picks which comes first.
                return repository.t_sys_operator.FirstOrDefault(o => o.oper_id == operId);
            }
        }
    }
}
