/*
 * Holds one older power Doppler frame with its USRawPower block. IsPowerImage marks the kind, and
 * ColorFocusList asks the frame's own probe for the focus list of the stored focusPos.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Power Doppler frame of the older colour generation.
    /// </summary>
    public class USPowerImage : USEnhanceImage
    {
        public USRawPower rawPower;

        /// <summary>
        /// probeCap must be a USColorProbe and rawPower must be set, or the cast or the field
        /// access throws.
        /// </summary>
        public float[] ColorFocusList()
        {
            return ((USColorProbe)probeCap).ColorFocusList(rawPower.focusPos);
        }

        public override bool IsPowerImage()
        {
            return true;
        }
    }

    public class USRawPower
    {
        public int sampleStart;
        public int sampleEnd;
        public int steerDegree;
        public int gain;
        public int focusPos;
        public int lineStart;
        public int lineEnd;
        public int[] lines = new int[16];
        public byte[] powerData;
        public byte[] interpolatedPowerData;
    }
}
