/*
 * Keeps a scrolling window of 128-byte lines, sized to half the PRF, and appends incoming suffix
 * lines at its end. Each Flush method walks the suffix one line at a time and drops any line in
 * which 120 or more of its 128 bytes are 0xFF. For every line it keeps, it shifts the window up by
 * one line and copies the new line into the last row. It then returns a copy of the whole window.
 * A single shared instance holds the window between calls.
 */
using ZalteTro;
using System;

namespace ZalteTro.ZalteTro
{
    /**
     * PW generator: driving pw of US data from NT
     */
    internal class PWGenerator
    {
        public const int DEFAULT_PRF = 4000;
        /// <summary>
        /// Starts at 512000 bytes, twice the 2000 lines of 128 bytes that currentLineCount uses.
        /// ResetBuffer(PRF) replaces it with an array of exact size when the PRF changes.
        /// </summary>
        protected byte[] theBuffer = new byte[DEFAULT_PRF / 2 * LINE_LENGTH * 2];
        protected int currentLineCount = DEFAULT_PRF / 2;
        protected int currentPRF = DEFAULT_PRF;
        public const int LINE_LENGTH = 128;

        private static PWGenerator instance = new PWGenerator();
        public static PWGenerator GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Zeros only the part in use, which is currentLineCount lines.
        /// </summary>
        public void ResetBuffer()
        {
            for (int i = 0; i < currentLineCount * LINE_LENGTH; i++)
            {
                this.theBuffer[i] = 0;
            }
        }
    
        /// <summary>
        /// A PRF of zero or below is ignored, and an unchanged PRF keeps the window contents. A new
        /// PRF gives a zeroed window of PRF/2 lines; for example, 3000 gives 1500 lines, or 192000
        /// bytes.
        /// </summary>
        public void ResetBuffer(int PRF)
        {
            if (PRF <= 0)
            {
                return;
            }
            if (PRF != currentPRF)
            {
                currentPRF = PRF;
                currentLineCount = PRF / 2;
                theBuffer = new byte[currentLineCount * LINE_LENGTH];
            }
        }

        /// <summary>
        /// Always reads 96 lines, so suffix must hold at least 12288 bytes.
        /// </summary>
        public byte[] FlushSuffix(byte[] suffix)
        {
            for (int j = 0; j < 96; j++)
            {
                // 把缺陷扫描线找掉，不显示
                bool keep = true;
                int xCount = 0;
                for (int i = 0; i < LINE_LENGTH; i++)
                {
                    if (suffix[i + j * LINE_LENGTH] == 0xff)
                    {
                        xCount++;
                    }
                }
                // Example: a line with 121 bytes of 0xFF is dropped, while a line with 119 is
                // kept.
                if (xCount >= 120)
                {
                    keep = false;
                }
                if (keep)
                {
                    for (int i = 0; i < (currentLineCount - 1) * LINE_LENGTH; i++)
                    {
                        theBuffer[i] = theBuffer[i + LINE_LENGTH];
                    }
                    for (int i = 0; i < LINE_LENGTH; i++)
                    {
                        theBuffer[i + (currentLineCount - 1) * LINE_LENGTH] = suffix[i + j * LINE_LENGTH];
                    }
                }
            }
            byte[] retBuffer = new byte[LINE_LENGTH * currentLineCount];
            Array.Copy(theBuffer, 0, retBuffer, 0, LINE_LENGTH * currentLineCount);
            return retBuffer;
        }

        /// <summary>
        /// Reads four lines for each whole 512 bytes of suffix, so 2048 bytes give 16 lines. A
        /// trailing part shorter than 512 bytes is ignored.
        /// </summary>
        public byte[] FlushSuffixWithDefectData(byte[] suffix)
        {
            bool isDefectFirstFound = false;
            // Bytes in all rows except the last. Array.Copy handles the overlapping source and
            // destination as if through a temporary copy, so one call shifts the window up by one
            // line.
            int lgt = (currentLineCount - 1) * LINE_LENGTH;
            int yy = suffix.Length / 512;
            for (int j = 0; j < yy * 4; j++)
            {
                int locator = j * LINE_LENGTH;
                // 把缺陷扫描线找掉，不显示
                bool keep = true;
                int xCount = 0;
                for (int i = 0; i < LINE_LENGTH; i++)
                {
                    if (suffix[i + locator] == 0xff)
                    {
                        xCount++;
                    }
                }
                if (xCount >= 120)
                {
                    keep = false;
                }
                if (keep)
                {
                    // 性能优化
                    Array.Copy(theBuffer, LINE_LENGTH, theBuffer, 0, lgt);
                    Array.Copy(suffix, locator, theBuffer, lgt, LINE_LENGTH);
                    // The first kept line of each call is written five times in all, so it fills
                    // the last five rows.
                    if (!isDefectFirstFound)
                    {
                        isDefectFirstFound = true;
                        for (int p = 0; p < 4; p++)
                        {
                            Array.Copy(theBuffer, LINE_LENGTH, theBuffer, 0, lgt);
                            Array.Copy(suffix, locator, theBuffer, lgt, LINE_LENGTH);
                        }
                    }
                }
            }
            byte[] retBuffer = new byte[LINE_LENGTH * currentLineCount];
            Array.Copy(theBuffer, 0, retBuffer, 0, LINE_LENGTH * currentLineCount);
            return retBuffer;
        }

        /// <summary>
        /// Gives the same result as FlushSuffixWithDefectData, but shifts with loops over single
        /// elements instead of Array.Copy.
        /// </summary>
        public byte[] FlushSuffixWithDefectData_Obsolete(byte[] suffix)
        {
            bool isDefectFirstFound = false;
            int yy = suffix.Length / 512;
            for (int j = 0; j < yy * 4; j++)
            {
                // 把缺陷扫描线找掉，不显示
                bool keep = true;
                int xCount = 0;
                for (int i = 0; i < LINE_LENGTH; i++)
                {
                    if (suffix[i + j * LINE_LENGTH] == 0xff)
                    {
                        xCount++;
                    }
                }
                if (xCount >= 120)
                {
                    keep = false;
                }
                if (keep)
                {
                    for (int i = 0; i < (currentLineCount - 1) * LINE_LENGTH; i++)
                    {
                        theBuffer[i] = theBuffer[i + LINE_LENGTH];
                    }
                    for (int i = 0; i < LINE_LENGTH; i++)
                    {
                        theBuffer[i + (currentLineCount - 1) * LINE_LENGTH] = suffix[i + j * LINE_LENGTH];
                    }
                    if (!isDefectFirstFound)
                    {
                        isDefectFirstFound = true;
                        for (int p = 0; p < 4; p++)
                        {
                            for (int i = 0; i < (currentLineCount - 1) * LINE_LENGTH; i++)
                            {
                                theBuffer[i] = theBuffer[i + LINE_LENGTH];
                            }
                            for (int i = 0; i < LINE_LENGTH; i++)
                            {
                                theBuffer[i + (currentLineCount - 1) * LINE_LENGTH] = suffix[i + j * LINE_LENGTH];
                            }
                        }
                    }
                }
            }
            byte[] retBuffer = new byte[LINE_LENGTH * currentLineCount];
            Array.Copy(theBuffer, 0, retBuffer, 0, LINE_LENGTH * currentLineCount);
            return retBuffer;
        }
    }
}
