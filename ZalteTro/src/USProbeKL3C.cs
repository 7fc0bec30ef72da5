/*
 * Configures a linear probe with colour Doppler, spectral Doppler and compounding. The constructor
 * fills imagingParameter, enhanceParameter and colorParameter, passes seven exam presets to
 * MakeExaminationSettings, and calls loadDefaultParams. That method passes true to
 * SetDefaultCompound and reads saved line positions computed from lineCount 128. MakeBCProcor
 * adjusts the base colour processor. MakeCompounder builds the compounder through InitWithParams
 * from the line and sample counts, a fixed pitch and a 7 degree angle, rather than from a depth
 * and a sector angle.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeKL3C : USColorExProbe
    {
        protected USProbeKL3C() { }
        /// <summary>
        /// USProbeKL3C构造器
        /// </summary>
        /// <param name="ssid">探头SSID wifi名称</param>
        public USProbeKL3C(String ssid) : base(ssid)
        {
            // 探头序列号匹配值 KLB
            MakeProbeSN("KLB");
            // 图像参数
            imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            // 38.4 feeds both LINEAR_PROBE_SECTOR_ANGLE and linearWidth. It also equals lineCount
            // 128 times the 0.30 pitch hard-coded in MakeCompounder, so all three must move
            // together.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // usingSample is 502 in every slot, ten below sampleCount 512.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);//灰阶表
            imagingParameter.originSampleRate = 40000000;//原始采样率 Hz
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            // 图像增强参数
            enhanceParameter.focusCount = 2;//聚焦点个数
            // Unlike the other linear classes, each row here has its own pair. Both values rise
            // from row 0, with 6 and 15, to row 3, with 15 and 30. focusCount 2 limits the writes
            // to columns 0 and 1.
            enhanceParameter.focusPos[0, 0] = 6; enhanceParameter.focusPos[0, 1] = 15;//聚焦位置
            enhanceParameter.focusPos[1, 0] = 9; enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 12; enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 15; enhanceParameter.focusPos[3, 1] = 30;
            enhanceParameter.harmonicFocusCount = 2;//谐波聚焦点个数
            // The harmonic pairs also rise by row, from 4 and 9 in row 0 to 12 and 25 in row 3,
            // and harmonicFocusCount 2 matches the two columns.
            enhanceParameter.harmonicFocusPos[0, 0] = 4; enhanceParameter.harmonicFocusPos[0, 1] = 9;//谐波聚焦位置
            enhanceParameter.harmonicFocusPos[1, 0] = 9; enhanceParameter.harmonicFocusPos[1, 1] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 9; enhanceParameter.harmonicFocusPos[2, 1] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 12; enhanceParameter.harmonicFocusPos[3, 1] = 25;
            enhanceParameter.frequency = 7.5f;// MHz
            enhanceParameter.harmonicFrequency = 10f; // MHz

            // 彩色多普勒参数
            colorParameter.bcFocusLevel = 4;//焦点等级
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;
            colorParameter.bcDeadRegion = 10;//死区
            colorParameter.bcMinVolume = 16;//探瞩范围
            // sampleCount is already 512, so this is 256 by integer division.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount/2;//探瞩范围
            colorParameter.bcPRFLevel = 4;//脉冲重复频率等级
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // 20f / 3 is float division, about 6.6667; bdF0 below uses the same expression.
            colorParameter.bcF0 = 20f/3;// MHz
            colorParameter.bcWFLevel = 16;//速度范围
            // Five steer angles, 0, 7, 12, -7 and -12, with bcSteerLevel equal to the number
            // filled. The spectral settings below repeat the same five.
            colorParameter.bcSteerLevel = 5;// 转向角个数
            colorParameter.bcSteerAngle[0] = 0;//转向角
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;//是否支持谐波

            // 多普勒波谱参数
            colorParameter.bdFocusLevel = 4;//焦点等级
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 25;
            colorParameter.bdPRFLevel = 4;//脉冲重复频率等级        
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;//进波数
            colorParameter.bdF0 = 20f/3;// MHz
            colorParameter.bdSteerLevel = 5;// 转向角个数     
            colorParameter.bdSteerAngle[0] = 0;//转向角
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            colorParameter.bdVolumeLevel = 3;//Volume个数     
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;//是否支持谐波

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
            // Of the seven presets, thyroid, vascular and carotid use focuspos 3. Msk alone
            // disables harmonic and uses dr 80.
            MakeExaminationSettings(sets);

            // 加载其他默认参数
            loadDefaultParams();
        }
        // 加载默认参数
        public override void loadDefaultParams()
        {
            // Base defaults run first, so the values set below override any the base assigns.
            base.loadDefaultParams();

            // 动态范围
            SetBdDefaultDynamicRange(40);
            // 复合成像
            SetDefaultCompound(true);

            // 彩色取样线开始位置
            USPreferences pref = USPreferences.GetInstance();
            // With lineCount 128, the fallbacks are 64 - 30 = 34 and 64 + 30 = 94 for the colour
            // lines and 64 for the PW line. A stored value under the matching key is used instead
            // of each fallback.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // PW取样线位置
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe() { return true; }

        #region 探头处理相关

        internal override BCProcor MakeBCProcor()
        {
            BCProcor bcProcor = base.MakeBCProcor();
            // Double-line is explicitly switched off, while double-sample and median smoothing
            // level 2 are switched on.
            bcProcor.setEnableDoubleLine(false);
            bcProcor.setEnableDoubleSample(true);
            bcProcor.setMedianSmoothLevel(2);
            return bcProcor;
        }
        // 3角度复合高角度处理参数
        public override USCompounder MakeCompounder()
        {
            // Collects four scale factors, for indices 0 to 3, from SampleScale to pass to the
            // compounder.
            float[] angleScale = new float[4];
            // 计算高角度采样像素映射比
            for (int i = 0; i < 4; i++)
            {
                float pixelScale = SampleScale(i);
                angleScale[i] = pixelScale;
            }
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            // This compounder uses InitWithParams with a pitch of 0.30 and an angle of 7 degrees
            // in radians.
            float pitch = 0.30f;
            // The angle is kept at full precision and only converted to float when stored.
            float angle = (float)(0.122173056);
            USCompounder compounder = new USCompounder();
            // InitWithParams takes the pitch in place of the focus depth and sector angle that
            // initWithLine takes.
            compounder.InitWithParams(lineCount, sampleCount, pitch, angle, angleScale);
            return compounder;
        }

        #endregion 
    }
}
