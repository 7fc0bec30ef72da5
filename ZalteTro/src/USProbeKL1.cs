/*
 * Configures a linear probe type with B-mode settings only. The constructor sets imagingParameter
 * and enhanceParameter fields and passes seven exam presets to MakeExaminationSettings. Unlike the
 * colour probe classes, it sets no colorParameter values, does not call loadDefaultParams itself
 * and overrides no methods.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeKL1 : USKeyProbe
    {
        protected USProbeKL1() { }
        /// <summary>
        /// USProbeKL1构造器
        /// </summary>
        /// <param name="ssid">探头SSID wifi名称</param>
        public USProbeKL1(String ssid) : base(ssid)
        {
            // 探头序列号匹配值 KLA
            MakeProbeSN("KLA");
            // 图像参数
            imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            // The width 33.6 is given both to LINEAR_PROBE_SECTOR_ANGLE and to linearWidth below;
            // keep the two values equal when changing either.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(33.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 33.6f;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 40;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);//灰阶表
            imagingParameter.originSampleRate = 50000000;//原始采样率 Hz
            // abstractRate, like usingSample and namicDepth, is filled at indices 0 to 3.
            imagingParameter.abstractRate[0] = 5;
            imagingParameter.abstractRate[1] = 8;
            imagingParameter.abstractRate[2] = 10;
            imagingParameter.abstractRate[3] = 13;

            // 图像增强参数
            enhanceParameter.focusCount = 3;//聚焦点个数
            // Every row of focusPos gets the same three positions, 10, 20 and 30, in columns 0 to
            // 2, which matches focusCount 3.
            enhanceParameter.focusPos[0, 0] = 10; enhanceParameter.focusPos[0, 1] = 20; enhanceParameter.focusPos[0, 2] = 30;//聚焦位置
            enhanceParameter.focusPos[1, 0] = 10; enhanceParameter.focusPos[1, 1] = 20; enhanceParameter.focusPos[1, 2] = 30;
            enhanceParameter.focusPos[2, 0] = 10; enhanceParameter.focusPos[2, 1] = 20; enhanceParameter.focusPos[2, 2] = 30;
            enhanceParameter.focusPos[3, 0] = 10; enhanceParameter.focusPos[3, 1] = 20; enhanceParameter.focusPos[3, 2] = 30;
            enhanceParameter.harmonicFocusCount = 2;//谐波聚焦点个数
            // With harmonicFocusCount 2, only columns 0 and 1 are written, holding 15 and 30 in
            // every row.
            enhanceParameter.harmonicFocusPos[0, 0] = 15; enhanceParameter.harmonicFocusPos[0, 1] = 30;//谐波聚焦位置
            enhanceParameter.harmonicFocusPos[1, 0] = 15; enhanceParameter.harmonicFocusPos[1, 1] = 30;
            enhanceParameter.harmonicFocusPos[2, 0] = 15; enhanceParameter.harmonicFocusPos[2, 1] = 30;
            enhanceParameter.harmonicFocusPos[3, 0] = 15; enhanceParameter.harmonicFocusPos[3, 1] = 30;
            enhanceParameter.frequency = 7.5f;// MHz
            enhanceParameter.harmonicFrequency = 10f; // MHz

            // 检查预设值
            string sets = "{" +
                            "'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                            "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                            "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                            "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                            "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                            "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                            "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                          "}";
            // The seven presets use identical keys. Thyroid, vascular and carotid use focuspos 3.
            // Msk alone turns harmonic off and uses dr 80 instead of 70.
            MakeExaminationSettings(sets);

        }
    }
}
