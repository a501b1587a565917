namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Base of the detail (line) entities of business sheets.
    /// </summary>
    public class BaseBusinessDetail : BaseSheetDetail
    {
    }
}
