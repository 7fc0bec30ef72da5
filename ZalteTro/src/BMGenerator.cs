/*
 * Keeps a rolling history of single lines cut from raw images and hands it out as a USRawBM.
 * FlushRawImage appends one timestamped line per image and drops the oldest beyond 100. SnapShot
 * replays the history, oldest first, into a new USRawBM, and Reset empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteTro.ZalteTro
{
    public class BMGenerator
    {

        protected static BMGenerator instance = new BMGenerator();

        //保存实时的BM line数据
        protected List<USRawBMSample> bmList = new List<USRawBMSample>();

        public static BMGenerator GetInstance()
        {
            return instance;
        }

        public void Reset()
        {
            bmList.Clear();
        }

        public void FlushRawImage(USRawImage rawImage, int sampleLine)
        {
            // Clamps the requested line into 0..lineCount-1 so the copy below stays inside the
            // image.
            if (sampleLine < 0)
            {
                sampleLine = 0;
            }
            else if (sampleLine >= rawImage.probeCap.imagingParameter.lineCount - 1)
            {
                sampleLine = rawImage.probeCap.imagingParameter.lineCount - 1;
            }

            int sampleCount = rawImage.probeCap.imagingParameter.sampleCount;
            byte[] rawData = new byte[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                rawData[i] = rawImage.rawData[sampleLine * sampleCount + i];
            }

            DateTime timeCap = rawImage.timeCap;

            USRawBMSample bmSample = new USRawBMSample(rawData, sampleLine, timeCap);
            this.bmList.Add(bmSample);
            if (this.bmList.Count() > 100)
            {
                this.bmList.RemoveAt(0);
            }
        }

        public USRawBM SnapShot()
        {
            USRawBM rawBM = new USRawBM();
 
            for (int i = 0; i < this.bmList.Count(); i++)
            {
                USRawBMSample sample = this.bmList[i];
                rawBM.FlushBMSample(sample);
            }

            return rawBM;
        }
    }
}
