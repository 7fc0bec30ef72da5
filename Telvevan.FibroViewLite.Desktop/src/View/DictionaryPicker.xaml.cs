/*
 * A text field with a dictionary pick list. Value binds two-way by default, while ItemsSource and
 * Label are plain dependency properties. The only code path is the combo box's SelectionChanged
 * handler, which turns each pick of a DictionaryItem into an ItemsPicked event carrying the new
 * and the previous display value.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// A text typed or picked from a dictionary's items (ItemsSource of DictionaryItem): Value is the text, and each
    /// pick raises ItemsPicked with the new and the previously picked display value.
    /// </summary>
    public partial class DictionaryPicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string),
            typeof(DictionaryPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(IEnumerable), typeof(DictionaryPicker));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string),
            typeof(DictionaryPicker));

        /// <summary>
        /// Display value of the previous pick. It stays null until the first pick, so the first
        /// event carries a null OldItemsValue.
        /// </summary>
        private string _lastPicked;

        public DictionaryPicker()
        {
            InitializeComponent();
        }

        public class DictionaryItemsPickedEventArgs : EventArgs
        {
            public string NewItemsValue { get; set; }
            public string OldItemsValue { get; set; }
        }

        public event EventHandler<DictionaryItemsPickedEventArgs> ItemsPicked;

        public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        private void Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, or an item that is not a DictionaryItem, raises nothing and
            // leaves _lastPicked unchanged.
            if (!(cbItems.SelectedItem is DictionaryItem item)) return;
            // The old value is read before _lastPicked moves on. Example: picking "A" then "B"
            // raises (new A, old null) and then (new B, old A).
            var args = new DictionaryItemsPickedEventArgs { NewItemsValue = item.DisplayValue, OldItemsValue = _lastPicked };
            _lastPicked = item.DisplayValue;
            // Handlers run after _lastPicked has been updated, so a handler that changes the
            // selection again starts from this pick.
            ItemsPicked?.Invoke(this, args);
        }
    }
}
