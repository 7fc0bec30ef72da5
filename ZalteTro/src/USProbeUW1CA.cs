/*
 * Configures a linear probe (isLinear true) with the same parameter tables as the other
 * USColorExProbe subclasses, and adds spatial compounding. The constructor fills the tables and
 * the examination presets, and loadDefaultParams turns compounding on by default. MakeCompounder
 * supplies a USCompounder built from this probe's line count, sample count and SampleScale values.
 * Because that compounder is held in a static field, every instance shares the first one built.
 * compoundCodeToIndex turns a byte code into an index taken from bits 4 to 6.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeUW1CA : USColorExProbe
    {
        /// <summary>
        /// Static, so one compounder is shared by all USProbeUW1CA instances, including copies. It
        /// stays null until the first MakeCompounder call, and this class never resets it.
        /// </summary>
        static USCompounder compounder = null;
        protected USProbeUW1CA() { }

        public USProbeUW1CA(string ssid) : base(ssid)
        {
            MakeProbeSN("UWP");

            // Imaging parameters
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // Unlike US1CA, the angle comes from a helper given 76.8, and deadRegion comes from a
            // shared linear-probe constant.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(76.8f);
            imagingParameter.isLinear = true;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            // 40e6f is a float literal for 40,000,000, the same rate US1CA writes as an integer.
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            // EnhanceParameter
            enhanceParameter.version = 0x1;
            // With focusCount 2, columns 0 and 1 of each row are set, and the second focus is
            // always deeper than the first. For example, row 3 uses 15 and 40.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.focusPos[0, 1] = 20;
            enhanceParameter.focusPos[1, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.focusPos[1, 1] = 25;
            enhanceParameter.focusPos[2, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.focusPos[2, 1] = 30;
            enhanceParameter.focusPos[3, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/3
            enhanceParameter.focusPos[3, 1] = 40;
            // The harmonic rows copy the normal rows except row 3, whose second focus is 35
            // instead of 40.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 10;		// inagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.harmonicFocusPos[0, 1] = 20;
            enhanceParameter.harmonicFocusPos[1, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.harmonicFocusPos[1, 1] = 25;
            enhanceParameter.harmonicFocusPos[2, 0] = 15;	// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.harmonicFocusPos[2, 1] = 30;
            enhanceParameter.harmonicFocusPos[3, 0] = 15;	// imagingParameter.namicDepth[dynamicRange]/3
            enhanceParameter.harmonicFocusPos[3, 1] = 35;
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;
            enhanceParameter.frequency = 7.5f;				// enhanceParameter.frequency = peakFrequency * 0.8
            enhanceParameter.harmonicFrequency = 10;			// enhanceParameter.harmonicFrequency = peakFrequency * 4.0/3.0

            // ColorParameter
            colorParameter.version = 0x1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;	// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bcFocusPos[1] = 20;	// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bcFocusPos[2] = 30;	// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bcFocusPos[3] = 40;	// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // Multiplying before dividing keeps the 2/5 fraction from truncating to 0: 512 * 2 =
            // 1024, and 1024 / 5 = 204 in integer division.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;	// max(C)*2 < max(B)
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // Evaluated in float, this gives about 6.667. bdF0 below uses the same expression.
            colorParameter.bcF0 = 30.0f / 4.5f;		// math.floor(peakFrequency / 1e+6)*2/3
            colorParameter.bcWFLevel = 16;
            // A steer level of 5 matches the five filled angles 0, 7, 12, -7 and -12, and the BD
            // steer table below repeats the same five.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;	// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bdFocusPos[1] = 20;	// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bdFocusPos[2] = 30;	// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bdFocusPos[3] = 40;	// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bdPRFLevel = 4;
            // Here the BD PRF values match the BC ones exactly, unlike in US1CA.
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 30.0f / 4.5f;	// peakFrequency;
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
            colorParameter.bdHarmonicAvailable = false;

            // Default examination
            string defaultExaminationJson = @"{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                            + @"'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                            + @"'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                            + @"'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                            + @"'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                            + @"'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                            + @"'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";

            // Seven presets are registered. Harmonic is written as true/false here, and only msk
            // turns it off, also using dr 80 instead of 70.
            MakeExaminationSettings(defaultExaminationJson);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            // Unlike US1CA, compounding is on by default, which goes with the MakeCompounder
            // override below.
            SetDefaultCompound(true);
        }

        public override bool Is5GProbe() { return true; }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();

            // Only the median smoothing level is changed. The double-line and double-sample
            // settings that US1CA sets are left as the base made them.
            procor.setMedianSmoothLevel(2);

            return procor;
        }

        public override USPackager MakePackager()
        {
            // Passes a third argument of 1, which US1CA does not.
            return new USPackager(imagingParameter.lineCount, 32, 1);
        }

        public override USCompounder MakeCompounder()
        {
            // One scale per index 0 to 3 is read through SampleScale. The bound of 4 matches the
            // four-entry per-index arrays filled in the constructor.
            float[] scale = new float[4];

            for (int i = 0; i < 4; i++)
            {
                float f = SampleScale(i);
                scale[i] = f;
            }

            // These values are read on every call, but they are used only when the shared
            // compounder does not exist yet.
            int _lineCount = LineCount();
            int _sampleCount = SampleCount();

            float _linePitch = 0.3f;
            float _steerAngle = 0.122173056f;

            // The first call builds and initialises the compounder with this instance's values.
            // Every later call, from any instance, returns that same object without initialising
            // it again, so differing scales or counts on later instances have no effect.
            if (compounder == null)
            {
                compounder = new USCompounder();
                compounder.InitWithParams(
                        _lineCount,
                        _sampleCount,
                        _linePitch,
                        _steerAngle,
                        scale);
            }

            return compounder;
        }

        public override int defaultImageEnhaneMode()
        {
            return 2;
        }

        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            // Keeps bits 4 to 6 and shifts them down, so the result is always 0 to 7. For example,
            // code 0x35 (0011 0101) masks to 0x30 and shifts to 3. Bits 0 to 3 and bit 7 are
            // ignored.
            return (cmpdAngleCode & 0b01110000) >> 4;
        }


    }
}
