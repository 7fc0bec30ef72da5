/*
 * Implements IMessageService with Telerik controls: exceptions open a modal error box showing
 * their full ToString text, while plain messages appear as desktop alerts at the bottom right of
 * the screen. An alert can carry an action, with or without a state object, that runs when it is
 * clicked.
 */
using Telvevan.Core.Presentation;
using System;

using System.Windows;
using Telerik.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class MessageService : IMessageService
    {
        private RadDesktopAlertManager _manager;

        public MessageService()
        {
            // Alerts are placed at the bottom right corner, offset by the given point.
            _manager = new RadDesktopAlertManager(AlertScreenPosition.BottomRight, new Point(-10, -40), 5);
        }

        public void ShowExceptionMessage(Exception exception)
        {
            CustomMessageBox.Show(exception.ToString(), "Error",
            System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowMessage(string message, int duration = 2000, int height = 80)
        {
            // The cast selects the Action<object> overload; an untyped null would be ambiguous
            // between the two action overloads.
            ShowMessage(message, (System.Action<object>)null, duration, height, null);
        }

        public void ShowMessage(string message, System.Action action = null, int duration = 2000, int height = 80)
        {
            var s = new RadDesktopAlert()
            {
                Content = message,
                ShowDuration = duration,
                Height = height
            };
            if (action != null)
            {
                // Without an action, the alert has no command and clicking it does nothing.
                s.Command = new RelayCommand(action);
            }

            _manager.ShowAlert(s);
        }

        public void ShowMessage(string message, System.Action<object> action = null, int duration = 2000, int height = 80, object state = null)
        {
            var s = new RadDesktopAlert()
            {
                Content = message,
                ShowDuration = duration,
                Height = height,
                CommandParameter = state
            };
            if (action != null)
            {
                // The state object is passed to the action as the alert's CommandParameter when it
                // is clicked.
                s.Command = new RelayCommand<object>(action);
            }

            _manager.ShowAlert(s);
        }
    }
}
