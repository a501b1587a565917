using EVMETOR.ESHOP5.Application.Ws.Pos.Dto;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        #region 系统配置

        /// <summary>
        /// 采购订单有效天数 (setting po_valid_day, 7 when unset).
        /// </summary>
        public int POValidDay
        {
            get { return SysSettingSrv.GetSystemValByVarId("po_valid_day", "7").TryInt(); }
        }

        /// <summary>
        /// 按商品主供应商订货 (setting use_main_supply).
        /// </summary>
        public bool UseMainSupply
        {
            get { return IsSettingOn("use_main_supply"); }
        }

        /// <summary>
        /// 进价高于成本价时提示 (setting prompt_inprice_larger_cost).
        /// </summary>
        public bool PromptInPriceLargerCost
        {
            get { return IsSettingOn("prompt_inprice_larger_cost"); }
        }

        /// <summary>
        /// 进价高于档案进价时提示 (setting prompt_inprice_larger_infoin).
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get { return IsSettingOn("prompt_inprice_larger_infoin"); }
        }

        /// <summary>
        /// 自动计算价格 (setting auto_calc_price).
        /// </summary>
        public bool AutoCalcPrice
        {
            get { return IsSettingOn("auto_calc_price"); }
        }

        private bool IsSettingOn(string varId)
        {
            return SysSettingSrv.GetSystemValByVarId(varId, "0") == "1";
        }

        #endregion

        #region 列表查询

        protected override IQueryable<POOrderDTO> SelectOrders(IQueryable<t_pm_sheet_master> masters)
        {
            return from m in masters
                   join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bs
                   from b in bs.DefaultIfEmpty()
                   join s in Repository.t_bd_supcust_info.Where(s => s.supcust_flag == "S") on m.supcust_no equals s.supcust_no into ss
                   from s in ss.DefaultIfEmpty()
                   select new POOrderDTO
                   {
                       sheet_no = m.sheet_no,
                       approved = m.approve_flag == "1",
                       branch_name = b.branch_name,
                       sup_name = s.sup_name,
                       oper_date = m.oper_date,
                       sheet_amt = m.sheet_amt
                   };
        }

        /// <summary>
        /// By sheet number.
        /// </summary>
        protected override Expression<Func<POOrderDTO, object>> DefaultOrderBy
        {
            get { return e => e.sheet_no; }
        }

        #endregion

        #region 订单明细

        /// <summary>
        /// The lines of the sheet in entry order, with the item's name and sale price and, in
        /// ItemBarcodes, the line's quantities per colour and size (empty for an item without them).
        /// </summary>
        public List<PODetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            List<PODetailDTO> details = Repository.Database.SqlQuery<PODetailDTO>(
                @"SELECT d.item_no, i.item_name, d.real_qty, d.send_qty, d.valid_price, d.sub_amt, i.sale_price
FROM t_pm_sheet_detail d LEFT JOIN t_bd_item_info i ON i.item_no = d.item_no
WHERE d.sheet_no = @sheet_no ORDER BY d.flow_id", new SqlParameter("@sheet_no", sheetNo)).ToList();
            List<BarcodeQty> barcodes = Repository.Database.SqlQuery<BarcodeQty>(
                "SELECT item_no, color_name, size_name, real_qty FROM t_pm_sheet_barcode WHERE sheet_no = @sheet_no ORDER BY color_name, size_name",
                new SqlParameter("@sheet_no", sheetNo)).ToList();
            foreach (PODetailDTO detail in details)
            {
                detail.ItemBarcodes = barcodes.Where(b => b.item_no == detail.item_no)
                    .Select(b => new POItemDTO { color_name = b.color_name, size_name = b.size_name, real_qty = b.real_qty }).ToList();
            }
            return details;
        }

        /// <summary>
        /// Fills each line's item name, sale price and valid price: the branch's purchase price
        /// (t_pc_branch_price) where it has one, else the item's (t_bd_item_info.price). Lines of
        /// unknown items are left as they are.
        /// </summary>
        public void CompletePriceInfo(List<PODetailDTO> details, string branchNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (details.Count == 0)
            {
                return;
            }
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@branch_no", branchNo ?? string.Empty) };
            for (int i = 0; i < details.Count; i++)
            {
                parameters.Add(new SqlParameter("@p" + i, details[i].item_no ?? string.Empty));
            }
            string sql = @"SELECT i.item_no, i.item_name, ISNULL(p.price, i.price) AS valid_price, i.sale_price
FROM t_bd_item_info i LEFT JOIN t_pc_branch_price p ON p.item_no = i.item_no AND p.branch_no = @branch_no
WHERE i.item_no IN (" + string.Join(",", parameters.Skip(1).Select(p => p.ParameterName)) + ")";
            List<PODetailDTO> prices = Repository.Database.SqlQuery<PODetailDTO>(sql, parameters.ToArray()).ToList();
            foreach (PODetailDTO detail in details)
            {
                PODetailDTO price = prices.FirstOrDefault(p => p.item_no == detail.item_no);
                if (price != null)
                {
                    detail.item_name = price.item_name;
                    detail.valid_price = price.valid_price;
                    detail.sale_price = price.sale_price;
                }
            }
        }

        /// <summary>
        /// The item number of an item number or of an item's self-code (item_subno); an item
        /// number wins over another item's self-code. An unknown code throws.
        /// </summary>
        public string ItemConvert(string itemNo)
        {
            string found = Repository.Database.SqlQuery<string>(
                "SELECT TOP 1 item_no FROM t_bd_item_info WHERE item_no = @code OR item_subno = @code ORDER BY CASE WHEN item_no = @code THEN 0 ELSE 1 END",
                new SqlParameter("@code", itemNo)).FirstOrDefault();
            if (found == null)
            {
                throw new ArgumentException(string.Format("商品[{0}]不存在！", itemNo));
            }
            return found;
        }

        /// <summary>
        /// The lines table as exported (the controller has renamed valid_price to price): the
        /// quantities per colour and size are no column of their own.
        /// </summary>
        public DataTable RebuildTable(DataTable table)
        {
            if (table.Columns.Contains("ItemBarcodes"))
            {
                table.Columns.Remove("ItemBarcodes");
            }
            return table;
        }

        /// <summary>
        /// Whether the ordered and gift quantities of the sheet's lines keep every item of its
        /// branch within the stock limit (IsVerifyMaxStock_qty); lines without quantity are
        /// left out, and a sheet without such lines passes.
        /// </summary>
        public bool IsVerifyMaxStocks(string sheetNo)
        {
            string branchNo = Repository.t_pm_sheet_master.Where(m => m.sheet_no == sheetNo).Select(m => m.branch_no).FirstOrDefault();
            List<PODetailDTO> lines = GetDetailDTOBySheetNo(sheetNo).Where(d => d.real_qty > 0 || d.send_qty > 0).ToList();
            if (lines.Count == 0)
            {
                return true;
            }
            lines.ForEach(d =>
            {
                d.real_qty = d.real_qty ?? 0;
                d.send_qty = d.send_qty ?? 0;
            });
            string message;
            return IsVerifyMaxStock_qty(branchNo, lines, out message);
        }

        #endregion

        #region 审核单据

        /// <summary>
        /// Approves the purchase order (approve_flag '1'). A sheet that is no purchase order or
        /// is approved already is left as it is: false, with the reason in retMsg.
        /// </summary>
        public bool ApproveSheets(string sheetNo, string operId, string branchNo, ref string retMsg)
        {
            int approved = Repository.Database.ExecuteSqlCommand(
                "UPDATE t_pm_sheet_master SET approve_flag = '1' WHERE sheet_no = @sheet_no AND trans_no = 'PO' AND ISNULL(approve_flag, '0') <> '1'",
                new SqlParameter("@sheet_no", sheetNo));
            if (approved > 0)
            {
                return true;
            }
            bool exists = Repository.t_pm_sheet_master.Any(m => m.sheet_no == sheetNo && m.trans_no == "PO");
            retMsg = string.Format(exists ? "单据[{0}]已审核！" : "单据[{0}]不存在！", sheetNo);
            return false;
        }

        #endregion

        #region 小票打印

        /// <summary>
        /// 采购订单小票打印: the header, the lines (renderPosPrintQtyAndAmt) and the totals. The
        /// operator's purchase price right (PriceGrantType.Purchase) decides whether amounts show
        /// or read "***". An unknown sheet throws.
        /// </summary>
        public override string GetPosPrintContent(string sheetNo, PosPrintDTO printDto, string operId)
        {
            POMasterDTO master = SelectOrders(Repository.t_pm_sheet_master.Where(m => m.sheet_no == sheetNo && m.trans_no == "PO"))
                .Select(o => new POMasterDTO { sheet_no = o.sheet_no, branch_name = o.branch_name, sup_name = o.sup_name, oper_date = o.oper_date })
                .FirstOrDefault();
            if (master == null)
            {
                throw new ArgumentException(string.Format("单据[{0}]不存在！", sheetNo));
            }
            bool hasPriceGrant = GrantSrv.GetPriceRights(operId).Contains(PriceGrantType.Purchase);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<div style=\"font-size:{0};\">", printDto.fontSize);
            sb.Append("<div align=\"center\">采购订单</div>");
            sb.AppendFormat("<div>单号：{0}</div><div>机构：{1}</div><div>供应商：{2}</div><div>日期：{3:yyyy-MM-dd}</div>",
                master.sheet_no, master.branch_name, master.sup_name, master.oper_date);
            decimal totalQty = 0, totalAmt = 0;
            renderPosPrintQtyAndAmt(printDto, master, GetDetailDTOBySheetNo(sheetNo), sb, hasPriceGrant, ref totalQty, ref totalAmt);
            sb.AppendFormat("<div>合计数量：{0}</div><div>合计金额：{1}</div></div>", totalQty, hasPriceGrant ? totalAmt.ToString() : "***");
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// A line's quantity for one colour and size (t_pm_sheet_barcode).
        /// </summary>
        private class BarcodeQty
        {
            public string item_no { get; set; }

            public string color_name { get; set; }

            public string size_name { get; set; }

            public decimal? real_qty { get; set; }
        }
    }
}
