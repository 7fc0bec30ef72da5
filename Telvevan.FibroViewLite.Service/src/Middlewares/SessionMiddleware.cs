/*
 * Gives each browser a server-side Session keyed by a "_SessionID" cookie, attached to the OWIN
 * context before the next middleware runs. A missing, unknown or expired ID gets a new GUID
 * session and cookie. All sessions share one map, which a background thread scans to drop expired
 * entries; both paths lock the map around each lookup and removal.
 */
using Microsoft.Owin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telvevan.FibroViewLite.Middlewares
{
    public class SessionMiddleware : OwinMiddleware
    {
        private readonly IDictionary<string, Session> _sessions;
        private readonly Thread _cleanupThread;
        private readonly string _cookieName = "_SessionID";

        public SessionMiddleware(OwinMiddleware next) : base(next)
        {
            _sessions = new ConcurrentDictionary<string, Session>();
            // A background thread does not keep the process alive; each middleware instance starts
            // its own.
            _cleanupThread = new Thread(CleanUp);
            _cleanupThread.IsBackground = true;
            _cleanupThread.Priority = ThreadPriority.BelowNormal;
            _cleanupThread.Start();
        }

        public void CleanUp()
        {
            while (true)
            {
                // Each pass starts after a 100 ms pause; the concurrent map's Keys is a snapshot,
                // so removing entries while iterating it is allowed.
                Thread.Sleep(100);
                try
                {
                    ICollection<string> keys = null;

                    var count = 0;
                    lock (_sessions)
                    {
                        keys = _sessions.Keys;
                    }

                    foreach (var key in keys)
                    {
                        // count is tested before it increments, so with 40 keys the 5 ms pauses
                        // come before keys 0, 16 and 32.
                        if ((count++ & 15) == 0)
                        {
                            Thread.Sleep(5);
                        }

                        lock (_sessions)
                        {
                            Session session;
                            if (_sessions.TryGetValue(key, out session))
                            {
                                if (session.IsExpired)
                                {
                                    _sessions.Remove(key);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        public override async Task Invoke(IOwinContext context)
        {
            try
            {
                // The session must be set before Next runs, so later handlers can read it and the
                // cookie is appended before the response starts.
                SetSession(context);

                await Next.Invoke(context);
            }
            catch (Exception ex)
            {
                // Errors from later middleware are written to the trace output and then rethrown,
                // so the host can report the failure to the client.
                await context.TraceOutput.WriteLineAsync(ex.ToString());
                throw;
            }
        }

        private void SetSession(IOwinContext context)
        {
            string sessionId = context.Request.Cookies[_cookieName];
            if (string.IsNullOrEmpty(sessionId))
            {
                AddSession(context);
            }
            else
            {
                lock (_sessions)
                {
                    Session session;
                    if (_sessions.TryGetValue(sessionId, out session))
                    {
                        // Checking IsExpired does not extend the session; only Get and Set on it
                        // do.
                        if (session.IsExpired)
                        {
                            _sessions.Remove(sessionId);
                            // AddSession takes the same lock again, which works because the lock
                            // is re-entrant for the thread holding it.
                            AddSession(context);
                            return;
                        }
                        context.Set(typeof(Session).Name, session);
                    }
                    else
                    {
                        AddSession(context);
                    }
                }
            }
        }

        private void AddSession(IOwinContext context)
        {
            var sessionId = Guid.NewGuid().ToString();
            // The cookie lasts one day, longer than the idle expiry, so a browser may send an ID
            // already removed from the map; SetSession then issues a new one.
            context.Response.Cookies.Append(_cookieName, sessionId,
                new CookieOptions { Expires = DateTime.UtcNow.AddDays(1) });
            lock (_sessions)
            {
                var session = new Session(sessionId);
                _sessions.Add(sessionId, session);

                context.Set(typeof(Session).Name, session);
            }
        }
    }
}
