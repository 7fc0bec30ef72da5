using System.Threading.Tasks;

namespace Telvevan.Core
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without being awaited; a fault is written to the log, when one is given.
        /// </summary>
        public static void Forget(this Task task, ILogger log = null)
        {
            // Reading Exception marks the fault as observed, with or without a log.
            task?.ContinueWith(t => { var e = t.Exception; log?.Error(e); }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
