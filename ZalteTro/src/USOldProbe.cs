namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// First-generation probe: B-mode only, driven by the plain driver of USProbe.
    /// </summary>
    public class USOldProbe : USProbe
    {
        protected USOldProbe()
        {
        }

        public USOldProbe(string ssid) : base(ssid)
        {
        }
    }
}
