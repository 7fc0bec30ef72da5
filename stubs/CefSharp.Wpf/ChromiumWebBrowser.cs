// Stand-in for CefSharp's WPF browser (CefSharp.Wpf, native Chromium): a plain browser control
// over WPF's own WebBrowser, with only the members the scanning UI uses. A registered object is
// the page's window.external, and scripts run through the page's eval.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp
{
    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; } = true;
    }

    public interface IFrame
    {
        Task<object> EvaluateScriptAsync(string script, string scriptUrl);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IBrowser, IFrame
    {
        private readonly WebBrowser webBrowser = new WebBrowser();
        private string address;

        public ChromiumWebBrowser()
        {
            Content = webBrowser;
        }

        /// <summary>
        /// A page address or a file path; setting it loads the page.
        /// </summary>
        public string Address
        {
            get => address;
            set
            {
                address = value;
                webBrowser.Navigate(new Uri(value));
            }
        }

        public IFrame MainFrame => this;

        public IBrowser GetBrowser()
        {
            return this;
        }

        /// <summary>
        /// The page reaches the object as window.external, whatever the name.
        /// </summary>
        public void RegisterJsObject(string name, object objectToBind, BindingOptions options = null)
        {
            webBrowser.ObjectForScripting = objectToBind;
        }

        public Task<object> EvaluateScriptAsync(string script, string scriptUrl)
        {
            return Dispatcher.InvokeAsync(() => webBrowser.InvokeScript("eval", script)).Task;
        }
    }
}
