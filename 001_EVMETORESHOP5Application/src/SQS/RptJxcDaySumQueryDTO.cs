/*
 * Holds one row of per-store, per-item stock movement figures as plain settable properties with no
 * logic of its own, so the values are filled and read by code outside this class.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.SQS
{
    /// <summary>
    /// Every numeric measure is a nullable decimal, so a figure that was never set stays null
    /// instead of reading as 0, and code that sums or displays these values has to handle null
    /// itself. Most movement kinds come as a quantity and amount pair: purchase, sale, transfer in,
    /// transfer out, loss or gain, other outbound, and shipment. The opening and shipment amounts
    /// also have a second, untaxed-cost variant. The date, the codes and the supplier flag are
    /// strings, so this class does no parsing or format checking on them.
    /// </summary>
    public class RptJxcDaySumQueryDTO : BaseReportDTO
    {
        /// <summary>门店编码</summary>
        public string branch_no { get; set; }

        /// <summary>门店名称</summary>
        public string branch_name { get; set; }

        /// <summary>业务日期时间</summary>
        public string oper_date { get; set; }

        /// <summary>商品编号</summary>
        public string item_no { get; set; }

        /// <summary>商品名称</summary>
        public string item_name { get; set; }

        /// <summary>期初数量the_qty</summary>
        public decimal? init_qty { get; set; }

        /// <summary>期初额cost_price</summary>
        public decimal? init_amt { get; set; }

        /// <summary>期初额no_tax_cost</summary>
        public decimal? init_amt2 { get; set; }

        /// <summary>平均成本额avg_cost_amt_amt</summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>平均毛利额avg_gross_profit_amt</summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>进货数量</summary>
        public decimal? pi_qty { get; set; }

        /// <summary>进货额</summary>
        public decimal? pi_amt { get; set; }

        /// <summary>销售数量</summary>
        public decimal? so_qty { get; set; }

        /// <summary>销售额</summary>
        public decimal? so_amt { get; set; }

        /// <summary>移入数量</summary>
        public decimal? mi_qty { get; set; }

        /// <summary>移入额</summary>
        public decimal? mi_amt { get; set; }

        /// <summary>移出数量</summary>
        public decimal? mo_qty { get; set; }

        /// <summary>移出额</summary>
        public decimal? mo_amt { get; set; }

        /// <summary>损溢数量</summary>
        public decimal? pos_qty { get; set; }

        /// <summary>损溢额</summary>
        public decimal? pos_amt { get; set; }

        /// <summary>其他出库数量</summary>
        public decimal? oo_qty { get; set; }

        /// <summary>其他出库额</summary>
        public decimal? oo_amt { get; set; }

        /// <summary>发货数量the_qty</summary>
        public decimal? settle_qty { get; set; }

        /// <summary>发货额cost_price</summary>
        public decimal? settle_amt { get; set; }

        /// <summary>待付款额no_tax_cost</summary>
        public decimal? noset_amt { get; set; }

        /// <summary>发货未税额no_tax_cost</summary>
        public decimal? settle_amt2 { get; set; }

        /// <summary>商品类别</summary>
        public string item_clsno { get; set; }

        /// <summary>所属类别名</summary>
        public string item_clsname { get; set; }

        /// <summary>商品售价</summary>
        public decimal? sale_price { get; set; }

        /// <summary>主供应商</summary>
        public string main_supcust { get; set; }

        /// <summary>供应商名称</summary>
        public string sup_name { get; set; }

        /// <summary>商品标记 0正常</summary>
        public string item_sup_flag { get; set; }
    }
}
