// Stand-in for Telerik UI for WPF: the simple input controls (plain WPF controls under the Telerik names) and
// the visual-tree helper ChildrenOfType.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class RadComboBox : ComboBox { }

    public class RadDatePicker : DatePicker { }

    public class RadUniformGrid : UniformGrid { }

    /// <summary>A text box that shows <see cref="WatermarkContent"/> in grey while it is empty.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty = DependencyProperty.Register(nameof(WatermarkContent),
            typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata(null, (d, e) => ((RadWatermarkTextBox)d).UpdateWatermark()));

        private Brush _watermarkBrush;

        public RadWatermarkTextBox()
        {
            TextChanged += (s, e) => UpdateWatermark();
        }

        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }

        private void UpdateWatermark()
        {
            bool show = string.IsNullOrEmpty(Text) && WatermarkContent != null;
            if (show)
            {
                var text = new TextBlock { Text = WatermarkContent.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(3, 1, 0, 0) };
                _watermarkBrush = new VisualBrush(text) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
                // The watermark is shown by swapping in a brush as the Background while the box is
                // empty, so any Background set on the control is hidden during that time;
                // Telerik's control shows its watermark in a part of its template instead.
                SetCurrentValue(BackgroundProperty, _watermarkBrush);
            }
            else if (_watermarkBrush != null && ReferenceEquals(Background, _watermarkBrush))
            {
                _watermarkBrush = null;
                InvalidateProperty(BackgroundProperty);
            }
        }
    }

    /// <summary>A text box for a nullable number: typed text sets <see cref="Value"/> (kept within
    /// Minimum..Maximum).</summary>
    public class RadNumericUpDown : TextBox
    {
        /// <summary>
        /// Value changes only through typing here, and is coerced into Minimum..Maximum: this stub
        /// has no up and down buttons and no arrow-key or mouse-wheel stepping, which Telerik's
        /// control has.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?),
            typeof(RadNumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadNumericUpDown)d).ShowValue(), (d, v) => ((RadNumericUpDown)d).Coerce((double?)v)));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double),
            typeof(RadNumericUpDown), new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double),
            typeof(RadNumericUpDown), new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        private bool _typing;

        public RadNumericUpDown()
        {
            TextChanged += (s, e) => ReadText();
        }

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        private object Coerce(double? value) => value == null ? null : (object)Math.Min(Maximum, Math.Max(Minimum, value.Value));

        private void ReadText()
        {
            if (_typing) return;
            _typing = true;
            if (string.IsNullOrWhiteSpace(Text)) Value = null;
            else if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var v)) Value = v;
            _typing = false;
        }

        private void ShowValue()
        {
            if (_typing) return;
            _typing = true;
            var v = Value;
            Text = v == null ? string.Empty : v.Value.ToString();
            _typing = false;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            ShowValue();
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every element of type T below <paramref name="element"/> in the visual tree, nearest first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var parent = queue.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T t) yield return t;
                    queue.Enqueue(child);
                }
            }
        }
    }
}
