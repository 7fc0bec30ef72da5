/*
 * Filters frames of signed color values and unsigned power values, laid out as lines of 256
 * samples, and returns them at up to twice the sample and line density. procColor and procPower
 * run a fixed chain: a spatial median, a five-frame persistence mask, optional sample and line
 * interpolation, a 3x3 closing, and a blend with the previous output frame. procColorEx and
 * procPowerEx add a column shift (color only), a dark-pass gate read from a second 512-wide
 * buffer, optional mean smoothing and a shorter path without temporal steps. The color median,
 * mean, interpolation and frame blend treat values as points on a 256-step circle, so they take
 * the short way across the -128/127 boundary. Each instance keeps mask queues and the last output
 * frame between calls, so results depend on earlier frames and on the order of calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteTro.ZalteTro {
    public class BCProcor {
        /// <summary>
        /// Cosine and sine of k*2π/256 for k = 0..255, shared by all instances; meanFilteringColor
        /// reads them, so init_color_anti_alias_table must have run first, which procColor and
        /// procColorEx do on entry.
        /// </summary>
        private static double[] s_offset_x = new double[256];
        private static double[] s_offset_y = new double[256];
        /// <summary>
        /// Once set, later calls skip the table fill; it is never cleared.
        /// </summary>
        private static bool s_is_color_anti_alias_table_done = false;

        /// <summary>
        /// When true, procColorEx and procPowerEx take the short path: a cross-shaped median,
        /// sample doubling and optional line doubling, with no persistence mask, mean, closing or
        /// frame blend.
        /// </summary>
        public bool simplifyCardiacColor = false;
        /// <summary>
        /// Only procColor and procPower consult this flag; the Ex methods double the samples in
        /// every case.
        /// </summary>
        public bool enableDoubleSample = true;
        /// <summary>
        /// Weight d of the frame blend: a falling value becomes cur*(d-1)/d + prev/d. For color, d
        /// of 1 or less passes the frame through; for power, d = 1 keeps the previous value
        /// whenever the new one is not larger.
        /// </summary>
        public int smoothDivider = 2;
        /// <summary>
        /// 1 gives two 3x3 median passes, 2 gives one 5x5 pass, and any other value one 3x3 pass.
        /// </summary>
        public int medianSmoothLevel = 0;
        /// <summary>
        /// When true, the line bounds are halved to count input lines, and the output has 2n-1
        /// lines, the odd ones interpolated.
        /// </summary>
        public bool enableDoubleLine = false;
        /// <summary>
        /// Read only by procColorEx and procPowerEx: 1 gives one 3x3 mean pass, 2 gives two passes,
        /// and other values none.
        /// </summary>
        private int meanSmoothLevel = 0;
        /// <summary>
        /// In the Ex methods, any raw value above darkPassFilterGate zeroes the matching color or
        /// power sample.
        /// </summary>
        public bool enableDarkPassFilter = false;
        public int darkPassFilterGate = 0;

        /// <summary>
        /// Applied only by procColorEx, which moves each 256-sample line by shiftOffset positions
        /// before filtering.
        /// </summary>
        protected bool enableShiftData = false;
        protected int shiftOffset = 0;

        /// <summary>
        /// Last output frames of frameSmoothColor and frameSmoothPower; when one is null or its
        /// length differs from the new frame, blending starts over with that frame.
        /// </summary>
        private sbyte[] prevColorData = null;
        private byte[] prevPowerData = null;

        /// <summary>
        /// Queues of the last five 0/1 masks from maskMeanColor and maskMeanPower; a queue is
        /// cleared when a new mask's length differs from its oldest entry.
        /// </summary>
        private List<sbyte[]> colorDataSequence = new List<sbyte[]>();
        /// <summary>
        /// Circular distance on the 256-step color circle, indexed by difference + 256 for
        /// differences -256..255; see Init256Table.
        /// </summary>
        private int[] keyValuePairs0_128 = new int[512];
        private List<byte[]> powerDataSequence = new List<byte[]>();
        /// <summary>
        /// Output buffer of darkPassFilter, reused across calls and reallocated only when the input
        /// length changes.
        /// </summary>
        private byte[] pDstSuffix = new byte[1];

        public BCProcor() {
            // Builds the per-instance distance table that medianFilteringColor looks up.
            Init256Table();
        }

        /// <summary>
        /// Returns a copy in which each complete 256-value line moves right by offset, or left when
        /// offset is negative. A destination whose source would fall outside its line keeps its own
        /// original value, and a tail shorter than 256 is copied unchanged. Example with offset 3:
        /// source column 2 lands at column 5, while columns 0 to 2 keep their old values.
        /// </summary>
        private sbyte[] shiftData(sbyte[] srcData, int offset) {
            sbyte[] dstData = new sbyte[srcData.Length];
            System.Array.Copy(srcData, 0, dstData, 0, srcData.Length);

            for (int i = 0; i < dstData.Length / 256; i++) {
                for (int j = 0; j < 256; j++) {
                    if (j - offset >= 0 && j - offset < 256) {
                        dstData[i * 256 + j] = srcData[i * 256 + j - offset];
                    }
                }
            }

            return dstData;
        }

        public void EnableShiftData(bool enable, int offset) {
            enableShiftData = enable;
            shiftOffset = offset;
        }

        public void EnableDarkPassFilter(bool enable, int gate) {
            enableDarkPassFilter = enable;
            // A gate of zero or less, or disabling the filter, leaves darkPassFilterGate at its
            // previous value.
            if (enableDarkPassFilter && gate > 0) {
                darkPassFilterGate = gate;
            }
        }

        /// <summary>
        /// Fills the static cos/sin tables with a step of 2π/256, so index 64 maps to about (0, 1)
        /// and index 128 to (-1, 0).
        /// </summary>
        private void init_color_anti_alias_table() {
            if (s_is_color_anti_alias_table_done) {
                return;
            }
            s_is_color_anti_alias_table_done = true;

            double PI = Math.PI;
            double stepValue = 2.0 * PI / (128.0 + 128.0);

            for (int kk = 0; kk < 256; kk++) {
                s_offset_x[kk] = Math.Cos(stepValue * kk);
                s_offset_y[kk] = Math.Sin(stepValue * kk);
            }
        }

        public void setEnableDoubleLine(bool enableDoubleLine) {
            this.enableDoubleLine = enableDoubleLine;
        }

        public void setEnableDoubleSample(bool enableDoubleSample) {
            this.enableDoubleSample = enableDoubleSample;
        }

        public void setSmoothDivider(int smoothDivider) {
            this.smoothDivider = smoothDivider;
        }

        public void setMedianSmoothLevel(int level) {
            this.medianSmoothLevel = level;
        }

        public void setMeanSmoothLevel(int meanSmoothLevel) {
            this.meanSmoothLevel = meanSmoothLevel;
        }

        public int getMedianSmoothLevel() {
            return medianSmoothLevel;
        }

        //Mask mean
        protected sbyte[] maskMeanColor(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Temporal persistence filter. It marks samples whose value lies outside -1..1, keeps
            // the last five such masks, and zeroes a sample unless it was marked in at least three
            // of those five frames. Until five masks exist, the input array itself is returned
            // unchanged. Only the first lineCount*sampleCount entries are tested and returned, and
            // the sample window is not consulted.
            sbyte[] maskData = new sbyte[rawData.Length];
            sbyte[] data = rawData;

            for (int i = 0; i < lineCount * sampleCount; ++i) {
                if (data[i] > 1 || data[i] < -1) {
                    maskData[i] = 1;
                }
                else {
                    maskData[i] = 0;
                }
            }

            // The vote below indexes all five masks by position, so a length change discards the
            // history and the count restarts at one.
            if (colorDataSequence.Count > 0 && colorDataSequence[0].Length != maskData.Length) {
                colorDataSequence.Clear();
            }
            colorDataSequence.Add(maskData);

            while (colorDataSequence.Count > 5) {
                colorDataSequence.RemoveAt(0);
            }

            if (colorDataSequence.Count < 5) {
                return rawData;
            }
            else {
                sbyte[] filteredData = new sbyte[lineCount * sampleCount];
                System.Array.Copy(rawData, 0, filteredData, 0, lineCount * sampleCount);
                for (int i = 0; i < filteredData.Length; i++) {
                    int slice = 0;
                    for (int j = 0; j < 5; j++) {
                        slice += colorDataSequence[j][i];
                    }
                    // Example at one sample: marks 1,0,1,0,0 sum to 2 and the value is zeroed;
                    // marks 1,1,0,1,0 sum to 3 and the value is kept.
                    if (slice < 3) {
                        filteredData[i] = 0;
                    }
                }

                return filteredData;
            }
        }

        // Median
        private void Init256Table() {
            // Maps a difference i to its shortest distance on a 256-step circle: take |i|, then
            // fold anything above 128 to 256 minus it. Examples: 240 gives 16, -200 gives 56, and
            // 128 stays 128. The difference of two sbytes lies in -255..255, so each lookup at err
            // + 256 stays in range.
            for (int i = -256; i <= 255; i++) {
                int key = i;
                key = key < 0 ? -key : key;
                key = key > 128 ? 256 - key : key;
                keyValuePairs0_128[i + 256] = key;
            }
        }

        /**
         * Median filtering for color data
         */
        protected sbyte[] medianFilteringColor(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd, int times, int size) {
            sbyte[] dstData = new sbyte[rawData.Length];
            System.Array.Copy(rawData, 0, dstData, 0, rawData.Length);
            int lineSize = lineCount;
            // Neighbourhood radius: size 3 gives 1, size 5 gives 2.
            int repeatedTimes = size / 2;
            sbyte[] lastTimesData = new sbyte[rawData.Length];
            int minValue = 0;
            int targetIndex = 0;

            for (int i = 0; i < times; i++) {
                System.Array.Copy(dstData, 0, lastTimesData, 0, rawData.Length);
                for (int j = 0; j < lineSize; j++) {
                    for (int k = sampleStart; k <= sampleEnd; k++) {
                        int countOfPonits = 0;
                        // 49 slots hold a 7x7 window, so size must be 7 or less.
                        sbyte[] sortingArray = new sbyte[49];
                        //1.Get all the points that around current point, their distance to current point
                        //  Less than radius
                        for (int m = j - repeatedTimes; m <= j + repeatedTimes; m++) {
                            if (m < 0 || m >= lineCount) {
                                continue;
                            }
                            for (int n = k - repeatedTimes; n <= k + repeatedTimes; n++) {
                                if (n < sampleStart || n > sampleEnd) {
                                    continue;
                                }
                                int index = m * 256 + n;
                                sortingArray[countOfPonits] = lastTimesData[index];
                                countOfPonits++;
                            }

                        }

                        //2.Find minimize sum distance from all other points
                        //  distance: color[0] ~ color[256]
                        minValue = 65536;
                        // The start value exceeds any possible sum (at most 48 neighbours times
                        // 128), so the first candidate always replaces it. Because the test is
                        // strict, ties keep the earlier candidate.
                        targetIndex = 0;

                        for (int m = 0; m < countOfPonits; m++) {
                            int sumDistance = 0;
                            sbyte m_color = sortingArray[m];
                            for (int n = 0; n < countOfPonits; n++) {
                                if (m == n) {
                                    continue;
                                }
                                sbyte n_color = sortingArray[n];
                                int err = m_color - n_color;
                                // Example with neighbours 120, -120 and 125: the sums are 16+5=21,
                                // 16+11=27 and 5+11=16, so 125 is chosen, and -120 counts as close
                                // to 120 on the circle.
                                sumDistance += keyValuePairs0_128[err + 256];
                            }
                            if (sumDistance < minValue) {
                                targetIndex = m;
                                minValue = sumDistance;
                            }
                        }

                        //3.Get the point that has minimize color difference
                        sbyte maxPoint = sortingArray[targetIndex];
                        int pos = j * 256 + k;
                        dstData[pos] = maxPoint;
                    }
                }

            }

            // Returns a fresh copy, so the caller's array is left as it was.
            sbyte[] data = new sbyte[rawData.Length];
            System.Array.Copy(dstData, 0, data, 0, rawData.Length);
            return data;
        }

        /// <summary>
        /// Same circular median as medianFilteringColor, but the four diagonal neighbours at
        /// distance one are skipped. Size 3 therefore uses a plus-shaped set of up to five samples,
        /// and the distance is computed inline with the same fold as the lookup table.
        /// </summary>
        protected sbyte[] medianFilteringColor_Simplified(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd, int times, int size) {
            sbyte[] dstData = new sbyte[rawData.Length];
            System.Array.Copy(rawData, 0, dstData, 0, rawData.Length);
            int lineSize = lineCount;
            int repeatedTimes = size / 2;
            sbyte[] lastTimesData = new sbyte[rawData.Length];
            int minValue = 0;
            int targetIndex = 0;

            for (int i = 0; i < times; i++) {
                System.Array.Copy(dstData, 0, lastTimesData, 0, rawData.Length);
                for (int j = 0; j < lineSize; j++) {
                    for (int k = sampleStart; k <= sampleEnd; k++) {
                        int countOfPonits = 0;
                        sbyte[] sortingArray = new sbyte[49];
                        //1.Get all the points that around current point, their distance to current point
                        //  Less than radius
                        for (int m = j - repeatedTimes; m <= j + repeatedTimes; m++) {
                            if (m < 0 || m >= lineCount) {
                                continue;
                            }
                            for (int n = k - repeatedTimes; n <= k + repeatedTimes; n++) {
                                if (n < sampleStart || n > sampleEnd) {
                                    continue;
                                }

                                // These four tests drop the corners at (±1, ±1); the outer corners
                                // of a size 5 window are still used.
                                if (m - j == -1 && n - k == -1) {
                                    continue;
                                }
                                if (m - j == -1 && n - k == 1) {
                                    continue;
                                }
                                if (m - j == 1 && n - k == -1) {
                                    continue;
                                }
                                if (m - j == 1 && n - k == 1) {
                                    continue;
                                }

                                int index = m * 256 + n;
                                sortingArray[countOfPonits] = lastTimesData[index];
                                countOfPonits++;
                            }

                        }

                        //2.Find minimize sum distance from all other points
                        //  distance: color[0] ~ color[256]
                        minValue = 65536;
                        targetIndex = 0;

                        for (int m = 0; m < countOfPonits; m++) {
                            int sumDistance = 0;
                            sbyte m_color = sortingArray[m];
                            for (int n = 0; n < countOfPonits; n++) {
                                if (m == n) {
                                    continue;
                                }
                                sbyte n_color = sortingArray[n];
                                int err = m_color - n_color;
                                // Folds the difference to the short way round the circle, so 200
                                // becomes 56.
                                err = err < 0 ? -err : err;
                                err = err > 128 ? 256 - err : err;
                                sumDistance += err;
                            }
                            if (sumDistance < minValue) {
                                targetIndex = m;
                                minValue = sumDistance;
                            }
                        }

                        //3.Get the point that has minimize color difference
                        sbyte maxPoint = sortingArray[targetIndex];
                        int pos = j * 256 + k;
                        dstData[pos] = maxPoint;
                    }
                }

            }

            sbyte[] data = new sbyte[rawData.Length];
            System.Array.Copy(dstData, 0, data, 0, rawData.Length);
            return data;
        }

        /**
         * Mean filtering for color data
         */
        protected sbyte[] meanFilteringColor(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd, int times, int size) {
            // Circular mean. Each neighbour value becomes a unit vector from the static cos/sin
            // tables, the vectors are summed, and the angle of the sum is turned back into a
            // signed value. A plain average would send 127 and -127 to 0; here they average to
            // -128. The tables must already be filled by init_color_anti_alias_table.
            sbyte[] dstData = new sbyte[rawData.Length];
            System.Array.Copy(rawData, dstData, rawData.Length);
            int lineSize = lineCount;
            int repeatedTimes = size / 2;
            double stepValue = 2 * Math.PI / 256;
            sbyte[] lastTimesData = new sbyte[rawData.Length];

            for (int i = 0; i < times; ++i) {
                System.Array.Copy(dstData, lastTimesData, rawData.Length);

                for (int j = 0; j < lineSize; ++j) {
                    for (int k = sampleStart; k <= sampleEnd; ++k) {
                        double pvX = 0;
                        double pvY = 0;

                        for (int m = j - repeatedTimes; m <= j + repeatedTimes; ++m) {
                            if (m < 0 || m >= lineCount) {
                                continue;
                            }
                            for (int n = k - repeatedTimes; n <= k + repeatedTimes; ++n) {
                                if (n < sampleStart || n > sampleEnd) {
                                    continue;
                                }
                                int index = m * 256 + n;

                                int pv = lastTimesData[index];
                                // Negative values map to table indices 128..255, so -10 becomes
                                // 246, the same point on the circle.
                                pv = pv < 0 ? pv + 256 : pv;
                                pvX += s_offset_x[pv];
                                pvY += s_offset_y[pv];
                            }
                        }

                        // Atan2 gives -π..π. Adding π and dividing by 2π/256 rounds this to
                        // 0..256, and subtracting 128 restores the signed scale. Example: a sum
                        // pointing at index 10 gives π+0.245, which is 138, then 10; index 246
                        // gives 118, then -10.
                        int pvAngle = (int)((Math.Atan2(pvY, pvX) + Math.PI) / stepValue + 0.5);
                        pvAngle -= 128;
                        // From the range above, only 128 can need wrapping, and it becomes -128;
                        // this happens for an angle of π, as with 127 and -127.
                        pvAngle = pvAngle > 127 ? pvAngle - 256 : pvAngle;
                        pvAngle = pvAngle < -128 ? pvAngle + 256 : pvAngle;

                        int pos = j * 256 + k;
                        dstData[pos] = (sbyte)pvAngle;
                    }
                }
            }
            sbyte[] ret = new sbyte[rawData.Length];
            System.Array.Copy(dstData, ret, dstData.Length);

            return ret;
        }

        /**
         * Mean filtering for power data
         */
        protected byte[] meanFilteringPower(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd, int times, int size) {
            // Box mean for power. Each window sample becomes the truncated integer mean of its
            // clipped size x size neighbourhood from the previous pass, and the result is a fresh
            // array. Example at a window corner with size 3: the four neighbours 10, 11, 12 and 13
            // sum to 46 and give 11.
            byte[] dstData = new byte[rawData.Length];
            System.Array.Copy(rawData, dstData, rawData.Length);
            int lineSize = lineCount;
            int repeatedTimes = size / 2;
            byte[] lastTimesData = new byte[rawData.Length];

            for (int i = 0; i < times; ++i) {
                System.Array.Copy(dstData, lastTimesData, rawData.Length);
                for (int j = 0; j < lineSize; ++j) {
                    for (int k = sampleStart; k <= sampleEnd; ++k) {
                        uint sumVal = 0;
                        int count = 0;
                        byte[] pixels = new byte[49];

                        for (int m = j - repeatedTimes; m <= j + repeatedTimes; ++m) {
                            if (m < 0 || m >= lineCount) {
                                continue;
                            }
                            for (int n = k - repeatedTimes; n <= k + repeatedTimes; ++n) {
                                if (n < sampleStart || n > sampleEnd) {
                                    continue;
                                }
                                int pos = m * 256 + n;
                                pixels[count] = (byte)lastTimesData[pos];
                                sumVal += pixels[count];
                                count++;
                            }
                        }
                        // count is at least one, because the centre sample always lies inside its
                        // clipped neighbourhood, and a mean of bytes always fits in a byte.
                        byte meanValue = (byte)((sumVal / count) & 0x00FF);
                        int tmp = j * 256 + k;
                        dstData[tmp] = meanValue;
                    }
                }
            }

            byte[] ret = new byte[dstData.Length];
            System.Array.Copy(dstData, ret, dstData.Length);
            return ret;
        }

        /**
         * double Sample
         * only for color mode
         */
        protected sbyte[] interpolateColor2S(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Doubles the samples of each line. Each output line is 2*sampleCount wide, source
            // sample j goes to position 2j, and each odd position between 2*sampleStart and
            // 2*sampleEnd gets the circular midpoint of its two neighbours. Positions outside the
            // window stay zero.
            sbyte[] dstData = new sbyte[lineCount * sampleCount * 2];

            for (int i = 0; i < lineCount; ++i) {
                for (int j = sampleStart; j <= sampleEnd; ++j) {
                    dstData[i * sampleCount * 2 + j * 2] = rawData[i * sampleCount + j];
                }

                for (int k = sampleStart * 2 + 1; k < sampleEnd * 2; k += 2) {
                    int x = dstData[i * sampleCount * 2 + k - 1];
                    int y = dstData[i * sampleCount * 2 + k + 1];

                    // When the two values have opposite signs and differ by 128 or more, the
                    // negative one is lifted by 256 so the average takes the short way round.
                    // Example: 120 and -100 become 120 and 156, which average to 138 and wrap to
                    // -118. For 10 and -20 there is no lift, and the average is -5 because integer
                    // division truncates toward zero.
                    if ((x < 0 && y > 0) || (x > 0 && y < 0)) {
                        if (x > y) {
                            if (x - y >= 128) {
                                y += 256;
                            }
                        }
                        else {
                            if (y - x >= 128) {
                                x += 256;
                            }
                        }
                    }

                    int value = (x + y) / 2;
                    if (value >= 128) {
                        value -= 256;
                    }

                    dstData[i * sampleCount * 2 + k] = (sbyte)value;
                }
            }
            return dstData;
        }

        /**
         * double Line
         * only for both power & color mode
         */
        protected sbyte[] interpolateColor2L(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            sbyte[] dstData = new sbyte[((lineCount * 2 - 1) * sampleCount)];
            for (int i = 0; i < lineCount; ++i) {
                for (int j = sampleStart; j <= sampleEnd; ++j) {
                    dstData[(i * 2) * sampleCount + j] = rawData[i * sampleCount + j];
                }
            }

            for (int k = 1; k < (lineCount * 2 - 1); k += 2) {
                for (int m = sampleStart; m <= sampleEnd; ++m) {
                    int x = dstData[(k - 1) * sampleCount + m];
                    int y = dstData[(k + 1) * sampleCount + m];

                    if ((x < 0 && y > 0) || (x > 0 && y < 0)) {
                        if (x > y) {
                            if (x - y >= 128) {
                                y += 256;
                            }
                        }
                        else {
                            if (y - x >= 128) {
                                x += 256;
                            }
                        }
                    }

                    int value = (x + y) / 2;
                    if (value >= 128) {
                        value -= 256;
                    }

                    dstData[k * sampleCount + m] = (sbyte)value;
                }
            }
            return dstData;
        }

        /// <summary>
        /// Works in place on rawData and returns that same array. The first pass sets each window
        /// sample to the value of greatest magnitude among its 3x3 neighbours, spreading strong
        /// values of either sign; the second pass sets it to the weakest value of either sign. Each
        /// pass reads a backup of the frame, so neighbours see the values from before the pass.
        /// Rows use sampleCount as stride, so this works at the doubled width.
        /// </summary>
        protected sbyte[] closeColor(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            sbyte[] dstData = rawData;
            int radiusPixel = 1;
            sbyte[] backupData = new sbyte[dstData.Length];
            System.Array.Copy(dstData, 0, backupData, 0, backupData.Length);

            for (int i = 0; i < lineCount; i++) {
                for (int j = sampleStart; j <= sampleEnd; j++) {
                    // Both start at zero, so min is never positive and max never negative. Ties in
                    // magnitude go to max. Example: neighbours -5, 3 and 0 give min -5 and max 3,
                    // and -5 wins on magnitude.
                    sbyte minValue = 0;
                    sbyte maxValue = 0;

                    for (int m = i - radiusPixel; m <= i + radiusPixel; m++) {
                        if (m < 0 || m >= lineCount) {
                            continue;
                        }
                        for (int n = j - radiusPixel; n <= j + radiusPixel; n++) {
                            if (n < sampleStart || n > sampleEnd) {
                                continue;
                            }
                            int index = m * sampleCount + n;

                            sbyte theVal = backupData[index];
                            if (theVal < minValue) {
                                minValue = theVal;
                            }

                            if (theVal > maxValue) {
                                maxValue = theVal;
                            }
                        }
                    }

                    int pos = i * sampleCount + j;
                    if (Math.Abs((int)minValue) > Math.Abs((int)maxValue)) {
                        dstData[pos] = minValue;
                    }
                    else {
                        dstData[pos] = maxValue;
                    }
                }
            }
            System.Array.Copy(dstData, 0, backupData, 0, dstData.Length);
            for (int i = 0; i < lineCount; i++) {
                for (int j = sampleStart; j <= sampleEnd; j++) {
                    // Here min tracks the negative value closest to zero, and max the non-negative
                    // value closest to zero. A sign with no neighbours keeps its start value of
                    // -126 or 126, which loses to any value of the other sign below 126 in
                    // magnitude. Example: neighbours -5, -2 and 4 give min -2 and max 4, so -2 is
                    // written.
                    sbyte minValue = -126;
                    sbyte maxValue = 126;

                    for (int m = i - radiusPixel; m <= i + radiusPixel; m++) {
                        if (m < 0 || m >= lineCount) {
                            continue;
                        }
                        for (int n = j - radiusPixel; n <= j + radiusPixel; n++) {
                            if (n < sampleStart || n > sampleEnd) {
                                continue;
                            }
                            int index = m * sampleCount + n;

                            sbyte theVal = backupData[index];
                            if (theVal < 0) {
                                if (theVal > minValue) {
                                    minValue = theVal;
                                }
                            }
                            else {
                                //theVal >= 0
                                if (theVal < maxValue) {
                                    maxValue = theVal;
                                }
                            }
                        }
                    }

                    int pos = i * sampleCount + j;
                    // Ties in magnitude go to maxValue.
                    if (Math.Abs(minValue) < Math.Abs(maxValue)) {
                        dstData[pos] = minValue;
                    }
                    else {
                        dstData[pos] = maxValue;
                    }
                }
            }

            return dstData;
        }

        private sbyte[] frameSmoothColor(sbyte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Temporal blend with the previous output. The first frame, or one whose length
            // differs, is stored as is, as the same array, and returned unchanged. Otherwise a
            // value weaker in magnitude than before decays toward the old one, and a stronger
            // value of the same sign replaces it at once. A sign change is always blended across
            // the circle. The new frame, zero outside the window, becomes the history for the next
            // call.
            if (prevColorData == null || prevColorData.Length != rawData.Length) {
                prevColorData = rawData;
                return rawData;
            }

            sbyte[] dstData = new sbyte[rawData.Length];
            sbyte[] srcData = rawData;

            for (int i = 0; i < lineCount; i++) {
                for (int j = sampleStart; j <= sampleEnd; j++) {
                    int pos = i * sampleCount + j;

                    if (smoothDivider <= 1) {
                        dstData[pos] = srcData[pos];
                        continue;
                    }

                    int value;
                    int curData = srcData[pos];
                    int lastVal = prevColorData[pos];

                    // Opposite signs: the negative side is lifted by 256 when the gap is over 128,
                    // then the blend runs. Example with smoothDivider 2: current 100 and last -100
                    // become 100 and 156, giving 50 + 78 = 128, which wraps to -128.
                    if ((curData > 0 && lastVal < 0) || (curData < 0 && lastVal > 0)) {
                        if (curData > lastVal) {
                            if (curData - lastVal > 128) {
                                lastVal += 256;
                            }
                        }
                        else {
                            if (lastVal - curData > 128) {
                                curData += 256;
                            }
                        }

                        // Each term is divided separately, and each truncates toward zero.
                        value = curData * (smoothDivider - 1) / smoothDivider + lastVal / smoothDivider;

                        if (value >= 128) {
                            value -= 256;
                        }
                    }
                    else {
                        // Same sign, or a zero current value: with smoothDivider 2, a current 20
                        // after 60 gives 10 + 30 = 40, while a current 70 after 60 stays 70.
                        if (Math.Abs(curData) < Math.Abs(lastVal)) {
                            value = curData * (smoothDivider - 1) / smoothDivider + lastVal / smoothDivider;
                            if (value >= 128) {
                                value -= 256;
                            }
                        }
                        else {
                            value = curData;
                        }
                    }
                    dstData[pos] = (sbyte)value;
                }
            }

            prevColorData = dstData;
            return dstData;
        }

        /// <summary>
        /// Median for unsigned power. It gathers the clipped size x size neighbourhood from the
        /// previous pass, bubble-sorts it and takes index count/2, which is the upper middle value
        /// when count is even. It works in place, so the caller's array is overwritten and
        /// returned. Example at a window corner with size 3: 9, 3, 8 and 5 sort to 3, 5, 8, 9, and
        /// 8 is chosen.
        /// </summary>
        protected byte[] medianFilteringPower(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd, int times, int size) {
            byte[] dstData = rawData;
            int lineSize = lineCount;
            int repeatedTimes = size / 2;
            byte[] lastTimesData = new byte[dstData.Length];

            for (int i = 0; i < times; ++i) {
                System.Array.Copy(dstData, 0, lastTimesData, 0, dstData.Length);
                for (int j = 0; j < lineSize; ++j) {
                    for (int k = sampleStart; k <= sampleEnd; ++k) {
                        int count = 0;
                        byte[] sortingArray = new byte[49];
                        for (int m = j - repeatedTimes; m <= j + repeatedTimes; ++m) {
                            if (m < 0 || m >= lineCount) {
                                continue;
                            }
                            for (int n = k - repeatedTimes; n <= k + repeatedTimes; ++n) {
                                if (n < sampleStart || n > sampleEnd) {
                                    continue;
                                }
                                int index = m * sampleCount + n;
                                sortingArray[count] = lastTimesData[index];
                                count++;
                            }
                        }

                        for (int m = 0; m < count - 1; ++m) {
                            for (int n = 0; n < count - 1 - m; ++n) {
                                if ((sortingArray[n] & 0xFF) > (sortingArray[n + 1] & 0xFF)) {
                                    byte tmp = sortingArray[n];
                                    sortingArray[n] = sortingArray[n + 1];
                                    sortingArray[n + 1] = tmp;
                                }
                            }
                        }

                        byte median = sortingArray[count / 2];
                        int pos = j * sampleCount + k;
                        dstData[pos] = median;
                    }
                }

            }

            return dstData;
        }

        /// <summary>
        /// Same in-place median as medianFilteringPower, but the four diagonal neighbours at
        /// distance one are skipped, so size 3 takes the median of up to five samples in a plus
        /// shape.
        /// </summary>
        protected byte[] medianFilteringPower_Simplified(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd, int times, int size) {
            byte[] dstData = rawData;
            int lineSize = lineCount;
            int repeatedTimes = size / 2;
            byte[] lastTimesData = new byte[dstData.Length];

            for (int i = 0; i < times; ++i) {
                System.Array.Copy(dstData, 0, lastTimesData, 0, dstData.Length);
                for (int j = 0; j < lineSize; ++j) {
                    for (int k = sampleStart; k <= sampleEnd; ++k) {
                        int count = 0;
                        byte[] sortingArray = new byte[49];
                        for (int m = j - repeatedTimes; m <= j + repeatedTimes; ++m) {
                            if (m < 0 || m >= lineCount) {
                                continue;
                            }
                            for (int n = k - repeatedTimes; n <= k + repeatedTimes; ++n) {
                                if (n < sampleStart || n > sampleEnd) {
                                    continue;
                                }

                                if (m - j == -1 && n - k == -1) {
                                    continue;
                                }
                                if (m - j == -1 && n - k == 1) {
                                    continue;
                                }
                                if (m - j == 1 && n - k == -1) {
                                    continue;
                                }
                                if (m - j == 1 && n - k == 1) {
                                    continue;
                                }
                                int index = m * sampleCount + n;
                                sortingArray[count] = lastTimesData[index];
                                count++;
                            }
                        }

                        for (int m = 0; m < count - 1; ++m) {
                            for (int n = 0; n < count - 1 - m; ++n) {
                                if ((sortingArray[n] & 0xFF) > (sortingArray[n + 1] & 0xFF)) {
                                    byte tmp = sortingArray[n];
                                    sortingArray[n] = sortingArray[n + 1];
                                    sortingArray[n + 1] = tmp;
                                }
                            }
                        }

                        byte median = sortingArray[count / 2];
                        int pos = j * sampleCount + k;
                        dstData[pos] = median;
                    }
                }

            }

            return dstData;
        }

        protected byte[] interpolatePower2S(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Doubles the samples of each power line. Source sample j goes to position 2j, and
            // each odd position in between gets the truncated mean of its two neighbours; for
            // example, 10 and 13 give 11. Positions outside the window stay zero.
            byte[] dstData = new byte[lineCount * sampleCount * 2];

            for (int i = 0; i < lineCount; ++i) {
                for (int j = sampleStart; j <= sampleEnd; ++j) {
                    dstData[i * sampleCount * 2 + j * 2] = rawData[i * sampleCount + j];
                }

                for (int k = sampleStart * 2 + 1; k < sampleEnd * 2; k += 2) {
                    int sumVal = dstData[i * sampleCount * 2 + k - 1] & 0xFF;
                    sumVal += dstData[i * sampleCount * 2 + k + 1] & 0xFF;
                    dstData[i * sampleCount 
                        * 2 + k] = (byte)((sumVal / 2) & 0xFF);
                }
            }
            return dstData;
        }

        protected byte[] interpolatePower2L(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Doubles the lines of power data into 2*lineCount-1 lines; each odd line holds the
            // truncated mean of the lines above and below it.
            byte[] dstData = new byte[((lineCount * 2 - 1) * sampleCount)];
            for (int i = 0; i < lineCount; ++i) {
                for (int j = sampleStart; j <= sampleEnd; ++j) {
                    dstData[(i * 2) * sampleCount + j] = rawData[i * sampleCount + j];
                }
            }

            for (int k = 1; k < (lineCount * 2 - 1); k += 2) {
                for (int m = sampleStart; m <= sampleEnd; ++m) {
                    int sumVal = dstData[(k - 1) * sampleCount + m] & 0xFF;
                    sumVal += dstData[(k + 1) * sampleCount + m] & 0xFF;
                    dstData[k * sampleCount + m] = (byte)((sumVal / 2) & 0xFF);
                }
            }
            return dstData;
        }

        private byte[] closePower(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Morphological closing in place: a 3x3 maximum followed by a 3x3 minimum, each
            // reading a backup of the frame. Since each neighbour's window contains the centre, no
            // window sample ends up below its input value. Example in a uniform area: a row 50, 0,
            // 50 becomes 50, 50, 50 after the maximum and stays so after the minimum.
            byte[] dstData = rawData;
            int radiusPixel = 1;
            byte[] backupData = new byte[dstData.Length];
            System.Array.Copy(dstData, 0, backupData, 0, dstData.Length);

            for (int i = 0; i < lineCount; i++) {
                for (int j = sampleStart; j <= sampleEnd; j++) {
                    byte maxValue = 0;

                    for (int m = i - radiusPixel; m <= i + radiusPixel; m++) {
                        if (m < 0 || m >= lineCount) {
                            continue;
                        }
                        for (int n = j - radiusPixel; n <= j + radiusPixel; n++) {
                            if (n < sampleStart || n > sampleEnd) {
                                continue;
                            }
                            int index = m * sampleCount + n;

                            byte theVal = backupData[index];
                            if ((theVal & 0xFF) > (maxValue & 0xFF)) {
                                maxValue = theVal;
                            }
                        }
                    }
                    int pos = i * sampleCount + j;
                    dstData[pos] = maxValue;
                }
            }
            System.Array.Copy(dstData, 0, backupData, 0, dstData.Length);
            for (int i = 0; i < lineCount; i++) {
                for (int j = sampleStart; j <= sampleEnd; j++) {
                    // Starts at 255 so that any neighbour can lower it.
                    byte minValue = 255;

                    for (int m = i - radiusPixel; m <= i + radiusPixel; m++) {
                        if (m < 0 || m >= lineCount) {
                            continue;
                        }
                        for (int n = j - radiusPixel; n <= j + radiusPixel; n++) {
                            if (n < sampleStart || n > sampleEnd) {
                                continue;
                            }
                            int index = m * sampleCount + n;

                            byte theVal = backupData[index];
                            if ((theVal & 0xFF) < (minValue & 0xFF)) {
                                minValue = theVal;
                            }
                        }
                    }
                    int pos = i * sampleCount + j;
                    dstData[pos] = minValue;
                }
            }

            return dstData;
        }

        protected byte[] maskMeanPower(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Same five-frame persistence vote as maskMeanColor, but here a sample is marked when
            // its value is 2 or more. A sample is zeroed unless marked in at least three of the
            // last five frames, and the input is returned untouched until five masks exist.
            byte[] vMaskData = new byte[rawData.Length];

            for (int i = 0; i < lineCount * sampleCount; ++i) {
                if ((rawData[i] & 0xff) >= 2) {
                    vMaskData[i] = 1;
                }
                else {
                    vMaskData[i] = 0;
                }
            }

            byte[] vTempData = vMaskData;
            if (powerDataSequence.Count > 0) {
                byte[] oldData = powerDataSequence[0];
                if (vTempData.Length != oldData.Length) {
                    powerDataSequence.Clear();
                }
            }
            powerDataSequence.Add(vTempData);

            while (powerDataSequence.Count > 5) {
                powerDataSequence.RemoveAt(0);
            }

            if (powerDataSequence.Count < 5) {
                return rawData;
            }
            else {

                byte[] vFilteredData = new byte[lineCount * sampleCount];
                System.Array.Copy(rawData, 0, vFilteredData, 0, vFilteredData.Length);
                for (int i = 0; i < vFilteredData.Length; i++) {
                    int slide = 0;
                    for (int j = 0; j < 5; j++) {
                        slide += powerDataSequence[j][i];
                    }
                    if (slide < 3) {
                        vFilteredData[i] = 0;
                    }
                }
                return vFilteredData;
            }
        }

        protected byte[] frameSmoothPower(byte[] rawData, int lineCount, int sampleCount, int sampleStart, int sampleEnd) {
            // Temporal blend for power. A rising sample takes the new value at once, and a falling
            // or equal one decays toward the old value. With smoothDivider 2, a new 40 after 100
            // gives 20 + 50 = 70; with smoothDivider 1 the result is the previous value, so the
            // output holds each sample's peak. The first frame, or one after a length change, is
            // stored as the same array and returned unchanged.
            if (prevPowerData == null || prevPowerData.Length != rawData.Length) {
                prevPowerData = rawData;
                return rawData;
            }

            byte[] dstData = new byte[rawData.Length];
            byte[] srcData = rawData;

            for (int i = 0; i < lineCount; i++) {
                for (int j = sampleStart; j <= sampleEnd; j++) {
                    int pos = i * sampleCount + j;

                    if ((srcData[pos] & 0xff) > (prevPowerData[pos] & 0xff)) {
                        dstData[pos] = srcData[pos];
                    }
                    else {
                        dstData[pos] = (byte)((int)((srcData[pos] & 0xff) * (smoothDivider - 1) / smoothDivider +
                                                     (prevPowerData[pos] & 0xff) / smoothDivider) & 0xff);
                    }
                }
            }

            prevPowerData = dstData;
            return dstData;
        }


        /**
         * proc Color data
         */
        public sbyte[] procColor(byte[] rawData, int lineStart, int lineEnd, int sampleStart, int sampleEnd) {

            // Fills the shared cos/sin tables on first use.
            init_color_anti_alias_table();

            // Reinterprets each byte as two's complement, so 200 becomes -56.
            sbyte[] dstData = new sbyte[rawData.Length];
            for (int i = 0; i < rawData.Length; i++) {
                dstData[i] = (sbyte)rawData[i];
            }
            // Input rows start at index 0 whatever lineStart is; only the difference between the
            // bounds sets the count. With double lines the bounds refer to output lines, so
            // lineStart 0 and lineEnd 9 give 5 input lines, which become 9 after interpolation.
            int lineCount = lineEnd - lineStart + 1;
            if (enableDoubleLine) {
                lineCount = lineEnd / 2 - lineStart / 2 + 1;
            }
            int sampleCount = 256;

            // Level 1 runs two 3x3 passes, level 2 one 5x5 pass, and any other value one 3x3 pass.
            int times = 1;
            int size = 3;
            if (medianSmoothLevel == 1) {
                times = 2;
                size = 3;
            }
            else if (medianSmoothLevel == 2) {
                times = 1;
                size = 5;

            }
            else {
                times = 1;
                size = 3;
            }

            // Sample bounds are halved while the data is 256 wide; after interpolateColor2S they
            // are used unchanged on the 512-wide rows.
            dstData = medianFilteringColor(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, times, size);

            // The persistence mask runs on the median output before interpolation, so its history
            // keeps the input size even when the doubling settings change.
            dstData = maskMeanColor(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);

            if (enableDoubleSample) {
                dstData = interpolateColor2S(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);
                sampleCount *= 2;
            }

            if (enableDoubleLine) {
                dstData = interpolateColor2L(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
                lineCount = lineCount * 2 - 1;
            }

            for (int i = 0; i < 1; ++i) {
                // closeColor edits dstData in place and returns it.
                dstData = closeColor(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
            }

            // The blend comes last, so the stored frame has the output size; toggling either
            // doubling flag changes that size and restarts the blend history.
            dstData = frameSmoothColor(dstData, lineCount, sampleCount, sampleStart, sampleEnd);

            return dstData;
        }

        /**
         * proc Power data
         */
        public byte[] procPower(byte[] rawData, int lineStart, int lineEnd, int sampleStart, int sampleEnd) {
            // dstData starts as the caller's array, and medianFilteringPower works in place, so
            // the caller's rawData is overwritten.
            byte[] dstData = rawData;
            int lineCount = lineEnd - lineStart + 1;
            if (enableDoubleLine) {
                lineCount = lineEnd / 2 - lineStart / 2 + 1;
            }
            int sampleCount = 256;

            int times = 1;
            int size = 3;
            if (medianSmoothLevel == 1) {
                times = 2;
                size = 3;
            }
            else if (medianSmoothLevel == 2) {
                times = 1;
                size = 5;

            }
            else {
                times = 1;
                size = 3;
            }

            dstData = medianFilteringPower(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, times, size);

            dstData = maskMeanPower(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);

            if (enableDoubleSample) {
                dstData = interpolatePower2S(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);
                sampleCount *= 2;
            }

            if (enableDoubleLine) {
                dstData = interpolatePower2L(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
                lineCount = lineCount * 2 - 1;
            }

            for (int i = 0; i < 1; ++i) {
                dstData = closePower(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
            }

            dstData = frameSmoothPower(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
            return dstData;
        }

        private byte[] darkPassFilter(byte[] suffixData, byte[] rawData, int lineStart, int lineEnd, int theGate) {
            // Only the low byte of the gate is kept, so 300 acts as 44.
            byte gate = (byte)(theGate & 0xFF);
            if (pDstSuffix.Length != suffixData.Length) {
                pDstSuffix = new byte[suffixData.Length];
            }
            // Copies the 256-wide frame into the reusable buffer before zeroing, so the caller's
            // suffixData is not changed.
            System.Array.Copy(suffixData, pDstSuffix, suffixData.Length);

            // Raw lines are read at their absolute index, from lineStart up to but not including
            // lineEnd, with 512 values each, while suffix lines count from zero. Raw columns 2c
            // and 2c+1 both map to suffix column c. Example with gate 40: raw columns 6 and 7
            // holding 30 and 55 zero suffix column 3.
            for (int i = lineStart; i < lineEnd; i++) {
                for (int j = 0; j < 512; j++) {
                    if (rawData[i * 512 + j] > gate) {
                        pDstSuffix[(i - lineStart) * 256 + j / 2] = 0;
                    }
                }
            }
            // The returned buffer is shared, so the next call overwrites it.
            return pDstSuffix;
        }

        /**
         * EX for high performance
         */
        public sbyte[] procColorEx(byte[] suffixData, byte[] rawData, int lineStart, int lineEnd, int sampleStart, int sampleEnd) {

            // Same chain as procColor, with an optional shift, dark-pass gating from rawData, and
            // an optional circular mean after the median. The samples are always doubled here,
            // whatever enableDoubleSample says.
            init_color_anti_alias_table();

            int lineCount = lineEnd - lineStart + 1;
            if (enableDoubleLine) {
                lineCount = lineEnd / 2 - lineStart / 2 + 1;
            }
            int sampleCount = 256;

            // suffixData holds the color frame, 256 values per line from row 0; rawData is read
            // only by the dark-pass filter.
            sbyte[] dstData = new sbyte[suffixData.Length];
            for (int i = 0; i < suffixData.Length; i++) {
                dstData[i] = (sbyte)suffixData[i];
            }

            if (enableShiftData) {
                dstData = shiftData(dstData, shiftOffset);
            }

            int times = 1;
            int size = 3;
            if (medianSmoothLevel == 1) {
                times = 2;
                size = 3;
            }
            else if (medianSmoothLevel == 2) {
                times = 1;
                size = 5;
            }
            else {
                times = 1;
                size = 3;
            }

            // Mean smoothing stays off unless meanSmoothLevel is 1 (one 3x3 pass) or 2 (two 3x3
            // passes).
            int meanTimes = 0;
            int meanSize = 3;
            if (meanSmoothLevel == 1) {
                meanTimes = 1;
                meanSize = 3;
            }
            else if (meanSmoothLevel == 2) {
                meanTimes = 2;
                meanSize = 3;
            }

            if (enableDarkPassFilter) {
                byte[] darkPassData = darkPassFilter(suffixData, rawData, lineStart, lineEnd, darkPassFilterGate);
                // The dark-pass result is built from the original suffixData and copied over
                // dstData sample by sample.
                for (int i = 0; i < darkPassData.Length; i++) {
                    dstData[i] = (sbyte)darkPassData[i];
                }

            }
            // The short path returns before the persistence mask, closing and frame blend, so it
            // neither reads nor updates the temporal history fields.
            if (simplifyCardiacColor) {
                dstData = medianFilteringColor_Simplified(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, 1, 3);
                dstData = interpolateColor2S(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);

                sampleCount *= 2;

                if (enableDoubleLine) {
                    dstData = interpolateColor2L(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
                    lineCount = lineCount * 2 - 1;
                }

                return dstData;
            }

            dstData = medianFilteringColor(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, times, size);
            if (meanTimes > 0) {
                dstData = meanFilteringColor(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, meanTimes, meanSize);
            }

            dstData = maskMeanColor(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);
            // The samples are doubled to 512 per line, so the later sample bounds are used
            // unhalved.
            dstData = interpolateColor2S(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);

            sampleCount *= 2;
            if (enableDoubleLine) {
                dstData = interpolateColor2L(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
                lineCount = lineCount * 2 - 1;
            }

            for (int i = 0; i < 1; ++i) {
                dstData = closeColor(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
            }

            // procColor uses the same prevColorData and, through maskMeanColor, the same
            // colorDataSequence, so both entry points feed one history.
            dstData = frameSmoothColor(dstData, lineCount, sampleCount, sampleStart, sampleEnd);

            return dstData;
        }

        public byte[] procPowerEx(byte[] suffixDataS, byte[] rawData, int lineStart, int lineEnd, int sampleStart, int sampleEnd) {

            int lineCount = lineEnd - lineStart + 1;
            if (enableDoubleLine) {
                lineCount = lineEnd / 2 - lineStart / 2 + 1;
            }
            int sampleCount = 256;

            // The two copies keep the caller's suffixDataS unchanged: dstData is filtered in place
            // by later steps, and suffixData stays intact as the dark-pass source.
            byte[] dstData = new byte[suffixDataS.Length];
            byte[] suffixData = new byte[suffixDataS.Length];
            System.Array.Copy(suffixDataS, dstData, suffixDataS.Length);
            System.Array.Copy(suffixDataS, suffixData, suffixDataS.Length);

            int times = 1;
            int size = 3;
            if (medianSmoothLevel == 1) {
                times = 2;
                size = 3;
            }
            else if (medianSmoothLevel == 2) {
                times = 1;
                size = 5;
            }
            else {
                times = 1;
                size = 3;
            }

            int meanTimes = 0;
            int meanSize = 3;
            if (meanSmoothLevel == 1) {
                meanTimes = 1;
                meanSize = 3;
            }
            else if (meanSmoothLevel == 2) {
                meanTimes = 2;
                meanSize = 3;
            }

            if (enableDarkPassFilter) {
                // dstData becomes the shared darkPassFilter buffer, and the in-place median below
                // then writes into it.
                dstData = darkPassFilter(suffixData, rawData, lineStart, lineEnd, darkPassFilterGate);
            }

            // As in procColorEx, the short path skips the persistence mask, closing and frame
            // blend.
            if (simplifyCardiacColor) {
                dstData = medianFilteringPower_Simplified(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, 1, 3);
                dstData = interpolatePower2S(dstData, lineCount, 256, sampleStart / 2, sampleEnd / 2);

                sampleCount *= 2;

                if (enableDoubleLine) {
                    dstData = interpolatePower2L(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
                    lineCount *= 2;
                }

                return dstData;
            }

            dstData = medianFilteringPower(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, times, size);
            if (meanTimes > 0) {
                dstData = meanFilteringPower(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2, meanTimes, meanSize);
            }

            dstData = maskMeanPower(dstData, lineCount, sampleCount, sampleStart / 2, sampleEnd / 2);

            // 256 here equals sampleCount, which still holds the input width at this point.
            dstData = interpolatePower2S(dstData, lineCount, 256, sampleStart / 2, sampleEnd / 2);

            sampleCount *= 2;

            if (enableDoubleLine) {
                dstData = interpolatePower2L(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
                lineCount = lineCount * 2 - 1;
            }

            for (int i = 0; i < 1; ++i) {
                dstData = closePower(dstData, lineCount, sampleCount, sampleStart, sampleEnd);
            }

            // procPower uses the same prevPowerData and powerDataSequence, so mixing both entry
            // points on one instance blends frames from either.
            dstData = frameSmoothPower(dstData, lineCount, sampleCount, sampleStart, sampleEnd);

            return dstData;
        }

    }

}
