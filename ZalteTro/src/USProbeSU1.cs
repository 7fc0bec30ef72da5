/*
 * Configures a linear probe with 256 lines of 256 samples each and supplies a driver for it. The
 * constructor fills the imaging parameters inherited from USGeneralProbe. MakeDriver wires a
 * general driver to a fixed-size packager and back to this probe.
 */
using System;
using ZalteTro.ZalteTro.PICK;

namespace ZalteTro.ZalteTro
{
    public class USProbeSU1 : USGeneralProbe
    {
        public USProbeSU1(String ssid)
            : base(ssid)
        {
            MakeProbeSN("WUP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The sector angle comes from the linear helper applied to the same width of 180 that
            // linearWidth gets below, so the two values must be changed together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(180);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 180;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 256;
            imagingParameter.usingSample[0] = 256;
            imagingParameter.usingSample[1] = 256;
            imagingParameter.usingSample[2] = 256;
            imagingParameter.usingSample[3] = 256;
            imagingParameter.namicDepth[0] = 70;
            imagingParameter.namicDepth[1] = 100;
            imagingParameter.namicDepth[2] = 120;
            imagingParameter.namicDepth[3] = 160;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            imagingParameter.originSampleRate = 5e7f;
            imagingParameter.abstractRate[0] = 18;
            imagingParameter.abstractRate[1] = 26;
            imagingParameter.abstractRate[2] = 32;
            imagingParameter.abstractRate[3] = 40;
        }

        public override USDriver MakeDriver()
        {
            USGeneralDriver driver = new USGeneralDriver();
            // The packager takes the literal arguments 128 and 0 and is attached directly to the
            // driver, with no driver core in between.
            USPackager packager = new USPackager(128, 0);
            driver.thePackager = packager;
            driver.theProbe = this;
            return driver;

        }
    }
}
