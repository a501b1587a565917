using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    /// <summary>
    /// Marks an action whose requests pass a set of checks before it runs (its one use is the
    /// purchase-order list). Nothing in the program says what those checks are, so the filter
    /// checks nothing and every request reaches the action.
    /// </summary>
    public class MultiCheckActionFilterAttribute : ActionFilterAttribute
    {
    }
}
