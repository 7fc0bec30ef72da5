// Stand-in for Telerik UI for WPF: desktop alerts (small pop-up notices in a corner of the screen).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telerik.Windows.Controls
{
    public enum AlertScreenPosition { TopLeft, TopRight, BottomLeft, BottomRight }

    /// <summary>A notice shown by <see cref="RadDesktopAlertManager"/>; clicking it runs Command with
    /// CommandParameter and closes it.</summary>
    public class RadDesktopAlert : ContentControl
    {
        /// <summary>Milliseconds before the alert closes by itself.</summary>
        public int ShowDuration { get; set; } = 5000;
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
    }

    /// <summary>Shows alerts in their own top-most windows at a screen corner, stacked with a gap.</summary>
    public class RadDesktopAlertManager
    {
        private const double AlertWidth = 320;
        private readonly AlertScreenPosition _position;
        private readonly Point _offset;
        private readonly double _spacing;
        private readonly List<Window> _open = new List<Window>();

        public RadDesktopAlertManager(AlertScreenPosition position, Point offset, double spacing)
        {
            _position = position;
            _offset = offset;
            _spacing = spacing;
        }

        public void ShowAlert(RadDesktopAlert alert)
        {
            // Each alert gets a plain borderless window that appears and closes at once, with a
            // height of 80 when the alert sets none, whereas Telerik's manager plays show and hide
            // animations for its alerts.
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Width = AlertWidth,
                Height = double.IsNaN(alert.Height) ? 80 : alert.Height,
                Content = alert,
            };
            alert.Padding = new Thickness(10);
            alert.MouseLeftButtonUp += (s, e) =>
            {
                if (alert.Command?.CanExecute(alert.CommandParameter) == true) alert.Command.Execute(alert.CommandParameter);
                window.Close();
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(1, alert.ShowDuration)) };
            timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
            window.Closed += (s, e) => { timer.Stop(); _open.Remove(window); Arrange(); };
            _open.Add(window);
            Arrange();
            window.Show();
            timer.Start();
        }

        private void Arrange()
        {
            var area = SystemParameters.WorkArea;
            bool right = _position == AlertScreenPosition.TopRight || _position == AlertScreenPosition.BottomRight;
            bool bottom = _position == AlertScreenPosition.BottomLeft || _position == AlertScreenPosition.BottomRight;
            double stacked = 0;
            foreach (var w in _open)
            {
                w.Left = right ? area.Right - w.Width + _offset.X : area.Left + _offset.X;
                w.Top = bottom ? area.Bottom - w.Height + _offset.Y - stacked : area.Top + _offset.Y + stacked;
                stacked += w.Height + _spacing;
            }
        }
    }
}
