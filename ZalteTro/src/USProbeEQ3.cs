/*
 * Sets up one sector probe model by filling the inherited imaging, enhancement and colour/Doppler
 * parameter records in the constructor, then deriving defaults from them. The constructor writes
 * every field before it calls MakeExaminationSettings and loadDefaultParams, because
 * loadDefaultParams computes the colour box and Doppler line from imagingParameter.lineCount. The
 * Make methods are factories the rest of the program calls later. MakeCompounder reads LineCount,
 * SampleCount and SampleScale rather than the fields directly, and MakeBCProcor adjusts the
 * processor the base class builds.
 */
using Oraycn.MPlayer;
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeEQ3 : USColorExProbe
    {
        /// <summary>
        /// Leaves every parameter unset and skips loadDefaultParams; only subclasses can call it,
        /// and they must fill the records themselves.
        /// </summary>
        protected USProbeEQ3() { }

        public USProbeEQ3(string ssid) : base(ssid)
        {
            // Runs before any parameter is written; everything below overwrites individual fields
            // of the inherited records.
            MakeProbeSN("EQC");

            //成像参数
            imagingParameter.deadRegion = 60.0f;                                           // 盲区 
            // 60 degrees converted to radians, about 1.047.
            imagingParameter.sectorAngle = 60.0f * (float)Math.PI / 180.0f;                // 扇角 
            imagingParameter.isLinear = false;                                             // 是否线阵探头 
            imagingParameter.lineCount = 160;                                              // 成像条列数 
            imagingParameter.sampleCount = 512;                                            // 每条成像条采样数 
            // All four pixel-length levels use the full 512 samples, the same as sampleCount, so
            // no level trims a line.
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthSmall)] = 512;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthMiddle)] = 512;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthLarge)] = 512;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthHuge)] = 512;
            // Each array is indexed by casting an enum member to int, so the enum order decides
            // which slot gets which value; depth rises from 90 (shallow) to 305 (very deep).
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelShallow)] = 90;     // 动态显示深度(浅) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelMiddle)] = 160;     // 动态显示深度(中) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelDeep)] = 220;       // 动态显示深度(深) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelVeryDeep)] = 305;   // 动态显示深度(极深) 
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);          // 灰阶映射表 
            imagingParameter.originSampleRate = 40e6f;                // 探头采样率，单位采样/秒 
            // Decimation factors grow with pixel length, from 9 for the small level to 31 for the
            // huge one.
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthSmall] = 9;    // 采样率抽取倍数(小) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthMiddle] = 16;  // 采样率抽取倍数(中) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthLarge] = 22;   // 采样率抽取倍数(大) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthHuge] = 31;    // 采样率抽取倍数(巨) 
                                                                                           // 图像增强参数 
            enhanceParameter.version = 1;                // 当前器控记录的参数集版本
            enhanceParameter.focusCount = 1;             // 聚焦点个数 
            // Rows 0 to 3 of column 0 hold focus positions 40, 60, 80 and 100, in steps of 20; the
            // harmonic table below repeats the same values.
            enhanceParameter.focusPos[0, 0] = 40;        // 对应缺省灵敏度，聚焦点0位置 
            enhanceParameter.focusPos[1, 0] = 60;        // 对应缺省灵敏度，聚焦点1位置 
            enhanceParameter.focusPos[2, 0] = 80;        // 对应缺省灵敏度，聚焦点2位置 
            enhanceParameter.focusPos[3, 0] = 100;       // 对应缺省灵敏度，聚焦点3位置 
            enhanceParameter.harmonicFocusCount = 1;     // 谐波聚焦点个数 
            enhanceParameter.harmonicFocusPos[0, 0] = 40;// 对应缺省灵敏度，谐波聚焦点0位置 
            enhanceParameter.harmonicFocusPos[1, 0] = 60;//对应缺省灵敏度，谐波聚焦点1位置 
            enhanceParameter.harmonicFocusPos[2, 0] = 80;// 对应缺省灵敏度，谐波聚焦点2位置 
            enhanceParameter.harmonicFocusPos[3, 0] = 100;// 对应缺省灵敏度，谐波聚焦点3位置 
            // Level 3 matches the three steer angles 0, 7 and -7 written next; loadDefaultParams
            // still sets the default to no compounding through SetDefaultCompound(false).
            enhanceParameter.compoundLevel = 3;          // 复合等级 
            enhanceParameter.compoundSteer[0] = 0;       // 复合扫描偏转角 
            enhanceParameter.compoundSteer[1] = 7;       // 复合扫描偏转角 
            enhanceParameter.compoundSteer[2] = -7;      // 复合扫描偏转角 
            enhanceParameter.frequency = 3.5f;           // 发射频率 
            enhanceParameter.harmonicFrequency = 5;      // 谐波频率 
                                                         //彩色超声参数
            colorParameter.version = 1;                  // 彩色超声参数结构体版本号 
            // Level 4 matches the four entries bcFocusPos[0..3]; likewise bcPRFLevel 4 covers
            // bcPRF[0..3], and bcSteerLevel 1 covers the single steer angle.
            colorParameter.bcFocusLevel = 4;             // 彩超工作聚焦等级 
            colorParameter.bcFocusPos[0] = 40.0f;          // 彩超等级0对应焦点位置 
            colorParameter.bcFocusPos[1] = 60.0f;          // 彩超等级1对应焦点位置 
            colorParameter.bcFocusPos[2] = 80.0f;          // 彩超等级2对应焦点位置 
            colorParameter.bcFocusPos[3] = 100.0f;          // 彩超等级3对应焦点位置 
            colorParameter.bcDeadRegion = 10;            // 彩超盲区 
            colorParameter.bcMinVolume = 16;     // 彩超取样体积最小值 
            // A third of sampleCount, about 170 for 512 samples, so the colour sample volume spans
            // 16 up to that value; changing sampleCount above moves this limit.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;      // 彩超取样体积最大值 
            colorParameter.bcMinLineCount = 16;          // 彩超取样线条数最小值 
            colorParameter.bcMaxLineCount = 64;          // 彩超取样线条数最大值 
            colorParameter.bcPRFLevel = 4;               // 彩超工作PRF等级 
            // PRF rises with level: 1000, 1250, 1600, 2000; spectral Doppler below uses the same
            // steps shifted up by one, 1250 to 2500.
            colorParameter.bcPRF[0] = 1000;              // 彩超等级0对应PRF值 
            colorParameter.bcPRF[1] = 1250;              // 彩超等级1对应PRF值 
            colorParameter.bcPRF[2] = 1600;              // 彩超等级2对应PRF值 
            colorParameter.bcPRF[3] = 2000;              // 彩超等级3对应PRF值 
            colorParameter.bcF0 = 2.5f;                    // 频移计算中心频率 
            colorParameter.bcWFLevel = 16;               // 彩超滤波器参数 
            colorParameter.bcSteerLevel = 1;             // 彩超偏转多普勒等级 
            colorParameter.bcSteerAngle[0] = 0;          // 彩超偏转角 
            colorParameter.bcHarmonicAvailable = false;  // 是否可工作于谐波模式 
                                                         // 频谱多普勒参数
            colorParameter.bdFocusLevel = 4;             // 频谱多普勒工作聚焦等级 
            colorParameter.bdFocusPos[0] = 40;           // 频谱多普勒等级0对应焦点位置 
            colorParameter.bdFocusPos[1] = 60;           // 频谱多普勒等级1对应焦点位置 
            colorParameter.bdFocusPos[2] = 80;           // 频谱多普勒等级2对应焦点位置 
            colorParameter.bdFocusPos[3] = 100;          // 频谱多普勒等级3对应焦点位置 
            colorParameter.bdPRFLevel = 4;               // 频谱多普勒工作PRF等级 
            colorParameter.bdPRF[0] = 1250;              // 频谱多普勒等级0对应PRF值 
            colorParameter.bdPRF[1] = 1600;              // 频谱多普勒等级1对应PRF值 
            colorParameter.bdPRF[2] = 2000;              // 频谱多普勒等级2对应PRF值 
            colorParameter.bdPRF[3] = 2500;              // 频谱多普勒等级3对应PRF值 
            colorParameter.bdWaveDiv = 8;                // 频谱多普勒频谱垂直方向刻度数 
            colorParameter.bdF0 = 2.5f;                    // 频谱多普勒频移计算中心频率 
            colorParameter.bdSteerLevel = 1;             // 频谱多普勒偏转多普勒等级 
            colorParameter.bdSteerAngle[0] = 0;          // 频谱多普勒偏转角 
            colorParameter.bdVolumeLevel = 3;            // 频谱多普勒音量控制等级 
            // Three levels map to 0xFF, 0x80 and 0x40, that is 255, 128 and 64, so the value
            // roughly halves at each level.
            colorParameter.bdVolume[0] = (int)(0xFF);  // 频谱多普勒音量控制等级1对应增益值(无) 
            colorParameter.bdVolume[1] = (int)(0x80);  // 频谱多普勒音量控制等级2对应增益值(低) 
            colorParameter.bdVolume[2] = (int)(0x40);  // 频谱多普勒音量控制等级3对应增益值(高) 
            colorParameter.bdHarmonicAvailable = false;  // 频谱多普勒是否可工作于谐波模式 
            // Six exam presets are built by concatenating integer literals into single-quoted
            // text, giving for example 'gain':80; here only cardiac and urology set harmonic to 1,
            // and only abdomen uses focuspos 3.
            string settings = "{'abdomen':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 3 + "},'gynecology':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'obstetric':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'cardiac':{'gain':" + 80 + ",'harmonic':" + 1 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'urology':{'gain':" + 80 + ",'harmonic':" + 1 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'kidney':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "}}";
            MakeExaminationSettings(settings);
            // Must stay last, because it reads imagingParameter.lineCount, which is only set
            // above.
            loadDefaultParams();
        }

        /// <summary>
        /// Calls the base defaults first and this probe's overrides after, so these values replace
        /// anything the base set.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
            USPreferences preferences = USPreferences.GetInstance();
            // With lineCount 160, the fallback colour box runs from 80 - 30 = 50 to 80 + 30 = 110,
            // a 60-line span centred on the sector; these are the values passed as GetInt's
            // default.
            bcDefaultLineStart = preferences.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            // The Doppler line falls back to the centre line, 160 / 2 = 80.
            bdDefaultLinePos = preferences.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        /// <summary>
        /// Returns true for every instance, with no check of the connected hardware.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Gets the base processor first so that the three settings below override whatever it
        /// configured: double line off, double sample on, median smoothing at level 2.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor processor = base.MakeBCProcor();
            processor.setEnableDoubleLine(false);
            processor.setEnableDoubleSample(true);
            processor.setMedianSmoothLevel(2);
            return processor;
        }

        public override USPackager MakePackager()
        {
            // Sized to the 160 imaging lines, with 32 passed as the second argument.
            return new USPackager(imagingParameter.lineCount, 32);
        }

        public override USCompounder MakeCompounder()
        {
            // Holds one scale per pixel-length level, filled in enum order so slot i matches level
            // i.
            float[] samples = new float[(int)USPixelsLength.USPixelsLengthCount]; // 不同长度对应的采样率缩放系数
            for (int i = 0; i < (int)USPixelsLength.USPixelsLengthCount; i++)
            {
                float scale = SampleScale(i);
                samples[i] = scale;
            }
            int lineCount = LineCount();                      // 成像条列数
            int sampleCount = SampleCount();                  // 每个成像象限的采样点数
            // Passed as the plain number 60, while startAngle and startLineOffset are in radians:
            // PI/3 is about 1.047 and 7 degrees is about 0.122.
            double lineRange = 60;                        // 扇扫描成像角度
            double startAngle = Math.PI/3;               // 扇扫描的开始角度
            double startLineOffset = 7 * Math.PI / 180;   // 扇扫描的起始成像线偏移量
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(lineCount, sampleCount, lineRange, startAngle, startLineOffset, samples);
            return compounder;
        }

        /// <summary>
        /// Returns the fixed mode 2 whatever the current settings are.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
    }
}
