using System;

namespace Telvevan.Scores
{
    public class FastScore
    {
        public double FAST { get; set; }
    }

    public static class ScoreCaculator
    {
        /// <summary>
        /// The FAST score (FibroScan-AST, Newsome et al. 2020) of a liver stiffness in kPa, a CAP in dB/m and an AST
        /// in IU/l: e^x / (1 + e^x), x = -1.65 + 1.07 ln(AST) + 2.66e-8 CAP^3 - 63.3 / LSM.
        /// </summary>
        public static FastScore Fast(double stiffness, double cap, double ast)
        {
            var x = -1.65 + 1.07 * Math.Log(ast) + 2.66e-8 * Math.Pow(cap, 3) - 63.3 / stiffness;
            return new FastScore { FAST = Math.Exp(x) / (1 + Math.Exp(x)) };
        }
    }
}
