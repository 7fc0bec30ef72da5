/*
 * Code-behind for the exam picker control, created with its ExamPickerViewModel, which is given
 * this view through Init after the XAML is built.
 */
using System.Windows;
using System.Windows.Controls;

using Telvevan.FibroViewLite.Desktop.View;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Telvevan.Core.Presentation;
using Telvevan.Core.Messaging;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// ExamPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class ExamPickerView : UserControl, IView
    {
        public ExamPickerView(ExamPickerViewModel vm)
        {
            InitializeComponent();
            // A null vm throws here, so callers must pass a view model.
            vm.Init(this);
        }
    }
}
