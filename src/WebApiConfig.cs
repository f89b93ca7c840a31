/*
 * Builds the HTTP configuration that Startup hands to the Web API middleware. It maps attribute
 * routes such as sign/passthru and two convention routes.
 */
using System.Web;
using System.Web.Http;

namespace GalveTix.PassThru
{
    public static class WebApiConfig
    {

        public static HttpConfiguration Register() 
        {
            HttpConfiguration config = new HttpConfiguration();
            SetupRoutes(config);
            return config;
        }
        
        public static void SetupRoutes(HttpConfiguration config)
        {
            // Attribute routes are mapped first, so they are matched before the convention routes
            // below.
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("RestAPI", "{controller}/{action}/{id}", new { id = RouteParameter.Optional });
            // A bare controller path selects the action by HTTP verb.
            config.Routes.MapHttpRoute("Post", "{controller}", new { id = RouteParameter.Optional });
        }
    }
}
