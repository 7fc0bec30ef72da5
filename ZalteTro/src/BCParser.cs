/*
 * Turns one frame of 16 lines × 512 samples into cleaned and gap-filled arrays: one pipeline
 * handles signed color values and a parallel one handles unsigned power values. Each Parse method
 * copies the first 8192 input bytes and runs a two-pass 3×3 median filter over the even samples in
 * the frame's range. It then blends the result with the previous frame held in a field. Last, it
 * expands the frame to every line between the first and last sent line numbers and fills odd
 * samples from their neighbours. The blend state lives on the instance, so frames of one stream
 * must pass through one instance in order.
 */
using System;
using System.Collections.Generic;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Holds one previous frame per pipeline, so parsing unrelated streams through one instance
    /// blends their frames together.
    /// </summary>
    class BCParser
    {
        /// <summary>
        /// Last smoothed color frame from frameSmoothColor; null until the first call, which stores
        /// the input array itself rather than a copy.
        /// </summary>
        private sbyte[] prevColorData = null;
        /// <summary>
        /// Same role as prevColorData for the power pipeline, updated only by frameSmoothPower.
        /// </summary>
        private byte[] prevPowerData = null;

        /// <summary>
        /// Fills colorData and interpolatedColorData on rawClr and returns that same object.
        /// suffixData needs at least 8192 bytes (16 lines of 512), or the copy loop throws; extra
        /// bytes are ignored.
        /// </summary>
        public USRawColor ParseRawColor(USRawColor rawClr, byte[] suffixData)
        {
            sbyte[] pBuffer = new sbyte[8192];
            for (int nIndex = 0; nIndex < pBuffer.Length; nIndex++)
            {
                // In the default unchecked context the cast reads each byte as two's complement,
                // so 200 becomes -56; the later steps treat the sign as meaningful.
                pBuffer[nIndex] = (sbyte)suffixData[nIndex];
            }

            // Filters only even samples inside the frame's range; all other positions pass through
            // unchanged.
            sbyte[] filterBuffer = MedianFilteringColor(pBuffer, 16, rawClr.sampleStart, rawClr.sampleEnd);

            // Smoothing covers every even sample 0..510 whatever the range, and the returned array
            // also becomes prevColorData, so later changes made to colorData reach the next
            // frame's blend.
            rawClr.colorData = frameSmoothColor(filterBuffer, 16, 512, 0, 511);
            // lines gives the 16 sent line numbers; InterpolateColor reads colorData without
            // writing to it.
            rawClr.interpolatedColorData = InterpolateColor(rawClr.colorData, rawClr.lines, rawClr.sampleStart, rawClr.sampleEnd);
            return rawClr;
        }

        protected sbyte[] MedianFilteringColor(sbyte[] rawColor, int lineCount, int sampleStart, int sampleEnd)
        {
            /// 원천데이터 복사.
            sbyte[] oldline = new sbyte[rawColor.Length];
            sbyte[] filterline = new sbyte[rawColor.Length];
            rawColor.CopyTo(oldline, 0);
            int sampleCount = 512;
            // Two passes; each reads only oldline and writes filterline, so values changed earlier
            // in a pass never feed later medians of the same pass. Positions not visited keep
            // their value because filterline starts as a copy.
            for (int i = 0; i < 2; i++)
            {
                oldline.CopyTo(filterline, 0);
                for (int line = 0; line < 16; line++)
                {
                    for (int sample = sampleStart; sample <= sampleEnd; sample += 2)
                    {
                        // neg counts negative neighbours so the median can be taken within one
                        // sign group.
                        int cnt = 0;
                        int neg = 0;
                        // Room for 49 values, though at most nine are gathered; an edge sample
                        // gets six and a corner four.
                        sbyte[] filteringsrc = new sbyte[9 * 5 + 4];
                        for (int l = line - 1; l <= line + 1; l++)
                        {
                            if (l >= 0 && l < lineCount)
                            {
                                for (int s = sample - 2; s <= sample + 2; s += 2)
                                {
                                    if (s >= sampleStart && s <= sampleEnd)
                                    {
                                        int pos = l * sampleCount + s;
                                        filteringsrc[cnt] = oldline[pos];
                                        if (filteringsrc[cnt] < 0)
                                        {
                                            neg++;
                                        }
                                        cnt++;
                                    }
                                }
                            }
                        }

                        // Ascending bubble sort of the cnt gathered values, which places all
                        // negatives at indices 0..neg-1.
                        for (int i1 = 0; i1 < cnt - 1; i1++)
                        {
                            for (int j1 = 0; j1 < cnt - 1 - i1; j1++)
                            {
                                if (filteringsrc[j1] > filteringsrc[j1 + 1])
                                {
                                    sbyte temp = filteringsrc[j1];
                                    filteringsrc[j1] = filteringsrc[j1 + 1];
                                    filteringsrc[j1 + 1] = temp;
                                }
                            }
                        }
                        sbyte newValue;
                        // If negatives make up at least half (integer division), the middle
                        // negative is taken, otherwise the middle non-negative, so the result has
                        // the majority's sign with ties going negative. With cnt 9 and neg 4, 4 >=
                        // 4 picks index 2; with neg 3 it picks index 3 + 6/2 = 6.
                        if (neg >= cnt / 2)
                        {
                            newValue = filteringsrc[neg / 2];
                        }
                        else
                        {
                            newValue = filteringsrc[neg + (cnt - neg) / 2];
                        }

                        int linePos = line * sampleCount + sample;
                        filterline[linePos] = newValue;
                    }
                }
                // This pass's output is the next pass's input; after the second pass oldline holds
                // the result.
                filterline.CopyTo(oldline, 0);
            }

            return oldline;
        }
        /// <summary>
        /// Expands the smoothed frame to one row per line from lines[0] to lines[15], which must be
        /// ascending, and fills odd samples. The result is 16×512 when the span is at most 16,
        /// otherwise span×512.
        /// </summary>
        protected sbyte[] InterpolateColor(sbyte[] rawColor, int[] lines, int sampleStart, int sampleEnd)
        {
            // Rounds both bounds down to even for non-negative values, so odd filling reads i+1 no
            // further than sampleEnd; 3..9 becomes 2..8.
            sampleStart = (sampleStart / 2) * 2;
            sampleEnd = (sampleEnd / 2) * 2;
            var minLine = lines[0];
            var maxLine = lines[15];
            var lineCount = maxLine - minLine + 1;
            // A span of 16 or fewer means there are no gaps between the sent lines, so the frame
            // is returned as a copy with the same 16-line layout, with its odd samples filled.
            if (lineCount <= 16) {
                sbyte[] temp = new sbyte[rawColor.Length];
                rawColor.CopyTo(temp, 0);
                for (int l = 0; l < 16; l++)
                {
                    for (int i = sampleStart + 1; i <= sampleEnd; i += 2)
                    {
                        int p = l * 512 + i;
                        sbyte prev = temp[p - 1];
                        sbyte next = temp[p + 1];
                        // Same-sign neighbours are averaged; otherwise, including when one is
                        // zero, the larger magnitude is copied, ties going to next. Neighbours 6
                        // and 10 give 8; 10 and -4 give 10.
                        if ((prev > 0 && next > 0) || (prev < 0 && next < 0))
                            temp[p] = (sbyte)((prev + next) / 2);
                        else
                            if (Math.Abs(prev) > Math.Abs(next))
                            temp[p] = prev;
                        else
                            temp[p] = next;
                    }
                }
                return temp;
            }

            int sampleCount = 512;
            // One row buffer reused for every output row; positions a blended row doesn't write,
            // outside the range, keep the previous row's values.
            sbyte[] first = new sbyte[sampleCount];
            sbyte[] data = new sbyte[lineCount * sampleCount];
            // firstIndex and secondIndex bracket the current line between two sent rows. Reaching
            // lines[secondIndex] advances both; at lines[15], which equals maxLine, the loop ends,
            // so lines[16] is never read.
            int firstIndex = 0;
            int secondIndex = 1;
            for (int line = minLine; line <= maxLine; line++)
            {
                if (line == lines[firstIndex])
                {
                    for (int i = 0; i < sampleCount; i++)
                    {
                        first[i] = rawColor[firstIndex * sampleCount + i];
                    }
                }
                else
                    if (line == lines[secondIndex])
                {
                    for (int i = 0; i < sampleCount; i++)
                    {
                        first[i] = rawColor[secondIndex * sampleCount + i];
                    }
                    firstIndex++;
                    secondIndex++;
                }
                else
                {
                    int firstLine = lines[firstIndex];
                    int secondLine = lines[secondIndex];

                    float pFirst = ((float)(secondLine - line)) / (float)(secondLine - firstLine);
                    float pSecond = 1.0f - pFirst;
                    for (int i = sampleStart; i <= sampleEnd; i += 2)
                    {
                        float v1 = (float)(rawColor[i + firstIndex * sampleCount]) * pFirst;
                        float v2 = (float)(rawColor[i + secondIndex * sampleCount]) * pSecond;
                        // Weighted values of the same sign are summed; opposite signs are not
                        // mixed, and the larger weighted magnitude wins, so the result keeps one
                        // row's sign instead of cancelling toward zero.
                        if ((v1 > 0 && v2 > 0) || (v1 < 0 && v2 < 0))
                            first[i] = (sbyte)(v1 + v2);
                        else
                            if (Math.Abs(v1) > Math.Abs(v2))
                            first[i] = (sbyte)(v1);
                        else
                            first[i] = (sbyte)(v2);
                    }
                }
                // fill odd samples
                for (int i = sampleStart + 1; i <= sampleEnd; i += 2)
                {
                    sbyte prev = first[i - 1];
                    sbyte next = first[i + 1];

                    if ((prev > 0 && next > 0) || (prev < 0 && next < 0))
                        first[i] = (sbyte)((prev + next) / 2);
                    else
                        if (Math.Abs(prev) > Math.Abs(next))
                        first[i] = (sbyte)(prev);
                    else
                        first[i] = (sbyte)(next);
                }
                // Row offset is relative to minLine, so output row 0 is line lines[0].
                for (int i = 0; i < sampleCount; i++)
                {
                    data[(line - minLine) * sampleCount + i] = first[i];
                }
            }

            return data;
        }

        /// <summary>
        /// Same shape as ParseRawColor for unsigned power bytes: needs 8192 bytes of suffixData,
        /// fills and returns rawPwr.
        /// </summary>
        public USRawPower ParseRawPower(USRawPower rawPwr, byte[] suffixData)
        {
            byte[] pBuffer = new byte[8192];
            for (int nIndex = 0; nIndex < pBuffer.Length; nIndex++)
            {
                pBuffer[nIndex] = (byte)suffixData[nIndex];
            }

            byte[] filterBuffer = MedianFilteringPower(pBuffer, 16, rawPwr.sampleStart, rawPwr.sampleEnd);

            // As with color, the returned array is also kept in prevPowerData for the next frame.
            rawPwr.powerData = frameSmoothPower(filterBuffer, 16, 512, 0, 511);
            rawPwr.interpolatedPowerData = InterpolatePower(rawPwr.powerData, rawPwr.lines, rawPwr.sampleStart, rawPwr.sampleEnd);
            return rawPwr;
        }

        /// <summary>
        /// Same neighbourhood and two-pass scheme as MedianFilteringColor, but the plain median of
        /// the sorted values is taken with no sign grouping.
        /// </summary>
        protected byte[] MedianFilteringPower(byte[] rawPower, int lineCount, int sampleStart, int sampleEnd)
        {
            /// 원천데이터 복사.
            byte[] oldline = new byte[rawPower.Length];
            byte[] filterline = new byte[rawPower.Length];
            rawPower.CopyTo(oldline, 0);

            int sampleCount = 512;
            for (int i = 0; i < 2; i++)
            {
                oldline.CopyTo(filterline, 0);
                for (int nLine = 0; nLine < 16; nLine++)
                {
                    for (int nSample = sampleStart; nSample <= sampleEnd; nSample += 2)
                    {
                        int cnt = 0;
                        byte[] filteringsrc = new byte[9 * 5 + 4];
                        for (int l = nLine - 1; l <= nLine + 1; l++)
                        {
                            if (l >= 0 && l < lineCount)
                            {
                                for (int s = nSample - 2; s <= nSample + 2; s += 2)
                                {
                                    if (s >= sampleStart && s <= sampleEnd)
                                    {
                                        int pos = l * sampleCount + s;
                                        filteringsrc[cnt] = oldline[pos];
                                        cnt++;
                                    }
                                }
                            }
                        }
                        
                        for (int i1 = 0; i1 < cnt - 1; i1++)
                        {
                            for (int j1 = 0; j1 < cnt - 1 - i1; j1++)
                            {
                                if (filteringsrc[j1] > filteringsrc[j1 + 1])
                                {
                                    byte temp = filteringsrc[j1];
                                    filteringsrc[j1] = filteringsrc[j1 + 1];
                                    filteringsrc[j1 + 1] = temp;
                                }
                            }
                        }
                        
                        // Index cnt/2 is the true median for nine values and the upper middle for
                        // even counts: a corner with four values takes index 2, an edge with six
                        // takes index 3.
                        byte newValue = filteringsrc[cnt / 2];
                        int nLinePos = nLine * sampleCount + nSample;
                        filterline[nLinePos] = newValue;
                    }
                }
                filterline.CopyTo(oldline, 0);
            }
            return oldline;
        }
        /// <summary>
        /// Same row expansion and indexing as InterpolateColor, with plain averaging since power
        /// values carry no sign.
        /// </summary>
        protected byte[] InterpolatePower(byte[] rawPower, int[] lines, int sampleStart, int sampleEnd)
        {
            sampleStart = (sampleStart / 2) * 2;
            sampleEnd = (sampleEnd / 2) * 2;
            var minLine = lines[0];
            var maxLine = lines[15];
            var lineCount = maxLine - minLine + 1;
            if (lineCount <= 16)
            {
                byte[] temp = new byte[rawPower.Length];
                rawPower.CopyTo(temp, 0);
                for (int l = 0; l < 16; l++)
                {
                    for (int i = sampleStart + 1; i <= sampleEnd; i += 2)
                    {
                        int p = l * 512 + i;
                        // Bytes are promoted to int before adding, so 200 and 250 average to 225
                        // without wrapping.
                        temp[p] = (byte)((temp[p - 1] + temp[p + 1]) / 2);
                    }
                }
                return temp;
            }

            int sampleCount = 512;
            byte[] first = new byte[sampleCount];
            byte[] data = new byte[lineCount * sampleCount];
            int firstIndex = 0;
            int secondIndex = 1;
            for (int line = minLine; line <= maxLine; line++)
            {
                if (line == lines[firstIndex])
                {
                    for (int i = 0; i < sampleCount; i++)
                    {
                        first[i] = rawPower[firstIndex * sampleCount + i];
                    }
                }
                else
                    if (line == lines[secondIndex])
                {
                    for (int i = 0; i < sampleCount; i++)
                    {
                        first[i] = rawPower[secondIndex * sampleCount + i];
                    }
                    firstIndex++;
                    secondIndex++;
                }
                else
                {
                    int firstLine = lines[firstIndex];
                    int secondLine = lines[secondIndex];

                    float pFirst = ((float)(secondLine - line)) / (float)(secondLine - firstLine);
                    float pSecond = 1.0f - pFirst;
                    for (int i = sampleStart; i <= sampleEnd; i += 2)
                    {
                        float v1 = (float)(rawPower[i + firstIndex * sampleCount]) * pFirst;
                        float v2 = (float)(rawPower[i + secondIndex * sampleCount]) * pSecond;
                        // The cast truncates the float sum: 100 × 0.75 + 50 × 0.25 = 87.5 becomes
                        // 87.
                        first[i] = (byte)(v1 + v2);
                    }
                }
                // fill odd samples
                for (int i = sampleStart + 1; i <= sampleEnd; i += 2)
                {
                    byte prev = first[i - 1];
                    byte next = first[i + 1];

                    first[i] = (byte)((prev + next) / 2);
                }
                for (int i = 0; i < sampleCount; i++)
                {
                    data[(line - minLine) * sampleCount + i] = first[i];
                }
            }

            return data;
        }
        /// <summary>
        /// Temporal smoothing against the previous returned frame: a stronger value of the same
        /// sign is taken at once, a weaker one is averaged with the previous so it fades over
        /// frames. Only even samples from sampleStart to sampleEnd are written; the rest of newData
        /// stays 0.
        /// </summary>
        protected sbyte[] frameSmoothColor(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd)
        {
            // On the first frame, or when the frame size changes, nothing is blended and the input
            // itself becomes the stored state.
            if (this.prevColorData == null || this.prevColorData.Length != rawData.Length)
            {
                this.prevColorData = rawData;
                return rawData;
            }

            sbyte[] newData = new sbyte[rawData.Length];

            sbyte[] data = rawData;
            sbyte[] pdata = prevColorData;

            for (int line = 0; line < lineCount; line++)
            {
                for (int sample = sampleStart; sample <= sampleEnd; sample += 2)
                {
                    int pos = line * sampleCount + sample;
                    // Both positive: previous 40 and new 20 give 20/2 + 40/2 = 30, while new 50 is
                    // taken as is. Halving each term before adding drops both remainders: previous
                    // 9 and new 7 give 3 + 4 = 7.
                    if (data[pos] > 0 && pdata[pos] > 0)
                    {
                        if (data[pos] > pdata[pos])
                        {
                            newData[pos] = data[pos];
                        }
                        else
                        {
                            newData[pos] = (sbyte)(data[pos] / 2 + pdata[pos] / 2);
                        }
                    }
                    else
                        if (data[pos] < 0 && pdata[pos] < 0)
                    {
                        // Mirror of the positive case: a more negative value is taken, otherwise
                        // the halves are added, each rounded toward zero (-7/2 is -3).
                        if (data[pos] < pdata[pos])
                        {
                            newData[pos] = data[pos];
                        }
                        else
                        {
                            newData[pos] = (sbyte)(data[pos] / 2 + pdata[pos] / 2);
                        }
                    }
                    else
                            if (data[pos] == 0)
                    {
                        // A zero sample halves the previous value, so 40 decays to 20, then 10,
                        // over successive zero frames.
                        newData[pos] = (sbyte)(pdata[pos] / 2);
                    }
                    else
                    {

                        // Sign change, or a previous zero with a new nonzero value: the new value
                        // is taken without blending.
                        newData[pos] = (data[pos]);
                    }
                }
            }
            // The stored state is the array being returned, so later changes to that array affect
            // the next frame.
            this.prevColorData = newData;
            return newData;
        }

        /// <summary>
        /// Power counterpart of frameSmoothColor: a larger value replaces the previous at once, a
        /// smaller or equal one gives the sum of halves, e.g. previous 200 and new 100 give 150.
        /// Odd samples and those outside the range stay 0.
        /// </summary>
        protected byte[] frameSmoothPower(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd)
        {
            if (this.prevPowerData == null || this.prevPowerData.Length != rawData.Length)
            {
                this.prevPowerData = rawData;
                return rawData;
            }

            byte[] newData = new byte[rawData.Length];

            byte[] data = rawData;
            byte[] pdata = prevPowerData;

            for (int line = 0; line < lineCount; line++)
            {
                for (int sample = sampleStart; sample <= sampleEnd; sample += 2)
                {
                    int pos = line * sampleCount + sample;
                    // Masking a byte with 0xff leaves it unchanged, so this compares plain 0-255
                    // values.
                    if ((data[pos] & 0xff) > (pdata[pos] & 0xff))
                    {
                        newData[pos] = data[pos];
                    }
                    else
                    {
                        newData[pos] = (byte)((data[pos] & 0xff) / 2 + (pdata[pos] & 0xff) / 2);
                    }
                }
            }
            // As with color, this array is both returned and kept for the next call.
            this.prevPowerData = newData;
            return newData;
        }
    }
}
