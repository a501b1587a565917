using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// Adjusts a report grid's columns to an operator's rights. A report's {flag}GridColumnCtrl
    /// appends the price columns the operator's rights allow after this base has run.
    /// </summary>
    public class BaseGridColumnCtrl
    {
        /// <summary>
        /// Removes the stored amount and price columns from cols, in place, so that the only price
        /// columns left are those the report's rights add afterwards.
        /// </summary>
        public virtual void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            cols.RemoveAll(c => c.formatter == "amount" || c.formatter == "price");
        }
    }
}
