using System;

namespace Telvevan.Core
{
    /// <summary>
    /// Logger used across the suite; messages are objects, as in log4net.
    /// </summary>
    public interface ILogger
    {
        void Debug(object message);
        void Info(object message);
        void Warning(object message);
        void Error(object message);
        void Error(object message, Exception exception);
    }
}
