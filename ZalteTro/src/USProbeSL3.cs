/*
 * Sets up one linear probe, 25.6 wide, with 128 lines of 512 samples at every index, a 1.0 gray
 * map and 50000000 as originSampleRate, then passes its examination settings.
 */
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ZalteTro.ZalteTro
{
    public class USProbeSL3 : USOldProbe
    {
        public USProbeSL3(string ssid) : base(ssid)
        {
            MakeProbeSN("WHP");

            imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            // The argument to LINEAR_PROBE_SECTOR_ANGLE must stay equal to linearWidth, 25.6.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;

            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 50;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1.0f);

            imagingParameter.originSampleRate = 50000000;

            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            // Seven sections holding only gain and zoom: thyroid has gain 80 and zoom 3, msk has
            // gain 40 and zoom 1, and the other five have gain 60 and zoom 2.
            var settingsJson = "{'thyroid':{'gain':80,'zoom':3},'smallParts':{'gain':60,'zoom':2},'pediatrics':{'gain':60,'zoom':2},'vascular':{'gain':60,'zoom':2},'carotid':{'gain':60,'zoom':2},'breast':{'gain':60,'zoom':2},'msk':{'gain':40,'zoom':1}}";
            this.MakeExaminationSettings(settingsJson);
        }
    }
}
