/*
 * Precomputes a table of 13×13 integer kernels, one oriented Gaussian-shaped blob for each of 16
 * widths, 16 directions and three levels. getInstance builds the table once, under a lock. For
 * each level, prepareParams fills the shared width tables Wx and Wy and the angle table. makePSF
 * then writes one kernel into mPSFs and its normalizer into mNorm. Kernels are stored back to back
 * with level 0 first, so the kernel for level, sharp and dir starts at (level*256 + sharp*16 +
 * dir)*169.
 */
using System;

namespace ZalteTro.ZalteTro
{
    internal class PSFPool
    {
        public const int PSF_LEVEL_HIGH = 0;
        public const int PSF_LEVEL_MID = 1;
        public const int PSF_LEVEL_LOW = 2;
        private const int KERNEL_SIZE = 13;
        private const int SHARP_NUM = 16;
        private const int DIR_NUM = 16;

        private static PSFPool theInstance = null;
        private static object mylock = new object();

        private int[] mPSFs;
        private int[] mNorm;
        private int QsclInit;
        private int QnormInit;

        private double[] Wx = new double[16];
        private double[] Wy = new double[16];
        private double[] angles = new double[16];

        public static PSFPool getInstance()
        {
            lock (mylock)
            {
                if (theInstance == null)
                {
                    theInstance = new PSFPool();
                    theInstance.CalcPSFs();
                }
            }
            return theInstance;
        }
        public PSFPool() { }
        public int[] getPSFs() { return mPSFs; }
        /// <summary>
        /// The offset has no level term, so this copies a kernel of the first level only. Example:
        /// sharp 1 and dir 2 start at 18*169 = 3042.
        /// </summary>
        public int[] getPSF(int sharp, int dir)
        {
            int[] psf = new int[13 * 13];
            int st = (sharp * 16 + dir) * KERNEL_SIZE * KERNEL_SIZE;
            System.Array.Copy(mPSFs, st, psf, 0, 13 * 13);
            return psf;
        }
        protected int getKernelSize() { return KERNEL_SIZE; }
        /// <summary>
        /// prepareParams must run before each level's makePSF calls, because it rewrites the shared
        /// width tables and scale fields.
        /// </summary>
        private void CalcPSFs()
        {
            if (mPSFs != null) return;
            this.mPSFs = new int[3 * SHARP_NUM * DIR_NUM * KERNEL_SIZE * KERNEL_SIZE];
            this.mNorm = new int[3 * SHARP_NUM * DIR_NUM]; //calc norm while making psf
            prepareParams(PSF_LEVEL_HIGH);
            for (int sharp = 0; sharp < 16; sharp++)
            {
                for (int dir = 0; dir < 16; dir++)
                {
                    makePSF(sharp, dir, PSF_LEVEL_HIGH);
                }
            }
            prepareParams(PSF_LEVEL_MID);
            for (int sharp = 0; sharp < 16; sharp++)
            {
                for (int dir = 0; dir < 16; dir++)
                {
                    makePSF(sharp, dir, PSF_LEVEL_MID);
                }
            }
            prepareParams(PSF_LEVEL_LOW);
            for (int sharp = 0; sharp < 16; sharp++)
            {
                for (int dir = 0; dir < 16; dir++)
                {
                    makePSF(sharp, dir, PSF_LEVEL_LOW);
                }
            }
        }
        /// <summary>
        /// Builds a logistic S-curve over length points spaced evenly from start to end. It then
        /// rescales the curve so its first and last values are exactly start and end.
        /// </summary>
        private void makeCurve(double[] dstCurve, int length, double start, double end, double breakpoint, double slop)
        {
            double sep = (end - start) / (length - 1);
            dstCurve[0] = start;
            dstCurve[length - 1] = end;
            for (int i = 1; i < length - 1; i++)
                dstCurve[i] = start + i * sep;
            // slop sets the steepness around breakpoint. With start 0, end 1 and breakpoint 1,
            // every point lies at or left of the midpoint, so only the lower half of the S is
            // used.
            for (int i = 0; i < length; i++)
                dstCurve[i] = start + (end - start) / (1 + Math.Exp(-slop * 4 * (dstCurve[i] - breakpoint)));
            if (length > 0)
            {
                double tmp = dstCurve[0];
                double tmp1 = dstCurve[length - 1];
                for (int i = 0; i < length; i++)
                    dstCurve[i] = start + (end - start) * (dstCurve[i] - tmp) / (tmp1 - tmp);
            }
        }
        /// <summary>
        /// Wx runs from the level's base width up to three times that width, and Wy runs from the
        /// base down to 1. For the high level the base is 10, so Wx goes from 10 to 30 while Wy
        /// goes from 10 to 1.
        /// </summary>
        private void prepareParams(int psf_level)
        {
            makeCurve(this.Wx, 16, 0, 1, 1, 0.5);
            makeCurve(this.Wy, 16, 0, 1, 1, 0.5);

            double tmp = 10;
            if (psf_level == PSF_LEVEL_MID) tmp = 8;
            else if (psf_level == PSF_LEVEL_LOW) tmp = 6;
            double w1_min = tmp;
            double w1_max = tmp * 3;
            for (int i = 0; i < 16; i++)
            {
                Wx[i] = w1_min + Wx[i] * (w1_max - w1_min);
                Wy[i] = w1_min - Wy[i] * (w1_min - 1);
            }

            for (int i = 0; i < 16; i++)
            {
                // 16 steps of 11.25 degrees cover 0 to 168.75 degrees, half a turn. This is enough
                // because each kernel is unchanged by a 180-degree turn.
                angles[i] = 11.25 * i;
            }

            int phi_bits = 8;
            int norm_bits = 22;

            // QsclInit is 127, the value the kernel peak is scaled to. QnormInit is 4194304.
            QsclInit = (1 << (phi_bits - 1)) - 1;
            QnormInit = 1 << norm_bits;
        }

