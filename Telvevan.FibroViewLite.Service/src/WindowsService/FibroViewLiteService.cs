using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using log4net;
using log4net.Config;
using Telvevan.Core.Logging;

namespace Telvevan.FibroViewLite.WindowsService
{
    /// <summary>
    /// The Windows service that runs the <see cref="WebApp"/>.
    /// </summary>
    public class FibroViewLiteService : ServiceBase
    {
        internal const string Name = "Telvevan.FibroViewLite.Service";

        private WebApp _app;

        public FibroViewLiteService()
        {
            ServiceName = Name;
        }

        /// <summary>
        /// The web app, logging through log4net as the program's .config sets it up.
        /// </summary>
        internal static WebApp CreateApp()
        {
            XmlConfigurator.Configure();
            return new WebApp { Logger = new ESLogger(LogManager.GetLogger("FsConnect.Service")) };
        }

        protected override void OnStart(string[] args)
        {
            // A service starts in the system folder; the program's files lie beside it.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            _app = CreateApp();
            _app.Start(Program.Url(args));
        }

        protected override void OnStop()
        {
            _app.Stop();
        }
    }

    /// <summary>
    /// Installs the service (installutil).
    /// </summary>
    [RunInstaller(true)]
    public class FibroViewLiteServiceInstaller : Installer
    {
        public FibroViewLiteServiceInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = FibroViewLiteService.Name, StartType = ServiceStartMode.Automatic });
            BeforeInstall += (s, e) => new WebApp().BeforeInstall();
        }
    }
}
