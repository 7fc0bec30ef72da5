/*
 * A timer polls at a fixed period. On each tick, a SQLite database whose newest backup in
 * BackupRoot is older than the interval is copied into a timestamped file with VACUUM INTO, with
 * started and completed server events broadcast around the copy. Start sets both the period and
 * the interval, and Stop ends the polling. Failures are logged, not thrown.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using Dapper;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Messaging;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FibroViewLite.Service
{
    public interface IDbBackupManager
    {
        /// <summary>
        /// Checks every checkMinutes whether the newest backup is older than intervalMinutes, and backs up then.
        /// </summary>
        void Start(int checkMinutes, int intervalMinutes);

        void Stop();
    }

    /// <summary>
    /// Backs the SQLite database up into the workspace's backup folder, and tells the hub's clients when it starts
    /// and ends.
    /// </summary>
    public class DbBackupManager : IDbBackupManager
    {
        private readonly IDBProvider _db;
        private readonly IServerWorkspace _workspace;
        private readonly ILogger _log;
        private readonly IMessageHubProxy _hub;
        /// <summary>
        /// Set by Start and cleared by Stop.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Read by every tick, so it is the interval given to the latest Start.
        /// </summary>
        private int _intervalMinutes;

        public DbBackupManager(IDBProvider db, IServerWorkspace workspace, ILogger log, IMessageHubProxy hub)
        {
            _hub = hub;
            _db = db;
            _workspace = workspace;
            _log = log;
        }

        public void Start(int checkMinutes, int intervalMinutes)
        {
            _intervalMinutes = intervalMinutes;
            var period = TimeSpan.FromMinutes(checkMinutes);
            // The first tick comes one period after Start, not at once. A checkMinutes of 0 makes
            // both the delay and the period zero, which runs one check at once and never repeats.
            _timer = new Timer(_ => Check(), null, period, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Check()
        {
            try
            {
                // Other database types are skipped here, although the timer keeps ticking.
                if (_db.DbType != DbType.SQLite)
                    return;
                // An empty folder yields DateTime.MinValue, so the first check always backs up.
                // Backups end in .db, so they are the files counted here.
                var newest = _workspace.BackupRoot.GetFiles("*.db").Select(f => f.LastWriteTimeUtc).DefaultIfEmpty(DateTime.MinValue).Max();
                // Example: an interval of 1440 minutes and a newest backup 600 minutes old gives
                // 600 < 1440, so nothing happens until the backup is 1440 minutes old.
                if (DateTime.UtcNow - newest < TimeSpan.FromMinutes(_intervalMinutes))
                    return;
                var builder = new DbConnectionStringBuilder { ConnectionString = _db.ConnectionString };
                // The backup is named after the database file. A Data Source of "fvl.db" gives
                // "fvl.<local time to the second>.db".
                var name = Path.GetFileNameWithoutExtension(builder["Data Source"].ToString());
                var file = Path.Combine(_workspace.BackupRoot.FullName, $"{name}.{DateTime.Now:yyyyMMddHHmmss}.db");
                // The broadcast is not awaited, so the copy starts without waiting for the
                // clients.
                _hub.Broadcast("OnServerEventArrived", new ServerEventArgs { EventType = ServerEventType.DataBackupStarted }).Forget(_log);
                using (var connection = _db.CreateConnection())
                    connection.Execute("VACUUM INTO @file", new { file });
                _hub.Broadcast("OnServerEventArrived", new ServerEventArgs { EventType = ServerEventType.DataBackupCompleted }).Forget(_log);
                _log.Info($"Database backed up to {file}.");
            }
            catch (Exception e)
            {
                // Every failure is caught here, so an exception in the timer callback is logged
                // rather than ending the process.
                _log.Error("Database backup failed.", e);
            }
        }
    }
}
