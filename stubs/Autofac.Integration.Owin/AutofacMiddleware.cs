// Stand-in for Autofac.Integration.Owin (package Autofac.Owin, not served): UseAutofacMiddleware opens a lifetime
// scope tagged "AutofacWebRequest" for each request that reaches it, keeps it in the OWIN environment under
// "autofac:OwinLifetimeScope" (with the IOwinContext registered in it) and disposes it when the request ends.
using System.Threading.Tasks;
using Autofac;
using Autofac.Integration.Owin;
using Microsoft.Owin;

namespace Autofac.Integration.Owin
{
    public class AutofacRequestScopeMiddleware : OwinMiddleware
    {
        public const string ScopeKey = "autofac:OwinLifetimeScope";
        private readonly ILifetimeScope _container;

        public AutofacRequestScopeMiddleware(OwinMiddleware next, ILifetimeScope container) : base(next)
        {
            _container = container;
        }

        public override async Task Invoke(IOwinContext context)
        {
            using (var scope = _container.BeginLifetimeScope("AutofacWebRequest", b => b.RegisterInstance(context).As<IOwinContext>()))
            {
                context.Set(ScopeKey, scope);
                await Next.Invoke(context);
            }
        }
    }
}

namespace Owin
{
    public static class AutofacAppBuilderExtensions
    {
        public static IAppBuilder UseAutofacMiddleware(this IAppBuilder app, ILifetimeScope container)
        {
            return app.Use(typeof(AutofacRequestScopeMiddleware), container);
        }
    }
}
