using System.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// Reads branches from t_bd_branch_info.
    /// </summary>
    public class BranchService : IBranchService
    {
        /// <summary>
        /// The branch's is_sup_visible; "0" for an unknown branch or an unset value.
        /// </summary>
        public string GetIsSupVisible(string branchNo)
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                string visible = repository.t_bd_branch_info.Where(b => b.branch_no == branchNo).Select(b => b.is_sup_visible).FirstOrDefault();
                return visible ?? "0";
            }
        }
    }
}
