using System.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for PatientDetailView.xaml
    /// </summary>
    public partial class PatientDetailView : UserControl
    {
        /// <summary>
        /// This view has only a reports grid and no code behind beyond initialisation.
        /// </summary>
        public PatientDetailView()
        {
            InitializeComponent();
        }
    }
}
