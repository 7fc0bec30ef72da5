using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;

namespace Telvevan.Core.Presentation
{
    /// <summary>
    /// Stand-in for a module view of a sibling product that the desktop hosts in its tabs and that is not part of
    /// this program: it shows only the module's name.
    /// </summary>
    public abstract class ModulePlaceholderView : UserControl, IView
    {
        protected ModulePlaceholderView(string module)
        {
            Content = new TextBlock { Text = module, Margin = new Thickness(16), Foreground = System.Windows.Media.Brushes.Gray };
        }
    }
}

namespace Telvevan.FSConnect.DictionaryManagement
{
    public class DictionaryManagementView : ModulePlaceholderView
    {
        public DictionaryManagementView() : base("Dictionary management") { }
    }
}

namespace Telvevan.FSConnect.DataManagement.View
{
    public class DataManagementView : ModulePlaceholderView
    {
        public DataManagementView() : base("Data management") { }
    }

    public class DataStatisticsView : ModulePlaceholderView
    {
        public DataStatisticsView() : base("Data statistics") { }
    }
}

namespace Garvoza.FSConnect.LogManagementModule
{
    public class LogManagementView : ModulePlaceholderView
    {
        public LogManagementView() : base("Log management") { }
    }
}
