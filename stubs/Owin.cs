// Stand-in for the Owin, Microsoft.Owin.Cors and Microsoft.AspNet.WebApi.Owin packages and OwinHost, not served here:
// what Startup calls, on System.Net.Http message handlers, and a host that serves them with HttpListener.
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

using Microsoft.Owin.Cors;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>
        /// The Owin package's Use takes a middleware object plus arguments, while this stub takes
        /// only a message handler and chains it after the last one added.
        /// </summary>
        IAppBuilder Use(DelegatingHandler handler);
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration config)
        {
            return app.Use(new HttpServer(config));
        }

        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            // The options argument is ignored here, so every response gets wildcard CORS headers,
            // whereas the library's middleware applies the policy that the given options describe.
            return app.Use(new CorsHandler());
        }
    }
}

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static readonly CorsOptions AllowAll = new CorsOptions();
    }

    public class CorsHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = request.Method == HttpMethod.Options
                ? new HttpResponseMessage(HttpStatusCode.OK)
                : await base.SendAsync(request, cancellationToken);
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Methods", "*");
            response.Headers.Add("Access-Control-Allow-Headers", "*");
            return response;
        }
    }
}

namespace Microsoft.Owin
{
    public class AppBuilder : IAppBuilder
    {
        private DelegatingHandler first;
        private DelegatingHandler last;

        public IAppBuilder Use(DelegatingHandler handler)
        {
            if (last == null)
                first = handler;
            else
                last.InnerHandler = handler;
            last = handler;
            return this;
        }

        public static void Main(string[] args)
        {
            AppBuilder app = new AppBuilder();
            new GalveTix.PassThru.Startup().Configuration(app);
            HttpMessageInvoker invoker = new HttpMessageInvoker(app.first);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:8080/");
            listener.Start();
            while (true)
                _ = Serve(invoker, listener.GetContext());
        }

        private static async Task Serve(HttpMessageInvoker invoker, HttpListenerContext context)
        {
            HttpListenerRequest source = context.Request;
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url);
            request.Content = new StreamContent(source.InputStream);
            foreach (string name in source.Headers)
                if (!request.Headers.TryAddWithoutValidation(name, source.Headers.GetValues(name)))
                    request.Content.Headers.TryAddWithoutValidation(name, source.Headers.GetValues(name));

            HttpListenerResponse target = context.Response;
            using (HttpResponseMessage response = await invoker.SendAsync(request, CancellationToken.None))
            {
                target.StatusCode = (int)response.StatusCode;
                target.StatusDescription = response.ReasonPhrase;
                foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    target.Headers.Add(header.Key, string.Join(", ", header.Value));
                if (response.Content != null)
                {
                    target.ContentType = response.Content.Headers.ContentType?.ToString();
                    await response.Content.CopyToAsync(target.OutputStream);
                }
                target.Close();
            }
        }
    }
}
