/*
 * Lets the user pick a patient from a Telerik grid and keeps the grid's built-in search box in
 * step with the view model's SearchText. The view is handed to the view model on construction, the
 * search box is wired up once the control has loaded, and the hyperlink asks the view model to
 * create a patient.
 */
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Controls.Primitives;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for BindPatientView.xaml
    /// </summary>
    public partial class BindPatientView : UserControl, IView
    {
        private BindPatientViewModel _viewmodel;
        public BindPatientView(BindPatientViewModel viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            _viewmodel.Init(this);

            this.Loaded += BindPatientView_Loaded;
        }

        private void BindPatientView_Loaded(object sender, RoutedEventArgs e)
        {
            // The search panel lives in the grid's visual tree, which only exists by Loaded, so it
            // is looked up here and not in the constructor.
            var searchPanel = gvPatients.ChildrenOfType<GridViewSearchPanel>().FirstOrDefault();
            if (searchPanel != null)
            {
                // The panel's text box is found by its template part name.
                var tbSearch = searchPanel.ChildrenOfType<TextBox>().FirstOrDefault(tb => tb.Name == "PART_SearchAsYouTypeTextBox");
                tbSearch.Text = _viewmodel.SearchText;
                // The handler is attached only after Text is seeded, so that first assignment is
                // not written back into the view model.
                tbSearch.TextChanged += GridViewSearchTextBox_TextChanged;
            }
        }

        private void GridViewSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_viewmodel != null && sender is TextBox tb)
            {
                _viewmodel.SearchText = tb.Text;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            _viewmodel.CreatePatient();
        }
    }
}
