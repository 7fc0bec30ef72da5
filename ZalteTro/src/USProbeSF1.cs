/*
 * Defines three probe classes that share one imaging table: linear, 38.4 wide, 128 lines of 512
 * samples, with usingSample[2] set to 395 while the other three indices keep 512. USProbeSF1
 * derives from USOldProbe and USProbeSF1A from USGeneralProbe, and both have only a constructor.
 * USProbeSF2 also derives from USGeneralProbe, but builds its own driver and returns true from
 * Is5GProbe. The three constructors repeat the same values, so a change to the shared table must
 * be made in each one.
 */
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ZalteTro.ZalteTro
{
    public class USProbeSF1 : USOldProbe
    {
        public USProbeSF1(string ssid) : base(ssid)
        {
            MakeProbeSN("WFP");

            imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            // sectorAngle is derived from the width by LINEAR_PROBE_SECTOR_ANGLE, so its argument
            // must stay equal to linearWidth.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true; ;
            imagingParameter.linearWidth = 38.4f;

            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            // Index 2 alone uses 395 of the 512 samples; indices 0, 1 and 3 use all 512.
            imagingParameter.usingSample[2] = 395;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 45;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 120;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1.1f);

            imagingParameter.originSampleRate = 50000000;

            imagingParameter.abstractRate[0] = 6;
            imagingParameter.abstractRate[1] = 8;
            imagingParameter.abstractRate[2] = 13;
            imagingParameter.abstractRate[3] = 15;
        }
    }

    public class USProbeSF1A : USGeneralProbe
    {
        public USProbeSF1A(string ssid) : base(ssid)
        {
            MakeProbeSN("WFP");

            imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            // Same width rule as in USProbeSF1: the argument to LINEAR_PROBE_SECTOR_ANGLE must
            // equal linearWidth.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true; ;
            imagingParameter.linearWidth = 38.4f;

            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 395;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 45;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 120;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1.1f);

            imagingParameter.originSampleRate = 50000000;

            imagingParameter.abstractRate[0] = 6;
            imagingParameter.abstractRate[1] = 8;
            imagingParameter.abstractRate[2] = 13;
            imagingParameter.abstractRate[3] = 15;
        }
    }


    public class USProbeSF2 : USGeneralProbe
    {
        public USProbeSF2(string ssid) : base(ssid)
        {
            MakeProbeSN("WFP");

            imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true; ;
            imagingParameter.linearWidth = 38.4f;

            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 395;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 45;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 120;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1.1f);

            imagingParameter.originSampleRate = 50000000;

            imagingParameter.abstractRate[0] = 6;
            imagingParameter.abstractRate[1] = 8;
            imagingParameter.abstractRate[2] = 13;
            imagingParameter.abstractRate[3] = 15;
        }

        public override USDriver MakeDriver()
        {

            // Builds the driver directly rather than through base.MakeDriver, then wires it to a
            // WiFi core that holds an NTPackager and a fixed host string. SetBMLine uses 128 / 2 =
            // 64.
            USGeneralDriver theDriver = new USGeneralDriver() { theProbe = this };

            NTDriverWiFiCore driverWiFiCore = new NTDriverWiFiCore(theDriver);

            NTPackager packager = new NTPackager();
            driverWiFiCore.setPackager(packager);

            driverWiFiCore.setHost("203.0.113.1");

            theDriver.setDriverCore(driverWiFiCore);

            theDriver.SetBMLine(imagingParameter.lineCount / 2);

            return theDriver;
        }

        /// <summary>
        /// Only USProbeSF2 overrides this in this file; USProbeSF1 and USProbeSF1A keep whatever
        /// their bases return.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;
        }
    }
}
