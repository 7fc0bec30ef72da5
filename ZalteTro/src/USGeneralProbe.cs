/*
 * Probe variant with no default parameters to load. Its MakeDriver pairs a new USGeneralDriver
 * with a plain USPackager sized by the imaging line count, and points the driver back at this
 * probe.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// 简易传感器
    /// 采用默认产品指令与电脑交互
    /// </summary>
    public class USGeneralProbe : USProbe
    {
        protected USGeneralProbe()
        {
        }

        public USGeneralProbe(string ssid)
          : base(ssid)
        {
        }

        public override USDriver MakeDriver()
        {
            USGeneralDriver usGeneralDriver = new USGeneralDriver();
            usGeneralDriver.thePackager = new USPackager(this.imagingParameter.lineCount, 0);
            usGeneralDriver.theProbe = this;
            return usGeneralDriver;
        }

        public override void loadDefaultParams()
        {
        }
    }
}
