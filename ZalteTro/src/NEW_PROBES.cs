/*
 * Defines the settings for several ultrasound probe models. Each single-transducer class fills its
 * imagingParameter, enhanceParameter and colorParameter tables in its constructor, registers its
 * examination presets, and then calls loadDefaultParams. loadDefaultParams runs last because it
 * derives default line positions from imagingParameter.lineCount. The factory overrides
 * (MakeDriver, MakePackager, MakeReverter, MakeCompounder, MakeBCProcor) build the processing
 * objects from those same tables. The two USDTColorExProbe subclasses each build two sub-probes
 * from A and B variants of their SSID, select transducer 0, and either inherit their driver or, in
 * USProbeUX2DA, assemble one from the current sub-probe's driver.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Non-linear probe (isLinear false) with a 60 degree sector of 160 lines and 512 samples per
    /// line. It uses a single focus per level, three-way compounding, and a color table with no
    /// steering and no harmonic. Its serial prefix is WXP.
    /// </summary>
    public class USProbeSX1XA : USColorExProbe
    {
        /// <summary>
        /// Sets no parameters of its own: this path makes no serial number, fills no tables,
        /// registers no examination settings and does not call loadDefaultParams.
        /// </summary>
        protected USProbeSX1XA()
        {

        }

        /// <summary>
        /// The order is fixed. base(ssid) runs first, then the parameter tables, then the
        /// examination presets, and loadDefaultParams runs last so that it sees the final
        /// lineCount.
        /// </summary>
        public USProbeSX1XA(string ssid)
            : base(ssid)
        {
            MakeProbeSN("WXP");
            imagingParameter.deadRegion = 60;
            // PI/3 is about 1.0472 radians, or 60 degrees, stored as a float.
            imagingParameter.sectorAngle = (float)(Math.PI / 3);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // Each of the four levels uses all 512 samples, the same as sampleCount. The linear
            // probes below use 502 instead.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Index 0..3 selects a level. The same index is used for usingSample, abstractRate and
            // the rows of focusPos, so all four tables must keep four entries in step.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            // The map table comes from the shared GrayMapTable instance, not a private copy made
            // here.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;
            enhanceParameter.version = 1;
            // With focusCount 1, only column 0 of each of the four focusPos rows is filled. The
            // same holds for harmonicFocusPos below.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 40;
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;
            // Three steer entries match compoundLevel 3: straight, then -7, then +7. USProbeUS3DA
            // lists +7 before -7.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5;
            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 20;
            // bcMinVolume is 2*8 = 16. bcMaxVolume is computed from sampleCount, which must
            // already be set: 512*2/5 in integer arithmetic is 1024/5, truncated to 204.
            colorParameter.bcMinVolume = 2 * 8;
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 80;
            // Four PRF values, one per level, rising from 1000 to 2000. The bd table below runs
            // one step higher, from 1250 to 2500.
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            // 8*2 gives 16.
            colorParameter.bcWFLevel = 8 * 2;
            // A single steer entry of 0 means the color table offers only an unsteered beam, and
            // harmonic is marked unavailable for it.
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
            // Three volume entries that halve at each step: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            { // 注册这个探头支持的全部检查类型
                // The presets use single-quoted JSON-like text. Each examination key maps to gain,
                // harmonic, dr, enhLevel and focuspos. Here only cardiac and urology turn harmonic
                // on, and abdomen alone uses focuspos 3.
                string settings = "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
                MakeExaminationSettings(settings);
            }

            // Called from the constructor after all tables are set, because it reads
            // imagingParameter.lineCount.
            loadDefaultParams();
        }


        /// <summary>
        /// Applies the base defaults, then the probe-specific ones. Each line default is read from
        /// USPreferences with a fallback built from lineCount. With 160 lines the fallbacks are bc
        /// start 80-30 = 50, bc end 80+30 = 110, and bd position 80.
        /// </summary>
        public override void loadDefaultParams()
        {
            // The base call comes first so that the probe-specific calls below override whatever
            // it sets.
            base.loadDefaultParams();

            // BD
            SetBdDefaultDynamicRange(40);

            // SC
            SetDefaultCompound(false);

            // Shared preferences instance. GetInt returns the stored value for the key, or the
            // given fallback when none is stored.
            USPreferences preferences = USPreferences.GetInstance();

            // BC
            bcDefaultLineStart = preferences.GetInt(
                    keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(
                    keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // BD
            bdDefaultLinePos = preferences.GetInt(
                    keyBDLinePos(), imagingParameter.lineCount / 2);
        }


        /// <summary>
        /// Reports this probe as a 5G probe.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;
        }


        /// <summary>
        /// Reports this probe as a Ti 5G probe as well.
        /// </summary>
        public override bool IsTi5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Takes the base BC processor and raises its median smoothing to level 2 before handing it
        /// on.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            procor.setMedianSmoothLevel(2);
            return procor;
        }

        /// <summary>
        /// Builds the base driver and casts it to USColorExDriver, which throws
        /// InvalidCastException if the base returns another type. It then points the driver back at
        /// this probe, gives it a WiFi core that has its own NTPackager, and starts the B/M line in
        /// the middle.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USColorExDriver driver = (USColorExDriver)base.MakeDriver();
            driver.theProbe = this;
            // The core is given the driver in its constructor and its packager before the driver
            // receives the core, so the core is complete when it is attached.
            NTDriverWiFiCore cor = new NTDriverWiFiCore(driver);
            NTPackager packager = new NTPackager();
            cor.setPackager(packager);
            driver.setDriverCore(cor);
            // 160/2 = 80, the centre line.
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }

        public override USPackager MakePackager()
        {
            // Uses the USNTPackage packager, sized by the 160-line count with 32 as its second
            // argument.
            return new USNTPackage(imagingParameter.lineCount, 32);
        }

        /// <summary>
        /// Starts from the base reverter and enables both the B-scan and color revert paths.
        /// </summary>
        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            // Color lines carry half the B-scan samples: 512/2 = 256, with doubling off.
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = false;
            return reverter;
        }

        /// <summary>
        /// Collects SampleScale for each of the four levels into one array, then builds a
        /// sector-mode compounder from the line count and sample count.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            float[] sampleScale = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                var scale = SampleScale(i);
                sampleScale[i] = scale;
            }

            var lineCount = LineCount();
            var sampleCount = SampleCount();
            // Sector compounding takes the radius as 60, while the sector angle and the 7 degree
            // steer angle are given in radians (PI/3 and PI*7/180 ≈ 0.122).
            var radius = 60.0;
            var sectorAngle = Math.PI / 3;
            var steerAngle = Math.PI * 7 / 180;
            var compound = new USCompounder();
            // Sector probes use initWithLine, which takes a radius and a sector angle. The linear
            // probes use InitWithParams, which takes a pitch.
            compound.initWithLine(lineCount, sampleCount, radius, sectorAngle, steerAngle, sampleScale);
            return compound;
        }

        /// <summary>
        /// Returns enhance mode 2. USProbeUS3DA returns the same value.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
    }

    /// <summary>
    /// Linear probe 38.4 wide with 128 lines of 512 samples. It uses two foci per level, five color
    /// steer angles, harmonic available in both color tables, and compounding on by default. Its
    /// serial prefix is WLP.
    /// </summary>
    public class USProbeSX1XB : USColorExProbe
    {
        protected USProbeSX1XB()
        {

        }

        public USProbeSX1XB(string ssid)
            : base(ssid)
        {
            MakeProbeSN("WLP");
            // The dead region and sector angle come from the shared linear-probe constant and
            // helper. The helper is passed 38.4f, the same value as linearWidth, so both must
            // change together.
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Each level uses 502 of the 512 samples.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 80;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 8;
            // Version 0 with two foci. No compoundLevel or compoundSteer is set here, and
            // compounding is configured in MakeCompounder by pitch instead.
            enhanceParameter.version = 0;
            enhanceParameter.focusCount = 2;
            // Rows are levels 0..3 and columns are the two foci. In every row, column 0 is the
            // smaller depth: 6/15, 9/20, 12/25, 15/30.
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 12;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 9;
            enhanceParameter.harmonicFocusPos[1, 0] = 9;
            enhanceParameter.harmonicFocusPos[1, 1] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 12;
            enhanceParameter.harmonicFocusPos[3, 1] = 25;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10;
            colorParameter.version = 0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 2 * 8;
            // 512/2 = 256, which is larger than the 204 used by the sector probe.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // 20.0f/3 is about 6.667. bdF0 below uses the same value.
            colorParameter.bcF0 = 20.0f / 3;
            colorParameter.bcWFLevel = 8 * 2;
            // Five steer entries: 0, +7, +12, -7, -12. bdSteerAngle below uses the same list.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 25;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 20.0f / 3;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            { // 注册这个探头支持的全部检查类型
                // Seven presets. msk alone has harmonic 0 and dr 80; the rest use harmonic 1 and
                // dr 70.
                string settings = "{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
                MakeExaminationSettings(settings);
            }

            loadDefaultParams();
        }


        /// <summary>
        /// Same flow as USProbeSX1XA but with compounding on. With 128 lines the fallbacks are bc
        /// 64-30 = 34 to 64+30 = 94, and bd position 64.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            // BD
            SetBdDefaultDynamicRange(40);

            // SC
            SetDefaultCompound(true);

            USPreferences preferences = USPreferences.GetInstance();

            // BC
            bcDefaultLineStart = preferences.GetInt(
                    keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(
                    keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // BD
            bdDefaultLinePos = preferences.GetInt(
                    keyBDLinePos(), imagingParameter.lineCount / 2);
        }


        public override bool Is5GProbe()
        {
            return true;
        }

        public override bool IsTi5GProbe()
        {
            return true;
        }

        public override USPackager MakePackager()
        {
            // USNTPackage sized by the 128-line count, with 32 as its second argument.
            return new USNTPackage(imagingParameter.lineCount, 32);
        }

        /// <summary>
        /// Linear-mode compounder. It uses the per-level SampleScale values, a pitch of 0.3 and a 7
        /// degree steer (PI*7/180, about 0.1222 radians, as a float).
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            float [] sampleScale = new float[4];
            for ( int i = 0 ; i < 4; ++i )
            {
                var scale = SampleScale( i );
                sampleScale[ i ] = scale;
            }

            var lineCount = LineCount();
            var sampleCount = SampleCount();
            var pitch = 0.3f;
            var angle = (float)(Math.PI * 7 / 180);
            var compound = new USCompounder();
            compound.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScale);
            return compound;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Same adjustment as USProbeSX1XA: the base processor with median smoothing level 2.
            BCProcor procor = base.MakeBCProcor();
            procor.setMedianSmoothLevel(2);
            return procor;
        }
    }

    /// <summary>
    /// Dual-transducer probe that joins a USProbeSX7CA (A) and a USProbeSX7TB (B) under one SSID.
    /// It has a public parameterless constructor that sets nothing.
    /// </summary>
    class USProbeSX7T : USDTColorExProbe
    {
        public USProbeSX7T()
        {

        }

        /// <summary>
        /// Builds the two sub-probe SSIDs by inserting A or B before the first space. For example,
        /// "XYZ 01" has its space at index 3, which gives "XYZA 01" and "XYZB 01". The index is
        /// found in probeSSID but applied to ssid. If there is no space, IndexOf returns -1 and
        /// Substring(0, -1) throws ArgumentOutOfRangeException.
        /// </summary>
        public USProbeSX7T(string ssid)
            : base(ssid)
        {
            MakeProbeSN("WXP");
            int sepIx = probeSSID.IndexOf(" ");
            string ssidA = ssid.Substring(0, sepIx) + "A" + ssid.Substring(sepIx);
            string ssidB = ssid.Substring(0, sepIx) + "B" + ssid.Substring(sepIx);
            probeA = new USProbeSX7CA(ssidA);
            probeB = new USProbeSX7TB(ssidB);
            // Selects transducer index 0, the A sub-probe, as the starting transducer.
            switchTransducer(0);
        }


        public override bool Is5GProbe()
        {
            return true;
        }
    }

    /// <summary>
    /// Linear probe 64.128 wide with 128 lines and two foci per level. Its compounder and BC
    /// processor are created inside MakeDriver instead of through MakeCompounder. Compounding is
    /// off by default, and its serial prefix is WRP.
    /// </summary>
    public class USProbeSX7TB : USColorExProbe
    {
        protected USProbeSX7TB()
        {

        }

        public USProbeSX7TB(string ssid)
            : base(ssid)
        {
            MakeProbeSN("WRP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The helper receives the same 64.128f that is stored as linearWidth, so both values
            // must stay equal.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(64.128f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 64.128f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            // Depth per level is 40, 60, 80, 100. The abstractRate values below rise alongside at
            // 4, 6, 8, 10.
            imagingParameter.namicDepth[0] = 40;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 4;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 8;
            imagingParameter.abstractRate[3] = 10;
            enhanceParameter.version = 0;
            enhanceParameter.focusCount = 2;
            // Two foci per row, near then far. The far focus grows from 20 at level 0 to 70 at
            // level 3.
            enhanceParameter.focusPos[0, 0] = 10;
            enhanceParameter.focusPos[0, 1] = 20;
            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 30;
            enhanceParameter.focusPos[2, 0] = 15;
            enhanceParameter.focusPos[2, 1] = 40;
            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 70;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 10;
            enhanceParameter.harmonicFocusPos[0, 1] = 20;
            enhanceParameter.harmonicFocusPos[1, 0] = 10;
            enhanceParameter.harmonicFocusPos[1, 1] = 25;
            enhanceParameter.harmonicFocusPos[2, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 1] = 30;
            enhanceParameter.harmonicFocusPos[3, 0] = 15;
            enhanceParameter.harmonicFocusPos[3, 1] = 40;
            enhanceParameter.frequency = 6.5f;
            enhanceParameter.harmonicFrequency = 8.0f;
            colorParameter.version = 0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 50;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 2 * 8;
            // 512/2 = 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 20.0f / 3;
            colorParameter.bcWFLevel = 8 * 2;
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 50;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 20.0f / 3;
            colorParameter.bdSteerLevel = 5;
            // Unlike bcSteerAngle, which holds 0, 7, 12, -7, -12, this five-entry table repeats 7
            // and -7 in place of 12 and -12.
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 7;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -7;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            { // 注册这个探头支持的全部检查类型
                // Seven presets. msk alone has harmonic 0 and dr 80. The smallParts key is spelled
                // with a capital P here.
                string settings = "{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
                MakeExaminationSettings(settings);
            }

            loadDefaultParams();
        }


        /// <summary>
        /// Compounding off by default. With 128 lines the fallbacks are bc 34 to 94 and bd position
        /// 64.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            // BD
            SetBdDefaultDynamicRange(40);

            // SC
            SetDefaultCompound(false);

            USPreferences preferences = USPreferences.GetInstance();

            // BC
            bcDefaultLineStart = preferences.GetInt(
                    keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(
                    keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // BD
            bdDefaultLinePos = preferences.GetInt(
                    keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Returns the base processor unchanged. MakeDriver below does not call it.
            return base.MakeBCProcor();
        }

        /// <summary>
        /// Builds the base driver, cast to USColorExDriver, which throws if the type differs. It
        /// then attaches a newly constructed BCProcor and a linear compounder created here, so
        /// these replace whatever the base driver held.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USColorExDriver driver = (USColorExDriver)base.MakeDriver();

            // Created with new rather than MakeBCProcor, so anything MakeBCProcor would add does
            // not reach this driver.
            BCProcor procor = new BCProcor();
            driver.theBCProcor = procor;

            float[] sampleScale = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                var scale = SampleScale(i);
                sampleScale[i] = scale;
            }

            var lineCount = LineCount();
            var sampleCount = SampleCount();
            // The pitch is 0.501, wider than the 0.3 used by USProbeSX1XB. The steer is 7 degrees,
            // about 0.1222 radians.
            var pitch = 0.501f;
            var angle = (float)(Math.PI * 7 / 180);
            var compound = new USCompounder();
            compound.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScale);
            driver.theCompounder = compound;

            return driver;
        }
    }
    #region 3D
    /// <summary>
    /// Sector probe with the same geometry as USProbeSX1XA: 160 lines, 512 samples, 60 degrees. It
    /// differs in its serial prefix USC, frequency 3.5, steer order +7 then -7, bcDeadRegion 10, a
    /// smaller bcMaxVolume, a plain USPackager, double-sample BC processing and compounding on.
    /// </summary>
    public class USProbeUS3DA : USColorExProbe
    {
        protected USProbeUS3DA()
        {

        }

        public USProbeUS3DA(string ssid)
            : base(ssid)
        {
            MakeProbeSN("USC");
            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = (float)(Math.PI / 3);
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
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;
            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 40;
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            // The compound steers run 0, +7, -7, the reverse side order of USProbeSX1XA.
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;
            enhanceParameter.frequency = 3.5f;
            enhanceParameter.harmonicFrequency = 5;
            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 2 * 8;
            // 512/3 in integer arithmetic is 170, below the 204 used by USProbeSX1XA.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 8 * 2;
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

            { // 注册这个探头支持的全部检查类型
                string settings = "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
                MakeExaminationSettings(settings);
            }

            loadDefaultParams();
        }


        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            // BD
            SetBdDefaultDynamicRange(40);

            // SC
            SetDefaultCompound(true);

            USPreferences preferences = USPreferences.GetInstance();

            // BC
            bcDefaultLineStart = preferences.GetInt(
                    keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(
                    keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // BD
            bdDefaultLinePos = preferences.GetInt(
                    keyBDLinePos(), imagingParameter.lineCount / 2);
        }


        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Starts from the base processor, turns double-line off and double-sample on, then sets
        /// median smoothing to level 2.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            procor.setEnableDoubleLine(false);
            procor.setEnableDoubleSample(true);
            procor.setMedianSmoothLevel(2);
            return procor;
        }

        public override USPackager MakePackager()
        {
            // Uses the plain USPackager rather than USNTPackage, with 40 instead of 32 as its
            // second argument.
            return new USPackager(imagingParameter.lineCount, 40);
        }

        /// <summary>
        /// Same sector compounder as USProbeSX1XA: radius 60, sector PI/3, steer PI*7/180, and the
        /// four per-level sample scales.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            float[] sampleScale = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                var scale = SampleScale(i);
                sampleScale[i] = scale;
            }

            var lineCount = LineCount();
            var sampleCount = SampleCount();
            var radius = 60.0;
            var sectorAngle = Math.PI / 3;
            var steerAngle = Math.PI * 7 / 180;
            var compound = new USCompounder();
            compound.initWithLine(lineCount, sampleCount, radius, sectorAngle, steerAngle, sampleScale);
            return compound;
        }

        public override int defaultImageEnhaneMode()
        {
            return 2;
        }

        /// <summary>
        /// Reports this probe as a ColorEx probe.
        /// </summary>
        public override bool IsColorExProbe()
        {
            return true;
        }
    }
    #endregion
    #region 双探头成像
    /// <summary>
    /// Dual-transducer probe that joins a USProbeUX2DAA (A) and a USProbeUX2DAB (B). Its driver is
    /// assembled from whichever sub-probe is current. Its serial prefix is UXC.
    /// </summary>
    public class USProbeUX2DA : USDTColorExProbe
    {
        protected USProbeUX2DA()
        {

        }

        /// <summary>
        /// Splits the SSID the same way as USProbeSX7T, inserting A or B before the first space. A
        /// missing space makes Substring throw. It then selects transducer 0.
        /// </summary>
        public USProbeUX2DA(string ssid)
            : base(ssid)
        {
            MakeProbeSN("UXC");
            int sepIx = probeSSID.IndexOf(" ");
            string ssidA = ssid.Substring(0, sepIx) + "A" + ssid.Substring(sepIx);
            string ssidB = ssid.Substring(0, sepIx) + "B" + ssid.Substring(sepIx);
            probeA = new USProbeUX2DAA(ssidA);
            probeB = new USProbeUX2DAB(ssidB);
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Builds a USDTPAColorExDriver that takes the packager, reverter, compounder, BC processor
        /// and enhance mode from the driver the current sub-probe makes. The sub-probe's own driver
        /// object is not returned. currentProbe must be non-null when this runs.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USDTPAColorExDriver driver = new USDTPAColorExDriver();
            // The cast to USColorExDriver throws InvalidCastException if the sub-probe returns
            // another driver type.
            USColorExDriver packer = (USColorExDriver)currentProbe.MakeDriver();
            driver.thePackager = packer.thePackager;
            driver.theReverter = packer.theReverter;
            driver.theCompounder = packer.theCompounder;
            driver.theBCProcor = packer.theBCProcor;
            driver.setEnhanceMode(packer.getEnhanceMode());

            // theProbe is set to this composite probe, not to the sub-probe whose components were
            // borrowed.
            driver.theProbe = this;
            // The B/M line is the centre of the current sub-probe's line count, so it follows
            // whichever transducer is selected.
            driver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);
            return driver;
        }

        /// <summary>
        /// Makes a new probe from the same SSID and carries over the selected transducer.
        /// </summary>
        public override USColorExProbe duplicate()
        {
            // The constructor selects transducer 0. The following lines copy transducerIndex and
            // switch again, so the copy ends on the same transducer as this probe.
            USProbeUX2DA thisProbe = new USProbeUX2DA(probeSSID);
            if (thisProbe != null)
            {
                thisProbe.transducerIndex = this.transducerIndex;
                thisProbe.switchTransducer(transducerIndex);
            }
            return thisProbe;
        }
    }
    #endregion

}
