using EVMETOR.ESHOP5.Application.Timingtask;
using Quartz;
using Quartz.Impl;
using System.Configuration;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// The WebApi web application: the purchase-order API, and the scheduled jobs.
    /// </summary>
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute("DefaultApi", "{controller}/{action}");
            });

            // The jobs run at once and then every interval (minutes, from the appSettings).
            IScheduler scheduler = StdSchedulerFactory.GetDefaultScheduler();
            scheduler.ScheduleJob(JobBuilder.Create<CleanerJob>().Build(),
                TriggerBuilder.Create().WithSchedule(SimpleScheduleBuilder.RepeatMinutelyForever(IntervalMinutes("CleanerJobIntervalMinutes"))).Build());
            scheduler.ScheduleJob(JobBuilder.Create<VipMarketingGroupJob>().Build(),
                TriggerBuilder.Create().WithSchedule(SimpleScheduleBuilder.RepeatMinutelyForever(IntervalMinutes("VipMarketingGroupJobIntervalMinutes"))).Build());
            scheduler.Start();
        }

        private static int IntervalMinutes(string key)
        {
            return int.Parse(ConfigurationManager.AppSettings[key]);
        }
    }
}
