// Stand-in for Microsoft.Owin.Hosting.WebApp / StartOptions (Katana, not served): runs a startup's middleware
// pipeline on System.Net.HttpListener until the returned handle is disposed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin.Builder;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions(string url)
        {
            Urls = new List<string> { url };
        }

        /// <summary>Addresses to listen on, e.g. "http://127.0.0.1:9000" or "http://+:9000/".</summary>
        public IList<string> Urls { get; private set; }
    }

    public static class WebApp
    {
        /// <summary>
        /// Calls the startup, then listens on the options' URLs; the startup sees "host.OnAppDisposing", a token
        /// cancelled when the returned handle is disposed.
        /// </summary>
        public static IDisposable Start(StartOptions options, Action<IAppBuilder> startup)
        {
            var disposing = new CancellationTokenSource();
            var builder = new AppBuilder();
            builder.Properties["host.OnAppDisposing"] = disposing.Token;
            startup(builder);
            var app = (OwinMiddleware)builder.Build(typeof(OwinMiddleware));

            var listener = new HttpListener();
            foreach (var url in options.Urls)
                listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            var server = new HttpListenerServer(listener, app, disposing);
            server.Start();
            return server;
        }
    }

    internal sealed class HttpListenerServer : IDisposable
    {
        private readonly HttpListener _listener;
        private readonly OwinMiddleware _app;
        private readonly CancellationTokenSource _disposing;

        public HttpListenerServer(HttpListener listener, OwinMiddleware app, CancellationTokenSource disposing)
        {
            _listener = listener;
            _app = app;
            _disposing = disposing;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (!_disposing.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    if (_disposing.IsCancellationRequested || !_listener.IsListening)
                        return;
                    continue;
                }
                Task.Run(() => Handle(context));
            }
        }

        /// <summary>Runs one request through the pipeline; an exception before anything was sent becomes a 500.</summary>
        private async Task Handle(HttpListenerContext listenerContext)
        {
            var request = listenerContext.Request;
            var context = new OwinContext();
            context.Request.Method = request.HttpMethod;
            context.Request.Scheme = request.Url.Scheme;
            context.Request.PathBase = PathString.Empty;
            context.Request.Path = new PathString(Uri.UnescapeDataString(request.Url.AbsolutePath));
            context.Request.QueryString = new QueryString(request.Url.Query.TrimStart('?'));
            foreach (var name in request.Headers.AllKeys)
                context.Request.Headers[name] = new[] { request.Headers[name] };
            context.Request.Body = request.InputStream;
            context.Set("server.RemoteIpAddress", request.RemoteEndPoint?.Address.ToString());
            context.Set("server.IsLocal", request.IsLocal);
            // owin.CallCancelled is the server-wide disposing token in this stub, so it is
            // cancelled only when the WebApp handle is disposed and never when one client
            // disconnects or one request is aborted, unlike Katana's HttpListener host, which
            // gives each request its own token.
            context.Set("owin.CallCancelled", _disposing.Token);
            context.TraceOutput = Console.Error;
            var body = new ResponseBodyStream(listenerContext.Response, context.Response);
            context.Response.Body = body;
            try
            {
                await _app.Invoke(context);
            }
            catch (Exception ex)
            {
                context.TraceOutput.WriteLine(ex);
                if (!body.HeadersSent)
                {
                    context.Response.Headers.Clear();
                    context.Response.StatusCode = 500;
                }
            }
            try
            {
                body.Complete();
                listenerContext.Response.Close();
            }
            catch (Exception)
            {
                listenerContext.Response.Abort();
            }
        }

        public void Dispose()
        {
            _disposing.Cancel();
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
