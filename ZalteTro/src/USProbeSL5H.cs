/*
 * Sets up a linear probe whose serial number uses the prefix "WLP". The constructor fills
 * imagingParameter, enhanceParameter and colorParameter with fixed geometry, sampling, focus,
 * colour-flow and PW tables. It then registers per-examination presets and finally calls
 * loadDefaultParams. loadDefaultParams must come last because it reads USPreferences for
 * colour-box and PW line positions, with fallbacks derived from lineCount. The overrides build a
 * compounder from fixed pitch and angle, adjust the base BC processor, and report Is5GProbe as
 * true. In the preset text, harmonic is written as 1 or 0, where the SS-series probes write true
 * or false.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSL5H : USColorExProbe
    {
        protected USProbeSL5H() { }

        // 构造函数
        public USProbeSL5H(String ssid) : base(ssid)
        {
            //
            // 基本参数定义，与探头的SSID有关
            //

            // SN编码定义
            MakeProbeSN("WLP");

            // 绑定共有成像参数
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // LINEAR_PROBE_SECTOR_ANGLE gets the same 38.4 as linearWidth below, so a change to
            // the probe width needs both values changed together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // All four usingSample slots are 502, which is 10 short of the 512 in sampleCount.
            // These arrays, like namicDepth and abstractRate, are filled at indices 0 to 3.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;

            // 绑定与灰度成像相伴的增强能力（这里的增强就不是用普通回波来增强分辨而是用谐波实验了）
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            // 40 * 1e6 is computed as the double 40,000,000 and then narrowed to float.
            imagingParameter.originSampleRate = (float)(40 * 1e6);
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            // 绑定灰度增强能力
            enhanceParameter.focusCount = 2;
            // focusPos is indexed [row, focus]. Rows 0 to 3 each fill exactly focusCount columns,
            // so raising focusCount to 3 would need a third column in every row; the harmonic
            // table follows the same shape with harmonicFocusCount.
            enhanceParameter.focusPos[0, 0] = 6f;
            enhanceParameter.focusPos[0, 1] = 15f;
            enhanceParameter.focusPos[1, 0] = 9f;
            enhanceParameter.focusPos[1, 1] = 20f;
            enhanceParameter.focusPos[2, 0] = 12f;
            enhanceParameter.focusPos[2, 1] = 25f;
            enhanceParameter.focusPos[3, 0] = 15f;
            enhanceParameter.focusPos[3, 1] = 30f;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4f;
            enhanceParameter.harmonicFocusPos[0, 1] = 9f;
            enhanceParameter.harmonicFocusPos[1, 0] = 9f;
            enhanceParameter.harmonicFocusPos[1, 1] = 15f;
            enhanceParameter.harmonicFocusPos[2, 0] = 9f;
            enhanceParameter.harmonicFocusPos[2, 1] = 20f;
            enhanceParameter.harmonicFocusPos[3, 0] = 12f;
            enhanceParameter.harmonicFocusPos[3, 1] = 25f;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10f;

            // 绑定彩色成像能力
            colorParameter.bcFocusLevel = 4;
            // Each level count in the colour block matches the number of entries written after it:
            // 4 focus positions, 4 PRF values and 5 steer angles. Keep a count and its entries in
            // step when editing.
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is derived from sampleCount, so it must come after that assignment: 512 / 2
            // gives 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2500;
            colorParameter.bcPRF[2] = 4000;
            colorParameter.bcPRF[3] = 6400;
            colorParameter.bcF0 = 6.6666665f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            // Five entries to match bcSteerLevel: 0, then 7 and 12, then their negatives.
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;

            // 绑定PW成像能力
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 25;
            // bdPRFLevel 8 matches the eight bdPRF entries at indices 0 to 7, stored in the order
            // written.
            colorParameter.bdPRFLevel = 8;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdPRF[4] = 2500;
            colorParameter.bdPRF[5] = 4000;
            colorParameter.bdPRF[6] = 6400;
            colorParameter.bdPRF[7] = 8000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 6.6666665f;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            colorParameter.bdVolumeLevel = 3;
            // bdVolumeLevel 3 covers these three entries, each roughly half the previous: 255,
            // 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            // JSON格式的超声检查项目设置
            String item = "{"
                + "'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            // 设定超声项目缺省值
            MakeExaminationSettings(item);

            // 加载缺省系统参数
            loadDefaultParams();
        }

        /// <summary>
        /// The constructor calls this after lineCount is set. The base defaults load first, and
        /// then the PW dynamic range, the compound flag and the line defaults overwrite them.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);

            USPreferences prefer = USPreferences.GetInstance();
            bcDefaultLineStart = prefer.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = prefer.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = prefer.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        /// <summary>
        /// Returns true regardless of the SSID passed to the constructor.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;    // 系统默认处于5G探头的行为
        }

        /// <summary>
        /// Collects four per-level factors from SampleScale, takes line and sample counts from
        /// LineCount and SampleCount, and creates a new USCompounder on every call.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            float[] sampleFactor = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                float sf = SampleScale(i);
                sampleFactor[i] = sf;
            }
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            // The pitch and angle are fixed here rather than read from imagingParameter, so
            // they must be kept in step by hand if the geometry changes.
            float pitch = 0.3f;
            float angle = 0.122173056f;

            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lineCount, sampleCount, pitch, angle, sampleFactor);
            return compounder;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Starts from the base processor and changes three settings: double-line off,
            // double-sample on and median smoothing level 2. USProbeSS3H turns double-line on
            // instead and does not set a median level.
            BCProcor processor = base.MakeBCProcor();
            processor.setEnableDoubleLine(false);
            processor.setEnableDoubleSample(true);
            processor.setMedianSmoothLevel(2);
            return processor;
        }
    }
}
