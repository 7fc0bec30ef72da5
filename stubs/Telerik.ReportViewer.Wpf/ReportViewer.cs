// Stand-in for Telerik Reporting's WPF report viewer. Report rendering is not rebuilt: the viewer shows the
// report's template and parameter values as text.
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Reporting;
using Telerik.ReportViewer.Common;

namespace Telerik.ReportViewer.Common
{
    public enum ZoomMode { FullPage, PageWidth, Percentage }

    public class ExportEndEventArgs : System.EventArgs
    {
        public string DocumentName { get; set; }
    }
}

namespace Telerik.ReportViewer.Wpf
{
    public class ReportViewer : ContentControl
    {
        public static readonly DependencyProperty ReportSourceProperty = DependencyProperty.Register(nameof(ReportSource),
            typeof(ReportSource), typeof(ReportViewer), new PropertyMetadata(null, (d, e) => ((ReportViewer)d).ShowReport()));
        /// <summary>
        /// ZoomMode is stored but changes nothing in this stub's text display, unlike Telerik's
        /// viewer, which scales the rendered report pages by it.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register(nameof(ZoomMode),
            typeof(ZoomMode), typeof(ReportViewer));

        public ReportSource ReportSource { get => (ReportSource)GetValue(ReportSourceProperty); set => SetValue(ReportSourceProperty, value); }
        public ZoomMode ZoomMode { get => (ZoomMode)GetValue(ZoomModeProperty); set => SetValue(ZoomModeProperty, value); }

        private void ShowReport()
        {
            var source = ReportSource;
            Content = source == null ? null : new ScrollViewer
            {
                Content = new TextBlock
                {
                    Margin = new Thickness(10),
                    Text = Path.GetFileNameWithoutExtension((source as UriReportSource)?.Uri ?? string.Empty) + "\n"
                        + string.Join("\n", source.Parameters.Select(p => p.Name + ": " + p.Value)),
                },
            };
        }
    }
}
