using System;
using System.Collections.Generic;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// M-mode frame: the B frame it was cut from and the history of the M line.
    /// </summary>
    public class USBMImage : USRawImage
    {
        public USRawBM rawBM;

        public override bool IsBMImage()
        {
            return true;
        }

        /// <summary>
        /// Adds line of the enhanced frame to the M-mode history and returns a frame holding both.
        /// </summary>
        public static USBMImage MakeBMImage(USEnhanceImage image, int line)
        {
            BMGenerator generator = BMGenerator.GetInstance();
            generator.FlushRawImage(image, line);
            return new USBMEnhanceImage
            {
                probeCap = image.probeCap,
                rawData = image.rawData,
                timeCap = image.timeCap,
                zoom = image.zoom,
                gain = image.gain,
                harmonic = image.harmonic,
                dynamicRange = image.dynamicRange,
                focusPos = image.focusPos,
                enhanceLevel = image.enhanceLevel,
                rawBM = generator.SnapShot()
            };
        }
    }

    /// <summary>
    /// M-line samples, oldest first, shown in a window of 100 columns whose last column is the
    /// newest sample.
    /// </summary>
    public class USRawBM
    {
        public const int COLUMNS = 100;

        public List<USRawBMSample> bmSamples = new List<USRawBMSample>();

        public void FlushBMSample(USRawBMSample sample)
        {
            bmSamples.Add(sample);
            if (bmSamples.Count > COLUMNS)
            {
                bmSamples.RemoveAt(0);
            }
        }

        public int GetbmRawLines()
        {
            return bmSamples.Count;
        }

        /// <summary>
        /// Capture time of the sample in column 1..100; columns left of the first sample give the
        /// oldest one.
        /// </summary>
        public DateTime GetTime(int column)
        {
            if (bmSamples.Count == 0)
            {
                return DateTime.MinValue;
            }
            int index = column - 1 - (COLUMNS - bmSamples.Count);
            return bmSamples[Math.Max(0, Math.Min(bmSamples.Count - 1, index))].GetCapTime();
        }
    }
}
