// Stand-in for Microsoft.Owin.Cors (Katana, not served): CorsOptions.AllowAll, UseCors and its middleware, which
// answers preflight requests and adds the allow headers to cross-origin responses.
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        /// <summary>Any origin, method and header, with credentials.</summary>
        public static CorsOptions AllowAll
        {
            get { return new CorsOptions { AllowAnyOrigin = true, AllowAnyMethod = true, AllowAnyHeader = true, SupportsCredentials = true }; }
        }

        /// <summary>
        /// These flat switches stand in for Katana's CorsOptions, which has a PolicyProvider and a
        /// CorsEngine instead, and whose AllowAll builds a CorsPolicy.
        /// </summary>
        public bool AllowAnyOrigin { get; set; }
        public bool AllowAnyMethod { get; set; }
        public bool AllowAnyHeader { get; set; }
        public bool SupportsCredentials { get; set; }
    }

    public class CorsMiddleware : OwinMiddleware
    {
        private readonly CorsOptions _options;

        public CorsMiddleware(OwinMiddleware next, CorsOptions options) : base(next)
        {
            _options = options;
        }

        public override Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            var origin = request.Headers.Get("Origin");
            if (origin == null || !_options.AllowAnyOrigin)
                return Next.Invoke(context);

            var headers = context.Response.Headers;
            headers.Set("Access-Control-Allow-Origin", _options.SupportsCredentials ? origin : "*");
            if (_options.SupportsCredentials)
                headers.Set("Access-Control-Allow-Credentials", "true");

            var preflightMethod = request.Headers.Get("Access-Control-Request-Method");
            if (request.Method == "OPTIONS" && preflightMethod != null)
            {
                if (_options.AllowAnyMethod)
                    headers.Set("Access-Control-Allow-Methods", preflightMethod);
                var requestHeaders = request.Headers.Get("Access-Control-Request-Headers");
                if (_options.AllowAnyHeader && requestHeaders != null)
                    headers.Set("Access-Control-Allow-Headers", requestHeaders);
                context.Response.StatusCode = 200;
                return Task.CompletedTask;
            }
            return Next.Invoke(context);
        }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(typeof(CorsMiddleware), options);
        }
    }
}
