/*
 * Combines the latest PW and color images into a USBCDImage. Static fields remember the most
 * recent image of each kind, so each result carries the new image plus the other kind last seen.
 * The instance field rawPwBData holds the raw data of the latest color image.
 */
using ZalteTro.ZalteTro;

namespace ZalteTro.USImages
{
    public class USBCDImageFactory
    {
        public static USColorExImage ColorExImage = null;
        private static USPWExImage PWExImage = null;
        public byte[] rawPwBData = null;

        private static USBCDImageFactory instance = new USBCDImageFactory();

        public static USBCDImageFactory GetInstance()
        {
            return instance;
        }

        private USBCDImageFactory()
        {

        }

        /// <summary>
        /// Leaves rawPwBData set, so the next PW image still receives the raw data of the color
        /// image seen before the reset.
        /// </summary>
        public void Reset()
        {
            ColorExImage = null;
            PWExImage = null;
        }

        public USBCDImage CreateUSBCDImage(USRawImage newImage)
        {
            USBCDImage bcdImage = new USBCDImage();
            if (newImage is USPWExImage)
            {
                bcdImage.biopsyEnhanceAngle = ((USPWExImage)newImage).biopsyEnhanceAngle;
                bcdImage.dynamicRange = ((USPWExImage)newImage).dynamicRange;
                bcdImage.enhanceLevel = ((USPWExImage)newImage).enhanceLevel;
                bcdImage.focusPos = ((USPWExImage)newImage).focusPos;
                bcdImage.gain = ((USPWExImage)newImage).gain;
                bcdImage.harmonic = ((USPWExImage)newImage).harmonic;
                bcdImage.probeCap = ((USPWExImage)newImage).probeCap;
                bcdImage.rawData = ((USPWExImage)newImage).rawData;
                bcdImage.timeCap = ((USPWExImage)newImage).timeCap;
                bcdImage.zoom = ((USPWExImage)newImage).zoom;
                bcdImage.ColorExImage = ColorExImage;
                // This overwrites rawData on the caller's PW image after its original rawData was
                // copied into bcdImage, so bcdImage.rawData and bcdImage.PWExImage.rawData can
                // differ.
                if (rawPwBData != null)
                {
                    ((USPWExImage)newImage).rawData = rawPwBData;
                }
                bcdImage.PWExImage = (USPWExImage)newImage;
                PWExImage = (USPWExImage)newImage;
            }
            else if (newImage is USColorExImage)
            {
                bcdImage.biopsyEnhanceAngle = ((USColorExImage)newImage).biopsyEnhanceAngle;
                bcdImage.dynamicRange = ((USColorExImage)newImage).dynamicRange;
                bcdImage.enhanceLevel = ((USColorExImage)newImage).enhanceLevel;
                bcdImage.focusPos = ((USColorExImage)newImage).focusPos;
                bcdImage.gain = ((USColorExImage)newImage).gain;
                bcdImage.harmonic = ((USColorExImage)newImage).harmonic;
                bcdImage.probeCap = ((USColorExImage)newImage).probeCap;
                bcdImage.rawData = ((USColorExImage)newImage).rawData;
                bcdImage.timeCap = ((USColorExImage)newImage).timeCap;
                bcdImage.zoom = ((USColorExImage)newImage).zoom;
                bcdImage.ColorExImage = (USColorExImage)newImage;
                // A new color image also rewrites rawData on the stored PW image, which earlier
                // USBCDImages still reference.
                rawPwBData = ((USColorExImage)newImage).rawData;
                if (PWExImage != null)
                {
                    PWExImage.rawData = rawPwBData;
                }
                bcdImage.PWExImage = PWExImage;
                ColorExImage = (USColorExImage)newImage;
            }
            else
            {
                // Any other image type yields null and leaves the stored images unchanged.
                bcdImage = null;
            }
            return bcdImage;
        }

    }
}
