/*
 * ASP.NET application class whose start hook is empty, so nothing is configured here.
 */
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace GalveTix.PassThru
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        
        protected void Application_Start()
        {
        }
    }
}
