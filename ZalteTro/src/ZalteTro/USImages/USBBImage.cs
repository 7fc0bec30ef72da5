/*
 * Pairs a left and a right raw image inside an enhanced image, with flags for which side was just
 * replaced, and answers type queries about the two sides. PW means USPWExImage or USPWImage; BM
 * means USBMEnhanceImage or USBMImage. The Contains checks look at the sides only when both are
 * set, while each Left or Right check needs only its own side.
 */
using ZalteTro.ZalteTro;

namespace ZalteTro.USImages
{
    public class USBBImage : USEnhanceImage
    {
        /// <summary>
        /// Set by USBBImageFactory from its IsLeft flag, and exactly one of the two is true for
        /// each image it creates.
        /// </summary>
        public bool LeftIsNew = false;
        public bool RightIsNew = false;

        public USRawImage LImage = null;
        public USRawImage RImage = null;

        /// <summary>
        /// Returns false whenever either side is null. Example: a PW LImage with a null RImage
        /// gives false, while LeftIsPW gives true.
        /// </summary>
        public bool ContainsPW()
        {
            if (LImage != null && RImage != null)
            {
                if (LImage is USPWExImage || LImage is USPWImage)
                {
                    return true;
                }
                if (RImage is USPWExImage || RImage is USPWImage)
                {
                    return true;
                }
            }
            return false;
        }

        public bool LeftIsPW()
        {
            if (LImage != null)
            {
                if (LImage is USPWExImage || LImage is USPWImage)
                {
                    return true;
                }
            }
            return false;
        }

        public bool RightIsPW()
        {
            if (RImage != null)
            {
                if (RImage is USPWExImage || RImage is USPWImage)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same rule as ContainsPW: one null side makes this false.
        /// </summary>
        public bool ContainsBM()
        {
            if (LImage != null && RImage != null)
            {
                if (LImage is USBMEnhanceImage || LImage is USBMImage)
                {
                    return true;
                }
                if (RImage is USBMEnhanceImage || RImage is USBMImage)
                {
                    return true;
                }
            }
            return false;
        }

        public bool LeftIsBM()
        {
            if (LImage != null)
            {
                if (LImage is USBMEnhanceImage || LImage is USBMImage)
                {
                    return true;
                }
            }
            return false;
        }

        public bool RightIsBM()
        {
            if (RImage != null)
            {
                if (RImage is USBMEnhanceImage || RImage is USBMImage)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
