// Stand-in for Microsoft.Owin.Builder.AppBuilder (Katana, not served): collects OwinMiddleware types and chains them,
// ending in a 404 when no middleware answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        private readonly List<KeyValuePair<Type, object[]>> _middleware = new List<KeyValuePair<Type, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            // Katana's AppBuilder also accepts delegates, middleware instances and types built on
            // an AppFunc, but this stub accepts only OwinMiddleware subclasses and throws for
            // anything else.
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException("Only OwinMiddleware types can be used: " + middleware);
            _middleware.Add(new KeyValuePair<Type, object[]>(type, args ?? new object[0]));
            return this;
        }

        /// <summary>Creates the chain back to front, each middleware with the next one and its own arguments.</summary>
        public object Build(Type returnType)
        {
            if (returnType != typeof(OwinMiddleware))
                throw new NotSupportedException("Only an OwinMiddleware pipeline can be built.");
            OwinMiddleware next = new NotFoundMiddleware();
            for (var i = _middleware.Count - 1; i >= 0; i--)
                next = (OwinMiddleware)Activator.CreateInstance(_middleware[i].Key, new object[] { next }.Concat(_middleware[i].Value).ToArray());
            return next;
        }

        private class NotFoundMiddleware : OwinMiddleware
        {
            public NotFoundMiddleware() : base(null)
            {
            }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
        }
    }
}
