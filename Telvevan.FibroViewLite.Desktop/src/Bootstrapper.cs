using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using log4net;
using Telvevan.Core;
using Telvevan.Core.Acl;
using Telvevan.Core.Logging;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Desktop.BarCodeScanner;
using Telvevan.FibroViewLite.Desktop.Behaviors;
using Telvevan.FibroViewLite.Desktop.View;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Telvevan.FibroViewLite.Plugin;
using Telvevan.FSConnect.Localization;
using Telvevan.QRCode;

namespace Telvevan.FibroViewLite.Desktop
{
    /// <summary>
    /// Registers what the view models resolve: settings, workspace, the framework's services, the client services,
    /// every view model, and every view by its class name (the names child windows and the shell ask for).
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>The desktop's workspace: its machine settings (Config\config.json), templates and the viewer's images.</summary>
        public const string WorkspaceRoot = @"C:\telvevan\fibroscanconnect\client";

        public static IContainer Run()
        {
            var builder = new ContainerBuilder();
            var logger = new ESLogger(LogManager.GetLogger("FibroViewLite.Desktop"));
            builder.RegisterInstance(logger).As<ILogger>();
            var workspace = new ClientWorkspace(WorkspaceRoot);
            builder.RegisterInstance(workspace).As<IClientWorkspace>().As<IWorkspace>();
            var configuration = new HybridConfiguration(Path.Combine(workspace.ConfigRoot.FullName, "config.json"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json"));
            builder.RegisterInstance(configuration).As<IConfiguration>();

            // The display language is the culture of the UI thread and of the texts.
            var languages = new LanguageManager(configuration);
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = Resources.Culture =
                languages.GetCulture(languages.CurrentLanguage);
            builder.RegisterInstance(languages).As<ILanguageManager>();

            builder.RegisterType<AutofacServiceContainer>().As<IServiceContainer>();
            builder.RegisterType<ChildWindowService>().As<IChildWindowService>().SingleInstance();
            builder.RegisterType<ChildWindowCommand>();
            builder.RegisterType<MessageService>().As<IMessageService>().SingleInstance();
            builder.RegisterType<ReportTemplateManager>().As<IReportTemplateManager>();
            builder.RegisterType<BarCodeScannerService>().SingleInstance();
            builder.RegisterType<PluginManager>().As<IPluginManager>().SingleInstance();
            builder.RegisterType<WebClient>().As<IWebClient>().SingleInstance();
            builder.RegisterType<AclManager>().As<IAclManager>().SingleInstance();
            // The client of the service (Telvevan.FibroViewLite.Service): its proxies, user, service and notification managers; QR codes.
            builder.RegisterAssemblyTypes(typeof(IExamService).Assembly)
                .Where(t => t.Namespace == typeof(IExamService).Namespace)
                .AsImplementedInterfaces().AsSelf().SingleInstance();
            builder.RegisterGeneric(typeof(QRCodeService<>)).As(typeof(IQRCodeService<>));

            var assembly = typeof(Bootstrapper).Assembly;
            builder.RegisterAssemblyTypes(assembly).Where(t => t.Name.EndsWith("ViewModel")).AsSelf();
            builder.RegisterType<MainViewModel>().SingleInstance();
            // The shell window is an IView too, so it is registered here with the others.
            foreach (var view in assembly.GetTypes().Concat(typeof(ModulePlaceholderView).Assembly.GetTypes())
                .Where(t => typeof(IView).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                builder.RegisterType(view).AsSelf().Named<IView>(view.Name);
            }
            // Names the code opens these views under.
            builder.RegisterType<RegistrationView>().Named<IView>("MainDesktopModuleRegistrationView");
            builder.RegisterType<QuickCreateWorklistView>().Named<IView>("QuickCreatPatientView");

            var container = builder.Build();
            UIElementAcl.InitializeAcl(container.Resolve<IAclManager>(), container.Resolve<IUserManager>());
            container.Resolve<BarCodeScannerService>().Open();
            return container;
        }
    }
}
