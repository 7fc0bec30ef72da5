using System;
using System.Collections.Concurrent;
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
    /// Watches the workspace's monitoring folder for exam archives (.fibx, .fibx2), and tells of each one once it
    /// is saved: when it can be read with writers shut out and its size has held for a second.
    /// </summary>
    public class ExamMonitor : IExamMonitor, IDisposable
    {
        private static readonly TimeSpan Settle = TimeSpan.FromSeconds(1);
        private readonly FileSystemWatcher _watcher;
        private readonly ConcurrentDictionary<string, bool> _writing = new ConcurrentDictionary<string, bool>();
        private readonly ILogger _log;

        public ExamMonitor(IServerWorkspace workspace, ILogger log)
        {
            _log = log;
            _watcher = new FileSystemWatcher(workspace.MonitoringRoot.FullName, "*.fibx*");
            _watcher.Created += (s, e) => Written(e.FullPath);
            _watcher.Changed += (s, e) => Written(e.FullPath);
            _watcher.Renamed += (s, e) => Written(e.FullPath);
            _watcher.EnableRaisingEvents = true;
        }

        public event EventHandler<ExamFileSavedEventArgs> OnSaved;

        private void Written(string file)
        {
            if (_writing.TryAdd(file, true))
                WhenSaved(file).Forget(_log);
        }

        private async Task WhenSaved(string file)
        {
            try
            {
                long length = -1, last;
                do
                {
                    await Task.Delay(Settle);
                    last = length;
                    try
                    {
                        using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                            length = stream.Length;
                    }
                    catch (IOException) when (!File.Exists(file))
                    {
                        return;
                    }
                    catch (IOException)
                    {
                        length = -1;
                    }
                } while (length < 0 || length != last);
            }
            finally
            {
                _writing.TryRemove(file, out _);
            }
            OnSaved?.Invoke(this, new ExamFileSavedEventArgs(file));
        }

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

        /// <summary>
        /// Errors of the loader and of the steps are logged with the archive's name; an archive that gives no
        /// exam goes through no step.
        /// </summary>
        private async Task Import(string file)
        {
            var context = new LoadContext { FileName = file, Config = _config };
            try
            {
                context.Exam = await _loader.Load(file);
            }
            catch (Exception e)
            {
                context.Errors.Add(e);
            }
            if (context.Exam != null)
            {
                foreach (var handler in _handlers)
                {
                    if (handler.Type == HandlerType.Load)
                        await handler.Handle(context);
                }
            }
            foreach (var error in context.Errors)
                _log.Error($"Import of {file} failed.", error);
        }
    }
}
