/*
 * Sets up a curved-array probe model: the public constructor fills the inherited imagingParameter,
 * enhanceParameter and colorParameter tables, registers per-examination presets and then calls
 * loadDefaultParams. loadDefaultParams layers probe-specific defaults and saved line positions
 * from USPreferences on top of the base defaults. The factory overrides build the packager,
 * driver, Wi-Fi driver core and reverter from the same imagingParameter values, so lineCount and
 * sampleCount shape every object made later. Both colour-type queries answer false, while both 5G
 * queries answer true.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeAS200 : USColorExProbe
    {
        /// <summary>
        /// Protected and empty, so only subclasses can build an instance without an ssid, and such
        /// an instance gets none of the settings applied below.
        /// </summary>
        protected USProbeAS200() { }

        public USProbeAS200(string ssid) : base(ssid)
        {
            MakeProbeSN("ASP");
            imagingParameter.deadRegion = 60.0f;
            // Degrees to radians: 60 × π / 180 ≈ 1.047 rad.
            imagingParameter.sectorAngle = 60.0f * (float)Math.PI / 180.0f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // usingSample, namicDepth, abstractRate and the rows of focusPos are four-entry tables
            // sharing index 0–3, so an edit to one depth level must touch the same index in each.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 140;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 180;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            imagingParameter.originSampleRate = 40e6f;
     
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 14;
            imagingParameter.abstractRate[2] = 16;
            imagingParameter.abstractRate[3] = 18;
            enhanceParameter.version = 1;
            // With focusCount 1 only column 0 of each focusPos row is filled; raising the count
            // needs the second column written for every row as well.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 20.0f;
            enhanceParameter.focusPos[1, 0] = 40.0f;
            enhanceParameter.focusPos[2, 0] = 60.0f;
            enhanceParameter.focusPos[3, 0] = 80.0f;

            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 20.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 60.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 80.0f;

            enhanceParameter.compoundLevel = 1;
            enhanceParameter.compoundSteer[0] = 0;

            enhanceParameter.frequency = 3.5f;
            enhanceParameter.harmonicFrequency = 5.0f;

            /// Color Parameters
            colorParameter.version = 1;

            // Each Level count matches the number of entries written after it: 4 focus positions,
            // 4 PRFs, 1 steer angle and, further down, 3 volumes; a larger count would reach slots
            // not set here.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40.0f;
            colorParameter.bcFocusPos[1] = 60.0f;
            colorParameter.bcFocusPos[2] = 80.0f;
            colorParameter.bcFocusPos[3] = 100.0f;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Derived from sampleCount rather than fixed: 512 / 3 gives 170 under integer
            // division, so changing sampleCount moves this limit too.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;

            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;

            colorParameter.bcHarmonicAvailable = false;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 40;
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;

            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 2.5f;

            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;

            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // Presets keyed by examination name, each giving gain, harmonic, dr, enhLevel and
            // focuspos, written with single quotes and handed to MakeExaminationSettings.
            String defaultExaminationSettings =
                "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defaultExaminationSettings);

            // Must stay last, because loadDefaultParams derives line defaults from lineCount,
            // which is only set above.
            loadDefaultParams();
        }

        /// <summary>
        /// loadDefaultParams for custom setting
        /// </summary>
        public override void loadDefaultParams()
        {
            // Base defaults go first and are overridden below, so the values set here win over
            // those of the base class.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);

            USPreferences pref = USPreferences.GetInstance();

            // A saved preference wins; otherwise the window is centred: with 160 lines, start is
            // 80 − 30 = 50 and end is 80 + 30 = 110.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // Without a saved value the single Doppler line defaults to the centre, 160 / 2 = 80.
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe() { return true; }
        public override bool IsTi5GProbe() { return true; }

        /// <summary>
        /// 探头类型：彩色 vs. 彩色EX探头
        /// </summary>
        public override Boolean IsColorProbe()
        {
            // Answers false even though the class derives from USColorExProbe; IsColorExProbe
            // below also answers false.
            return false;
        }
        public override bool IsColorExProbe() { return false; }

        /// <summary>
        /// 创建驱动方式：MakePackager与各探头相关
        /// </summary>
        /// <returns></returns>
        public override USPackager MakePackager()
        {
            // Builds a new packager on each call, sized by lineCount (160); the second argument is
            // passed as given.
            USNTPackage pkg = new USNTPackage(imagingParameter.lineCount, 32);
            return pkg;
        }

        public override USDriver MakeDriver()
        {
            // The cast requires base.MakeDriver to return a USColorExDriver; any other type throws
            // InvalidCastException here.
            USColorExDriver driver = (USColorExDriver)base.MakeDriver();
            driver.theProbe = this;

            // The Wi-Fi core wraps the driver and gets its own NTPackager, separate from the
            // USNTPackage that MakePackager returns.
            NTDriverWiFiCore core = new NTDriverWiFiCore(driver);
            NTPackager packager = new NTPackager();
            core.setPackager(packager);

            // The host address is hard-coded for this probe class.
            core.setHost("203.0.113.1");

            driver.setDriverCore(core);
            // Runs after the core is attached; the starting line is the centre, 160 / 2 = 80.
            driver.SetBMLine(imagingParameter.lineCount / 2);

            return driver;
        }

        /// <summary>
        /// 回波方式：Seq与PRF相关
        /// </summary>
        /// <returns></returns>
        internal override USReverter MakeReverter()
        {
            USReverter reverter = new USReverter();
            // B-scan lines keep all 512 samples while colour lines use half, 256; both revert
            // paths are switched on.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            return reverter;
        }
    }
}
