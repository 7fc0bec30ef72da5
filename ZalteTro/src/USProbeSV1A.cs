/*
 * Configures a curved probe with an 80-degree sector of 128 lines and registers a set of exam
 * presets. Driver creation is left to USGeneralProbe.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSV1A : USGeneralProbe
    {
        protected USProbeSV1A() { }

        public USProbeSV1A(String ssid) : base(ssid)
        {
            MakeProbeSN("WMP");
            imagingParameter.deadRegion = 16;
            // Converts 80 degrees to radians: 80 / 180 × π ≈ 1.396.
            imagingParameter.sectorAngle = (float)(80.0 / 180 * Math.PI);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // The used sample count grows across the four entries, from 280 up to the full
            // sampleCount of 512.
            imagingParameter.usingSample[0] = 280;
            imagingParameter.usingSample[1] = 392;
            imagingParameter.usingSample[2] = 450;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 100;
            imagingParameter.namicDepth[1] = 140;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 180;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            imagingParameter.originSampleRate = 2222222;
            imagingParameter.abstractRate[0] = 1;
            imagingParameter.abstractRate[1] = 1;
            imagingParameter.abstractRate[2] = 1;
            imagingParameter.abstractRate[3] = 1;

            // Six exam presets, each setting only gain and zoom. Abdomen has the highest values,
            // gain 80 with zoom 3, and kidney the lowest, gain 40 with zoom 1.
            String examSettings =
                    "{'abdomen':{'gain':80,'zoom':3},'gynecology':{'gain':60,'zoom':2}," +
                            "'obstetric':{'gain':60,'zoom':2},'cardiac':{'gain':60,'zoom':2}," +
                            "'urology':{'gain':60,'zoom':2},'kidney':{'gain':40,'zoom':1}}";
            MakeExaminationSettings(examSettings);
        }
    }
}
