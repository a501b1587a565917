using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// Rights of an operator.
    /// </summary>
    public interface IOperGrantService
    {
        /// <summary>
        /// The price rights granted to the operator; empty, never null, when there are none.
        /// </summary>
        List<PriceGrantType> GetPriceRights(string operId);

        /// <summary>
        /// Whether the operator may see the stock of the login branch.
        /// </summary>
        bool HasStockRight(string operId);

        /// <summary>
        /// Whether the operator may see the stock of other branches.
        /// </summary>
        bool HasOtherStockRight(string operId);

        /// <summary>
        /// Whether the operator is a super user.
        /// </summary>
        bool SuperGrant_flag(string operId);
    }
}
