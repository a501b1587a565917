/*
 * Builds the printable receipt table for purchase order lines and runs checks on purchase sheets
 * before approval and saving. BeforeApproveSheets uses parameterized SQL through
 * Repository.Database. GetBranchNos and IsVerifyMaxStock_qty build literal SQL strings for
 * DBHelper.GetData and run every embedded value through EscapeSqlLiteral first.
 * IsVerifyMaxStock_qty reads stock targets and then current stock for the same branches, and
 * compares their sum against the order quantities. The methods share no state other than the
 * inherited Repository, Logger and DBHelper access.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using System.Net.Http;
using System.Net.Http.Headers;
using EVMETOR.ESHOP5.Application.Ws.Pos.Dto;
using System.Xml.XPath;
using System.Security.Permissions;
using EVMETOR.ISHOP4.DAL;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订货 备注一：期初录入/采购订货出：1.商场，2.商场/供应商
    /// </summary>
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>, IPOAppService
    {
        /// <summary>
        /// 渲染数量和金额（没有尺码颜色）
        /// </summary>
        /// <param name="totalQty"></param>
        /// <param name="totalAmt"></param>
        /// <param name="sb"></param>
        private void renderPosPrintQtyAndAmt(PosPrintDTO printDto, POMasterDTO master, List<PODetailDTO> details, StringBuilder sb, bool hasPriceGrant, ref decimal totalQty, ref decimal totalAmt)
        {
            // The caller supplies the font size, which goes straight into the inline style. The
            // table is three columns wide, and each item uses one full-width name row followed by
            // quantity and amount rows.
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">【货号】品名</td><td style=\"width:30%\" align=\"right\">数量</td><td style=\"width:35%\" align=\"right\">金额</td></tr>");
            decimal real_qty, item_amt, send_qty;
            foreach (PODetailDTO item in details)
            {
                // Null quantities and amounts count as zero, so an item with no sub_amt prints 0
                // and adds nothing to totalAmt.
                real_qty = item.real_qty ?? 0;
                item_amt = item.sub_amt ?? 0;
                send_qty = item.send_qty ?? 0;
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">【{0}】{1}</td></tr>", item.item_no.Trim(), item.item_name.Trim());

                // Items without colour or size barcodes get a single quantity and amount row.
                if (item.ItemBarcodes == null || item.ItemBarcodes.Count == 0)
                {
                    sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}",
                                                                            Math.Round(real_qty, 2).ToString().Trim());
                    // A gift quantity is shown in brackets after the ordered quantity and is added
                    // to totalQty. This happens only in this no-barcode branch.
                    if (send_qty > 0)
                    {
                        sb.AppendFormat("(赠:{0})", Math.Round(send_qty, 2).ToString().Trim());
                        totalQty += Math.Round(send_qty, 2);
                    }
                    sb.Append("</td>");

                    // Without price permission the amount cell shows asterisks, but the amounts
                    // are still added to totalAmt further down.
                    if (hasPriceGrant)
                        sb.AppendFormat("<td align=\"right\">{0}</td></tr>",
                                                                        Math.Round(item_amt, 2).ToString().Trim());
                    else
                        sb.AppendFormat("<td align=\"right\">{0}</td></tr>", "***");
                }
                else
                {
                    // For each colour and size, the amount is real_qty times valid_price rounded
                    // to two places, not the item's sub_amt. Both values must be non-null, because
                    // .Value throws on null.
                    foreach (POItemDTO barcode in item.ItemBarcodes)
                    {

                        sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">花色：{0} 尺码：{1}</td></tr>",
                                                                            barcode.color_name, barcode.size_name);
                        sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(barcode.real_qty.Value, 2));
                        if (hasPriceGrant)
                            sb.AppendFormat("<td align=\"right\">{0}</td></tr>",
                                                                            Math.Round(barcode.real_qty.Value * item.valid_price.Value, 2));
                        else
                            sb.AppendFormat("<td align=\"right\">{0}</td></tr>", "***");
                    }
                }

                // These totals are added once per item whichever branch ran, and they are the
                // values handed back to the caller through the ref parameters.
                totalQty += Math.Round(real_qty, 2);
                totalAmt += Math.Round(item_amt, 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// 判断选中的（采购）订货流转单是否缺货
        /// </summary>
        /// <param name="sheetNoList"></param>
        /// <param name="CurrentOperId"></param>
        /// <param name="CurrentBranchNo"></param>
        /// <param name="err"></param>
        public void BeforeApproveSheets(string sheetNoList, string CurrentOperId, string CurrentBranchNo, ref string err)
        {
            try
            {
                // An empty sheetNoList still splits into one empty element, so at least one
                // parameter exists and the Substring below cannot fail.
                string[] SheetNoItem = sheetNoList.Split(',');
                string paramNames = "";
                List<object> parameters = new List<object>();
                foreach (string item in SheetNoItem)
                {
                    // Parameters are named @p0, @p1 and so on from the running count, so each
                    // sheet number is bound and never pasted into the SQL.
                    string paramName = "@p" + parameters.Count;
                    paramNames += paramName + ",";
                    parameters.Add(new SqlParameter(paramName, item));
                }
                // Drops the trailing comma left by the loop.
                paramNames = paramNames.Substring(0, paramNames.Length - 1);

                // A sheet is reported if any of its detail lines has both real_qty and send_qty
                // equal to zero. GROUP BY lists each such sheet once.
                var sql = @"SELECT sheet_no FROM dbo.t_pm_sheet_detail WITH(NOLOCK) WHERE sheet_no IN (" + paramNames + ") AND real_qty = 0 AND send_qty = 0 GROUP BY sheet_no";

                List<string> sheetnos = Repository.Database.SqlQuery<string>(sql, parameters.ToArray()).ToList();

                if (sheetnos != null && sheetnos.Count > 0)
                {
                    // err becomes the comma-joined list of sheets that failed, or an empty string
                    // when every sheet passed.
                    err = string.Join(",", sheetnos);
                }
                else
                {
                    err = "";
                }

            }
            catch (Exception e)
            {
                // Failures are logged and thrown on, so a non-empty err is always a list of sheets.
                err = e.Message;
                Logger.Error(e);
                throw;
            }
        }

        public List<string> GetBranchNos(string branchNo)
        {
            List<string> branchNos = new List<string>();
            // Selects branches with trade_type '5' whose first four characters match branchNo. The
            // result is empty, not null, when nothing matches.
            var QryStr = string.Format(@"select branch_no from t_bd_branch_info where trade_type='5' and SUBSTRING(branch_no,1,4)='{0}'", EscapeSqlLiteral(branchNo));
            var dt = DBHelper.GetData(QryStr);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    branchNos.Add(dr["branch_no"].ToString());
                }
            }

            return branchNos;
        }

        public bool IsVerifyMaxStock_qty(string mstBranchNo, List<PODetailDTO> detDTOs, out string message)
        {
            // Every path below that does not break on an item sets this to true, including the
            // case where no stock targets exist.
            bool withinLimit = false;
            message = string.Empty;
            // mstBranchNo may be a list of branches joined with "','"; each branch is escaped.
            var branchList = string.Join("','", mstBranchNo.Split(new[] { "','" }, StringSplitOptions.None).Select(EscapeSqlLiteral));
            var QryStr = string.Format(@"select a.item_no,sum(b.max_qty) as max_qty from t_bd_item_info a
  inner join t_im_stock_target b on a.item_no=b.item_no
  where b.branch_no in ('{0}') and a.item_no in ('{1}')
  group by a.item_no", branchList, string.Join("','", detDTOs.Select(x => EscapeSqlLiteral(x.item_no)).ToList()));
            var dt = DBHelper.GetData(QryStr);
            if (dt.Rows.Count > 0)
            {
                List<t_im_stock_target> tits = new List<t_im_stock_target>();
                foreach (DataRow dr in dt.Rows)
                {
                    var tit = new t_im_stock_target();
                    tit.item_no = dr["item_no"].ToString();
                    // A direct cast is used here, so a NULL sum from the database would throw.
                    tit.max_qty = (decimal)dr["max_qty"];
                    tits.Add(tit);
                }
                // A target whose max_qty is zero or less counts as no limit and is ignored.
                var wTits = tits.Where(x => x.max_qty > 0).ToList();
                if (wTits != null && wTits.Count > 0)
                {
                    //查询当前分店（或大仓）下上述货号的库存量
                    var QryStock = string.Format("select item_no,sum(stock_qty) as stock_qty from t_im_branch_stock where branch_no in ('{0}') and item_no in ('{1}') group by item_no", branchList,
                                                       string.Join("','", wTits.Select(t => EscapeSqlLiteral(t.item_no)).ToList()));
                    var ds = DBHelper.GetData(QryStock);

                    List<t_im_branch_stock> tBss = new List<t_im_branch_stock>();
                    if (ds.Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Rows)
                        {
                            var tbs = new t_im_branch_stock();
                            tbs.item_no = dr["item_no"].ToString();
                            tbs.stock_qty = (decimal)dr["stock_qty"];
                            tBss.Add(tbs);
                        }
                    }
                    foreach (var item in detDTOs)
                    {
                        var tb = tBss.FirstOrDefault(p => p.item_no == item.item_no);
                        // The casts throw if real_qty or send_qty is null. For example, 30 ordered
                        // plus 5 free plus 70 in stock gives 105, which exceeds a max of 100 and
                        // fails the check.
                        decimal newMax_qty = (decimal)item.real_qty + (decimal)item.send_qty;

                        if (tb != null)
                            newMax_qty += (decimal)tb.stock_qty;

                        // Only items that have a positive target can fail. An item with no stock
                        // row is compared on its order quantity alone.
                        var tit = wTits.FirstOrDefault(q => q.item_no == item.item_no && (q.max_qty < newMax_qty));
                        if (tit != null)
                        {
                            withinLimit = false;
                            message = string.Format("商品{0}库存量将超过设置的商品存量指标({1})", item.item_no, tit.max_qty);
                            break;
                        }
                        // This is reached only when the current item passes, so the method returns
                        // true only if no item exceeded its limit.
                        withinLimit = true;
                    }
                }
                else
                {
                    withinLimit = true;
                }
            }
            else
            {
                withinLimit = true;
            }
            return withinLimit;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling each single quote lets the value sit inside a quoted SQL literal. Null
            // passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
