// Stand-in for Web API's OWIN adapter (package Microsoft.AspNet.WebApi.Owin, not restorable here): UseWebApi hands
// each OWIN request to Web API's HttpServer, with the OWIN context in Properties["MS_OwinContext"]; a request that
// no route matches goes on to the next middleware. GetOwinContext reads that property back.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Owin;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter : OwinMiddleware
    {
        private readonly HttpMessageInvoker _invoker;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpServer server) : base(next)
        {
            _invoker = new HttpMessageInvoker(server, false);
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri);
            request.Content = new StreamContent(owinRequest.Body ?? IO.Stream.Null);
            foreach (var header in owinRequest.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            request.Properties["MS_OwinContext"] = context;
            var isLocal = context.Get<bool>("server.IsLocal");
            request.Properties["MS_IsLocal"] = new Lazy<bool>(() => isLocal);
            // Any exception from Web API passes straight out of Invoke to the OWIN host in this
            // stub, whereas the package's adapter first hands it to Web API's exception logger and
            // exception handler.
            try
            {
                using (var response = await _invoker.SendAsync(request, context.Get<CancellationToken>("owin.CallCancelled")))
                {
                    if ((int)response.StatusCode == 404 && request.Properties.ContainsKey("MS_NoRouteMatched"))
                    {
                        await Next.Invoke(context);
                        return;
                    }
                    await SendResponse(context.Response, response);
                }
            }
            finally
            {
                request.DisposeRequestResources();
                request.Dispose();
            }
        }

        private static async Task SendResponse(IOwinResponse owinResponse, HttpResponseMessage response)
        {
            owinResponse.StatusCode = (int)response.StatusCode;
            owinResponse.ReasonPhrase = response.ReasonPhrase;
            foreach (var header in response.Headers.Where(h => !string.Equals(h.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)))
                owinResponse.Headers[header.Key] = header.Value.ToArray();
            if (response.Content == null)
            {
                owinResponse.ContentLength = 0;
                return;
            }
            var length = response.Content.Headers.ContentLength;
            foreach (var header in response.Content.Headers)
                owinResponse.Headers[header.Key] = header.Value.ToArray();
            owinResponse.ContentLength = length;
            await response.Content.CopyToAsync(owinResponse.Body);
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        /// <summary>Serves the configuration's routes through Web API's HttpServer, disposed with the host.</summary>
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var server = new HttpServer(configuration);
            object disposing;
            if (app.Properties.TryGetValue("host.OnAppDisposing", out disposing) && disposing is CancellationToken)
                ((CancellationToken)disposing).Register(server.Dispose);
            return app.Use(typeof(HttpMessageHandlerAdapter), server);
        }
    }
}

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        /// <summary>The OWIN context of a request that came through UseWebApi, else null.</summary>
        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            object context;
            return request.Properties.TryGetValue("MS_OwinContext", out context) ? context as IOwinContext : null;
        }
    }
}
