using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// One frame from the probe: lineCount lines of sampleCount samples, with the probe and the
    /// settings it was taken with. The Is* methods tell the frame kinds apart.
    /// </summary>
    public class USRawImage
    {
        public USProbe probeCap;
        public byte[] rawData;
        public DateTime timeCap;
        public int zoom;
        public int gain;

        public virtual bool IsEnhanceImage()
        {
            return false;
        }

        public virtual bool IsBCDImage()
        {
            return false;
        }

        public virtual bool IsColorImage()
        {
            return false;
        }

        public virtual bool IsColorExImage()
        {
            return false;
        }

        public virtual bool IsPowerImage()
        {
            return false;
        }

        public virtual bool IsPowerExImage()
        {
            return false;
        }

        public virtual bool IsPWImage()
        {
            return false;
        }

        public virtual bool IsPWExImage()
        {
            return false;
        }

        public virtual bool IsBMImage()
        {
            return false;
        }
    }
}
