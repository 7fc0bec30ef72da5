/*
 * Configures a linear probe type with B-mode settings only. The constructor writes
 * imagingParameter and enhanceParameter values and passes seven exam presets to
 * MakeExaminationSettings, then stops there. It does no colorParameter setup, makes no
 * loadDefaultParams call and has no overrides. Its width, 21.12, and its depth slots, 20 to 50,
 * are smaller than those of the KL1 class.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeKL2 : USKeyProbe
    {
        protected USProbeKL2() { }
        /// <summary>
        /// USProbeKL2构造器
        /// </summary>
        /// <param name="ssid">探头SSID wifi名称</param>
        public USProbeKL2(String ssid) : base(ssid)
        {
            // 探头序列号匹配值 KHA
            MakeProbeSN("KHA");
            // 图像参数
            imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            // 21.12 is passed both to LINEAR_PROBE_SECTOR_ANGLE and to linearWidth, so change the
            // two together.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(21.12f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 21.12f;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 50;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);//灰阶表
            imagingParameter.originSampleRate = 50000000;//原始采样率 Hz
            // These four abstractRate values, 3, 4, 5 and 7, fill the same indices 0 to 3 as
            // usingSample and namicDepth.
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            // 图像增强参数
            enhanceParameter.focusCount = 3;//聚焦点个数
            // Every row carries the focus positions 6, 12 and 20 in columns 0 to 2, as focusCount
            // 3 requires.
            enhanceParameter.focusPos[0, 0] = 6;enhanceParameter.focusPos[0, 1] = 12;enhanceParameter.focusPos[0, 2] = 20;//聚焦位置
            enhanceParameter.focusPos[1, 0] = 6;enhanceParameter.focusPos[1, 1] = 12;enhanceParameter.focusPos[1, 2] = 20;
            enhanceParameter.focusPos[2, 0] = 6;enhanceParameter.focusPos[2, 1] = 12;enhanceParameter.focusPos[2, 2] = 20;
            enhanceParameter.focusPos[3, 0] = 6;enhanceParameter.focusPos[3, 1] = 12;enhanceParameter.focusPos[3, 2] = 20;
            enhanceParameter.harmonicFocusCount = 2;//谐波聚焦点个数
            // Each row has two harmonic positions, 10 and 20, to match harmonicFocusCount 2.
            // Columns beyond 1 are not written.
            enhanceParameter.harmonicFocusPos[0, 0] = 10;enhanceParameter.harmonicFocusPos[0, 1] = 20;//谐波聚焦位置
            enhanceParameter.harmonicFocusPos[1, 0] = 10;enhanceParameter.harmonicFocusPos[1, 1] = 20;
            enhanceParameter.harmonicFocusPos[2, 0] = 10;enhanceParameter.harmonicFocusPos[2, 1] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 10;enhanceParameter.harmonicFocusPos[3, 1] = 20;
            enhanceParameter.frequency = 10;// MHz
            enhanceParameter.harmonicFrequency = 12; // MHz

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
            // These are the same seven presets and values as in the KL1 class. Thyroid, vascular
            // and carotid use focuspos 3; only msk has harmonic off and dr 80.
            MakeExaminationSettings(sets);
        }
    }
}
