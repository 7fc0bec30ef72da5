/*
 * Reads the per-request Session that SessionMiddleware stores in the OWIN context under the key
 * typeof(Session).Name, which is "Session", and empties it when present; a request without one
 * yields null.
 */
using Microsoft.Owin;

namespace Telvevan.FibroViewLite.Middlewares
{
    public static class OwinContextSessionExtension
    {
        public static Session GetSession(this IOwinContext context)
        {
            return context.Get<Session>(typeof(Session).Name);
        }

        public static void ClearSession(this IOwinContext context)
        {
            var session = context.GetSession();
            if (session != null)
            {
                session.Clear();
            }
        }
    }
}
