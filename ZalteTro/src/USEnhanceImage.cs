namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// B-mode frame enhanced on the host, with the enhancement settings it was taken with.
    /// </summary>
    public class USEnhanceImage : USRawImage
    {
        public int dynamicRange;
        public int focusPos;
        public int enhanceLevel;
        public bool harmonic;
        public float biopsyEnhanceAngle;

        public override bool IsEnhanceImage()
        {
            return true;
        }
    }
}
