namespace EVMETOR.ESHOP5.Application.Ws.Pos.Dto
{
    /// <summary>
    /// Layout of a sheet printed on a POS receipt printer.
    /// </summary>
    public class PosPrintDTO
    {
        /// <summary>
        /// CSS font size of the printed tables, e.g. "12px".
        /// </summary>
        public string fontSize { get; set; }
    }
}
