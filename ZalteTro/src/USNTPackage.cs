/*
 * Unpacks one NT data block into image lines and suffix lines. Package accepts a block made of one
 * leading line plus lineCount lines, with or without suffixLineCount further lines. It copies
 * SAMPLES bytes from each line, skipping that line's first LINE_HEAD bytes. RawData and SuffixData
 * return copies, which can be flipped, and for raw data each line can also be averaged with the
 * next.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /**
     * US package: packing US data from internal driver
     */

    internal class USNTPackage : USPackager
    {
        private byte compoundAngleIndex;
        private byte[] rawData;
        private byte[] suffixData;


        public USNTPackage(int line, int suf_line)
        {
            lineCount = line;
            suffixLineCount = suf_line;
            m_nStreamCap = (lineCount + suffixLineCount) * SAMPLES * 5;
            rawData = new byte[m_nStreamCap];
            m_nPackSize = (lineCount + suffixLineCount) * SAMPLES;
            suffixData = new byte[m_nPackSize];
        }

        public USNTPackage(int line, int suf_line,int packageRev)
        {
            lineCount = line;
            suffixLineCount = suf_line;
            m_nStreamCap = (lineCount + suffixLineCount) * SAMPLES * 5;
            rawData = new byte[m_nStreamCap];
            m_nPackSize = (lineCount + suffixLineCount) * SAMPLES;
            suffixData = new byte[m_nPackSize];
            nPackageRev = packageRev;
        }

        /// <summary>
        /// Returns 0 for a block with any other line count and 2 on success. A trailing partial
        /// line is ignored because of the integer division. Example: with lineCount 128 and 32
        /// suffix lines, blocks of 161 or 129 lines are accepted.
        /// </summary>
        override public int Package(byte[] data)
        {
            int lines = data.Length / LINE_SIZE;

            if ((lines != lineCount + suffixLineCount + 1) && (lines != lineCount + 1))
            {
                return 0;
            }

            this.capTime = DateTime.Now;

            int adaReduce = 32;
            // The compound angle index is byte 56 of the leading line, which Package does not
            // otherwise copy.
            compoundAngleIndex = data[12 + adaReduce + 12];
            for (int i = 1; i <= lineCount; i++)
            {
                System.Array.Copy(data, i * LINE_SIZE + LINE_HEAD, rawData, (i - 1) * SAMPLES, SAMPLES);
            }

            // Suffix lines are copied only when the block carries them; for a block without them,
            // suffixData keeps the lines from the last block that had them.
            if ((suffixLineCount > 0) && (lines == lineCount + suffixLineCount + 1))
            {
                for (int i = 1 + lineCount; i <= lineCount + suffixLineCount; i++)
                {
                    System.Array.Copy(data, i * LINE_SIZE + LINE_HEAD, suffixData, (i - lineCount - 1) * SAMPLES, SAMPLES);
                }
            }
            
            return 2;
        }

        override public byte[] RawData()
        {
            byte[] data = new byte[lineCount * SAMPLES];
            System.Array.Copy(rawData, 0, data, 0, lineCount * SAMPLES);
            if (flipOver)
            {
                data = FlipOverData(data, lineCount, SAMPLES); // 有的探头组装有问题，有点不正
            }
            if (lineMean)
            {
                data = LineMean(data, lineCount, SAMPLES); // 是否做两条扫描线平滑
            }
            return data;
        }

        /// <summary>
        /// Returns null when the package has no suffix lines. Unlike RawData, no line averaging is
        /// applied.
        /// </summary>
        override public byte[] SuffixData()
        {
            if (suffixLineCount <= 0)
            {
                return null;
            }
            byte[] data = new byte[suffixLineCount * SAMPLES];
            System.Array.Copy(suffixData, 0, data, 0, suffixLineCount * SAMPLES);
            if (flipOver)
            {
                data = FlipOverData(data, suffixLineCount, SAMPLES); // 有的探头组装有问题，有点不正
            }

            return data;
        }

        /// <summary>
        /// Replaces each line except the last with the integer average of that line and the next;
        /// for example, 100 and 51 give 75. The last line stays as copied.
        /// </summary>
        private byte[] LineMean(byte[] data, int lineCnt, int sampleCount)
        {
            byte[] rawCopy = new byte[lineCnt * SAMPLES];
            System.Array.Copy(data, 0, rawCopy, 0, lineCnt * sampleCount);
            for (int l = 0; l < lineCnt - 1; l++)
            {
                for (int s = 0; s < sampleCount; s++)
                {
                    int idx = 0;
                    idx = (data[l * sampleCount + s] & 0xff) + (data[l * sampleCount + sampleCount + s] & 0xff);
                    rawCopy[l * SAMPLES + s] = (byte)(((idx / 2) & 0xff));
                }
            }
            return rawCopy;
        }


        override public byte CompoundAngleIndex()
        {
            return compoundAngleIndex;
        }
    }
}
