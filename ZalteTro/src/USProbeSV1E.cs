/*
 * Configures the same curved 80-degree, 128-line geometry as USProbeSV1A, but with a parameterised
 * gray map and no exam presets. It also builds a driver that communicates through a network core,
 * with power saving turned off.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSV1E : USGeneralProbe
    {
        protected USProbeSV1E() { }

        public USProbeSV1E(String ssid) : base(ssid)
        {
            MakeProbeSN("WMP");
            imagingParameter.deadRegion = 16;
            imagingParameter.sectorAngle = (float)(80.0 / 180 * Math.PI);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 280;
            imagingParameter.usingSample[1] = 392;
            imagingParameter.usingSample[2] = 450;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 100;
            imagingParameter.namicDepth[1] = 140;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 180;
            // The gray map is built from four explicit arguments through MapTableS instead of
            // taking numbered table 1.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableS(
                    -0.026, 1,
                    0.27450980392156865, 1.05);
            imagingParameter.originSampleRate = 2222222;
            imagingParameter.abstractRate[0] = 1;
            imagingParameter.abstractRate[1] = 1;
            imagingParameter.abstractRate[2] = 1;
            imagingParameter.abstractRate[3] = 1;
        }
        
        public override bool Is5GProbe()
        {
            return true;
        }

        public override USDriver MakeDriver()
        {
            USGeneralDriver driver = new USGeneralDriver();
            driver.theProbe = this;

            //packager       
            NTDriverWiFiCore core = new NTDriverWiFiCore(driver);
            NTPackager packager = new NTPackager();
            core.setPackager(packager);

            //core
            core.setHost("203.0.113.3");
            // The core receives its packager and host before it is attached to the driver.
            driver.setDriverCore(core);

            // Power saving is switched off, and the BM line is set to 64, the middle of the 128
            // lines.
            driver.enablePowerSave(false);
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }
    }
}
