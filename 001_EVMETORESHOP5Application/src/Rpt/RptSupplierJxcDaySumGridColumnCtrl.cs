/*
 * Adds the purchase and retail money columns to the supplier daily summary grid after the base
 * class has handled the rest, choosing them by the operator's price rights. All adds all four
 * columns. Otherwise Sale, Cost and Gross each unlock their own subset, and because the checks are
 * independent, holding several rights combines their columns.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierJxcDaySumGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var service = new OperGrantService();
            var pi_amt_setting = new t_sys_grid_column_setting() { flag = "RptSupplierJxcDaySum", field = "pi_amt", title = "采购进货金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var ro_amt_setting = new t_sys_grid_column_setting() { flag = "RptSupplierJxcDaySum", field = "ro_amt", title = "采购退货金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            var pos_cost_setting = new t_sys_grid_column_setting() { flag = "RptSupplierJxcDaySum", field = "pos_cost", title = "零售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var pos_amt_setting = new t_sys_grid_column_setting() { flag = "RptSupplierJxcDaySum", field = "pos_amt", title = "零售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };

            // An operator holding none of All, Sale, Cost or Gross gets no money column from this
            // method.
            var rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.All))
            {
                cols.Add(pi_amt_setting);
                cols.Add(ro_amt_setting);
                cols.Add(pos_cost_setting);
                cols.Add(pos_amt_setting);
            }
            else
            {
                // Sale shows both retail columns and Cost shows the retail cost, which Sale has
                // already added when the operator holds both rights.
                if (rights.Contains(PriceGrantType.Sale))
                {
                    cols.Add(pos_cost_setting);
                    cols.Add(pos_amt_setting);
                }
                // The extra Sale check keeps pos_cost from being added twice. Cost alone yields
                // only the retail cost column.
                if (rights.Contains(PriceGrantType.Cost) && !rights.Contains(PriceGrantType.Sale))
                {
                    cols.Add(pos_cost_setting);
                }
                // Gross alone adds the purchase receipt and return amounts. With Sale as well, the
                // operator gets all four columns, the same as All.
                if (rights.Contains(PriceGrantType.Gross))
                {
                    cols.Add(pi_amt_setting);
                    cols.Add(ro_amt_setting);
                }
            }
        }
    }
}
