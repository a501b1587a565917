/*
 * Holds one row of the historical stock analysis report, filled from the columns the report query
 * returns, and also serves as the totals row of the summary. Text fields cover store, item, class,
 * supplier, season and the fifteen custom attribute names; numeric fields are nullable, so a
 * missing value stays null rather than becoming zero.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 历史库存查询DTO 与RptHistoricalStockAnalyAppService配合使用
    /// </summary>
    public class RptHistoricalStockAnalyDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names match the report's column names exactly, snake case included, because
        /// query rows are mapped onto properties by name; renaming one breaks that column's
        /// mapping.
        /// </summary>
        public string branch_clsno { get; set; }//服饰门店控制码
        public string branch_clsname { get; set; }//服饰门店控制码名称
        public string branch_no { get; set; }//服饰门店编码
        public string branch_name { get; set; }//服饰门店名称
        public string item_clsno { get; set; }//商品控制码
        public string item_clsname { get; set; }//商品控制码名称
        public string item_no { get; set; }//商品编码
        public string item_name { get; set; }//商品名称
        public string item_size { get; set; }//尺码
        public string unit_no { get; set; }//单位编号
        public string item_clsname_1 { get; set; }//类别名称图层1
        public string item_clsname_2 { get; set; }//类别名称图层2
        public string item_clsname_3 { get; set; }//类别名称图层3
        public string sup_name { get; set; }//供应商名称
        public string age_name { get; set; }//商品年龄段名称
        public string price_feature_name { get; set; }//商品价格段名称
        public string year_no { get; set; }//商品年份
        public string season_name { get; set; }//商品季节名称
        public string code { get; set; }//单据号码
        public string pro_code_name1 { get; set; }//商品自定义属性1名称
        public string pro_code_name2 { get; set; }//商品自定义属性2名称
        public string pro_code_name3 { get; set; }//商品自定义属性3名称
        public string pro_code_name4 { get; set; }//商品自定义属性4名称
        public string pro_code_name5 { get; set; }//商品自定义属性5名称
        public string pro_code_name6 { get; set; }//商品自定义属性6名称
        public string pro_code_name7 { get; set; }//商品自定义属性7名称
        public string pro_code_name8 { get; set; }//商品自定义属性8名称
        public string pro_code_name9 { get; set; }//商品自定义属性9名称
        public string pro_code_name10 { get; set; }//商品自定义属性10名称
        public string pro_code_name11 { get; set; }//商品自定义属性11名称
        public string pro_code_name12 { get; set; }//商品自定义属性12名称
        public string pro_code_name13 { get; set; }//商品自定义属性13名称
        public string pro_code_name14 { get; set; }//商品自定义属性14名称
        public string pro_code_name15 { get; set; }//商品自定义属性15名称
        public decimal? cost_price { get; set; }//成本价
        public decimal? sale_price { get; set; }//零售价
        /// <summary>
        /// The four date fields are strings, so they keep the text form the query returns and are
        /// never parsed into DateTime here.
        /// </summary>
        public string first_di_date { get; set; }//首次入库日期
        public string last_di_date { get; set; }//最近入库日期
        public string first_sale_date { get; set; }//首次销售日期
        public string last_sale_date { get; set; }//最近销售日期
        /// <summary>
        /// all_in_qty and the other quantity and amount fields named in GetSumSqlString also carry
        /// totals in the summary row; fields outside that list, such as init_qty or settle_qty, get
        /// no total.
        /// </summary>
        public decimal? all_in_qty { get; set; }//总进货
        public decimal? first_in_qty { get; set; }//首进
        public decimal? init_qty { get; set; }//期初
        public decimal? init_amt { get; set; }//期初金额(成本)
        public decimal? init_amt2 { get; set; }//期初金额(零售)
        public decimal? di_qty { get; set; }//库存进
        public decimal? di_amt { get; set; }//库存进金额
        public decimal? other_qty { get; set; }//其他
        public decimal? other_amt { get; set; }//其他金额
        public decimal? do_qty { get; set; }//库存出
        public decimal? do_amt { get; set; }//库存出金额
        public decimal? oo_qty { get; set; }//正常订货
        public decimal? oo_amt { get; set; }//正常订货金额
        public decimal? pi_qty { get; set; }//常规进
        public decimal? pi_amt { get; set; }//常规进金额
        public decimal? pi_sale_amt { get; set; }//常规进货价
        /// <summary>
        /// all_in_count is the only integer field; every other numeric field is a nullable decimal.
        /// </summary>
        public int? all_in_count { get; set; }//订货次数
        public decimal? ro_qty { get; set; }//补货
        public decimal? ro_amt { get; set; }//补货金额
        public decimal? jh_qty { get; set; }//紧急补货
        public decimal? jh_amt { get; set; }//紧急补货金额
        public decimal? pos_qty { get; set; }//销售数量
        public decimal? pos_real_qty { get; set; }//净销售数量
        public decimal? pos_amt { get; set; }//销售金额
        public decimal? pos_cost_amt { get; set; }//销售成本
        public decimal? pos_sale_amt { get; set; }//销售收入
        public decimal? pos_ret_qty { get; set; }//退货数量
        public decimal? settle_qty { get; set; }//结算数量
        public decimal? settle_amt { get; set; }//结算金额(成本)
        public decimal? settle_amt2 { get; set; }//结算金额(零售)
        public decimal? pos_profit_amt { get; set; }//毛利
        /// <summary>
        /// sale_per and profit_per are strings rather than decimals and are not among the summed
        /// columns.
        /// </summary>
        public string sale_per { get; set; }//销售比
        public string profit_per { get; set; }//毛利比
        public decimal? stock_qty { get; set; }//库存量
        public decimal? onway_stock_qty { get; set; }//在途库存量
        public decimal? all_stock_qty { get; set; }//总量
    }
}
