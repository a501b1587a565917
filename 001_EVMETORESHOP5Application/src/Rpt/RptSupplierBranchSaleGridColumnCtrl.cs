/*
 * Adds the sales cost and sales amount columns to the supplier-branch sales grid according to the
 * operator's price rights, after the base class has handled the other columns. All adds both.
 * Otherwise Sale adds the amount and Cost adds the cost, so an operator with neither right sees
 * neither column.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierBranchSaleGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var service = new OperGrantService();
            var cost_amt_setting = new t_sys_grid_column_setting() { flag = "RptSupplierBranchSale", field = "cost_amt", title = "销售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            var sale_amt_setting = new t_sys_grid_column_setting() { flag = "RptSupplierBranchSale", field = "sale_amt", title = "销售额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };

            // An operator holding both Sale and Cost without All gets the same two columns as All,
            // with the amount added first.
            var rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.All))
            {
                cols.Add(cost_amt_setting);
                cols.Add(sale_amt_setting);
            }
            else
            {
                if (rights.Contains(PriceGrantType.Sale))
                {
                    cols.Add(sale_amt_setting);
                }
                if (rights.Contains(PriceGrantType.Cost))
                {
                    cols.Add(cost_amt_setting);
                }
            }
        }
    }
}
