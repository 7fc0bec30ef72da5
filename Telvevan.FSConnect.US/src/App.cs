/*
 * Starts the WPF application as a single instance. A named mutex taken in OnStartup makes a second
 * launch show a message and shut down. The first launch runs BootStrapper with the command-line
 * arguments and keeps its logger. It then hooks dispatcher exceptions, unobserved task exceptions
 * and assembly resolution, and each handler writes to that logger.
 */
using Telvevan.Core;
using Telvevan.Core.Logging;
using log4net;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telvevan.FSConnect.US
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A static reference keeps the mutex object, and so the name it owns, alive while this
        /// instance runs.
        /// </summary>
        private static Mutex _mutex;
        private static ILogger _log;
        protected override void OnStartup(StartupEventArgs e)
        {
            // exclusive is true only when this call created the mutex; if another process already
            // holds the name, this launch is the duplicate.
            _mutex = new Mutex(true, "SeldeDorUSDesktop", out bool exclusive);
            if (!exclusive)
            {
                MessageBox.Show("客户端程序已经启动");
                Current.Shutdown();
                return;
            }
            base.OnStartup(e);
            var bootstrapper = new BootStrapper();
            bootstrapper.Run(e.Args);
            _log = bootstrapper.Logger;

            // These handlers are attached only after Run returns, so _log is already set whenever
            // they fire; exceptions thrown inside Run go to Run's own catch instead.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Satellite resource requests get null at once, without a log line.
            if (args.Name.Contains(".resources"))
            {
                return null;
            }
            _log.Info($"{args.Name}, Required by {args.RequestingAssembly?.FullName}");
            // Only an assembly already loaded under exactly the requested full name is returned;
            // nothing is loaded from disk.
            var asse = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
            if (asse != null)
            {
                return asse;
            }
            return null;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _log.Error(e.Exception);
            MessageBox.Show(e.Exception.ToString());
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _log.Error(e.Exception);
            // Marking it handled keeps the application running after the message box.
            e.Handled = true;
            MessageBox.Show(e.Exception.ToString());
        }
    }
}
