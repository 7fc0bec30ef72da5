using System.Windows;
using Autofac;

namespace Telvevan.FibroViewLite.Desktop
{
    /// <summary>
    /// The desktop's start: the bootstrapper builds the container, and the shell window it resolves is shown; the
    /// shell's view model opens the login window once its child window layer is attached.
    /// </summary>
    public partial class App : Application
    {
        private IContainer _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _container = Bootstrapper.Run();
            MainWindow = _container.Resolve<MainWindow>();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _container?.Dispose();
            base.OnExit(e);
        }
    }
}
