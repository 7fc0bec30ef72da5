using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;

namespace Telvevan.FibroViewLite.WindowsService
{
    static class Program
    {
        /// <summary>
        /// Runs as a Windows service when the service manager starts it, else in the console until Ctrl+C.
        /// The URL to listen on is the first argument, or the setting "Url" of the program's .config.
        /// </summary>
        static void Main(string[] args)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && !Environment.UserInteractive)
            {
                ServiceBase.Run(new FibroViewLiteService());
                return;
            }

            var app = FibroViewLiteService.CreateApp();
            app.Start(Url(args));
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            app.Stop();
        }

        internal static string Url(string[] args) => args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Url"];
    }
}