        /// <summary>
        /// Samples the rotated blob at every cell relative to the centre cell (6,6), using the
        /// squared widths as the divisors along the two rotated axes.
        /// </summary>
        private void makePSF(int sharp, int dir, int psf_level)
        {
            int idx = sharp * 16 + dir;
            if (psf_level == PSF_LEVEL_MID) idx += 256;
            else if (psf_level == PSF_LEVEL_LOW) idx += 512;
            int _base = idx * KERNEL_SIZE * KERNEL_SIZE;
            double w1 = Wx[sharp] * Wx[sharp];
            double w2 = Wy[sharp] * Wy[sharp];

            double angle = -Math.PI * angles[dir] / 180;
            double[] dpsf = new double[13 * 13];

            int count = 0;
            int center = KERNEL_SIZE / 2;
            for (int i = 0; i < KERNEL_SIZE; i++)
            {
                for (int j = 0; j < KERNEL_SIZE; j++)
                {
                    double x1 = Math.Cos(angle) * (i - center) + Math.Sin(angle) * (j - center);
                    double y1 = -Math.Sin(angle) * (i - center) + Math.Cos(angle) * (j - center);
                    double phi = Math.Exp(-Math.PI * (x1 * x1 / w1 + y1 * y1 / w2));
                    dpsf[count++] = phi;
                }
            }
            double max = dpsf[0];
            double min = dpsf[0];
            for (int i = 1; i < 13 * 13; i++)
            {
                if (dpsf[i] < min) min = dpsf[i];
                else if (dpsf[i] > max) max = dpsf[i];
            }
            // exp gives only positive values, and the centre cell gives exp(0) = 1, so the centre
            // is the maximum and scales to exactly 127.
            if (min < 0 && -min > max) max = -min;
            //如果为负数
            for (int i = 0; i < 13 * 13; i++)
            {
                dpsf[i] /= (double)max;
                dpsf[i] *= (double)QsclInit;
            }
            for (int i = 0; i < 169; i++)
            {
                // The cast truncates toward zero, so a scaled value of 0.9 becomes 0.
                this.mPSFs[_base + i] = (int)dpsf[i];
            }

            // The normalizer is 2^22 divided by the sum of the scaled values before truncation,
            // rounded to the nearest integer.
            double psum = 0.0;
            for (int i = 0; i < 169; i++)
                psum += dpsf[i];
            int norm = (int)(QnormInit / psum + 0.5);
            this.mNorm[idx] = norm;
        }
    }
}
