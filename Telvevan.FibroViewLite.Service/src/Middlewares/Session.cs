/*
 * Keeps one visitor's named values in a case-insensitive concurrent map with a sliding expiry:
 * every Set or Get moves the expiry to ExpireMinute minutes past the current UTC time, and
 * IsExpired compares the clock against it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Telvevan.FibroViewLite.Middlewares
{
    public class Session
    {
        private readonly IDictionary<string, object> _sessionParameters;

        private DateTime _expireTime;

        private int _expireMinute = 20;

        public Session(string sessionId)
        {
            _sessionParameters = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            SessionID = sessionId;
            SetExpireTime();
        }

        public string SessionID { get; }

        /// <summary>
        /// A new value takes effect only at the next Set or Get; with the default 20, a session
        /// created at minute 0 expires at minute 20, and a Get at minute 15 moves that to minute
        /// 35.
        /// </summary>
        public int ExpireMinute
        {
            get { return _expireMinute; }
            set { _expireMinute = value; }
        }

        public bool IsExpired
        {
            get { return DateTime.UtcNow > _expireTime; }
        }

        public void Set<T>(string name, T value)
        {
            _sessionParameters[name] = value;
            SetExpireTime();
        }

        public T Get<T>(string name)
        {
            object value = null;
            SetExpireTime();
            // A missing name gives default(T), which is null for reference types; a stored value
            // of another type makes the cast below throw.
            if (!_sessionParameters.TryGetValue(name, out value))
                return default(T);
            return (T) value;
        }

        public object this[string name]
        {
            get { return Get<object>(name); }
            set { Set<object>(name, value); }
        }

        /// <summary>
        /// Only the values are removed; the session keeps its ID and its current expiry.
        /// </summary>
        public void Clear()
        {
            lock (_sessionParameters)
            {
                _sessionParameters.Clear();
            }
        }

        private void SetExpireTime()
        {
            _expireTime = DateTime.UtcNow.AddMinutes(_expireMinute);
        }
    }
}
