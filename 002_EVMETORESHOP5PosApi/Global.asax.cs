using System.Web.Http;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using JalviNo.eShop.FrameWorkLib.Components;
using JalviNo.eShop.FrameWorkLib.Serializing;

namespace EVMETOR.ESHOP5.PosApi
{
    /// <summary>
    /// The PosApi web application that POS terminals and electronic scales call.
    /// </summary>
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // The services the controllers resolve.
            ObjectContainer.Register<IJsonSerializer>(new NewtonsoftJsonSerializer());
            ObjectContainer.Register<ISysSettingService>(new SysSettingService());
            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute("DefaultApi", "{controller}/{action}");
                config.Filters.Add(new TraceFilter());
            });
        }
    }
}
