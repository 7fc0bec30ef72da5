/*
 * Adapts the suite's ILogger to a log4net ILog: each call passes its message, and its exception
 * when given, to the matching log4net method, with Warning going to Warn.
 */
using System;
using log4net;

namespace Telvevan.Core.Logging
{
    /// <summary>
    /// <see cref="ILogger"/> over a log4net logger.
    /// </summary>
    public class ESLogger : ILogger
    {
        private readonly ILog _log;

        public ESLogger(ILog log)
        {
            // A null log fails here rather than on the first message.
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void Debug(object message) => _log.Debug(message);

        public void Info(object message) => _log.Info(message);

        public void Warning(object message) => _log.Warn(message);

        public void Error(object message) => _log.Error(message);

        public void Error(object message, Exception exception) => _log.Error(message, exception);
    }
}
