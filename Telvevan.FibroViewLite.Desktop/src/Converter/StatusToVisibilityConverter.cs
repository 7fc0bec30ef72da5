/*
 * Lets several elements bind to the same activation status, each naming its own state in the
 * converter parameter; the element whose name matches is Visible and the rest are Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Telvevan.FibroViewLite.Desktop.Converter
{
    public class StatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an ActivationViewStatus, or a parameter that is not a string,
            // throws on these casts.
            var status = (ActivationViewStatus)value;
            var checkStatus = (string)parameter;
            // Names are compared exactly: NotActivated matches "Activating" and FailToActivated
            // matches "Failed". A null or other parameter collapses the element, and a number
            // outside the three members is Visible for every parameter.
            switch (status)
            {
                case ActivationViewStatus.Activated:
                    if (string.Equals(checkStatus, "Activated"))
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                case ActivationViewStatus.NotActivated:
                    if (string.Equals(checkStatus, "Activating"))
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                case ActivationViewStatus.FailToActivated:
                    if (string.Equals(checkStatus, "Failed"))
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                default:
                    return Visibility.Visible;
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
