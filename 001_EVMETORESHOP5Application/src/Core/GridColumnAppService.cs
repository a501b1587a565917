using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// The columns of a report grid for an operator.
    /// </summary>
    public class GridColumnAppService : BaseAppService
    {
        /// <summary>
        /// The operator's stored columns for the flag (the shared ones, operId "", when the
        /// operator has none), adjusted by the {flag}GridColumnCtrl of the report when there is one,
        /// and ordered by orderIndex; columns with equal orderIndex keep their order.
        /// </summary>
        public List<t_sys_grid_column_setting> GetGridColumns(string flag, string operId)
        {
            var cols = Repository.t_sys_grid_column_setting.Where(c => c.flag == flag && c.operId == operId).ToList();
            if (cols.Count == 0)
            {
                cols = Repository.t_sys_grid_column_setting.Where(c => c.flag == flag && c.operId == "").ToList();
            }
            Type ctrlType = typeof(BaseGridColumnCtrl).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == flag + "GridColumnCtrl" && typeof(BaseGridColumnCtrl).IsAssignableFrom(t));
            if (ctrlType != null)
            {
                ((BaseGridColumnCtrl)Activator.CreateInstance(ctrlType)).DealColumnsWithOperRights(operId, cols);
            }
            return cols.OrderBy(c => c.orderIndex).ToList();
        }
    }
}
