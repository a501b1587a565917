using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// Reads operator rights: price rights from t_sys_oper_price_grant (one row per right, named
    /// like its PriceGrantType member), the stock and super-user flags from t_sys_operator. An
    /// unknown operator has no rights.
    /// </summary>
    public class OperGrantService : IOperGrantService
    {
        public List<PriceGrantType> GetPriceRights(string operId)
        {
            List<PriceGrantType> rights = new List<PriceGrantType>();
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                List<string> grants = repository.Database.SqlQuery<string>(
                    "SELECT grant_type FROM t_sys_oper_price_grant WHERE oper_id = @oper_id",
                    new SqlParameter("@oper_id", operId)).ToList();
                foreach (string grant in grants)
                {
                    PriceGrantType right;
                    // Names are matched case-sensitively; a name that is no member is skipped.
                    if (Enum.TryParse(grant, false, out right) && Enum.IsDefined(typeof(PriceGrantType), right))
                    {
                        rights.Add(right);
                    }
                }
            }
            return rights;
        }

        public bool HasStockRight(string operId)
        {
            return GetOperatorFlag(operId, o => o.stock_flag);
        }

        public bool HasOtherStockRight(string operId)
        {
            return GetOperatorFlag(operId, o => o.other_stock_flag);
        }

        public bool SuperGrant_flag(string operId)
        {
            return GetOperatorFlag(operId, o => o.super_grant_flag);
        }

        /// <summary>
        /// True when the operator exists and the flag is "1".
        /// </summary>
        private bool GetOperatorFlag(string operId, System.Linq.Expressions.Expression<Func<t_sys_operator, string>> flag)
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                return repository.t_sys_operator.Where(o => o.oper_id == operId).Select(flag).FirstOrDefault() == "1";
            }
        }
    }
}
