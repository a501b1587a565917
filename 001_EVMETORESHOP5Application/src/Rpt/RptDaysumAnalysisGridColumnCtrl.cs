/*
 * Extends the base column setup of the RptDaysumAnalysis grid with columns that depend on who is
 * asking. The supplier columns depend on the operator's branch, and the amount, price and rate
 * columns depend on the operator's price grants. After the base call, the method loads the
 * operator and builds a fresh t_sys_grid_column_setting for every optional column. It then appends
 * only the allowed ones to the caller's list in place and never removes anything from it. Each
 * setting keeps one fixed orderIndex, while the order in which settings are appended differs
 * between the Cost path and the per-grant path.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Has a single override and no state. Every call builds its own settings and service
    /// instances.
    /// </summary>
    public class RptDaysumAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place and returns nothing. operId is used twice: once to read the
        /// operator's branch and once to read the operator's price grants.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before any addition, so every column appended below comes after whatever the
            // base call has left in cols.
            base.DealColumnsWithOperRights(operId, cols);

            // Both services are created per call with new. Nothing is cached between calls.
            IBranchService iBranchService = new BranchService();
            IOperService operService = new OperService();

            // Loaded even for "1001", but its branch_no is only read for other ids. If myOper is
            // null for any other id, reading branch_no throws a NullReferenceException.
            t_sys_operator myOper = operService.GetOperator(operId);
            // Operator "1001" is mapped to branch "0000" regardless of its stored record. "0000"
            // then skips the supplier-visibility lookup below. Example: operId "1001" gives
            // "0000", while operId "2005" with branch_no "0102" gives "0102".
            string operBranchNo = (operId == "1001") ? "0000" : myOper.branch_no;

            //供应商
            t_sys_grid_column_setting main_supcust_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "main_supcust",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 42,
                operId = ""
            };

            // Paired with main_supcust_setting at orderIndex 42 and 43. The two are appended
            // together or not at all.
            t_sys_grid_column_setting sup_name_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "sup_name",
                title = "主供应商名称",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 43,
                operId = ""
            };

            // The amount columns share one template: right-aligned, centered header, "amount"
            // formatter, sortable "1", checkbox "0" and isPrint "1". Flags are the strings "1",
            // "0" or "", not booleans. The field value must equal a property name of
            // RptDaysumAnalysisDTO.
            t_sys_grid_column_setting init_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "init_amt",
                title = "期初成本金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            // Opening amount at sale price. Outside the Cost path it requires the Sales grant,
            // while init_amt requires Purchase.
            t_sys_grid_column_setting init_amt2_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "init_amt2",
                title = "期初售价金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            // orderIndex values skip numbers (11 to 13, 13 to 15, and so on). The skipped values
            // 12, 14, 16, 18, 20, 22, 24, 26, 31, 37 and 41 are not used by any setting in this
            // method.
            t_sys_grid_column_setting pi_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pi_amt",
                title = "采购金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""

            };

            // Outside the Cost path, this is the only column the OffLine grant adds on its own.
            t_sys_grid_column_setting so_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "so_amt",
                title = "批发销售金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };


            // mi_amt and mo_amt form the DCDirect group outside the Cost path.
            t_sys_grid_column_setting mi_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "mi_amt",
                title = "调入金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            // Added together with mi_amt_setting whenever DCDirect is granted.
            t_sys_grid_column_setting mo_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "mo_amt",
                title = "调出金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };

            // pos_amt, pos_ret_amt and pos_send_amt belong to the Sales group outside the Cost
            // path.
            t_sys_grid_column_setting pos_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pos_amt",
                title = "pos销售金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            // Sales group; orderIndex 23.
            t_sys_grid_column_setting pos_ret_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pos_ret_amt",
                title = "pos退货金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };


            // Sales group; orderIndex 25.
            t_sys_grid_column_setting pos_send_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pos_send_amt",
                title = "pos赠送金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };

            // The cost-based closing amount belongs to the Inventory group. settle_amt2, the
            // sale-price counterpart, belongs to Sales instead.
            t_sys_grid_column_setting settle_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "settle_amt",
                title = "结存成本金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };

            // Titled 成本调整金额. It is a separate column from cost_change_amt at orderIndex 38, and
            // both are in the Inventory group.
            t_sys_grid_column_setting compute_settle_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "compute_settle_amt",
                title = "成本调整金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 28,
                operId = ""
            };

            // Inventory group; orderIndex 29.
            t_sys_grid_column_setting nosettle_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "nosettle_amt",
                title = "不含税结存成本",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };

            // Closing amount at sale price. It sits in the Sales group even though its neighbours
            // at 27 to 29 are Inventory columns.
            t_sys_grid_column_setting settle_amt2_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "settle_amt2",
                title = "结存售价金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""

            };

            // Inventory group. orderIndex 32 follows 30, leaving 31 unused.
            t_sys_grid_column_setting oo_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "oo_amt",
                title = "其它金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 32,
                operId = ""
            };


            // avg_cost_amt and avg_profit_amt are both in the Inventory group, and avg_rate is
            // also shown when Inventory is granted.
            t_sys_grid_column_setting avg_cost_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 33,
                operId = ""
            };

            // Inventory group; orderIndex 34.
            t_sys_grid_column_setting avg_profit_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "avg_profit_amt",
                title = "销售毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = ""
            };

            // Width 120, wider than the 110 used by the other amount columns. Inventory group.
            t_sys_grid_column_setting cost_price_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "cost_price",
                title = "成本价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                operId = ""
            };

            // Width 90. Outside the Cost path it is added with the Sales grant, not with
            // Inventory.
            t_sys_grid_column_setting sale_price_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "sale_price",
                title = "零售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 36,
                operId = ""

            };

            // Inventory group. orderIndex 38 follows sale_price at 36, leaving 37 unused.
            t_sys_grid_column_setting cost_change_amt_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "cost_change_amt",
                title = "成本调整差额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""

            };

            // Outside the Cost path this column needs both the Sales and OffLine grants. Neither
            // grant alone adds it.
            t_sys_grid_column_setting sale_total_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "sale_total",
                title = "销售合计",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 39,
                operId = ""
            };

            // Purchase group, together with init_amt and pi_amt.
            t_sys_grid_column_setting pi_amt_notax_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pi_amt_notax",
                title = "不含税采购金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = ""
            };

            // The descriptive columns share a left-aligned template with empty formatter, sortable
            // and checkbox. They are appended on both the Cost and the per-grant paths, so every
            // operator gets them.
            t_sys_grid_column_setting olevel_clsno_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "olevel_clsno",
                title = "一级类别",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 44,
                operId = ""

            };

            // The field spelling "olevel_clsnname" matches the DTO property as written.
            t_sys_grid_column_setting olevel_clsnname_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "olevel_clsnname",
                title = "一级类别名称",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 45,
                operId = ""
            };

            // Second-level class code. It is always appended, like the other descriptive columns.
            t_sys_grid_column_setting tlevel_clsno_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "tlevel_clsno",
                title = "二级类别",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 46,
                operId = ""
            };

            // The field spelling "tlevel_clsnname" matches the DTO property as written.
            t_sys_grid_column_setting tlevel_clsnname_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "tlevel_clsnname",
                title = "二级类别名称",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 47,
                operId = ""
            };

            // Always appended. Width 60 is shared with year_no and season_no.
            t_sys_grid_column_setting age_id_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "age_id",
                title = "年龄段",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 48,
                operId = ""
            };

            // Always appended; orderIndex 49.
            t_sys_grid_column_setting year_no_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "year_no",
                title = "年份",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 49,
                operId = ""
            };

            // Always appended; orderIndex 50.
            t_sys_grid_column_setting season_no_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "season_no",
                title = "季节",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 50,
                operId = ""
            };

            // Always appended. It is the last unconditional descriptive column before avg_rate at
            // 52.
            t_sys_grid_column_setting price_property_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "price_property",
                title = "价格特性",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 51,
                operId = ""
            };

            // The only "percent" column. Unlike the amount columns, its sortable and checkbox are
            // empty. Outside the Cost path it is appended once, either through Sales or through
            // the Inventory-only check near the end.
            t_sys_grid_column_setting avg_rate_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "avg_rate",
                title = "零售毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 52,
                operId = ""
            };

            // The two inbound-date columns use the "datetime" formatter, which pairs with the DTO
            // dates serialized through EvmetorDateTimeConverter.
            t_sys_grid_column_setting first_pi_date_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "first_pi_date",
                title = "首次入库时间",
                width = 140,
                align = "left",
                halign = "center",
                formatter = "datetime",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 53,
                operId = ""
            };

            // Always appended last, after first_pi_date_setting, on both paths.
            t_sys_grid_column_setting last_pi_date_setting = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "last_pi_date",
                title = "最近入库时间",
                width = 140,
                align = "left",
                halign = "center",
                formatter = "datetime",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 54,
                operId = ""
            };

            // The || short-circuits, so for branch "0000" GetIsSupVisible is never called. For any
            // other branch, only the exact string "1" shows the supplier columns, and any other
            // result, including null, hides them. Example: operId "1001" always gets main_supcust
            // and sup_name.
            if (operBranchNo == "0000" || iBranchService.GetIsSupVisible(operBranchNo) == "1")
            {
                // Appended before any price-gated column, so the supplier columns precede them in
                // cols even though their orderIndex is 42 and 43.
                cols.Add(main_supcust_setting);
                cols.Add(sup_name_setting);
            }

            // The grants are fetched once and then only tested with Contains. A null list would
            // throw at the first Contains.
            IOperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> operPriceRights = operGrantService.GetPriceRights(operId);

            // Cost overrides all other grants. It appends all 32 price, descriptive and date
            // settings in ascending orderIndex order, and none of the per-grant checks in the else
            // block runs.
            if (operPriceRights.Contains(PriceGrantType.Cost))
            {
                // Every setting except the two supplier ones is appended here. This list must
                // match the union of the else block's groups, or a Cost operator would see fewer
                // columns than some partial grant.
                cols.Add(init_amt_setting);
                cols.Add(init_amt2_setting);
                cols.Add(pi_amt_setting);
                cols.Add(so_amt_setting);
                cols.Add(mi_amt_setting);
                cols.Add(mo_amt_setting);
                cols.Add(pos_amt_setting);
                cols.Add(pos_ret_amt_setting);
                cols.Add(pos_send_amt_setting);
                cols.Add(settle_amt_setting);
                cols.Add(compute_settle_amt_setting);
                cols.Add(nosettle_amt_setting);
                cols.Add(settle_amt2_setting);
                cols.Add(oo_amt_setting);
                cols.Add(avg_cost_amt_setting);
                cols.Add(avg_profit_amt_setting);
                cols.Add(cost_price_setting);
                cols.Add(sale_price_setting);
                cols.Add(cost_change_amt_setting);
                cols.Add(sale_total_setting);
                cols.Add(pi_amt_notax_setting);
                cols.Add(olevel_clsno_setting);
                cols.Add(olevel_clsnname_setting);
                cols.Add(tlevel_clsno_setting);
                cols.Add(tlevel_clsnname_setting);
                cols.Add(age_id_setting);
                cols.Add(year_no_setting);
                cols.Add(season_no_setting);
                cols.Add(price_property_setting);
                cols.Add(avg_rate_setting);
                cols.Add(first_pi_date_setting);
                cols.Add(last_pi_date_setting);


            }
            else
            {
                // Without Cost, grants combine: each held grant appends its own group, and no
                // setting appears in more than one group. Example: Purchase plus DCDirect gives
                // init_amt, pi_amt, pi_amt_notax, mi_amt and mo_amt.
                if (operPriceRights.Contains(PriceGrantType.Purchase))
                {
                    cols.Add(init_amt_setting);
                    cols.Add(pi_amt_setting);
                    cols.Add(pi_amt_notax_setting);
                }

                // The Sales group is the only place in this block where avg_rate is appended
                // unconditionally.
                if (operPriceRights.Contains(PriceGrantType.Sales))
                {
                    cols.Add(init_amt2_setting);
                    cols.Add(pos_amt_setting);
                    cols.Add(pos_ret_amt_setting);
                    cols.Add(pos_send_amt_setting);
                    cols.Add(settle_amt2_setting);
                    cols.Add(sale_price_setting);
                    cols.Add(avg_rate_setting);
                }

                // The Inventory group deliberately leaves out avg_rate; it is appended near the
                // end only when Sales has not already added it.
                if (operPriceRights.Contains(PriceGrantType.Inventory))
                {
                    cols.Add(settle_amt_setting);
                    cols.Add(compute_settle_amt_setting);
                    cols.Add(nosettle_amt_setting);
                    cols.Add(oo_amt_setting);
                    cols.Add(avg_cost_amt_setting);
                    cols.Add(avg_profit_amt_setting);
                    cols.Add(cost_price_setting);
                    cols.Add(cost_change_amt_setting);

                }

                // OffLine alone adds only so_amt. Together with Sales it also unlocks sale_total
                // below.
                if (operPriceRights.Contains(PriceGrantType.OffLine))
                {
                    cols.Add(so_amt_setting);
                }

                // DCDirect adds the two transfer amount columns and nothing else.
                if (operPriceRights.Contains(PriceGrantType.DCDirect))
                {
                    cols.Add(mi_amt_setting);
                    cols.Add(mo_amt_setting);
                }


                // Example: Sales and OffLine append sale_total here. Sales alone or OffLine alone
                // do not.
                if ((operPriceRights.Contains(PriceGrantType.Sales)) && (operPriceRights.Contains(PriceGrantType.OffLine)))
                {
                    cols.Add(sale_total_setting);
                }

                // Appended regardless of grants. An operator with no price grants still gets these
                // eight descriptive columns plus the two dates, and the supplier columns if
                // visible.
                cols.Add(olevel_clsno_setting);
                cols.Add(olevel_clsnname_setting);
                cols.Add(tlevel_clsno_setting);
                cols.Add(tlevel_clsnname_setting);
                cols.Add(age_id_setting);
                cols.Add(year_no_setting);
                cols.Add(season_no_setting);
                cols.Add(price_property_setting);

                // Inventory also shows avg_rate, which Sales has already added when the operator
                // holds both rights.
                if (operPriceRights.Contains(PriceGrantType.Inventory) && !operPriceRights.Contains(PriceGrantType.Sales))
                {
                    // With Inventory alone, avg_rate ends up after price_property in cols. With
                    // Sales, it was appended earlier among the Sales columns. Its orderIndex of 52
                    // is the same either way.
                    cols.Add(avg_rate_setting);
                }

                // Appended on every call, like on the Cost path, so every operator sees both
                // inbound-date columns.
                cols.Add(first_pi_date_setting);
                cols.Add(last_pi_date_setting);
            }
        }
    }
}
