using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Unpacks one frame from the probe: 525-byte lines (a 12-byte head, 512 samples and one
    /// spare byte), the status line first, then lineCount image lines and, in colour and PW
    /// modes, suffixLineCount colour or Doppler lines. The compound angle code sits at byte 56.
    /// </summary>
    public class USPackager
    {
        protected const int LINE_SIZE = 525;
        protected const int LINE_HEAD = 12;
        protected const int SAMPLES = 512;

        protected int lineCount;
        protected int suffixLineCount;
        protected int m_nStreamCap;
        protected int m_nPackSize;
        protected int nPackageRev;
        protected bool flipOver = false;
        protected bool lineMean = false;
        public DateTime capTime = DateTime.Now;

        private byte[] rawData;
        private byte[] suffixData;
        private byte compoundAngleIndex;

        public USPackager()
        {
        }

        public USPackager(int lines, int suffixLines) : this(lines, suffixLines, 0)
        {
        }

        public USPackager(int lines, int suffixLines, int packageRev)
        {
            lineCount = lines;
            suffixLineCount = suffixLines;
            nPackageRev = packageRev;
            m_nPackSize = (lineCount + suffixLineCount) * SAMPLES;
            m_nStreamCap = m_nPackSize * 5;
        }

        public void EnableFlipOver(bool enable)
        {
            flipOver = enable;
        }

        public void EnableLineMean(bool enable)
        {
            lineMean = enable;
        }

        public DateTime CaptureTime()
        {
            return capTime;
        }

        /// <summary>
        /// Returns 0 when the frame does not fit the probe, 2 for a frame of image lines only and
        /// 3 for a frame that also carries the suffix lines.
        /// </summary>
        public virtual int Package(byte[] data)
        {
            int lines = data.Length / LINE_SIZE;
            bool withSuffix = suffixLineCount > 0 && lines == lineCount + suffixLineCount + 1;
            if (!withSuffix && lines != lineCount + 1)
            {
                return 0;
            }
            capTime = DateTime.Now;
            compoundAngleIndex = data[56];
            rawData = CopyLines(data, 1, lineCount);
            if (withSuffix)
            {
                suffixData = CopyLines(data, 1 + lineCount, suffixLineCount);
                return 3;
            }
            return 2;
        }

        private static byte[] CopyLines(byte[] data, int first, int count)
        {
            byte[] lines = new byte[count * SAMPLES];
            for (int i = 0; i < count; i++)
            {
                Array.Copy(data, (first + i) * LINE_SIZE + LINE_HEAD, lines, i * SAMPLES, SAMPLES);
            }
            return lines;
        }

        public virtual byte[] RawData()
        {
            if (rawData == null)
            {
                return null;
            }
            byte[] data = (byte[])rawData.Clone();
            if (flipOver)
            {
                data = FlipOverData(data, lineCount, SAMPLES);
            }
            if (lineMean)
            {
                data = LineMean(data, lineCount, SAMPLES);
            }
            return data;
        }

        /// <summary>
        /// The last suffix received, or null before one came or when the probe has none.
        /// </summary>
        public virtual byte[] SuffixData()
        {
            if (suffixLineCount <= 0 || suffixData == null)
            {
                return null;
            }
            return flipOver ? FlipOverData(suffixData, suffixLineCount, SAMPLES) : (byte[])suffixData.Clone();
        }

        /// <summary>
        /// The Doppler suffix in the probe's order: 4096 bytes of audio, then the spectrum lines.
        /// </summary>
        public virtual byte[] SuffixDataForPW()
        {
            return suffixData == null ? null : (byte[])suffixData.Clone();
        }

        public virtual byte CompoundAngleIndex()
        {
            return compoundAngleIndex;
        }

        /// <summary>
        /// Reverses the order of the lines, for heads mounted the other way round.
        /// </summary>
        protected byte[] FlipOverData(byte[] data, int lines, int samples)
        {
            byte[] flipped = new byte[data.Length];
            for (int i = 0; i < lines; i++)
            {
                Array.Copy(data, i * samples, flipped, (lines - 1 - i) * samples, samples);
            }
            return flipped;
        }

        /// <summary>
        /// Averages each line with the next one; the last line is kept.
        /// </summary>
        protected byte[] LineMean(byte[] data, int lines, int samples)
        {
            byte[] mean = (byte[])data.Clone();
            for (int l = 0; l < lines - 1; l++)
            {
                for (int s = 0; s < samples; s++)
                {
                    mean[l * samples + s] = (byte)((data[l * samples + s] + data[(l + 1) * samples + s]) / 2);
                }
            }
            return mean;
        }
    }
}
