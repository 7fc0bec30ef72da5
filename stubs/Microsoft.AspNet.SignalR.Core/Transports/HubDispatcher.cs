// Part of the stand-in for the SignalR 2 server (Microsoft.AspNet.SignalR.Core, not restorable here): MapSignalR and
// the middleware that speaks the SignalR 2 protocol (negotiate, connect, reconnect, poll, send, start, abort, ping)
// over serverSentEvents and longPolling, creating hubs through the configuration's resolver.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Transports;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Transports
{
    public class HubDispatcherMiddleware : OwinMiddleware
    {
        private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan KeepAliveTimeout = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(110);

        private readonly PathString _path;
        private readonly HubConfiguration _configuration;
        private readonly CancellationToken _disposing;
        private readonly MessageBus _bus;
        private readonly Lazy<Dictionary<string, Type>> _hubs = new Lazy<Dictionary<string, Type>>(FindHubs);
        private readonly Timer _sweep;

        public HubDispatcherMiddleware(OwinMiddleware next, PathString path, HubConfiguration configuration, CancellationToken disposing)
            : base(next)
        {
            _path = path;
            _configuration = configuration;
            _disposing = disposing;
            _bus = configuration.Resolver.Resolve<MessageBus>();
            _sweep = new Timer(_ => Sweep(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
            disposing.Register(() =>
            {
                _sweep.Dispose();
                foreach (var connection in _bus.Connections.Values)
                    connection.Close();
            });
        }

        public override Task Invoke(IOwinContext context)
        {
            PathString command;
            if (!context.Request.Path.StartsWithSegments(_path, out command))
                return Next.Invoke(context);
            switch (command.Value?.TrimEnd('/').ToLowerInvariant())
            {
                case "/negotiate": return Negotiate(context);
                case "/connect": return Transport(context, connect: true, reconnect: false);
                case "/reconnect": return Transport(context, connect: false, reconnect: true);
                case "/poll": return Transport(context, connect: false, reconnect: false);
                case "/send": return Send(context);
                case "/start": return WriteJson(context, new JObject { { "Response", "started" } });
                case "/ping": return WriteJson(context, new JObject { { "Response", "pong" } });
                case "/abort": return Abort(context);
                default: return Next.Invoke(context);
            }
        }

        private Task Negotiate(IOwinContext context)
        {
            // The token here is the bare connection id; SignalR instead issues a protected token
            // that ties the id to the user's name and checks it on later requests.
            var id = Guid.NewGuid().ToString("D");
            return WriteJson(context, new JObject
            {
                { "Url", context.Request.PathBase.Add(_path).Value },
                { "ConnectionToken", id },
                { "ConnectionId", id },
                { "KeepAliveTimeout", KeepAliveTimeout.TotalSeconds },
                { "DisconnectTimeout", DisconnectTimeout.TotalSeconds },
                { "ConnectionTimeout", PollTimeout.TotalSeconds },
                { "TryWebSockets", false },
                { "ProtocolVersion", context.Request.Query.Get("clientProtocol") ?? "1.5" },
                { "TransportConnectTimeout", 5.0 },
                { "LongPollDelay", 0.0 }
            });
        }

        /// <summary>
        /// connect starts a connection (its hubs' OnConnected), reconnect resumes one (OnReconnected); then
        /// serverSentEvents streams messages and keep-alives, longPolling answers once with what is waiting.
        /// </summary>
        private async Task Transport(IOwinContext context, bool connect, bool reconnect)
        {
            var transport = context.Request.Query.Get("transport");
            // Only these two transports are served here; SignalR also serves webSockets and
            // foreverFrame.
            if (transport != "serverSentEvents" && transport != "longPolling")
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("Transport not supported: " + transport);
                return;
            }
            var token = context.Request.Query.Get("connectionToken");
            if (string.IsNullOrEmpty(token))
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("The connection token is missing.");
                return;
            }
            var hubNames = ParseConnectionData(context.Request.Query.Get("connectionData"));
            var connection = _bus.Connections.GetOrAdd(token, id => new ClientConnection(id, hubNames));
            if (connect || reconnect)
            {
                foreach (var hub in connection.Hubs)
                    await RunHub(hub, connection.Id, h => connect ? h.OnConnected() : h.OnReconnected());
            }

            connection.BeginRequest();
            try
            {
                if (transport == "longPolling")
                {
                    var messages = connect ? new object[0] : await connection.Take(PollTimeout, _disposing);
                    var response = new JObject { { "C", connection.Cursor }, { "M", JArray.FromObject(messages) } };
                    if (connect)
                        response["S"] = 1;
                    await WriteJson(context, response);
                    return;
                }
                context.Response.ContentType = "text/event-stream";
                context.Response.Headers.Set("Cache-Control", "no-cache");
                await WriteEvent(context, "initialized");
                if (connect)
                    await WriteEvent(context, new JObject { { "C", connection.Cursor }, { "S", 1 }, { "M", new JArray() } }.ToString(Formatting.None));
                while (!connection.Closed && !_disposing.IsCancellationRequested)
                {
                    var messages = await connection.Take(KeepAlive, _disposing);
                    if (connection.Closed)
                        break;
                    await WriteEvent(context, messages.Length == 0 ? "{}"
                        : new JObject { { "C", connection.Cursor }, { "M", JArray.FromObject(messages) } }.ToString(Formatting.None));
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // The client went away: the sweep disconnects it unless it comes back in time.
            }
            finally
            {
                connection.EndRequest();
            }
        }

        private async Task Send(IOwinContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var connectionId = context.Request.Query.Get("connectionToken");
            var call = JObject.Parse(form.Get("data") ?? "{}");
            var hubName = (string)call["H"];
            var methodName = (string)call["M"];
            var args = call["A"] as JArray ?? new JArray();
            var result = new JObject { { "I", call["I"] } };
            try
            {
                var hubType = FindHub(hubName);
                // Methods are matched by name and argument count only; SignalR also honours a
                // [HubMethodName] attribute.
                var method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object)
                        && string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
                if (method == null)
                    throw new InvalidOperationException("'" + methodName + "' method could not be resolved on hub '" + hubName + "'.");
                var parameters = method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                object value = null;
                await RunHub(hubName, connectionId, async hub =>
                {
                    value = method.Invoke(hub, parameters);
                    var task = value as Task;
                    if (task != null)
                    {
                        await task;
                        value = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
                    }
                });
                if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                    result["R"] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            catch (Exception ex)
            {
                ex = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                context.TraceOutput?.WriteLine(ex);
                // Any exception, a HubException too, gets the generic text unless detailed errors
                // are on; SignalR always passes a HubException's message to the client.
                result["E"] = _configuration.EnableDetailedErrors ? ex.Message
                    : "There was an error invoking Hub method '" + hubName + "." + methodName + "'.";
            }
            await WriteJson(context, result);
        }

        private async Task Abort(IOwinContext context)
        {
            ClientConnection connection;
            if (_bus.Connections.TryRemove(context.Request.Query.Get("connectionToken") ?? "", out connection))
                await Disconnect(connection, true);
            context.Response.StatusCode = 200;
        }

        /// <summary>Disconnects connections whose transport has been gone longer than the disconnect timeout.</summary>
        private void Sweep()
        {
            var now = DateTime.UtcNow;
            foreach (var connection in _bus.Connections.Values.Where(c => !c.HasTransport && now - c.LastSeen > DisconnectTimeout).ToList())
            {
                ClientConnection removed;
                if (_bus.Connections.TryRemove(connection.Id, out removed))
                    Disconnect(connection, false).Wait();
            }
        }

        private async Task Disconnect(ClientConnection connection, bool stopCalled)
        {
            connection.Close();
            foreach (var hub in connection.Hubs)
            {
                try
                {
                    await RunHub(hub, connection.Id, h => h.OnDisconnected(stopCalled));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }

        /// <summary>Creates the hub through the resolver (or its parameterless constructor), runs the call, disposes it.</summary>
        private async Task RunHub(string hubName, string connectionId, Func<IHub, Task> call)
        {
            var hubType = FindHub(hubName);
            var hub = (IHub)(_configuration.Resolver.GetService(hubType) ?? Activator.CreateInstance(hubType));
            try
            {
                hub.Context = new HubCallerContext(connectionId);
                hub.Clients = new HubConnectionContext(_bus, hubType.Name, connectionId);
                await call(hub);
            }
            finally
            {
                hub.Dispose();
            }
        }

        private Type FindHub(string hubName)
        {
            Type hubType;
            if (hubName == null || !_hubs.Value.TryGetValue(hubName, out hubType))
                throw new InvalidOperationException("'" + hubName + "' Hub could not be resolved.");
            return hubType;
        }

        private static Dictionary<string, Type> FindHubs()
        {
            var hubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var type in types.Where(t => typeof(IHub).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                    hubs[type.Name] = type;
            }
            return hubs;
        }

        private IEnumerable<string> ParseConnectionData(string connectionData)
        {
            if (string.IsNullOrEmpty(connectionData))
                return new string[0];
            return JArray.Parse(connectionData).OfType<JObject>()
                .Select(o => (string)o.GetValue("name", StringComparison.OrdinalIgnoreCase))
                .Where(name => name != null && _hubs.Value.ContainsKey(name))
                .Select(name => _hubs.Value[name].Name)
                .ToList();
        }

        private static async Task WriteEvent(IOwinContext context, string data)
        {
            await context.Response.WriteAsync("data: " + data + "\n\n");
            await context.Response.Body.FlushAsync();
        }

        private static Task WriteJson(IOwinContext context, JObject value)
        {
            var data = Encoding.UTF8.GetBytes(value.ToString(Formatting.None));
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength = data.Length;
            return context.Response.WriteAsync(data);
        }
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        /// <summary>Serves the hubs at <paramref name="path"/> (e.g. "/signalr").</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder, string path, HubConfiguration configuration)
        {
            object disposing;
            builder.Properties.TryGetValue("host.OnAppDisposing", out disposing);
            return builder.Use(typeof(HubDispatcherMiddleware), new PathString(path), configuration,
                disposing is CancellationToken ? (CancellationToken)disposing : CancellationToken.None);
        }
    }
}
