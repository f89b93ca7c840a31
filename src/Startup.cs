/*
 * OWIN entry point that builds the Web API configuration and serves it with CORS open to any
 * origin.
 */
using Microsoft.Owin.Cors;
using Microsoft.Owin;
using Owin;
using System.Web.Http;

namespace GalveTix.PassThru
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var config = WebApiConfig.Register();

            app.UseCors(CorsOptions.AllowAll);
            app.UseWebApi(config);
        }
    }
}
