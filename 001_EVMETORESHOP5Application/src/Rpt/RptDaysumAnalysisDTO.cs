/*
 * Describes one row of the daysum analysis report. Branch, date, item, class, brand and supplier
 * descriptors are strings, and quantity, amount, price and rate figures are nullable decimals, so
 * a figure with no value serializes as null rather than 0. RptDaysumAnalysisGridColumnCtrl chooses
 * which of these properties get grid columns for an operator, and its column field strings must
 * match these property names exactly. The two inbound dates go through a custom JSON converter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Properties use lower_snake_case because each grid column setting binds to a property by its
    /// exact name through the field string. Any shared report members come from BaseReportDTO.
    /// </summary>
    public class RptDaysumAnalysisDTO : BaseReportDTO
    {
        public string branch_no                                                 { get; set; }

        public string branch_name                                               { get; set; }

        public string oper_date                                                 { get; set; }

        public string item_no                                                   { get; set; }

        public string item_name                                                 { get; set; }

        public string item_clsno                                                { get; set; }

        public string item_clsname                                              { get; set; }

        public string item_brand                                                { get; set; }

        public string brand_name                                                { get; set; }

        /// <summary>
        /// The column controller adds columns only for the amount, price, rate and date figures,
        /// not for the *_qty properties in this class.
        /// </summary>
        public decimal? init_qty                                                { get; set; }

        /// <summary>
        /// init_amt and init_amt2 are bound to columns titled as the cost and the retail-price
        /// opening amounts. They are gated separately, by the Purchase and Sales grants.
        /// </summary>
        public decimal? init_amt                                                { get; set; }

        public decimal? init_amt2                                               { get; set; }

        public decimal? pi_qty                                                  { get; set; }

        public decimal? pi_amt                                                  { get; set; }

        public decimal? so_qty                                                  { get; set; }

        public decimal? so_amt                                                  { get; set; }

        public decimal? mi_qty                                                  { get; set; }

        public decimal? mi_amt                                                  { get; set; }

        public decimal? mo_qty                                                  { get; set; }

        public decimal? mo_amt                                                  { get; set; }

        public decimal? pos_qty                                                 { get; set; }

        public decimal? pos_amt                                                 { get; set; }

        public decimal? pos_ret_qty                                             { get; set; }

        public decimal? pos_ret_amt                                             { get; set; }

        public decimal? pos_send_qty                                            { get; set; }

        public decimal? pos_send_amt                                            { get; set; }

        public decimal? settle_qty                                              { get; set; }

        public decimal? settle_amt                                              { get; set; }

        /// <summary>
        /// compute_settle_amt and cost_change_amt are two separate columns, titled 成本调整金额 and
        /// 成本调整差额. Don't merge them when renaming.
        /// </summary>
        public decimal? compute_settle_amt                                      { get; set; }

        /// <summary>
        /// Bound to the column titled 不含税结存成本. It is shown with the Cost or Inventory grant.
        /// </summary>
        public decimal? nosettle_amt                                            { get; set; }

        public decimal? settle_amt2                                             { get; set; }

        public decimal? oo_qty                                                  { get; set; }

        public decimal? oo_amt                                                  { get; set; }

        public decimal? avg_cost_amt                                            { get; set; }

        public decimal? avg_profit_amt                                          { get; set; }

        public decimal? cost_price                                              { get; set; }

        public decimal? sale_price                                              { get; set; }

        public decimal? purchase_tax                                            { get; set; }

        public decimal? cost_change_amt                                         { get; set; }

        public string branch_clsno                                              { get; set; }

        public string branch_clsname                                            { get; set; }

        public string offline_memo                                              { get; set; }


        /// <summary>
        /// main_supcust and sup_name get columns only when the operator's branch is 0000 or its
        /// supplier-visibility flag is "1".
        /// </summary>
        public string main_supcust                                              { get; set; }

        public string sup_name                                                  { get; set; }

        public string pro_code1                                                 { get; set; }

        public string pro_code2                                                 { get; set; }

        public string pro_code3                                                 { get; set; }

        public string pro_code4                                                 { get; set; }

        public string pro_code5                                                 { get; set; }

        public string pro_code6                                                 { get; set; }

        /// <summary>
        /// Gets a column only with the Cost grant, or with both the Sales and OffLine grants.
        /// </summary>
        public decimal? sale_total                                              { get; set; }

        public decimal? pi_amt_notax                                            { get; set; }

        public string olevel_clsno                                              { get; set; }

        /// <summary>
        /// The doubled "nname" spelling is also used by the grid field string for this column.
        /// Renaming one side without the other leaves the column empty.
        /// </summary>
        public string olevel_clsnname                                           { get; set; }

        public string tlevel_clsno                                              { get; set; }

        /// <summary>
        /// Same spelling as olevel_clsnname. It is matched by the tlevel_clsnname grid field.
        /// </summary>
        public string tlevel_clsnname                                           { get; set; }

        public string age_id                                                    { get; set; }

        public string year_no                                                   { get; set; }

        public string season_no                                                 { get; set; }

        public string price_property                                            { get; set; }

        /// <summary>
        /// Displayed with the "percent" formatter. It is added under the Sales or Inventory grant.
        /// </summary>
        public decimal? avg_rate                                                { get; set; }

        /// <summary>
        /// These dates are serialized through EvmetorDateTimeConverter instead of Newtonsoft's
        /// default ISO 8601 output, and the grid shows them with the "datetime" formatter.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? first_pi_date                                          { get; set; }

        /// <summary>
        /// Uses the same converter as first_pi_date, so both date columns serialize in one format.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? last_pi_date                                           { get; set; }
    }
}
