/*
 * Turns a bound value that names an existing file into a frozen BitmapImage built from an
 * in-memory copy of the file's bytes. Any other value, null included, passes through unchanged,
 * and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.IO;

namespace Telvevan.FibroViewLite.Desktop.Converter
{
    public class ImageUriToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value?.ToString()?.Trim();
            if (File.Exists(path))
            {
                // Reading all the bytes first lets the file close right after loading instead of
                // staying open behind the image.
                var ms = new MemoryStream(File.ReadAllBytes(path)) {Position = 0};
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = ms;
                bmp.CacheOption = BitmapCacheOption.Default;
                bmp.EndInit();
                bmp.Freeze();
                return bmp;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
