using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Telvevan.Core.Presentation
{
    /// <summary>A view; its DataContext is its view model.</summary>
    public interface IView
    {
        object DataContext { get; set; }
    }

    /// <summary>What holds a view: the main window or a child window.</summary>
    public interface IViewContainer
    {
        /// <summary>What the view was opened with, and what it gives back when it closes.</summary>
        object Payload { get; set; }
        string Title { get; set; }
        IDispatcher Dispatcher { get; }
        void Close(bool? result = null);
        /// <summary>Shows a notification and returns its ID.</summary>
        int ShowNotification(NotificationType type, string title, string content);
        void RemoveNotification(int id);
    }

    /// <summary>A view model that is told when its view becomes the active one.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
    }

    public interface IDispatcher
    {
        /// <summary>Runs the method with the arguments on the UI thread; the task ends when it has run.</summary>
        Task BeginInvoke(DispatcherPriority priority, Delegate method, params object[] args);
    }

    /// <summary>An <see cref="IDispatcher"/> over a WPF dispatcher; without one, methods run at once on the caller's thread.</summary>
    public class DispatcherWrapper : IDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public Task BeginInvoke(DispatcherPriority priority, Delegate method, params object[] args)
        {
            if (_dispatcher != null) return _dispatcher.BeginInvoke(priority, method, args).Task;
            method.DynamicInvoke(args);
            return Task.FromResult(0);
        }
    }

    /// <summary>A view showing a web page.</summary>
    public class BrowserView : UserControl, IView
    {
        private readonly WebBrowser _browser = new WebBrowser();

        public BrowserView()
        {
            Content = _browser;
        }

        public void Refresh(string url) => _browser.Navigate(url);
    }

    public static class TouchSupport
    {
        /// <summary>Lets a finger scroll the element's scrollable parts, without the press-and-hold right click.</summary>
        public static void SupportTouch(FrameworkElement element)
        {
            Stylus.SetIsPressAndHoldEnabled(element, false);
            element.Loaded += (s, e) => Pan(element);
            if (element.IsLoaded) Pan(element);
        }

        private static void Pan(DependencyObject element)
        {
            if (element is ScrollViewer viewer) viewer.PanningMode = PanningMode.Both;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) Pan(VisualTreeHelper.GetChild(element, i));
        }
    }
}
