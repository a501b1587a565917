/*
 * Adds the stock money columns to the supplier-branch stock grid after the base class has handled
 * the rest, choosing them by the operator's price rights. All adds all three columns. Otherwise
 * Sale adds the selling-price stock amount, and Cost adds both the cost amount and the
 * tax-exclusive amount, so rights are checked independently and their columns combine.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierBranchStockGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var service = new OperGrantService();
            var cost_amt_setting = new t_sys_grid_column_setting() { flag = "RptSupplierBranchStock", field = "cost_amt", title = "库存金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            var stpos_amt_setting = new t_sys_grid_column_setting() { flag = "RptSupplierBranchStock", field = "stpos_amt", title = "库存售价金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var stock_amt_notax_setting = new t_sys_grid_column_setting() { flag = "RptSupplierBranchStock", field = "stock_amt_notax", title = "不含税库存金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };

            var rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.All))
            {
                cols.Add(cost_amt_setting);
                cols.Add(stpos_amt_setting);
                cols.Add(stock_amt_notax_setting);
            }
            else
            {
                // An operator with Sale and Cost but not All gets the same three columns as All.
                // An operator with neither right gets none of them.
                if (rights.Contains(PriceGrantType.Sale))
                {
                    cols.Add(stpos_amt_setting);
                }
                if (rights.Contains(PriceGrantType.Cost))
                {
                    // The tax-exclusive stock amount goes with the Cost right, not the Sale right.
                    cols.Add(cost_amt_setting);
                    cols.Add(stock_amt_notax_setting);
                }
            }
        }
    }
}
