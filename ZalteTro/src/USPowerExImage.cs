/*
 * Holds one power Doppler frame: USPowerExImage is the frame, and its USRawExPower carries the
 * gate, steering, gain, pulse rate and power data taken with it.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Power Doppler frame of the current colour generation.
    /// </summary>
    public class USPowerExImage : USEnhanceImage
    {
        public USRawExPower rawPower;

        /// <summary>
        /// Overrides the false default of USRawImage, so code holding a plain USRawImage can tell
        /// this frame kind apart.
        /// </summary>
        public override bool IsPowerExImage()
        {
            return true;
        }
    }

    public class USRawExPower
    {
        public int sampleStart;
        public int sampleEnd;
        public int steerDegree;
        public int lineStart;
        public int lineEnd;
        public int gain;
        public int focusPos;
        public int PRF;
        public float f0;
        public int WFIndex;
        public byte[] rawPowerData;
        public byte[] procedPowerData;
    }
}
