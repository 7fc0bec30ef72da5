/*
 * Defines a WiFi sector probe that scans 128 lines of 512 samples across four depth levels; the
 * constructor fills the inherited imaging parameters with these values. MakeDriver builds the
 * driver stack that serves the probe by linking a driver, a WiFi core and a packager. The driver
 * holds a reference back to this probe and starts its M-line at the centre of the image.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /**
     * 
     * Handheld High Density Probe.
     * WiFi version.
     * 
     */
    public class USProbeHD2 : USGeneralProbe
    {
        /// <summary>
        /// Sets no serial and no imaging parameters; it is reachable only from derived types.
        /// </summary>
        protected USProbeHD2() { }

        public USProbeHD2(String ssid)
            : base(ssid)
        {
            MakeProbeSN("WMP");
            imagingParameter.deadRegion = 16;
            imagingParameter.sectorAngle = 1.3962634f;
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // These four entries use the same depth-level index as namicDepth and abstractRate
            // below; level 0, for example, keeps 280 of the 512 samples.
            imagingParameter.usingSample[0] = 280;
            imagingParameter.usingSample[1] = 392;
            imagingParameter.usingSample[2] = 450;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 100;
            imagingParameter.namicDepth[1] = 140;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 180;


            // The gray map comes from the shared GrayMapTable instance rather than being built per
            // probe.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableS(-0.026, 1, 0.27450980392156865, 1.05);

            imagingParameter.originSampleRate = 2.222222e6f;
            imagingParameter.abstractRate[0] = 1;
            imagingParameter.abstractRate[1] = 1;
            imagingParameter.abstractRate[2] = 1;
            imagingParameter.abstractRate[3] = 1;
        }

        public override bool Is5GProbe() { return true; }

        public override USDriver MakeDriver()
        {
            USGeneralDriver driver = new USGeneralDriver();
            driver.theProbe = this;
            // The core receives the driver when it is built, and the driver receives the core
            // later, so the two hold references to each other.
            NTDriverWiFiCore driverCore = new NTDriverWiFiCore(driver);
            NTPackager packager = new NTPackager();
            driverCore.setPackager(packager);
            driverCore.setHost("203.0.113.1");

            driver.setDriverCore(driverCore);
            // The M-line starts at the middle line: 128 / 2 = 64.
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }
    }
}
