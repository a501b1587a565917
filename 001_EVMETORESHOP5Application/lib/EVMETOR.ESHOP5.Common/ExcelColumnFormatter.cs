namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Turns a row value into the value written to the cell, e.g. a status code into its display
    /// text. Registered under a column formatter name.
    /// </summary>
    public delegate object ExcelColumnFormatter(object value);
}
