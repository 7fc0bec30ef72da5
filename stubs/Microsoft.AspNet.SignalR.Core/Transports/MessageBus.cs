// Part of the stand-in for the SignalR 2 server (Microsoft.AspNet.SignalR.Core, not restorable here): the live
// connections and the messages waiting for each until its transport request takes them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Transports
{
    internal sealed class MessageBus
    {
        public ConcurrentDictionary<string, ClientConnection> Connections { get; } = new ConcurrentDictionary<string, ClientConnection>();

        public void Send(object message, Func<ClientConnection, bool> target)
        {
            foreach (var connection in Connections.Values.Where(target))
                connection.Enqueue(message);
        }
    }

    internal sealed class ClientConnection
    {
        private readonly object _lock = new object();
        private readonly List<object> _pending = new List<object>();
        private TaskCompletionSource<bool> _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private long _cursor;
        private int _activeRequests;

        public ClientConnection(string id, IEnumerable<string> hubs)
        {
            Id = id;
            Hubs = new HashSet<string>(hubs, StringComparer.OrdinalIgnoreCase);
            LastSeen = DateTime.UtcNow;
        }

        public string Id { get; private set; }

        /// <summary>Hubs the client named in connectionData; Clients.All of a hub reaches only these connections.</summary>
        public HashSet<string> Hubs { get; private set; }

        public bool Closed { get; private set; }

        /// <summary>When the last transport request ended (or the connection started).</summary>
        public DateTime LastSeen { get; private set; }

        public bool HasTransport { get { return Volatile.Read(ref _activeRequests) > 0; } }

        /// <summary>The message id sent as "C": how many messages were taken so far.</summary>
        public string Cursor { get { lock (_lock) return _cursor.ToString(); } }

        public void Enqueue(object message)
        {
            lock (_lock)
            {
                _pending.Add(message);
                _signal.TrySetResult(true);
            }
        }

        /// <summary>Waits up to <paramref name="wait"/> for messages and takes all that are waiting (maybe none).</summary>
        public async Task<object[]> Take(TimeSpan wait, CancellationToken cancel)
        {
            Task signal;
            lock (_lock)
            {
                if (_pending.Count == 0 && !Closed)
                {
                    if (_signal.Task.IsCompleted)
                        _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    signal = _signal.Task;
                }
                else
                {
                    signal = Task.CompletedTask;
                }
            }
            await Task.WhenAny(signal, Task.Delay(wait, cancel));
            lock (_lock)
            {
                var messages = _pending.ToArray();
                _pending.Clear();
                _cursor += messages.Length;
                return messages;
            }
        }

        public void BeginRequest()
        {
            Interlocked.Increment(ref _activeRequests);
        }

        public void EndRequest()
        {
            LastSeen = DateTime.UtcNow;
            Interlocked.Decrement(ref _activeRequests);
        }

        public void Close()
        {
            lock (_lock)
            {
                Closed = true;
                _signal.TrySetResult(true);
            }
        }
    }
}
