using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ZalteTro_CS.LanguageFiles
{
    public class BitmapToImagesource
    {
        /// <summary>
        /// Returns null instead of throwing when conversion fails, including for a null bmp.
        /// </summary>
        public static BitmapSource ChangeBitmapToBitmapSource(Bitmap bmp)
        {  //将Bitmap图片格式转化成WPF可以使用的图片格式           
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
                return null;
            }
        }
    }
}
