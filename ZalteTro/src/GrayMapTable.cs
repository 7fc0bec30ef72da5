using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Grey maps from raw sample (0..255) to display grey scaled by 256, as the scan converter
    /// weighs two 8-bit interpolations and shifts by 16.
    /// </summary>
    public class GrayMapTable
    {
        private static GrayMapTable instance = new GrayMapTable();

        public static GrayMapTable GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Power curve: grey = 255 * (x / 255) ^ gamma.
        /// </summary>
        public int[] MapTable(float gamma)
        {
            return Make(x => Math.Pow(x, gamma));
        }

        /// <summary>
        /// Curve of a level: level 4 is linear, each level up or down changes gamma by 0.1.
        /// </summary>
        public int[] MapTableEx(int level)
        {
            return MapTable(1f + (level - 4) * 0.1f);
        }

        /// <summary>
        /// S curve: offset + gain * x^n / (x^n + knee^n) with n = 2 * steepness, clipped to 0..1.
        /// </summary>
        public int[] MapTableS(double offset, double gain, double knee, double steepness)
        {
            double n = 2 * steepness;
            return Make(x => offset + gain * Math.Pow(x, n) / (Math.Pow(x, n) + Math.Pow(knee, n)));
        }

        private static int[] Make(Func<double, double> curve)
        {
            int[] table = new int[256];
            for (int i = 0; i < table.Length; i++)
            {
                double y = Math.Max(0, Math.Min(1, curve(i / 255.0)));
                table[i] = (int)Math.Round(y * 255 * 256);
            }
            return table;
        }
    }
}
