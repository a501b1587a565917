namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// Price rights of an operator: which amount and price columns the operator may see. Member
    /// names are case-sensitive; "Sale" and "sale", "Cost" and "cost" are different rights, each
    /// checked by its own reports.
    /// </summary>
    public enum PriceGrantType
    {
        /// <summary>Every amount of the supplier reports.</summary>
        All,
        /// <summary>Retail amounts of the supplier reports.</summary>
        Sale,
        /// <summary>Cost amounts; in the day-summary analysis, every amount.</summary>
        Cost,
        /// <summary>Purchase and purchase-return amounts of the supplier reports.</summary>
        Gross,
        /// <summary>Purchase amounts of the day-summary analysis.</summary>
        Purchase,
        /// <summary>Sale-price amounts of the day-summary analysis.</summary>
        Sales,
        /// <summary>Stock cost amounts of the day-summary analysis.</summary>
        Inventory,
        /// <summary>Wholesale amounts of the day-summary analysis.</summary>
        OffLine,
        /// <summary>Transfer amounts of the day-summary analysis.</summary>
        DCDirect,
        /// <summary>Every amount of the historical stock analysis.</summary>
        allView,
        /// <summary>Sale-price amounts of the historical stock analysis.</summary>
        sale,
        /// <summary>Cost amounts of the historical stock analysis.</summary>
        cost,
        /// <summary>Purchase amounts of the historical stock analysis.</summary>
        unLeading,
        /// <summary>Transfer and adjustment amounts of the historical stock analysis.</summary>
        dbIn,
        /// <summary>批量调价 (batch price change).</summary>
        BatchModifyPriceGrant,
        /// <summary>期初物价 (opening prices).</summary>
        InitPriceGrant
    }
}
