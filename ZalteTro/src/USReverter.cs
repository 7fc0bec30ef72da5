/*
 * Reverses the line order of image data when the matching flag is set. B-scan frames reverse all
 * of their lines. Colour frames reverse a number of lines sized from the given bounds. When a flag
 * is off or the sizes do not fit, the input array itself is returned, not a copy.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USReverter
    {
        public int bscanSamplePerLine = 512;
        public int colorSamplePerLine = 256;
        public bool enableBScanRevert = false;
        public bool enableColorRevert = false;

        //only for in2412, color image displayed 2x with original
        public bool colorDoubled = false;

        public byte[] revertBScan(byte[] rawData)
        {
            if (!enableBScanRevert)
            {
                return rawData;
            }
            if (rawData == null)
            {
                return null;
            }
            // With zero or one whole line there is nothing to reverse.
            if (rawData.Length <= bscanSamplePerLine)
            {
                return rawData;
            }
            int bscanLines = rawData.Length / bscanSamplePerLine;
            byte[] bscanRawData = new byte[rawData.Length];
            for (int i = 0; i < bscanLines; i++)
            {
                Array.Copy(rawData, i * bscanSamplePerLine, bscanRawData, (bscanLines - 1 - i) * bscanSamplePerLine, bscanSamplePerLine);
            }
            return bscanRawData;
        }

        public byte[] revertColor(byte[] rawData, int lineStart, int lineEnd)
        {
            if (!enableColorRevert)
            {
                return rawData;
            }
            int colorLines = rawData.Length / colorSamplePerLine;
            if (colorDoubled)
            {
                // The bounds are halved with integer division, so 20..59 becomes 10..29, which
                // gives 20 lines.
                lineStart /= 2;
                lineEnd /= 2;
            }
            int newColorLines = lineEnd - lineStart + 1;
            if (newColorLines <= 0 || colorLines < newColorLines)
            {
                return rawData;
            }
            byte[] colorRawData = new byte[newColorLines * colorSamplePerLine];
            for (int i = 0; i < newColorLines; i++)
            {
                // Only the line count comes from the bounds: the first newColorLines lines of the
                // input are reversed whatever lineStart is, and the output is just that long.
                Array.Copy(rawData, (newColorLines - 1 - i) * colorSamplePerLine, colorRawData, i * colorSamplePerLine, colorSamplePerLine);
            }
            return colorRawData;
        }
    }

}
