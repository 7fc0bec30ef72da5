using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop
{
    /// <summary>
    /// The shell: the regions' views in tabs, the status bar, notifications and the child window layer. Exam files
    /// (.fibx, .fibx2) dropped on it are uploaded.
    /// </summary>
    public partial class MainWindow : Window, IView
    {
        private readonly MainViewModel _vm;

        public MainWindow(MainViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            vm.Init(this);
        }

        private async void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                await _vm.UploadFile(files);
            }
        }

        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                _vm.SelectedLanguageChangedCommand.Execute(null);
            }
        }
    }
}
