/*
 * Configures a sector-scan Doppler probe that adds three-angle compounding to its B-mode setup.
 * The constructor fills imagingParameter, enhanceParameter and colorParameter, including compound
 * steers 0, +7 and -7. It passes six exam presets to MakeExaminationSettings and then calls
 * loadDefaultParams, which passes true to SetDefaultCompound and reads saved line positions
 * derived from lineCount. MakeCompounder builds the compounder from the same 60 degree sector and
 * 7 degree step, plus per-index scales from SampleScale. MakeBCProcor, MakePackager and
 * MakeReverter each adjust or replace a processing object.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeKC3CS : USColorExProbe
    {
        protected USProbeKC3CS() { }
        /// <summary>
        /// USProbeKC3CS构造器
        /// </summary>
        /// <param name="ssid">探头SSID wifi名称</param>
        public USProbeKC3CS(String ssid) : base(ssid)
        {
            // 探头序列号匹配值 KCx
            MakeProbeSN("KCB");

            // 图像参数
            imagingParameter.deadRegion = 60;
            // This is float 60f / 180f, about 0.3333, times double Math.PI, about 1.0472, then
            // cast to float. MakeCompounder recomputes this 60 degree angle in double instead of
            // reading sectorAngle, so the two must be changed together.
            imagingParameter.sectorAngle = (float)(60.0f / (180.0f) * Math.PI);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);//灰阶表
            imagingParameter.originSampleRate = 40000000;//原始采样率 Hz
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            // 图像增强参数
            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;//聚焦点个数
            enhanceParameter.focusPos[0, 0] = 40;//聚焦位置
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;//谐波聚焦点个数
            enhanceParameter.harmonicFocusPos[0, 0] = 40;//谐波聚焦位置
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;
            // compoundLevel 3 matches the three compoundSteer entries 0, 7 and -7. The 7 is the
            // same angle MakeCompounder passes in radians, 7 / 180 × π ≈ 0.1222.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;
            enhanceParameter.frequency = 3.2f;// MHz
            enhanceParameter.harmonicFrequency = 5f; // MHz

            // 彩色多普勒参数
            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;//焦点等级
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 20;//死区
            colorParameter.bcMinVolume = 16;//探瞩范围
            // Integer arithmetic with sampleCount already 512: 512 * 2 = 1024, and 1024 / 5 = 204
            // with the fraction dropped.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount*2/5;//探瞩范围
			// These two fields bound a line count between 16 and 80. The 80 equals lineCount 160 /
			// 2, but it is written as a literal, so it will not follow a lineCount change.
			colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 80;
            colorParameter.bcPRFLevel = 4;//脉冲重复频率等级
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;// MHz
            colorParameter.bcWFLevel = 16;//速度范围
            // Three colour steer angles, 0, 7 and -7, the same values as compoundSteer, with
            // bcSteerLevel kept equal to the number of slots filled.
            colorParameter.bcSteerLevel = 3;// 转向角个数
            colorParameter.bcSteerAngle[0] = 0;//转向角
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = -7;
            colorParameter.bcHarmonicAvailable = false;//是否支持谐波
                                                       
            // 多普勒波谱参数             
            colorParameter.bdFocusLevel = 4;//焦点等级      
            colorParameter.bdFocusPos[0] = 40;
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;
            colorParameter.bdPRFLevel = 4;//脉冲重复频率等级        
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 2.5f;// MHz
            colorParameter.bdSteerLevel = 1;// 转向角个数     
            colorParameter.bdSteerAngle[0] = 0;//转向角
            colorParameter.bdVolumeLevel = 3;//Volume个数     
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;//是否支持谐波

            // 检查预设值
            string sets = "{" +
                          "'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3}," +
                          "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                          "}";
            // All six presets have the same five keys. Abdomen alone uses focuspos 3, and cardiac
            // and urology alone enable harmonic.
            MakeExaminationSettings(sets);

            // 加载其他默认参数
            loadDefaultParams();
        }
        // 加载默认参数
        public override void loadDefaultParams()
        {
            // Base defaults are applied first, so the dynamic-range, compound and line settings
            // below take precedence over any the base sets.
            base.loadDefaultParams();

            // 动态范围
            SetBdDefaultDynamicRange(40);
            // 复合成像
            SetDefaultCompound(true);
            // 彩色取样线开始位置
            USPreferences pref = USPreferences.GetInstance();
            keyBCLineStart();
            // lineCount is 160 here, so the fallback colour lines are 50 and 110 and the PW line
            // is 80. A stored value under the matching key is used in place of each fallback.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // PW取样线位置
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe() { return true; }

        #region 探头处理相关

        internal override BCProcor MakeBCProcor()
        {
            // Adds double-sample handling and median smoothing level 2 to the base processor;
            // double-line is not switched on in this class.
            BCProcor bcProcor = base.MakeBCProcor();
            bcProcor.setEnableDoubleSample(true);
            bcProcor.setMedianSmoothLevel(2);
            return bcProcor;
        }

        public override USPackager MakePackager()
        {
            // Builds a new packager outright instead of adjusting a base-built one. Only the first
            // argument comes from the probe's parameters.
            return new USPackager(imagingParameter.lineCount, 40);
        }

        // 彩超数据反算
        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            // 等效变换数据点数
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            // Colour lines get half the B-scan samples, 512 / 2 = 256, while colorDoubled stays
            // false for this probe.
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = false;
            return reverter;
        }
        // 3角度复合高角度处理参数
        public override USCompounder MakeCompounder()
        {
            // Gathers four scale factors, one per index from 0 to 3, from SampleScale and hands
            // them to the compounder as one array.
            float[] angleScale = new float[4];
            // 计算高角度采样像素映射比
            for(int i =0; i < 4; i++)
            {
                float pixelScale = SampleScale(i);
                angleScale[i] = pixelScale;
            }
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            // These three values are literals, not reads of imagingParameter. beamAngle is 60 /
            // 180 × π ≈ 1.0472 rad and angle is 7 / 180 × π ≈ 0.1222 rad, mirroring sectorAngle
            // and the ±7 compound steers.
            double focusDepth = 60; // 所有聚焦深度约为6cm
            double beamAngle  = 60.0 / 180.0 * Math.PI; // 扇角
            double angle = 7.0 / 180.0 * Math.PI; // 3角度复合角度
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(lineCount,sampleCount,focusDepth,beamAngle,angle,angleScale);
            return compounder;
        }
        public override int defaultImageEnhaneMode() { return 2; }
        #endregion
    }
}
