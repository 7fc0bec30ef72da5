/*
 * Declares an image type that reports itself as an extended color image, plus a plain holder for
 * its gate, steer, gain, PRF and waveform values, raw color bytes and processed signed color data.
 */
namespace ZalteTro.ZalteTro
{
    public class USColorExImage : USEnhanceImage
    {
        public USRawExColor rawColor;

        public override bool IsColorExImage()
        {
            return true;
        }
    }

    public class USRawExColor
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

        public byte[] rawColorData;
        public sbyte[] procedColorData;   //处理后的彩色图像
    }
}
