using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ISHOP4.BLL
{
    /// <summary>
    /// Business helpers shared by the POS services.
    /// </summary>
    public static class CommonBLL
    {
        /// <summary>
        /// The next sheet number of the type and branch, e.g. "SR0001000003" (SheetNoService).
        /// </summary>
        public static string GetSheetNo(string sheetType, string branchNo)
        {
            return new SheetNoService().GetSheetNo(sheetType, branchNo);
        }
    }
}
