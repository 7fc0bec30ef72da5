/*
 * Sets up a sector probe model whose driver talks through a WiFi core. The constructor fills the
 * inherited imaging, enhancement and colour/Doppler records, registers exam presets and then
 * derives defaults with loadDefaultParams, which needs lineCount to be set already. MakeDriver
 * takes the base driver, attaches an NTDriverWiFiCore that holds an NTPackager, and centres the
 * B/M line. MakePackager hands out a USNTPackage sized to the same line count. MakeBCProcor and
 * MakeCompounder adjust or build the processing stages from these same parameters.
 */
using Oraycn.MPlayer;
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeEX1C : USColorExProbe
    {
        /// <summary>
        /// Sets no parameters and never reaches loadDefaultParams; a subclass using it must fill
        /// every record itself.
        /// </summary>
        protected USProbeEX1C() { }

        public USProbeEX1C(string ssid) : base(ssid)
        {
            // Called before any field is written; the assignments below overwrite individual
            // fields of the inherited records.
            MakeProbeSN("EXP");

            //成像参数
            imagingParameter.deadRegion = 60.0f;                                           // 盲区 
            // 60 degrees in radians, about 1.047.
            imagingParameter.sectorAngle = 60.0f * (float)Math.PI / 180.0f;                // 扇角 
            imagingParameter.isLinear = false;                                             // 是否线阵探头 
            imagingParameter.lineCount = 160;                                              // 成像条列数 
            imagingParameter.sampleCount = 512;                                            // 每条成像条采样数 
            // Every pixel-length level keeps all 512 samples of a line, equal to sampleCount.
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthSmall)] = 512;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthMiddle)] = 512;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthLarge)] = 512;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthHuge)] = 512;
            // Slots are chosen by casting enum members to int; depth grows from 90 at the shallow
            // level to 305 at the very deep one.
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelShallow)] = 90;     // 动态显示深度(浅) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelMiddle)] = 160;     // 动态显示深度(中) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelDeep)] = 220;       // 动态显示深度(深) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelVeryDeep)] = 305;   // 动态显示深度(极深) 
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);          // 灰阶映射表 
            imagingParameter.originSampleRate = 40e6f;                // 探头采样率，单位采样/秒 
            // The decimation factor rises with pixel length: 9, 16, 22, 31.
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthSmall] = 9;    // 采样率抽取倍数(小) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthMiddle] = 16;  // 采样率抽取倍数(中) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthLarge] = 22;   // 采样率抽取倍数(大) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthHuge] = 31;    // 采样率抽取倍数(巨) 
            // 图像增强参数 
            enhanceParameter.version = 1;                // 当前器控记录的参数集版本
            enhanceParameter.focusCount = 1;             // 聚焦点个数 
            // Rows 0 to 3 of column 0 hold focus positions 20, 40, 60 and 80; these sit 20
            // shallower than the colour and Doppler focus positions set below, which run from 40
            // to 100.
            enhanceParameter.focusPos[0, 0] = 20;        // 对应缺省灵敏度，聚焦点0位置 
            enhanceParameter.focusPos[1, 0] = 40;        // 对应缺省灵敏度，聚焦点1位置 
            enhanceParameter.focusPos[2, 0] = 60;        // 对应缺省灵敏度，聚焦点2位置 
            enhanceParameter.focusPos[3, 0] = 80;        // 对应缺省灵敏度，聚焦点3位置 
            enhanceParameter.harmonicFocusCount = 1;     // 谐波聚焦点个数 
            enhanceParameter.harmonicFocusPos[0, 0] = 20;// 对应缺省灵敏度，谐波聚焦点0位置 
            enhanceParameter.harmonicFocusPos[1, 0] = 40;//对应缺省灵敏度，谐波聚焦点1位置 
            enhanceParameter.harmonicFocusPos[2, 0] = 60;// 对应缺省灵敏度，谐波聚焦点2位置 
            enhanceParameter.harmonicFocusPos[3, 0] = 80;// 对应缺省灵敏度，谐波聚焦点3位置 
            // Level 1 pairs with the single steer angle 0 written next.
            enhanceParameter.compoundLevel = 1;          // 复合等级 
            enhanceParameter.compoundSteer[0] = 0;       // 复合扫描偏转角 
            enhanceParameter.frequency = 3.5f;           // 发射频率 
            enhanceParameter.harmonicFrequency = 5;      // 谐波频率 
                                                         //彩色超声参数
            colorParameter.version = 1;                  // 彩色超声参数结构体版本号 
            // The four colour focus positions run 40 to 100, matching this level of 4; bcPRFLevel
            // 4 and bcSteerLevel 1 match their arrays in the same way.
            colorParameter.bcFocusLevel = 4;             // 彩超工作聚焦等级 
            colorParameter.bcFocusPos[0] = 40.0f;          // 彩超等级0对应焦点位置 
            colorParameter.bcFocusPos[1] = 60.0f;          // 彩超等级1对应焦点位置 
            colorParameter.bcFocusPos[2] = 80.0f;          // 彩超等级2对应焦点位置 
            colorParameter.bcFocusPos[3] = 100.0f;          // 彩超等级3对应焦点位置 
            colorParameter.bcDeadRegion = 10;            // 彩超盲区 
            colorParameter.bcMinVolume = 16;     // 彩超取样体积最小值 
            // A third of the 512 samples, about 170, caps the colour sample volume above its
            // minimum of 16.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;      // 彩超取样体积最大值 
            colorParameter.bcMinLineCount = 16;          // 彩超取样线条数最小值 
            colorParameter.bcMaxLineCount = 64;          // 彩超取样线条数最大值 
            colorParameter.bcPRFLevel = 4;               // 彩超工作PRF等级 
            // Colour PRF steps 1000, 1250, 1600, 2000; the spectral Doppler steps below start one
            // step higher, at 1250, and end at 2500.
            colorParameter.bcPRF[0] = 1000;              // 彩超等级0对应PRF值 
            colorParameter.bcPRF[1] = 1250;              // 彩超等级1对应PRF值 
            colorParameter.bcPRF[2] = 1600;              // 彩超等级2对应PRF值 
            colorParameter.bcPRF[3] = 2000;              // 彩超等级3对应PRF值 
            colorParameter.bcF0 = 2.5f;                    // 频移计算中心频率 
            colorParameter.bcWFLevel = 16;               // 滤波器参数 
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
            // Gain falls from 0xFF (255) through 0x80 (128) to 0x40 (64) across the three volume
            // levels.
            colorParameter.bdVolume[0] = (int)(0xFF);  // 频谱多普勒音量控制等级1对应增益值(无) 
            colorParameter.bdVolume[1] = (int)(0x80);  // 频谱多普勒音量控制等级2对应增益值(低) 
            colorParameter.bdVolume[2] = (int)(0x40);  // 频谱多普勒音量控制等级3对应增益值(高) 
            colorParameter.bdHarmonicAvailable = false;  // 频谱多普勒是否可工作于谐波模式 
            // Integer literals are concatenated into single-quoted preset text for six exams;
            // harmonic is 1 only for cardiac and urology, and focuspos is 3 only for abdomen.
            string settings = "{'abdomen':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 3 + "},'gynecology':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'obstetric':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'cardiac':{'gain':" + 80 + ",'harmonic':" + 1 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'urology':{'gain':" + 80 + ",'harmonic':" + 1 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "},'kidney':{'gain':" + 80 + ",'harmonic':" + 0 + ",'dr':" + 80 + ",'enhLevel':" + 2 + ",'focuspos':" + 2 + "}}";
            MakeExaminationSettings(settings);
            // Must come after every assignment above, since the defaults it computes read
            // lineCount.
            loadDefaultParams();
        }

        /// <summary>
        /// Runs the base defaults first, then sets the Doppler dynamic range to 40 and turns
        /// compounding off, so the values set here win.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
            USPreferences preferences = USPreferences.GetInstance();
            bcDefaultLineStart = preferences.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            // The fallback Doppler line is the centre, 160 / 2 = 80.
            bdDefaultLinePos = preferences.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        /// <summary>
        /// Returns true without any check.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Also returns true unconditionally.
        /// </summary>
        public override bool IsTi5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Takes the base processor and then disables double line, enables double sample and sets
        /// median smoothing to 2; the base call has to come first, or it could undo these.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor processor = base.MakeBCProcor();
            processor.setEnableDoubleLine(false);
            processor.setEnableDoubleSample(true);
            processor.setMedianSmoothLevel(2);
            return processor;
        }

        public override USDriver MakeDriver()
        {
            // The cast throws InvalidCastException if the base driver is not a USColorExDriver.
            USColorExDriver driver = (USColorExDriver)base.MakeDriver();
            driver.theProbe = this;
            // The core is built around this driver and gets its own NTPackager before the driver
            // receives the core, so the core is fully set up when it is attached.
            NTDriverWiFiCore core = new NTDriverWiFiCore(driver);
            NTPackager packager = new NTPackager();
            core.setPackager(packager);
            driver.setDriverCore(core);
            // The B/M line starts at the centre, 160 / 2 = 80.
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }

        public override USPackager MakePackager()
        {
            // Returns the NT packager type sized to the 160 imaging lines, with 32 as the second
            // argument.
            return new USNTPackage(imagingParameter.lineCount, 32);
        }

        public override USCompounder MakeCompounder()
        {
            // One scale per pixel-length level, slot i filled from SampleScale(i).
            float[] samples = new float[(int)USPixelsLength.USPixelsLengthCount]; // 不同长度对应的采样率缩放系数
            for (int i = 0; i < (int)USPixelsLength.USPixelsLengthCount; i++)
            {
                float scale = SampleScale(i);
                samples[i] = scale;
            }
            int lineCount = LineCount();                      // 成像条列数
            int sampleCount = SampleCount();                  // 每个成像象限的采样点数
            // 60 is passed without conversion, while PI/3 (about 1.047) and 7 degrees (about
            // 0.122) below are in radians.
            double lineRange = 60;                        // 扇扫描成像角度
            double startAngle = Math.PI/3;               // 扇扫描的开始角度
            double startLineOffset = 7 * Math.PI / 180;   // 扇扫描的起始成像线偏移量
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(lineCount, sampleCount, lineRange, startAngle, startLineOffset, samples);
            return compounder;
        }

        /// <summary>
        /// Always returns 2.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
    }
}
