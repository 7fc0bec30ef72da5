/*
 * Describes a 128-line sector probe with serial prefix "WSP" on the USGeneralProbe base. The
 * constructor writes imaging geometry plus four-level depth, abstract-rate and sampling tables,
 * then passes six gain/zoom presets to MakeExaminationSettings. No enhancement, colour or driver
 * settings are added, and the values match USProbeSS1 field for field.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS1A : USGeneralProbe
    {
        public USProbeSS1A(string ssid) : base(ssid)
        {
            // SN编码定义
            MakeProbeSN("WSP");

            // 绑定共有成像参数
            imagingParameter.deadRegion = 41;
            // Stored directly as a float constant, unlike the SS1S, SS2S and SS3 probes, which
            // compute 60 degrees in radians.
            imagingParameter.sectorAngle = 1.3613569f;
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 128;           //实际线数128线
            imagingParameter.sampleCount = 512;        //实际采样点数512
            imagingParameter.usingSample[0] = 512;     //根据动态深度变化的采样点数
            imagingParameter.usingSample[1] = 512;                                      //未使用
            imagingParameter.usingSample[2] = 512;                                      //未使用
            imagingParameter.usingSample[3] = 512;                                      //未使用

            // 绑定与灰度成像相伴的增强能力（这里的增强就不是用普通回波来增强分辨而是用谐波实验了）
            // 成像动态深度
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 120;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;

            // 映射表
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);

            // 抽取数
            imagingParameter.abstractRate[0] = 11;
            // Index i of abstractRate pairs with namicDepth[i], so these four values move with the
            // four depths 90 to 200. The sample rate that follows is 50 * 1e6, a double narrowed
            // to float.
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 25;
            // 采样率
            imagingParameter.originSampleRate = (float)(50 * 1e6);

            // JSON格式的超声检查项目设置
            String item = "{" +
                        "'abdomen':{'gain':80,'zoom':3}," +
                        "'gynecology':{'gain':60,'zoom':2}," +
                        "'obstetric':{'gain':60,'zoom':2}," +
                        "'cardiac':{'gain':60,'zoom':2}," +
                        "'urology':{'gain':60,'zoom':2}," +
                        "'kidney':{'gain':40,'zoom':1}}";
            // 设定超声项目缺省值
            MakeExaminationSettings(item);
        }
    }
}
