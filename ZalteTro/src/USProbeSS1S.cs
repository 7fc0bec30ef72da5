/*
 * Configures a 160-line sector probe with serial prefix "WSP" on USEnhanceProbe. The constructor
 * fills the imaging and gray-enhancement tables, with three standard and two harmonic focus points
 * per row, and registers six presets. In those presets, harmonic is on for cardiac and urology
 * only. MakeDriver keeps the base driver and only turns on flip-over in its packager.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS1S : USEnhanceProbe
    {
        protected USProbeSS1S() { }
        public USProbeSS1S(string ssid) : base(ssid)
        {
            // SN编码定义
            MakeProbeSN("WSP");

            // 绑定共有成像参数
            imagingParameter.deadRegion = 60;
            // 60 / 180f is float division, so the result is 60 degrees in radians, about 1.047.
            // Written as 60 / 180, it would be integer division and give 0.
            imagingParameter.sectorAngle = (float)(60 / 180f * System.Math.PI);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 160;           //实际线数160线
            imagingParameter.sampleCount = 512;        //实际采样点数512
            imagingParameter.usingSample[0] = 512;       //根据动态深度变化的采样点数
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;

            // 绑定与灰度成像相伴的增强能力（调用SDK方法将数据转换为图片）
            // 成像动态深度
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 130;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;
            // 映射表
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            // 抽取数
            imagingParameter.abstractRate[0] = 11;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 25;
            // 采样率
            imagingParameter.originSampleRate = (float)(50 * 1e6);

            // 绑定灰度增强能力
            // 成像增强焦点位置1.6.12.cm
            enhanceParameter.focusCount = 3;
            // Three columns per row match focusCount = 3. The harmonic rows below fill only two
            // columns, to match harmonicFocusCount = 2.
            enhanceParameter.focusPos[0, 0] = 20; enhanceParameter.focusPos[0, 1] = 40; enhanceParameter.focusPos[0, 2] = 60;
            enhanceParameter.focusPos[1, 0] = 30; enhanceParameter.focusPos[1, 1] = 50; enhanceParameter.focusPos[1, 2] = 70;
            enhanceParameter.focusPos[2, 0] = 30; enhanceParameter.focusPos[2, 1] = 50; enhanceParameter.focusPos[2, 2] = 80;
            enhanceParameter.focusPos[3, 0] = 30; enhanceParameter.focusPos[3, 1] = 60; enhanceParameter.focusPos[3, 2] = 100;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 30; enhanceParameter.harmonicFocusPos[0, 1] = 50;
            enhanceParameter.harmonicFocusPos[1, 0] = 30; enhanceParameter.harmonicFocusPos[1, 1] = 70;
            enhanceParameter.harmonicFocusPos[2, 0] = 40; enhanceParameter.harmonicFocusPos[2, 1] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 50; enhanceParameter.harmonicFocusPos[3, 1] = 100;
            // Both frequencies are double literals cast to float: 3.2 and 5.0.
            enhanceParameter.frequency = (float)3.2;
            enhanceParameter.harmonicFrequency = (float)5.0;

            // JSON格式的超声检查项目设置
            String item = "{"
                + "'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},"
                + "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            // 设定超声项目缺省值
            MakeExaminationSettings(item);
        }

        /// <summary>
        /// Flip-over is set on the packager of the driver returned by base.MakeDriver, so that
        /// driver must already have thePackager assigned.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USDriver driver = base.MakeDriver();
            driver.thePackager.EnableFlipOver(true);
            return driver;
        }
    }
}
