/*
 * Shows a web page for the view model: the view is handed to the view model on construction, and
 * the browser navigates to the view model's Url once it has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for WebView.xaml
    /// </summary>
    public partial class WebView : UserControl, IView
    {
        private WebViewModel _viewmodel;

        public WebView(WebViewModel viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            _viewmodel.Init(this);
        }

        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Url is read at load time, not when the view is constructed.
            webBrowser.Navigate(_viewmodel.Url);
        }
    }
}
