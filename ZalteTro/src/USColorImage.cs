/*
 * Color image frame: USColorImage pairs the enhanced image with a USRawColor record of color
 * samples and their acquisition settings.
 */
namespace ZalteTro.ZalteTro
{
    public class USColorImage : USEnhanceImage
    {
        public USRawColor rawColor;

        public float[] ColorFocusList()
        {
            // The cast requires probeCap to be a USColorProbe, and rawColor.focusPos must index
            // its focus table.
            return ((USColorProbe)probeCap).ColorFocusList(rawColor.focusPos);
        }

        public override bool IsColorImage()
        {
            return true;
        }
    }

    public class USRawColor
    {
        public sbyte[] colorData;
        public int sampleStart;
        public int sampleEnd;
        public int steerDegree;
        public int gain;
        public int focusPos;

        // Frame Format
        public int lineStart;
        public int lineEnd;
        public int[] lines = new int[16];

        public sbyte[] interpolatedColorData;
    }
}
