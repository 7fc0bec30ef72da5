/*
 * Keeps a left and a right image slot in static fields. For each incoming raw image it fills the
 * slot chosen by IsLeft and returns a new USBBImage that carries both slots plus settings copied
 * from the incoming image. The slots persist until Reset, so alternating IsLeft builds up a pair.
 * Example: image A with IsLeft true gives LImage A; then image B with IsLeft false gives LImage A
 * and RImage B. The single instance is reached through GetInstance.
 */
using ZalteTro.ZalteTro;

namespace ZalteTro.USImages
{
    public class USBBImageFactory
    {
        private static USRawImage LeftImage = null;
        private static USRawImage RightImage = null;

        public byte[] rawPwBData = null;

        private static USBBImageFactory instance = new USBBImageFactory();

        public static USBBImageFactory GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Set by the caller before each CreateUSBCDImage call; the factory itself never changes
        /// it.
        /// </summary>
        public bool IsLeft = true;
        private USBBImageFactory() { }

        /// <summary>
        /// Clears only the two slots, while IsLeft and rawPwBData keep their values.
        /// </summary>
        public void Reset()
        {
            LeftImage = null;
            RightImage = null;
        }

        public USBBImage CreateUSBCDImage(USRawImage newImage)
        {
            USBBImage bbImage = new USBBImage();

            // The flags are set before any type test, so they are set even for an image that
            // neither branch accepts.
            if (IsLeft)
            {
                bbImage.LeftIsNew = true;
                bbImage.RightIsNew = false;
            }
            else
            {
                bbImage.LeftIsNew = false;
                bbImage.RightIsNew = true;
            }
            if (newImage is USEnhanceImage)
            {
                bbImage.biopsyEnhanceAngle = ((USEnhanceImage)newImage).biopsyEnhanceAngle;
                bbImage.dynamicRange = ((USEnhanceImage)newImage).dynamicRange;
                bbImage.enhanceLevel = ((USEnhanceImage)newImage).enhanceLevel;
                bbImage.focusPos = ((USEnhanceImage)newImage).focusPos;
                bbImage.gain = ((USEnhanceImage)newImage).gain;
                bbImage.harmonic = ((USEnhanceImage)newImage).harmonic;
                bbImage.probeCap = ((USEnhanceImage)newImage).probeCap;
                bbImage.rawData = ((USEnhanceImage)newImage).rawData;
                bbImage.timeCap = ((USEnhanceImage)newImage).timeCap;
                bbImage.zoom = ((USEnhanceImage)newImage).zoom;

                // Whatever branch runs, the slot ends up holding newImage itself; the casts change
                // only the static type being assigned.
                if (IsLeft)
                {
                    if (newImage as USColorExImage != null)
                    {
                        LeftImage = (USColorExImage)newImage;
                    }
                    if (newImage as USPWExImage != null)
                    {
                        LeftImage = (USPWExImage)newImage;
                    }
                    else
                    {
                        LeftImage = (USEnhanceImage)newImage;
                    }
                    bbImage.LImage = LeftImage;
                    bbImage.RImage = RightImage;
                }
                else
                {
                    if (newImage as USColorExImage != null)
                    {
                        RightImage = (USColorExImage)newImage;
                    }
                    if (newImage as USPWExImage != null)
                    {
                        RightImage = (USPWExImage)newImage;
                    }
                    else
                    {
                        RightImage = (USEnhanceImage)newImage;
                    }
                    bbImage.LImage = LeftImage;
                    bbImage.RImage = RightImage;
                }
            }
            // Copies only four settings. The slot again ends up holding newImage, because the
            // USBMEnhanceImage test inside always succeeds here.
            if (newImage is USBMEnhanceImage)
            {
                bbImage.probeCap = ((USBMEnhanceImage)newImage).probeCap;
                bbImage.rawData = ((USBMEnhanceImage)newImage).rawData;
                bbImage.timeCap = ((USBMEnhanceImage)newImage).timeCap;
                bbImage.zoom = ((USBMEnhanceImage)newImage).zoom;

                if (IsLeft)
                {
                    if (newImage as USColorExImage != null)
                    {
                        LeftImage = (USColorExImage)newImage;
                    }
                    if (newImage as USPWExImage != null)
                    {
                        LeftImage = (USPWExImage)newImage;
                    }
                    if (newImage as USBMEnhanceImage != null)
                    {
                        LeftImage = (USBMEnhanceImage)newImage;
                    }
                    else
                    {
                        LeftImage = (USEnhanceImage)newImage;
                    }
                    bbImage.LImage = LeftImage;
                    bbImage.RImage = RightImage;
                }
                else
                {
                    if (newImage as USColorExImage != null)
                    {
                        RightImage = (USColorExImage)newImage;
                    }
                    if (newImage as USPWExImage != null)
                    {
                        RightImage = (USPWExImage)newImage;
                    }
                    if (newImage as USBMEnhanceImage != null)
                    {
                        RightImage = (USBMEnhanceImage)newImage;
                    }
                    else if (newImage as USBMImage != null)
                    {
                        RightImage = (USBMImage)newImage;
                    }
                    else
                    {
                        RightImage = (USEnhanceImage)newImage;
                    }
                    bbImage.LImage = LeftImage;
                    bbImage.RImage = RightImage;
                }
            }
            // An image that is neither USEnhanceImage nor USBMEnhanceImage leaves both slots
            // unchanged, and its result has null LImage and RImage.
            return bbImage;
        }

    }
}
