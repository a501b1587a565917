/*
 * Builds the grid columns of the historical stock analysis report for one operator. It first lets
 * the base class handle the incoming list. It then builds a fixed set of price and amount columns,
 * plus fifteen attribute columns, all tagged with the flag "RptHistoricalStockAnaly". Attribute
 * columns are appended when their configured name from RptHistoricalStockAnalyAppService is
 * enabled. Price and amount columns are appended according to the operator's price rights from
 * OperGrantService. Everything is appended to the caller's list in place, attribute columns before
 * price columns, and list order follows the Add calls while each column's orderIndex is carried
 * along unchanged.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt {
    /// <summary>历史库存分析</summary>
    public class RptHistoricalStockAnalyGridColumnCtrl : BaseGridColumnCtrl {
        /// <summary>
        /// Works by side effect on cols, which must be non-null and mutable; nothing is returned.
        /// New entries go after whatever the list holds once the base call returns. Every column
        /// object is created fresh on each call, so changing a title here never affects another
        /// call. Within this method each object is added at most once: the price branches below add
        /// disjoint sets.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols) {
            // Runs before any column is added here, so the base handling only ever sees the
            // columns the caller passed in, never the attribute or price columns appended below.
            base.DealColumnsWithOperRights(operId, cols);

            // Created early, but used only at the end to read the operator's price rights, which
            // decide which of the price and amount columns below are added.
            OperGrantService service = new OperGrantService();
            // Unit cost column. Like every price and amount column here it has sortable "0",
            // hidden "0" and isPrint "1", and it is always built. It is added only under the
            // allView or cost right, using the "price" formatter, at orderIndex 18.
            t_sys_grid_column_setting cost_price = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "cost_price",
                title = "成本价",
                width = 60,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            // Retail price column, orderIndex 19 right after cost_price. It is added under allView
            // or under the sale right alone, so an operator with only sale rights sees it without
            // the cost column.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "sale_price",
                title = "零售价",
                width = 60,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            // Opening amount at cost, orderIndex 28, with the "amount" formatter. It is gated by
            // the cost right and paired with init_amt2, its sale-price counterpart at orderIndex
            // 29.
            t_sys_grid_column_setting init_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "init_amt",
                title = "期初成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 28,
                operId = ""
            };
            // Opening amount at sale price, gated by the sale right. Its width of 80 matches every
            // other amount column, against 60 for the two unit-price columns.
            t_sys_grid_column_setting init_amt2 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "init_amt2",
                title = "期初售价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };
            // Transfer-in amount. It forms a group with do_amt and oo_amt, and the three are added
            // together only under allView or the dbIn right. Their orderIndex values 31, 33 and 35
            // leave gaps between them.
            t_sys_grid_column_setting di_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "di_amt",
                title = "调入金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 31,
                operId = ""
            };
            // Transfer-out amount, the second of the three dbIn columns.
            t_sys_grid_column_setting do_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "do_amt",
                title = "调出金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 33,
                operId = ""
            };
            // Adjustment amount, the last of the dbIn group at orderIndex 35.
            t_sys_grid_column_setting oo_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "oo_amt",
                title = "调整金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                operId = ""
            };
            // Cost of sales amount, orderIndex 46, gated by the cost right. It pairs with
            // pos_sale_amt at 47.
            t_sys_grid_column_setting pos_cost_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pos_cost_amt",
                title = "销售成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 46,
                operId = ""
            };
            // Sales amount at tag price, gated by the sale right.
            t_sys_grid_column_setting pos_sale_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pos_sale_amt",
                title = "销售吊牌金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 47,
                operId = ""
            };
            // Actual sales discount rate. Its formatter is empty, so unlike the amount columns it
            // gets no "price" or "amount" formatting. At width 90 it is the widest of these
            // columns. It is added under the sale right alone.
            t_sys_grid_column_setting sale_per = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "sale_per",
                title = "实际销售折扣率",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 49,
                operId = ""
            };
            // Closing amount at cost, orderIndex 54, gated by the cost right. Its sale-price
            // partner settle_amt2 follows at 55.
            t_sys_grid_column_setting settle_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "settle_amt",
                title = "结存成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 54,
                operId = ""
            };
            // Closing amount at sale price, gated by the sale right.
            t_sys_grid_column_setting settle_amt2 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "settle_amt2",
                title = "结存售价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 55,
                operId = ""
            };
            // Gross profit on sales, orderIndex 56. Outside allView it needs only the cost right,
            // even though profit_per below needs both sale and cost.
            t_sys_grid_column_setting pos_profit_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pos_profit_amt",
                title = "销售毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 56,
                operId = ""
            };
            // Retail gross margin rate. It has an empty formatter, like sale_per. It is the only
            // column that needs two rights together: outside allView it is added only when both
            // sale and cost are present.
            t_sys_grid_column_setting profit_per = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "profit_per",
                title = "零售毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 57,
                operId = ""
            };
            // Purchase amount at cost. It is declared after the profit columns, but its orderIndex
            // of 39 falls between oo_amt (35) and pos_cost_amt (46). It is gated by the unLeading
            // right together with ro_amt and jh_amt.
            t_sys_grid_column_setting pi_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pi_amt",
                title = "采购成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 39,
                operId = ""
            };
            // Purchase amount at sale price, orderIndex 40. Unlike the other purchase columns it
            // is not under unLeading: outside allView it comes with the sale right.
            t_sys_grid_column_setting pi_sale_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pi_sale_amt",
                title = "采购售价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = ""
            };
            // Purchase return amount, orderIndex 42, one of the three unLeading columns.
            t_sys_grid_column_setting ro_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "ro_amt",
                title = "采购退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 42,
                operId = ""
            };
            // Purchase subtotal, orderIndex 44, the last unLeading column.
            t_sys_grid_column_setting jh_amt = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "jh_amt",
                title = "进货金额小计",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 44,
                operId = ""
            };

            // Supplies the fifteen attribute settings. Each value is read once into a local, and
            // all later checks use these locals. Each value must be non-null, because StartsWith
            // is called on it directly and would throw a NullReferenceException.
            RptHistoricalStockAnalyAppService RptHistoricalStockAnalyService = new RptHistoricalStockAnalyAppService();
            string ProCode1Name = RptHistoricalStockAnalyService.ProCode1;
            string ProCode2Name = RptHistoricalStockAnalyService.ProCode2;
            string ProCode3Name = RptHistoricalStockAnalyService.ProCode3;
            string ProCode4Name = RptHistoricalStockAnalyService.ProCode4;
            string ProCode5Name = RptHistoricalStockAnalyService.ProCode5;
            string ProCode6Name = RptHistoricalStockAnalyService.ProCode6;
            string ProCode7Name = RptHistoricalStockAnalyService.ProCode7;
            string ProCode8Name = RptHistoricalStockAnalyService.ProCode8;
            string ProCode9Name = RptHistoricalStockAnalyService.ProCode9;
            string ProCode10Name = RptHistoricalStockAnalyService.ProCode10;
            string ProCode11Name = RptHistoricalStockAnalyService.ProCode11;
            string ProCode12Name = RptHistoricalStockAnalyService.ProCode12;
            string ProCode13Name = RptHistoricalStockAnalyService.ProCode13;
            string ProCode14Name = RptHistoricalStockAnalyService.ProCode14;
            string ProCode15Name = RptHistoricalStockAnalyService.ProCode15;
            // Template for attribute column 1. Its title literal is always replaced by the
            // configured name before the column is added. Unlike the price columns, sortable and
            // checkbox are empty strings here, and alignment is left rather than right.
            t_sys_grid_column_setting pro_code_name1 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name1",
                title = "属性1",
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
                orderIndex = 15,
                operId = ""
            };
            // Attribute column 2. Attributes 1 to 9 all share orderIndex 15, so orderIndex alone
            // does not order them relative to each other.
            t_sys_grid_column_setting pro_code_name2 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name2",
                title = "属性2",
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
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name3 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name3",
                title = "属性3",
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
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name4 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name4",
                title = "属性4",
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
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name5 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name5",
                title = "属性5",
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
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name6 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name6",
                title = "属性6",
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
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name7 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name7",
                title = "属性7",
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
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name8 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name8",
                title = "属性8",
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
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name9 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name9",
                title = "属性9",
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
                orderIndex = 15,
                operId = ""
            };
            // Attribute column 10 is the only one with orderIndex 16, between the group at 15 and
            // the group at 17.
            t_sys_grid_column_setting pro_code_name10 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name10",
                title = "属性10",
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
                orderIndex = 16,
                operId = ""
            };
            // Attributes 11 to 15 share orderIndex 17, one below cost_price at 18.
            t_sys_grid_column_setting pro_code_name11 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name11",
                title = "属性11",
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
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name12 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name12",
                title = "属性12",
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
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name13 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name13",
                title = "属性13",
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
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name14 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name14",
                title = "属性14",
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
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting pro_code_name15 = new t_sys_grid_column_setting {
                flag = "RptHistoricalStockAnaly",
                field = "pro_code_name15",
                title = "属性15",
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
                orderIndex = 17,
                operId = ""
            };

            // A column is added only when the configured name starts with the flag "1/". Its title
            // becomes everything after the first "/". For example, "1/颜色" gives the title "颜色".
            // With several slashes, as in "1/a/b", the title is "a/b". A name ending in "/" gives
            // an empty title. A disabled attribute such as "0/款式1" adds no column.
            if (ProCode1Name.StartsWith("1/")) {
                // Because the name is known to start with "1/", the first slash is always at index
                // 1, so Index1 is 1. The Substring call then starts at 2 and takes Length − 2
                // characters. For example, "1/颜色" has length 4 and yields Substring(2, 2) = "颜色".
                int Index1 = ProCode1Name.IndexOf("/");
                string proCodeName1 = ProCode1Name.Substring(Index1 + 1, ProCode1Name.Length - Index1 - 1);
                // Only the title is changed. The field stays "pro_code_name1", which ties the
                // column to its attribute slot whatever name is shown.
                pro_code_name1.title = proCodeName1;
                // Attribute columns are appended in slot order 1 to 15, skipping disabled slots.
                // If only slots 2 and 5 are enabled, the list gains pro_code_name2 then
                // pro_code_name5.
                cols.Add(pro_code_name1);
            }
            // Slot 2 follows the same check and title extraction as slot 1. Every slot is tested
            // independently, so a disabled slot never stops later ones.
            if (ProCode2Name.StartsWith("1/")) {
                int Index2 = ProCode2Name.IndexOf("/");
                string proCodeName2 = ProCode2Name.Substring(Index2 + 1, ProCode2Name.Length - Index2 - 1);
                pro_code_name2.title = proCodeName2;
                cols.Add(pro_code_name2);
            }
            if (ProCode3Name.StartsWith("1/")) {
                int Index3 = ProCode3Name.IndexOf("/");
                string proCodeName3 = ProCode3Name.Substring(Index3 + 1, ProCode3Name.Length - Index3 - 1);
                pro_code_name3.title = proCodeName3;
                cols.Add(pro_code_name3);
            }
            if (ProCode4Name.StartsWith("1/")) {
                int Index4 = ProCode4Name.IndexOf("/");
                string proCodeName4 = ProCode4Name.Substring(Index4 + 1, ProCode4Name.Length - Index4 - 1);
                pro_code_name4.title = proCodeName4;
                cols.Add(pro_code_name4);
            }
            if (ProCode5Name.StartsWith("1/")) {
                int Index5 = ProCode5Name.IndexOf("/");
                string proCodeName5 = ProCode5Name.Substring(Index5 + 1, ProCode5Name.Length - Index5 - 1);
                pro_code_name5.title = proCodeName5;
                cols.Add(pro_code_name5);
            }
            if (ProCode6Name.StartsWith("1/")) {
                int Index6 = ProCode6Name.IndexOf("/");
                string proCodeName6 = ProCode6Name.Substring(Index6 + 1, ProCode6Name.Length - Index6 - 1);
                pro_code_name6.title = proCodeName6;
                cols.Add(pro_code_name6);
            }
            if (ProCode7Name.StartsWith("1/")) {
                int Index7 = ProCode7Name.IndexOf("/");
                string proCodeName7 = ProCode7Name.Substring(Index7 + 1, ProCode7Name.Length - Index7 - 1);
                pro_code_name7.title = proCodeName7;
                cols.Add(pro_code_name7);
            }
            if (ProCode8Name.StartsWith("1/")) {
                int Index8 = ProCode8Name.IndexOf("/");
                string proCodeName8 = ProCode8Name.Substring(Index8 + 1, ProCode8Name.Length - Index8 - 1);
                pro_code_name8.title = proCodeName8;
                cols.Add(pro_code_name8);
            }
            if (ProCode9Name.StartsWith("1/")) {
                int Index9 = ProCode9Name.IndexOf("/");
                string proCodeName9 = ProCode9Name.Substring(Index9 + 1, ProCode9Name.Length - Index9 - 1);
                pro_code_name9.title = proCodeName9;
                cols.Add(pro_code_name9);
            }
            // Slot 10 works the same way. Its column carries orderIndex 16 instead of 15.
            if (ProCode10Name.StartsWith("1/")) {
                int Index10 = ProCode10Name.IndexOf("/");
                string proCodeName10 = ProCode10Name.Substring(Index10 + 1, ProCode10Name.Length - Index10 - 1);
                pro_code_name10.title = proCodeName10;
                cols.Add(pro_code_name10);
            }
            if (ProCode11Name.StartsWith("1/")) {
                int Index11 = ProCode11Name.IndexOf("/");
                string proCodeName11 = ProCode11Name.Substring(Index11 + 1, ProCode11Name.Length - Index11 - 1);
                pro_code_name11.title = proCodeName11;
                cols.Add(pro_code_name11);
            }
            if (ProCode12Name.StartsWith("1/")) {
                int Index12 = ProCode12Name.IndexOf("/");
                string proCodeName12 = ProCode12Name.Substring(Index12 + 1, ProCode12Name.Length - Index12 - 1);
                pro_code_name12.title = proCodeName12;
                cols.Add(pro_code_name12);
            }
            if (ProCode13Name.StartsWith("1/")) {
                int Index13 = ProCode13Name.IndexOf("/");
                string proCodeName13 = ProCode13Name.Substring(Index13 + 1, ProCode13Name.Length - Index13 - 1);
                pro_code_name13.title = proCodeName13;
                cols.Add(pro_code_name13);
            }
            if (ProCode14Name.StartsWith("1/")) {
                int Index14 = ProCode14Name.IndexOf("/");
                string proCodeName14 = ProCode14Name.Substring(Index14 + 1, ProCode14Name.Length - Index14 - 1);
                pro_code_name14.title = proCodeName14;
                cols.Add(pro_code_name14);
            }
            // Last attribute slot. After this block the list holds the base result plus zero to
            // fifteen attribute columns, and price columns follow.
            if (ProCode15Name.StartsWith("1/")) {
                int Index15 = ProCode15Name.IndexOf("/");
                string proCodeName15 = ProCode15Name.Substring(Index15 + 1, ProCode15Name.Length - Index15 - 1);
                pro_code_name15.title = proCodeName15;
                cols.Add(pro_code_name15);
            }

            // Rights are tested only with Contains, so their order in the returned list does not
            // matter. An empty list adds no price or amount columns at all, leaving only the
            // attribute columns.
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);
            // allView short-circuits every other right and adds all eighteen price and amount
            // columns in this fixed order. A list holding allView together with anything else
            // behaves exactly like allView alone.
            if (priceRights.Contains(PriceGrantType.allView)) {
                cols.Add(cost_price);
                cols.Add(sale_price);
                cols.Add(init_amt);
                cols.Add(init_amt2);
                cols.Add(di_amt);
                cols.Add(do_amt);
                cols.Add(oo_amt);
                cols.Add(pi_amt);
                cols.Add(pi_sale_amt);
                cols.Add(ro_amt);
                cols.Add(jh_amt);
                cols.Add(pos_cost_amt);
                cols.Add(pos_sale_amt);
                cols.Add(sale_per);
                cols.Add(settle_amt);
                cols.Add(settle_amt2);
                cols.Add(pos_profit_amt);
                cols.Add(profit_per);
            } else {
                // Without allView, each right adds its own disjoint group. Sale contributes six
                // columns, all at retail or tag price plus the discount rate. With rights [sale]
                // only, the list gains exactly these six.
                if (priceRights.Contains(PriceGrantType.sale)) {
                    cols.Add(sale_price);
                    cols.Add(init_amt2);
                    cols.Add(pi_sale_amt);
                    cols.Add(pos_sale_amt);
                    cols.Add(settle_amt2);
                    cols.Add(sale_per);
                }
                // Cost contributes five cost-based columns, gross profit among them. With [cost]
                // only, no unit retail price or margin rate is shown.
                if (priceRights.Contains(PriceGrantType.cost)) {
                    cols.Add(cost_price);
                    cols.Add(init_amt);
                    cols.Add(pos_cost_amt);
                    cols.Add(settle_amt);
                    cols.Add(pos_profit_amt);
                }
                // Needs both rights checked in this same call. [sale, cost] adds 6 + 5 + 1 = 12
                // columns, while either right alone never adds profit_per.
                if (priceRights.Contains(PriceGrantType.sale) && priceRights.Contains(PriceGrantType.cost)) {
                    cols.Add(profit_per);
                }
                // Adds the three purchase columns that have no sale-price basis. pi_sale_amt is
                // not among them, since the sale right already covers it.
                if (priceRights.Contains(PriceGrantType.unLeading)) {
                    cols.Add(pi_amt);
                    cols.Add(ro_amt);
                    cols.Add(jh_amt);
                }
                // Adds the three transfer and adjustment columns. Holding sale, cost, unLeading
                // and dbIn without allView gives 6 + 5 + 1 + 3 + 3 = 18 columns, the same set
                // allView adds but in a different list order.
                if (priceRights.Contains(PriceGrantType.dbIn)) {
                    cols.Add(di_amt);
                    cols.Add(do_amt);
                    cols.Add(oo_amt);
                }
            }
        }
    }
}
