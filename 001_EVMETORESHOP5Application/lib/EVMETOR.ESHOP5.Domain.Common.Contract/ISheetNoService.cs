namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// Sheet numbers.
    /// </summary>
    public interface ISheetNoService
    {
        /// <summary>
        /// The next number of the sheet type (e.g. "SR", "RP") for the branch. No number is
        /// handed out twice.
        /// </summary>
        string GetSheetNo(string sheetType, string branchNo);
    }
}
