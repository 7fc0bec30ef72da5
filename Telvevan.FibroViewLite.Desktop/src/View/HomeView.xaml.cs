using System.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// This view has no view model and no logic of its own.
        /// </summary>
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
