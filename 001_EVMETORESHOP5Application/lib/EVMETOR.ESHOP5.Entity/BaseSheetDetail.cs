namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Base of the detail (line) entities of sheets.
    /// </summary>
    public class BaseSheetDetail
    {
    }
}
