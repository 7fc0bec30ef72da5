using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.Service
{
    /// <summary>
    /// Reads an exam archive into an exam.
    /// </summary>
    public interface IExamLoader
    {
        Task<Exam> Load(string file, string password = null);
    }

    public class ExamFileSavedEventArgs : EventArgs
    {
        public ExamFileSavedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// Tells when an exam archive is saved into the monitored folder.
    /// </summary>
    public interface IExamMonitor
    {
        event EventHandler<ExamFileSavedEventArgs> OnSaved;
    }

    /// <summary>
    /// Watches the workspace's monitoring folder for exam archives (.fibx, .fibx2).
    /// </summary>
    public class ExamMonitor : IExamMonitor, IDisposable
    {
        private readonly FileSystemWatcher _watcher;

        public ExamMonitor(IServerWorkspace workspace)
        {
            _watcher = new FileSystemWatcher(workspace.MonitoringRoot.FullName, "*.fibx*");
            _watcher.Created += (s, e) => OnSaved?.Invoke(this, new ExamFileSavedEventArgs(e.FullPath));
            _watcher.Renamed += (s, e) => OnSaved?.Invoke(this, new ExamFileSavedEventArgs(e.FullPath));
            _watcher.EnableRaisingEvents = true;
        }

        public event EventHandler<ExamFileSavedEventArgs> OnSaved;

        public void Dispose() => _watcher.Dispose();
    }

    /// <summary>
    /// When a step of the import runs.
    /// </summary>
    public enum HandlerType
    {
        Load
    }

    /// <summary>
    /// One import: the archive, the exam read from it, and the errors met.
    /// </summary>
    public class LoadContext
    {
        public string FileName { get; set; }
        public IConfiguration Config { get; set; }
        public Exam Exam { get; set; }
        public IList<Exception> Errors { get; } = new List<Exception>();
    }

    /// <summary>
    /// A step of the import of an exam archive.
    /// </summary>
    public interface IZipExamHandler
    {
        HandlerType Type { get; }
        Task Handle(LoadContext context);
    }

    public abstract class ZipExamHandler : IZipExamHandler
    {
        public abstract HandlerType Type { get; }
        public abstract Task Handle(LoadContext context);
    }

    /// <summary>
    /// Loads each archive saved into the monitoring folder and runs the import steps on it.
    /// </summary>
    public class FileMonitorService
    {
        private readonly IExamMonitor _monitor;
        private readonly IExamLoader _loader;
        private readonly IEnumerable<IZipExamHandler> _handlers;
        private readonly IConfiguration _config;
        private readonly ILogger _log;

        public FileMonitorService(IExamMonitor monitor, IExamLoader loader, IEnumerable<IZipExamHandler> handlers, IConfiguration config, ILogger log)
        {
            _monitor = monitor;
            _loader = loader;
            _handlers = handlers;
            _config = config;
            _log = log;
        }

        public void Start()
        {
            _monitor.OnSaved += (s, e) => Import(e.FileName).Forget(_log);
            _log.Info("File monitor started.");
        }

        private async Task Import(string file)
        {
            var context = new LoadContext { FileName = file, Config = _config, Exam = await _loader.Load(file) };
            if (context.Exam == null)
                return;
            foreach (var handler in _handlers)
            {
                if (handler.Type == HandlerType.Load)
                    await handler.Handle(context);
            }
            foreach (var error in context.Errors)
                _log.Error($"Import of {file}", error);
        }
    }
}
