// Stand-in for the native image enhancer EI.dll, which is not available here: the driver falls
// back to it when EI.dll cannot be loaded. Mode 0 leaves the image as it is; otherwise each sample
// is blended with the mean of its 3x3 neighbourhood, by level/4 (level 0..4), which smooths
// speckle.
using System;

namespace EI
{
    public static class ImageEnhance
    {
        private static int enhanceLevel;
        private static int enhanceMode;

        public static void SetEnhanceLevel(int level)
        {
            enhanceLevel = Math.Max(0, Math.Min(4, level));
        }

        public static void SetEnhanceMode(int mode)
        {
            enhanceMode = mode;
        }

        /// <summary>
        /// Enhances the image (lineCount lines of sampleCount samples) in place.
        /// </summary>
        public static void EnhanceImage(byte[] image, int sampleCount, int lineCount)
        {
            if (enhanceMode == 0 || enhanceLevel == 0)
            {
                return;
            }
            byte[] source = (byte[])image.Clone();
            for (int l = 0; l < lineCount; l++)
            {
                for (int s = 0; s < sampleCount; s++)
                {
                    int sum = 0, count = 0;
                    for (int dl = Math.Max(0, l - 1); dl <= Math.Min(lineCount - 1, l + 1); dl++)
                    {
                        for (int ds = Math.Max(0, s - 1); ds <= Math.Min(sampleCount - 1, s + 1); ds++)
                        {
                            sum += source[dl * sampleCount + ds];
                            count++;
                        }
                    }
                    int i = l * sampleCount + s;
                    image[i] = (byte)((source[i] * (4 - enhanceLevel) + sum / count * enhanceLevel) / 4);
                }
            }
        }
    }
}
