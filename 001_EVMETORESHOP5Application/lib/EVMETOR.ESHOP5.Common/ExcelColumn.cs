namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// One column of an Excel export, as the client's grid describes it.
    /// </summary>
    public class ExcelColumn
    {
        /// <summary>
        /// Name of the row property (or dynamic row key) shown in the column.
        /// </summary>
        public string field { get; set; }

        /// <summary>
        /// Header text.
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// Width in screen pixels; 0 keeps Excel's default width.
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// The grid formatter name, e.g. "amount", "price", "percent" or "datetime". It picks the
        /// value formatter and the cell format of the column.
        /// </summary>
        public string formatter { get; set; }

        /// <summary>
        /// Position of the column; the callers sort by it before exporting.
        /// </summary>
        public int orderIndex { get; set; }
    }
}
