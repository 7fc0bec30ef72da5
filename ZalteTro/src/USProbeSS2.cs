/*
 * Sets up a convex probe derived from USOldProbe by filling the inherited imagingParameter and
 * registering per-exam gain and zoom defaults. The driver and the other factories are not
 * overridden here, so they come from USOldProbe.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS2 : USOldProbe
    {
        public USProbeSS2(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");
            //通用成像配置
            imagingParameter.deadRegion = 60.0f;//近场无回波区(floatvalue)
            imagingParameter.sectorAngle = 1.0471975803375244f;//扇形角度
            imagingParameter.isLinear = false;//是否是线阵(boolvalue)
            imagingParameter.linearWidth = 0.0f;//线阵幅宽(floatvalue)
            imagingParameter.lineCount = 128;//成像线数（intvalue）
            imagingParameter.sampleCount = 512;//成像采样数（intvalue）
            // All four segments use the full 512 samples, because usingSample copies sampleCount
            // after it has been set.
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;//各段的最大采样数(intvalue,intvalue,...)
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 90;//各段的成像深度(floatvalue,floatvalue,...)
            imagingParameter.namicDepth[1] = 120;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;
            // Shares the line, sample, depth and decimation tables and the exam string with
            // USProbeSS1B. The two differ in deadRegion, sectorAngle and this gray map value,
            // which is 1.0 here and 1.3 there.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1.0f);//灰度映射表(intvalue,intvalue,...)
            imagingParameter.originSampleRate = 50.0E6f;//采样率(floatvalue)
            imagingParameter.abstractRate[0] = 11;//各段的抽取倍率(intvalue,intvalue,...)
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 25;
            //建立检查类型配置//examSettings定义了不同检查部位的参数默认值，包含增益和放大
            String examSettings = "{\'abdomen\':{\'gain\':80,\'zoom\':3},\'gynecology\':{\'gain\':60,\'zoom\':2},\'obstetric\':{\'gain\':60,\'zoom\':2},\'cardiac\':{\'gain\':60,\'zoom\':2},\'urology\':{\'gain\':60,\'zoom\':2},\'kidney\':{\'gain\':40,\'zoom\':1}}";
            // Kidney gets the lowest gain (40, zoom 1) and abdomen the highest (80, zoom 3).
            MakeExaminationSettings(examSettings);
        }
    }
}
