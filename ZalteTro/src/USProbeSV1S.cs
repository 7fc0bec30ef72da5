/*
 * Configures a curved 80-degree, 128-line probe on the USOldProbe base. Its geometry, gray map and
 * exam presets are the same as USProbeSV1A; only the base class differs, so driver creation and
 * all other behaviour come from USOldProbe.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSV1S : USOldProbe
    {
        protected USProbeSV1S() { }

        public USProbeSV1S(String ssid) : base(ssid)
        {
            MakeProbeSN("WMP");
            imagingParameter.deadRegion = 16;
            imagingParameter.sectorAngle = (float)(80.0 / 180 * Math.PI);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // usingSample rises from 280 to 512 while sampleCount stays at 512, so only the last
            // entry uses every sample.
            imagingParameter.usingSample[0] = 280;
            imagingParameter.usingSample[1] = 392;
            imagingParameter.usingSample[2] = 450;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 100;
            imagingParameter.namicDepth[1] = 140;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 180;
            // Uses numbered gray map table 1, the same table the linear probes use.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            imagingParameter.originSampleRate = 2222222;
            imagingParameter.abstractRate[0] = 1;
            imagingParameter.abstractRate[1] = 1;
            imagingParameter.abstractRate[2] = 1;
            imagingParameter.abstractRate[3] = 1;

            String examSettings =
                    "{'abdomen':{'gain':80,'zoom':3},'gynecology':{'gain':60,'zoom':2}," +
                            "'obstetric':{'gain':60,'zoom':2},'cardiac':{'gain':60,'zoom':2}," +
                            "'urology':{'gain':60,'zoom':2},'kidney':{'gain':40,'zoom':1}}";
            MakeExaminationSettings(examSettings);
        }
    }
}
