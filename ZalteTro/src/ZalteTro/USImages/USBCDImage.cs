/*
 * Reports itself as a BCD image through IsBCDImage and carries a PW and a color image beside its
 * own settings.
 */
using ZalteTro.ZalteTro;

namespace ZalteTro.USImages
{
    public class USBCDImage : USEnhanceImage
    {
        public USPWExImage PWExImage = null;
        public USColorExImage ColorExImage = null;
        public override bool IsBCDImage()
        {
            return true;
        }
    }
}
