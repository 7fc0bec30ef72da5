/*
 * Hosts the OWIN web application and wires its background services. Start launches the host at the
 * given URL and takes the Autofac lifetime scope that OwinStartup builds. It then starts the file
 * monitor and notification service, registers five named plugins, starts modules, maps exam events
 * to plugin events, applies ACLs on service activation and starts database backup. Stop shuts
 * backup and modules down in parallel, then disposes the host; it throws when the started flag is
 * unset, either before Start reached it or after a completed Stop.
 */
using Autofac;
using Telvevan.Core;
using Telvevan.Core.Acl;
using Telvevan.Core.Data;
using Telvevan.Core.Logging;
using Telvevan.Core.Modularity;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Plugin;
using log4net;
using Microsoft.Owin.Hosting;
using Owin;
using System;
using System.IO;
using System.Threading.Tasks;
using Garvoza.FSConnect.LogManagementModule;
using Timer = System.Threading.Timer;
using System.Net.Sockets;
using System.Threading;
using Telvevan.FibroViewLite.Service;
using Telvevan.FibroViewLite.WindowsService;

namespace Telvevan.FibroViewLite
{
    public class WebApp
    {
        private bool isStarted = false;
        private IDisposable _webApp;
        private ILifetimeScope _scope;
        private IPluginManager _pluginManager;
        private IServiceManager _serviceManager;
        private IDbBackupManager _dbbackupMgr;
        private IModuleManager _moduleManager;

        /// <summary>
        /// Logger must be assigned before Start or Stop, since both log through it, including on
        /// their error paths.
        /// </summary>
        public ESLogger Logger { get; internal set; }

        public WebApp()
        {
        }

        /// <summary>
        /// Start the application service
        /// </summary>
        public void Start(string url)
        {
            try
            {
                if (url == null)
                    throw new ArgumentNullException("url");

                StartOptions option = new StartOptions(url);
                // The configuration callback runs during WebApp.Start, so _scope is set by the
                // time StartInternal resolves services from it.
                _webApp = Microsoft.Owin.Hosting.WebApp.Start(option, app =>
                {
                    var startup = new OwinStartup();
                    _scope = startup.Configuration(app).Scope;
                });

                StartInternal();
            }
            catch (Exception ex)
            {
                Logger.Error(@"Web host start failed.", ex);
                throw;
            }
        }

        private void StartInternal()
        {
            Logger.Info(string.Format("Web App Started at {0:F}", DateTime.UtcNow));

            var monitor = _scope.Resolve<FileMonitorService>();
            // The file monitor starts on a thread-pool task so Start does not wait for it; the
            // task is handed to Forget with the logger rather than awaited.
            Task.Run(() => { monitor.Start(); }).Forget(Logger);

            var notification = _scope.Resolve<INotificationService>();
            notification.Start();

            isStarted = true;

            _pluginManager = _scope.Resolve<IPluginManager>();
            // Plugins are resolved by registration name; a name not registered makes ResolveNamed
            // throw, and Start logs and rethrows it.
            var plugin = _scope.ResolveNamed<IPlugin>("ESCloud");
            _pluginManager.RegisterPlugin(plugin);

            var pluginInfo = _scope.ResolveNamed<IPlugin>("ESCloudPatientInfo");
            _pluginManager.RegisterPlugin(pluginInfo);

            var uploadPlugin = _scope.ResolveNamed<IPlugin>("FTPUpload");
            _pluginManager.RegisterPlugin(uploadPlugin);

            var bindExamPatientPlugin =
                _scope.ResolveNamed<IPlugin>("BindExamPatient");
            _pluginManager.RegisterPlugin(bindExamPatientPlugin);
            _pluginManager.RegisterPlugin(_scope.ResolveNamed<IPlugin>("AutoPrintReport"));

            _moduleManager = _scope.Resolve<IModuleManager>();
            var serviceContainer = _scope.Resolve<IServiceContainer>();
            _moduleManager.Startup(serviceContainer);

            // Exam events are subscribed only after every plugin is registered, so the first event
            // reaches all five plugins.
            notification.OnExamChanged += ExamNotification_OnExamArrived;

            var examMonitor = _scope.Resolve<IExamMonitor>();
            examMonitor.OnSaved += ExamMonitor_OnSaved;

            _serviceManager = _scope.Resolve<IServiceManager>();

            var aclManager = _scope.Resolve<IAclManager>();
            // ACLs are reapplied on each activation, using the license's module list, or null when
            // the activation info or license is missing.
            _serviceManager.Activated += (s, e) =>
            {
                var modules = e.ActivationInfo?.License?.Modules;
                aclManager.ApplyAcl(modules);
            };

            // Service_Started fires only after every plugin is registered and events are hooked,
            // and Start does not wait for it.
            _pluginManager.ExecuteEventType(PluginEventType.Service_Started).Forget(Logger);

            _dbbackupMgr = _scope.Resolve<IDbBackupManager>();
            // Server.DbBackup.Check must hold at least two integers; the first two become Start's
            // two arguments and any others are ignored.
            var dbbackupTimes = _scope.Resolve<IConfiguration>().GetValue<int[]>("Server.DbBackup.Check");
            _dbbackupMgr.Start(dbbackupTimes[0], dbbackupTimes[1]);

        }

        private void ExamMonitor_OnSaved(object sender, ExamFileSavedEventArgs e)
        {
            // The Exam built here carries only the saved file's name, without its directory, as
            // Source.
            var exam = new Exam() { Source = Path.GetFileName(e.FileName) };
            _pluginManager.ExecuteEventType(PluginEventType.Exam_FileMonitor, exam);
        }

        private void ExamNotification_OnExamArrived(object sender, ExamEventArgs e)
        {
            // A deletion triggers no plugin; a change that names only its exam's UID hands that on.
            var exam = e.ExamChange.Exam ?? new Exam { ExamUID = e.ExamChange.ExamUID };
            switch (e.ExamChange.Type)
            {
                case ExamChange.ExamChangeType.Added:
                    // Start async post processing.
                    _pluginManager.ExecuteEventType(PluginEventType.Db_Added, e.ExamChange.Exam).Forget(Logger);
                    break;
                case ExamChange.ExamChangeType.Updated:
                    _pluginManager.ExecuteEventType(PluginEventType.ExamUpdated, exam).Forget(Logger);
                    break;
                case ExamChange.ExamChangeType.PatientAssigned:
                    _pluginManager.ExecuteEventType(PluginEventType.ExamAssigned, exam).Forget(Logger);
                    break;
                case ExamChange.ExamChangeType.ReportPublished:
                    _pluginManager.ExecuteEventType(PluginEventType.ReportPublished, exam).Forget(Logger);
                    break;
            }
        }

        /// <summary>
        /// Stop the application service.
        /// </summary>
        public void Stop()
        {
            if (isStarted)
            {
                try
                {
                    // Backup stop and module shutdown run concurrently and Stop blocks until both
                    // end; a failure in either surfaces as an AggregateException caught below.
                    Task.WaitAll(
                        Task.Factory.StartNew(() =>
                        {
                            _dbbackupMgr.Stop();
                        }),
                        _moduleManager.Shutdown()
                    );

                    // If the wait throws, the flag stays true and the host is not disposed, so
                    // Stop can be called again.
                    isStarted = false;
                    _webApp.Dispose();
                    Logger.Info(@"Web Server Stopped.");

                }
                catch (Exception ex)
                {
                    Logger.Error(@"Error stopping web host", ex);
                }

            }
            else
            {
                throw new Exception(@"Web Appp not started yet.");
            }
        }

        public void BeforeInstall()
        {

        }
    }
}
