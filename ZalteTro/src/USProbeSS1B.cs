/*
 * Sets up a convex probe. The constructor fills the shared imagingParameter with geometry, depth
 * segments and a gray map, then registers per-exam gain and zoom defaults from a string.
 * MakeDriver builds a general driver bound to this probe. It wraps the driver in a Wi-Fi core with
 * a fixed host and a packager, then sets the BM line to the middle line.
 */
using System;

namespace ZalteTro.ZalteTro
{
    //凸阵探头实现
    public class USProbeSS1B : USGeneralProbe
    {
        public USProbeSS1B(String ssid) : base(ssid)
        {
            MakeProbeSN("WSP");
            //通用成像配置
            imagingParameter.deadRegion = 41.0f;
            imagingParameter.sectorAngle = 1.361356866096666f;
            // Because isLinear is false, sectorAngle carries the geometry and linearWidth stays at
            // 0.
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0.0f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 90;  // 不同深度采样时间分段L1:<90mm,L2:90-120mm,L3:120-160mm,L4:160-200
            imagingParameter.namicDepth[1] = 120;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1.3f);
            imagingParameter.originSampleRate = 50.0E6f;  // 采样率
            imagingParameter.abstractRate[0] = 11;    // 不同深度的抽取倍率
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 25;

            //建立参数配置
            string examSettings = "{\'abdomen\':{\'gain\':80,\'zoom\':3},\'gynecology\':{\'gain\':60,\'zoom\':2},\'obstetric\':{\'gain\':60,\'zoom\':2},\'cardiac\':{\'gain\':60,\'zoom\':2},\'urology\':{\'gain\':60,\'zoom\':2},\'kidney\':{\'gain\':40,\'zoom\':1}}";
            // Each exam name maps to a gain and a zoom. For example, kidney gets gain 40 and zoom
            // 1, and abdomen gets gain 80 and zoom 3.
            MakeExaminationSettings(examSettings);
        }
        public override USDriver MakeDriver()
        {
            // The driver is tied to this probe through theProbe before the core wraps it.
            USGeneralDriver theD = new USGeneralDriver() { theProbe = this };
            NTDriverWiFiCore driverCore = new NTDriverWiFiCore(theD);
            NTPackager packager = new NTPackager();
            driverCore.setPackager(packager);
            driverCore.setHost("190.166.4.1");
            theD.setDriverCore(driverCore);
            // Starts at the middle line: 128 / 2 gives 64.
            theD.SetBMLine(imagingParameter.lineCount / 2);
            return theD;
        }
        public override bool Is5GProbe() { return true; }
        public override bool IsTi5GProbe() { return true; }
    }
}
