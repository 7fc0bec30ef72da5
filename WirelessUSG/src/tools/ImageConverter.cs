using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalteTro_CS.tools
{
    /// <summary>
    /// Moves a rendered screen between WPF and GDI+ images, as PNG.
    /// </summary>
    public class ImageConverter
    {
        /// <summary>
        /// The PNG stays readable as the image's StreamSource.
        /// </summary>
        public static BitmapImage ConvertRenderTargetBitmapToBitmapImage(RenderTargetBitmap renderTargetBitmap)
        {
            // Left open, because the BitmapImage reads it as its StreamSource.
            MemoryStream stream = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            encoder.Save(stream);
            // Rewound so decoding starts at the PNG header, not at the end.
            stream.Position = 0;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public static System.Drawing.Bitmap ImageSourceToBitmap(ImageSource imageSource)
        {
            MemoryStream stream = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // The cast throws unless the source is a BitmapSource.
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)imageSource));
            encoder.Save(stream);
            stream.Position = 0;
            // A GDI+ Bitmap made from a stream needs that stream open for the bitmap's lifetime,
            // so it is not disposed here.
            return new System.Drawing.Bitmap(stream);
        }
    }
}
