/*
 * Configures a non-linear (isLinear false) USColorExProbe subclass. The constructor fills the
 * inherited imagingParameter, enhanceParameter and colorParameter tables, registers
 * per-examination presets from a JSON string, and then applies defaults through loadDefaultParams.
 * The remaining overrides adjust objects the base class builds: they tune the BC processor and
 * size the packager by the line count set here. loadDefaultParams reads
 * imagingParameter.lineCount, so the constructor must fill the imaging tables before it calls it.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeUS1CA : USColorExProbe
    {
        protected USProbeUS1CA() { }

        public USProbeUS1CA(string ssid) : base(ssid)
        {
                MakeProbeSN("USC");

            // Imaging parameters
            imagingParameter.deadRegion = 60;
            // The cast applies only to the constant, so the product is computed in float.
            imagingParameter.sectorAngle = 60.0f * (float)USDefines.DEGREE_TO_RADIANS;
            imagingParameter.isLinear = false;
            // loadDefaultParams and MakePackager both read this 160, so changing it moves the
            // default BC and BD lines (half of 160 is 80) and resizes the packager.
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // usingSample, namicDepth and abstractRate each get four entries, one per index 0 to
            // 3, and the focus tables below also have four rows, so these arrays stay parallel.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            // EnhanceParameter
            enhanceParameter.version = 0x1;
            // With focusCount 1, only column 0 of each focusPos row is filled. The UW1CA
            // constructor shows the two-column form that goes with focusCount 2.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 40;	// imagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.focusPos[1, 0] = 60;	// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.focusPos[2, 0] = 80;	// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.focusPos[3, 0] = 100;	// imagingParameter.namicDepth[dynamicRange]/3
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;	// inagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.harmonicFocusPos[1, 0] = 60;	// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.harmonicFocusPos[2, 0] = 80;	// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.harmonicFocusPos[3, 0] = 100;	// imagingParameter.namicDepth[dynamicRange]/3
            // compoundLevel 3 matches the three compoundSteer entries filled below: 0, 7 and -7.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;
            enhanceParameter.frequency = 3.2f;				// enhanceParameter.frequency = peakFrequency * 0.8
            enhanceParameter.harmonicFrequency = 5;			// enhanceParameter.harmonicFrequency = peakFrequency * 4.0/3.0

            // ColorParameter
            colorParameter.version = 0x1;
            // Each Level field here equals the number of entries filled in its array: 4 BC focus
            // positions, 4 BC PRF values, 1 BC steer angle, 4 BD focus positions, 4 BD PRF values,
            // 1 BD steer angle and 3 BD volumes.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;		// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bcFocusPos[1] = 60;		// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bcFocusPos[2] = 80;		// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bcFocusPos[3] = 100;		// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Integer division: 512 / 3 gives 170. Because the value is derived, it follows
            // sampleCount if that changes.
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
            colorParameter.bdFocusPos[0] = 40;		// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bdFocusPos[1] = 60;		// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bdFocusPos[2] = 80;		// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bdFocusPos[3] = 100;		// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bdPRFLevel = 4;
            // The BD PRF list is the BC list shifted up one step: 1250 to 2500 instead of 1000 to
            // 2000.
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 2.5f;						// peakFrequency;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            // Each volume level is roughly half the previous one: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // Default examination
            string defaultExaminationJson = @"{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},"
                            + @"'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";

            // Six examinations are registered, each with gain, harmonic, dr, enhLevel and
            // focuspos. Harmonic is written as 0 or 1 here, and it is 1 only for cardiac and
            // urology.
            MakeExaminationSettings(defaultExaminationJson);
            // Called last because the override reads imagingParameter.lineCount, which must
            // already hold 160 when the fallback lines are computed.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults are applied first, so the settings below replace any matching base
            // values.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);

            USPreferences userDefaults = USPreferences.GetInstance();

            bcDefaultLineStart = userDefaults.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = userDefaults.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = userDefaults.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Starts from the processor the base builds and changes only three settings, so every
            // other base setting is kept.
            BCProcor bcProcor = base.MakeBCProcor();

            bcProcor.setEnableDoubleLine(false);
            bcProcor.setEnableDoubleSample(true);
            bcProcor.setMedianSmoothLevel(2);

            return bcProcor;
        }

        public override USPackager MakePackager()
        {
            // The packager is sized by the 160 lines set in the constructor. This probe passes no
            // third argument, unlike UW1CA.
            return new USPackager(imagingParameter.lineCount, 32);
        }

        public override int defaultImageEnhaneMode()
        {
            // Overrides the base value with a fixed 2 for this probe.
            return 2;
        }

    }
}
