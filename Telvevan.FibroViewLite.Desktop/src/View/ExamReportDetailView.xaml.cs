/*
 * Shows a report's details, turning on touch support for the report list once the template is
 * applied and filling the comments box from dictionary picks.
 */
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telvevan.FibroViewLite.Desktop.View {
    public partial class ExamReportDetailView : UserControl, IView {
        public ExamReportDetailView(ExamReportDetailViewModel vm) {
            InitializeComponent();
            vm.Init(this);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            TouchSupport.SupportTouch(this.rvReportList);
        }

        private void CommentDictPicker_ItemsPicked(object sender, DictionaryPicker.DictionaryItemsPickedEventArgs args) {
            string newValue = args.NewItemsValue;
            string oldValue = args.OldItemsValue;
            // When the text still ends with the previously picked value, only that tail is
            // swapped, e.g. "Liver OK. Mild" with old "Mild" and new "Severe" becomes "Liver OK.
            // Severe".
            if (!string.IsNullOrEmpty(oldValue) && !string.IsNullOrEmpty(tbComments.Text) && tbComments.Text.EndsWith(oldValue, StringComparison.Ordinal)) {
                tbComments.Text = tbComments.Text.Substring(0, tbComments.Text.Length - oldValue.Length) + newValue;
                return;
            }
            // Otherwise the value goes on a new line; Trim drops the leading newline when the box
            // was empty.
            tbComments.Text = (tbComments.Text + Environment.NewLine + newValue).Trim();
        }
    }
}
