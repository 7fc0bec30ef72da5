/*
 * Two attached properties that bridge controls and view models, each synchronised both ways. A
 * change callback pushes the bound value into the control, and a control event handler pushes the
 * user's changes back to the bound source. Each callback detaches its handler while it writes, so
 * the control's own event does not echo the value straight back to the source.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Bindings WPF lacks, for the views: a PasswordBox's password, and the selected items of a multi-selection list
    /// kept in a view model's collection (each item's SelectedValuePath value when the list has one).
    /// </summary>
    public static class ViewHelpers
    {
        /// <summary>
        /// Password binds two-way by default, so a binding needs no Mode. It may only be attached
        /// to a PasswordBox, because the callback casts to one.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string),
            typeof(ViewHelpers), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));
        /// <summary>
        /// SelectedItems is the view model's list itself. The selection handler adds values to it
        /// and removes values from it in place.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached("SelectedItems", typeof(IList),
            typeof(ViewHelpers), new PropertyMetadata(null, OnSelectedItemsChanged));

        public static string GetPassword(DependencyObject d) => (string)d.GetValue(PasswordProperty);
        public static void SetPassword(DependencyObject d, string value) => d.SetValue(PasswordProperty, value);
        public static IList GetSelectedItems(DependencyObject d) => (IList)d.GetValue(SelectedItemsProperty);
        public static void SetSelectedItems(DependencyObject d, IList value) => d.SetValue(SelectedItemsProperty, value);

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordBox)d;
            box.PasswordChanged -= PasswordChanged;
            // The password is written only when it differs, which avoids resetting a value the
            // user has just typed. A null value becomes empty.
            if (box.Password != (string)e.NewValue) box.Password = (string)e.NewValue ?? string.Empty;
            box.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e) => SetPassword((PasswordBox)sender, ((PasswordBox)sender).Password);

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (ListBox)d;
            list.SelectionChanged -= SelectionChanged;
            // The selection is rebuilt from scratch: every list item whose value is in the new
            // list gets selected. Example: with SelectedValuePath "ID" and values {2, 5}, the
            // items whose ID is 2 and 5 are selected.
            list.UnselectAll();
            foreach (var item in list.Items.Cast<object>().Where(i => e.NewValue is IList values && values.Contains(ValueOf(list, i))).ToList())
                list.SelectedItems.Add(item);
            list.SelectionChanged += SelectionChanged;
        }

        private static void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = (ListBox)sender;
            var values = GetSelectedItems(list);
            if (values == null) return;
            // Removals are applied first, then additions. Values already present are skipped, so
            // the list never holds one twice.
            foreach (var item in e.RemovedItems) values.Remove(ValueOf(list, item));
            foreach (var item in e.AddedItems) if (!values.Contains(ValueOf(list, item))) values.Add(ValueOf(list, item));
        }

        /// <summary>
        /// With no SelectedValuePath, the item itself is the value. Otherwise the public property
        /// of that name is read by reflection, giving null when the item or the property is
        /// missing.
        /// </summary>
        private static object ValueOf(Selector list, object item) =>
            string.IsNullOrEmpty(list.SelectedValuePath) ? item : item?.GetType().GetProperty(list.SelectedValuePath)?.GetValue(item);
    }
}
