namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Base of the master entities of business sheets.
    /// </summary>
    public class BaseBusinessMaster
    {
    }
}
