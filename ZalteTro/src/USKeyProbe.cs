/*
 * Probe type that reports itself as key-operated. Its driver is a USKeyDriver whose packager has
 * flip-over and line mean enabled.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// 电子增强按键式探头
    /// </summary>
    public class USKeyProbe : USEnhanceProbe
    {
        protected USKeyProbe()
        {
        }

        public USKeyProbe(string ssid)
          : base(ssid)
        {
        }

        public override bool IsKeyProbe()
        {
            return true;
        }

        public override USDriver MakeDriver()
        {
            USKeyDriver usKeyDriver = new USKeyDriver();
            USPackager usPackager = new USPackager(this.imagingParameter.lineCount, 0);
            usPackager.EnableFlipOver(true);
            usPackager.EnableLineMean(true);
            usKeyDriver.thePackager = usPackager;
            usKeyDriver.theProbe = this;
            usKeyDriver.SetBMLine(this.imagingParameter.lineCount / 2);
            return usKeyDriver;
        }
    }
}
