/*
 * Configures a curved 80-degree, 128-line probe with a parameterised gray map and exam presets,
 * and builds a general driver whose packager is sized by the line count. MakeDriver reads the
 * constructor's values again, so lineCount must already be set when the driver is made.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSV2 : USGeneralProbe
    {
        protected USProbeSV2() { }

        public USProbeSV2(String ssid) : base(ssid)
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
            // Uses the same four-argument MapTableS gray map as USProbeSV1E, in place of numbered
            // table 1.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableS(
                -0.026, 1,
                0.27450980392156865, 1.05);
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

        public override USDriver MakeDriver()
        {
            USGeneralDriver driver = new USGeneralDriver();
            // Sizing the packager from lineCount makes it 128 here and keeps it in step with any
            // change to the line count.
            USPackager packager = new USPackager(imagingParameter.lineCount, 0);
            driver.thePackager = packager;
            driver.theProbe = this;
            // The BM line is set to the middle line, 128 / 2 = 64.
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }
    }
}
