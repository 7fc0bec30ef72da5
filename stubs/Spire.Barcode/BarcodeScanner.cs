// Stand-in for the commercial Spire.Barcode (not served): BarcodeScanner.Scan reads the QR codes of a bitmap with the
// served ZXing.Net, trying harder than a plain read.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ZXing;
using ZXing.Common;

namespace Spire.Barcode
{
    public enum BarCodeType
    {
        QRCode
    }

    public static class BarcodeScanner
    {
        /// <summary>The text of every code of the type found in the image; empty when none is found.</summary>
        public static string[] Scan(Bitmap image, BarCodeType type)
        {
            var reader = new BarcodeReader
            {
                AutoRotate = true,
                Options = new DecodingOptions { TryHarder = true, PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE } }
            };
            var results = reader.DecodeMultiple(image);
            return results == null ? new string[0] : results.Select(r => r.Text).ToArray();
        }
    }
}
