/*
 * Configures a sector-scan probe with colour and spectral Doppler settings. The public constructor
 * fills imagingParameter, enhanceParameter and colorParameter with fixed values and passes six
 * exam presets to MakeExaminationSettings. It then calls loadDefaultParams, which computes its
 * fallback line positions from the lineCount set earlier, so that call must stay last. The Make*
 * overrides take the objects the base class builds and add switches; the reverter's per-line
 * sample counts come from sampleCount.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeKC3C : USColorExProbe
    {
        /// <summary>
        /// Runs none of the setup below, so every parameter stays as the base class's parameterless
        /// constructor leaves it.
        /// </summary>
        protected USProbeKC3C() { }
        /// <summary>
        /// USProbeKC3C构造器
        /// </summary>
        /// <param name="ssid">探头SSID wifi名称</param>
        public USProbeKC3C(String ssid) : base(ssid)
        {
            // 探头序列号匹配值 KCx
            MakeProbeSN("KCB");

            // 图像参数
            imagingParameter.deadRegion = 60;
            // 60f / 180f is float arithmetic, about 0.3333; multiplied by the double Math.PI it
            // gives about 1.0472, which is narrowed back to float. That is a 60 degree sector in
            // radians.
            imagingParameter.sectorAngle = (float)(60.0f / (180.0f) * Math.PI);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // usingSample, namicDepth and abstractRate are each filled at indices 0 to 3. Here
            // every usingSample entry equals sampleCount, 512.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);//灰阶表
            imagingParameter.originSampleRate = 40000000;//原始采样率 Hz
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            // 图像增强参数
            enhanceParameter.focusCount = 1;//聚焦点个数
            // focusPos is two-dimensional. The first index runs from 0 to 3, and the second holds
            // up to focusCount positions, so with focusCount 1 only column 0 is written in each
            // row.
            enhanceParameter.focusPos[0, 0] = 40;//聚焦位置
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;//谐波聚焦点个数
            enhanceParameter.harmonicFocusPos[0, 0] = 40;//谐波聚焦位置
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;
            enhanceParameter.frequency = 3.2f;// MHz
            enhanceParameter.harmonicFrequency = 5f; // MHz

            // 彩色多普勒参数
            colorParameter.bcFocusLevel = 4;//焦点等级
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 10;//死区
            colorParameter.bcMinVolume = 16;//探瞩范围
            // Relies on sampleCount already being set above: 512 / 3 in integer division gives
            // 170.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;//探瞩范围
            colorParameter.bcPRFLevel = 4;//脉冲重复频率等级
            // The focus, PRF and steer level counts each equal the number of slots filled after
            // them, such as these 4 PRF values and the single steer angle; change a count and its
            // slots together.
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;// MHz
            colorParameter.bcWFLevel = 16;//速度范围
            colorParameter.bcSteerLevel = 1;// 转向角个数
            colorParameter.bcSteerAngle[0] = 0;//转向角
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
            colorParameter.bcHarmonicAvailable = false;//是否支持谐波

            // 检查预设值
            string sets = "{" +
                          "'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3}," +
                          "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                          "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                          "}";
            // All six presets share the same five keys. Only abdomen uses focuspos 3, and only
            // cardiac and urology turn harmonic on. The single-quoted string is passed whole.
            MakeExaminationSettings(sets);

            // 加载其他默认参数
            loadDefaultParams();
        }
        // 加载默认参数
        public override void loadDefaultParams()
        {
            // The base defaults are applied first, so the calls below replace any matching values
            // the base sets.
            base.loadDefaultParams();

            // 动态范围
            SetBdDefaultDynamicRange(40);
            // 复合成像
            SetDefaultCompound(false);

            // 彩色取样线开始位置
            USPreferences pref = USPreferences.GetInstance();
            // The constructor has set lineCount to 160, so the centred defaults passed as the
            // second argument are 80 - 30 = 50 and 80 + 30 = 110, a 60-line span. A value stored
            // under the same key is used instead of the default.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // PW取样线位置
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe() { return true; }

        #region 探头处理相关

        internal override BCProcor MakeBCProcor()
        {
            // Starts from the base-built processor and only switches on double-line and
            // double-sample handling before returning it.
            BCProcor bcProcor = base.MakeBCProcor();
            bcProcor.setEnableDoubleLine(true);
            bcProcor.setEnableDoubleSample(true);
            return bcProcor;
        }

        // 彩超数据反算
        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            // 等效变换数据点数
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            // Colour lines get half the B-scan sample count, 512 / 2 = 256, while the B-scan keeps
            // all 512. colorDoubled is set true alongside these counts.
            reverter.colorSamplePerLine = imagingParameter.sampleCount/2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = true;
            return reverter;
        }

        public override int defaultImageEnhaneMode() { return 1; }
        #endregion 

    }
}
