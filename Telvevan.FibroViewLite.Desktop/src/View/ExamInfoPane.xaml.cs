/*
 * Shows the details of one exam: setting the Exam dependency property makes that exam the
 * DataContext of the inner grid.
 */
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View {
    /// <summary>
    /// Interaction logic for ExamInfoPane.xaml
    /// </summary>
    public partial class ExamInfoPane : UserControl {
        public ExamViewModel Exam {
            get { return (ExamViewModel)GetValue(ExamProperty); }
            set { SetValue(ExamProperty, value); }
        }

        public static readonly DependencyProperty ExamProperty =
              DependencyProperty.Register("Exam", typeof(ExamViewModel), typeof(ExamInfoPane), new PropertyMetadata(null, new PropertyChangedCallback(ExamChanged)));

        private static void ExamChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var v = d as ExamInfoPane;
            if(v != null) {
                // A null Exam leaves the grid's previous DataContext in place, so clearing the
                // property does not blank the pane.
                if(v.Exam != null)
                    v.grid.DataContext = v.Exam;
            }
        }

        public ExamInfoPane() {
            InitializeComponent();
        }
    }
}
