/*
 * Converts a GDI+ Bitmap into a WPF BitmapSource by going through a native HBITMAP handle, which
 * is deleted once the WPF image is built.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace ZalteTro_CS.LanguageFiles
{
    public class BitmapToImagesource
    {
        /// <summary>
        /// Imported so the HBITMAP from GetHbitmap can be released, since each call allocates a new
        /// GDI handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Returns null instead of throwing when conversion fails, including for a null bmp.
        /// </summary>
        public static BitmapSource ChangeBitmapToBitmapSource(Bitmap bmp)
        {  //将Bitmap图片格式转化成WPF可以使用的图片格式           
            try
            {
                IntPtr hBitmap = bmp.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    // Sits in finally so the handle is deleted even when creating the BitmapSource
                    // throws.
                    DeleteObject(hBitmap);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
