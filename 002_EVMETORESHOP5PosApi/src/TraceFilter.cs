using EVMETOR.ESHOP5.Common;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.PosApi
{
    /// <summary>
    /// Logs the calls of the actions marked [Trace] whose level is on in the configured trace
    /// level (appSetting TraceLevel: TraceLevel names or numbers, several joined by commas, e.g.
    /// "VIP,PAY"; missing or NONE traces nothing). An action is traced when any of its levels is
    /// on. One line per call: level, controller/action, arguments, time taken and the exception.
    /// </summary>
    public class TraceFilter : ActionFilterAttribute
    {
        private const string StopwatchKey = "TraceFilter.Stopwatch";

        private readonly TraceLevel _level;

        public TraceFilter()
        {
            Enum.TryParse(ConfigurationManager.AppSettings["TraceLevel"], true, out _level);
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (Traced(actionContext.ActionDescriptor) != null)
            {
                actionContext.Request.Properties[StopwatchKey] = Stopwatch.StartNew();
            }
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            HttpActionContext context = actionExecutedContext.ActionContext;
            TraceAttribute trace = Traced(context.ActionDescriptor);
            if (trace == null)
            {
                return;
            }
            object watch;
            context.Request.Properties.TryGetValue(StopwatchKey, out watch);
            string arguments = string.Join("&", context.ActionArguments.Select(a => a.Key + "=" + Convert.ToString(a.Value)));
            Logger.Debug(string.Format("[Trace {0}] {1}/{2}?{3} {4}ms{5}",
                trace.TraceLevel,
                context.ControllerContext.ControllerDescriptor.ControllerName,
                context.ActionDescriptor.ActionName,
                arguments,
                watch == null ? 0 : ((Stopwatch)watch).ElapsedMilliseconds,
                actionExecutedContext.Exception == null ? "" : " 异常:" + actionExecutedContext.Exception.Message));
        }

        private TraceAttribute Traced(HttpActionDescriptor action)
        {
            TraceAttribute trace = action.GetCustomAttributes<TraceAttribute>().FirstOrDefault();
            return trace != null && (trace.TraceLevel & _level) != 0 ? trace : null;
        }
    }
}
