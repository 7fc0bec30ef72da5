/*
 * Compounds a frame made of two line sectors stored back to back. Each sector goes through its own
 * USCompounder, and the two resulting images are joined in order. initWithLineSectorOne has to run
 * before FlushFrameEx, because otherwise no sub-compounders exist.
 */
using System;

namespace ZalteTro.ZalteTro
{
    class USTCompounder : USCompounder
    {
        int lineSectorOne;
        int lineSectorTwo;
        USCompounder compounderOne;
        USCompounder compounderTwo;
        int sampleInLine;
        public void initWithLineSectorOne(int lineOne, int lineTwo, int sample, float pitch, float angle, float[] sampleScales)
        {
            sampleInLine = sample;
            lineSectorOne = lineOne;
            lineSectorTwo = lineTwo;
            compounderOne = new USCompounder();
            // Both sub-compounders share the sample count, pitch, angle and scales, and differ
            // only in their line count.
            compounderOne.initWithLine(lineSectorOne, sample, pitch, angle, sampleScales);
            compounderTwo = new USCompounder();
            compounderTwo.initWithLine(lineSectorTwo, sample, pitch, angle, sampleScales);
        }


        public override byte[] FlushFrameEx(byte[] rawData, int angle, int zoom)
        {
            byte[] dataTwo = new byte[lineSectorTwo * sampleInLine];

            byte[] rawOne = new byte[lineSectorOne * sampleInLine];
            byte[] rawTwo = new byte[lineSectorTwo * sampleInLine];

            // rawData must hold at least (lineOne + lineTwo) * sample bytes; sector two starts
            // right after sector one.
            Array.Copy(rawData, 0, rawOne, 0, rawOne.Length);
            Array.Copy(rawData, rawOne.Length, rawTwo, 0, dataTwo.Length);

            byte[] imgOne = compounderOne.FlushFrameEx(rawOne, angle, zoom);
            byte[] imgTwo = compounderTwo.FlushFrameEx(rawTwo, angle, zoom);
            // If either half fails, the whole frame is dropped.
            if (imgOne == null || imgTwo == null)
            {
                return null;
            }
            byte[] img = new byte[imgOne.Length + imgTwo.Length];
            Array.Copy(imgOne, 0, img, 0, imgOne.Length);
            Array.Copy(imgTwo, 0, img, imgOne.Length, imgTwo.Length);
            for (int i = 0; i < 512; i++)
            {
                // Clears two 512-byte runs at fixed offsets that do not depend on the sector
                // sizes, so the joined image must be at least 24576 + 512 = 25088 bytes long.
                img[24064 + i] = 0; img[24576 + i] = 0;
            }
            return img;
        }
    }

}
