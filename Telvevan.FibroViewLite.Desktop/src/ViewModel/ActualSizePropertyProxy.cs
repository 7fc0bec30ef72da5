/*
 * Attached properties that mirror an element's ActualWidth and ActualHeight into bindable values.
 * Setting IsEnabled on a FrameworkElement copies its current size once. When the value is true, it
 * also subscribes to SizeChanged so that later resizes keep both properties current, while false
 * or null unsubscribes. All state is held in attached values on each element, and one static
 * handler serves every element.
 */
using System.Windows;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class ActualSizePropertyProxy : DependencyObject
    {
        /// <summary>
        /// The null default makes the first assignment of either true or false count as a change,
        /// so OnIsEnabledChanged runs.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool?), typeof(ActualSizePropertyProxy),
                new PropertyMetadata(null, OnIsEnabledChanged));

        public static readonly DependencyProperty ActualWidthProperty =
            DependencyProperty.RegisterAttached("ActualWidth", typeof(double), typeof(ActualSizePropertyProxy), null);

        public static readonly DependencyProperty ActualHeightProperty =
            DependencyProperty.RegisterAttached("ActualHeight", typeof(double), typeof(ActualSizePropertyProxy), null);

        public static bool? GetIsEnabled(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static double GetActualWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(ActualWidthProperty);
        }

        public static void SetActualWidth(DependencyObject obj, double value)
        {
            obj.SetValue(ActualWidthProperty, value);
        }

        public static double GetActualHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(ActualHeightProperty);
        }

        public static void SetActualHeight(DependencyObject obj, double value)
        {
            obj.SetValue(ActualHeightProperty, value);
        }

        /// <summary>
        /// Targets that are not FrameworkElements are ignored; for the rest, the size is copied on
        /// every IsEnabled change, so even disabling leaves the last known size in place.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                SetActualWidth(element, element.ActualWidth);
                SetActualHeight(element, element.ActualHeight);
                // Only true subscribes; false or null falls through to the removal, which has no
                // effect if the handler was never added.
                if (e.NewValue != null && (bool)e.NewValue)
                {
                    element.SizeChanged += HandleSizeChanged;
                    return;
                }
                element.SizeChanged -= HandleSizeChanged;
            }
        }

        private static void HandleSizeChanged(object sender, SizeChangedEventArgs args)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                // Takes the size from the event arguments; for example, a resize to 300 by 200
                // sets ActualWidth to 300 and ActualHeight to 200.
                SetActualWidth(element, args.NewSize.Width);
                SetActualHeight(element, args.NewSize.Height);
            }
        }
    }
}
