using System;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Messaging;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FibroViewLite.Service
{
    /// <summary>
    /// Tells the service's own listeners of exam changes, and the hub's clients of exam and worklist changes
    /// (client methods "OnExamChanged", "OnWorklistChanged").
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly IMessageHubProxy _hub;
        private readonly ILogger _log;

        public NotificationService(IMessageHubProxy hub, ILogger log)
        {
            _hub = hub;
            _log = log;
        }

        public event EventHandler<ExamEventArgs> OnExamChanged;
        public event EventHandler<WorklistEventArgs> OnWorklistChanged;

        // The service's own events go to the hub's clients only (see DbBackupManager).
        event EventHandler<ServerEventArgs> INotificationService.OnServerEventArrived { add { } remove { } }

        public void Start()
        {
            _log.Info("Notification service started.");
        }

        public Task Notify(ExamChange change)
        {
            OnExamChanged?.Invoke(this, new ExamEventArgs { ExamChange = change });
            return _hub.Broadcast("OnExamChanged", change);
        }

        public void NotifyWorklistChanged(WorklistChange change)
        {
            OnWorklistChanged?.Invoke(this, new WorklistEventArgs { Change = change });
            _hub.Broadcast("OnWorklistChanged", change).Forget(_log);
        }
    }
}
