using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    /// <summary>
    /// Marks an action whose requests pass a set of checks before it runs (its one use is the
    /// purchase-order list). This filter itself checks nothing, so every request reaches the
    /// action.
    /// </summary>
    public class MultiCheckActionFilterAttribute : ActionFilterAttribute
    {
    }
}
