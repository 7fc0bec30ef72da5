using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Telvevan.Core.Presentation
{
    /// <summary>Kinds of notification; Info is Information and Danger is Error.</summary>
    public enum NotificationType
    {
        Information,
        Info = Information,
        Warning,
        Error,
        Danger = Error,
    }

    /// <summary>A notification shown by a view container; CloseCommand removes it there.</summary>
    public class Notification
    {
        private static int _lastId;

        public Notification(IViewContainer owner, NotificationType type, string title, string content)
        {
            ID = Interlocked.Increment(ref _lastId);
            Type = type;
            Title = title;
            Content = content;
            CloseCommand = new RelayCommand(() => owner.RemoveNotification(ID), true);
        }

        public int ID { get; }
        public NotificationType Type { get; }
        public string Title { get; }
        public string Content { get; }
        public ICommand CloseCommand { get; }
    }

    public enum MessageDialogResult { OK, Cancel }

    /// <summary>Short notices and error reports to the user (the desktop shows notices as desktop alerts).</summary>
    public interface IMessageService
    {
        void ShowMessage(string message, int duration = 2000, int height = 80);
        /// <summary>A notice that runs the action when clicked.</summary>
        void ShowMessage(string message, Action action = null, int duration = 2000, int height = 80);
        /// <summary>A notice that runs the action with state when clicked.</summary>
        void ShowMessage(string message, Action<object> action = null, int duration = 2000, int height = 80, object state = null);
        void ShowExceptionMessage(Exception exception);
    }

    /// <summary>A message box over the program's main window, opened on the UI thread whatever thread asks.</summary>
    public static class CustomMessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
        {
            var application = Application.Current;
            if (application == null) return MessageBox.Show(text, caption, button, icon);
            return application.Dispatcher.Invoke(() => application.MainWindow != null && application.MainWindow.IsLoaded
                ? MessageBox.Show(application.MainWindow, text, caption, button, icon)
                : MessageBox.Show(text, caption, button, icon));
        }
    }
}
