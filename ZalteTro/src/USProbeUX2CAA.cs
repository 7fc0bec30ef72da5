/*
 * Sets up the linear head of the UX2CA pair. The constructor fills the imaging, enhance and color
 * parameter tables, registers per-exam defaults from a JSON string, and then calls
 * loadDefaultParams, which reads the saved color box and Doppler line from USPreferences and falls
 * back to positions around the center line. The factory overrides for the packager, compounder and
 * reverter all build on the imagingParameter values set here. Changing lineCount, sampleCount or
 * linearWidth therefore changes their geometry too. Compounding is off by default, and every
 * MakeCompounder call returns a new compounder.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Linear head of UX2CA: 128 lines over a 64.128 wide aperture, with compounding built fresh
    /// for each call.
    /// </summary>
    public class USProbeUX2CAA: USColorExProbe
    {
        /// <summary>
        /// This parameterless constructor leaves every parameter table at its base values; only the
        /// ssid constructor configures the head.
        /// </summary>
        protected USProbeUX2CAA() { }

        /// <summary>
        /// The base constructor runs first. This body ends with loadDefaultParams, which needs
        /// lineCount already set, because its fallback color positions are derived from it.
        /// </summary>
        public USProbeUX2CAA(string ssid) : base(ssid)
        {
             MakeProbeSN("WRP");

            // Imaging parameters
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The sector is derived from the same 64.128 width that is stored in linearWidth two
            // lines below, so the two literals must change together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(64.128f);
            imagingParameter.isLinear = true;
            // MakeCompounder divides linearWidth by the line count to get the pitch: 64.128 / 128
            // = 0.501 per line.
            imagingParameter.linearWidth = 64.128f;
            imagingParameter.lineCount = 128;
            // With 512 samples, bcMaxVolume is 512 / 2 = 256, and the reverter gets 512 B-scan and
            // 256 color samples per line.
            imagingParameter.sampleCount = 512;
            // Only 502 of the 512 samples are used at every depth level.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            // Entries 0 to 3 are depth levels; the abstractRate, focusPos and harmonicFocusPos
            // rows with the same index belong to the same level.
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

            // EnhanceParameter
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.focusPos[0, 1] = 20;
            enhanceParameter.focusPos[1, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.focusPos[1, 1] = 30;
            enhanceParameter.focusPos[2, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.focusPos[2, 1] = 40;
            enhanceParameter.focusPos[3, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/3
            enhanceParameter.focusPos[3, 1] = 70;
            // Harmonic far zones stay shallower than the fundamental ones, with 40 against 70 at
            // the deepest level.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 10;		// inagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.harmonicFocusPos[0, 1] = 20;
            enhanceParameter.harmonicFocusPos[1, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.harmonicFocusPos[1, 1] = 25;
            enhanceParameter.harmonicFocusPos[2, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.harmonicFocusPos[2, 1] = 30;
            enhanceParameter.harmonicFocusPos[3, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/3
            enhanceParameter.harmonicFocusPos[3, 1] = 40;
            enhanceParameter.frequency = 6.5f;				// enhanceParameter.frequency = peakFrequency * 0.8
            enhanceParameter.harmonicFrequency = 8;			// enhanceParameter.harmonicFrequency = peakFrequency * 4.0/3.0

            // ColorParameter
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bcFocusPos[1] = 20;		// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bcFocusPos[2] = 30;		// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bcFocusPos[3] = 50;		// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // 256 with 512 samples; this matches colorSamplePerLine in MakeReverter.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;	// max(C)*2 < max(B)
            // bcPRFLevel 4 matches the four bcPRF entries, from 1250 to 4000.
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 30.0f / 4.5f;		// math.floor(peakFrequency / 1e+6)*2/3
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            // The steer order is negative first, the reverse of UW1CA, which fits the flip
            // correction this head requests.
            colorParameter.bcSteerAngle[1] = -7;
            colorParameter.bcSteerAngle[2] = -12;
            colorParameter.bcSteerAngle[3] = 7;
            colorParameter.bcSteerAngle[4] = 12;
            // This head allows harmonic imaging in both color and Doppler modes.
            colorParameter.bcHarmonicAvailable = true;
            // The Doppler focus, PRF and steer tables repeat the color-box values one for one.
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bdFocusPos[1] = 20;		// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bdFocusPos[2] = 30;		// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bdFocusPos[3] = 50;		// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 30.0f / 4.5f;		// peakFrequency;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = -7;
            colorParameter.bdSteerAngle[2] = -12;
            colorParameter.bdSteerAngle[3] = 7;
            colorParameter.bdSteerAngle[4] = 12;
            // bdVolumeLevel 3 matches the three bdVolume entries, which halve at each step: 255,
            // 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            // Harmonic is written as 1 or 0. Every exam has harmonic on with dr 70, except msk,
            // which has it off and uses dr 80.
            string defaultExaminationJson = @"{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"
                            + @"'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"
                            + @"'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"
                            + @"'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"
                            + @"'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"
                            + @"'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"
                            + @"'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";

            // The exam table is built before loadDefaultParams, which is the constructor's last
            // step.
            MakeExaminationSettings(defaultExaminationJson);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // The base defaults load first, so the settings after this line override them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            // Compounding starts off, yet MakeCompounder still builds a working compounder. This
            // class does not set compoundLevel or compoundSteer, so they keep whatever the base
            // constructor left.
            SetDefaultCompound(false);

            // GetInt returns the stored value for the key, or the second argument when none is
            // stored.
            USPreferences userDefaults = USPreferences.GetInstance();

            // The fallback color box is lines 34 to 94, around center line 64.
            bcDefaultLineStart = userDefaults.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = userDefaults.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            // The fallback Doppler line is 128 / 2 = 64, the middle of the color box.
            bdDefaultLinePos = userDefaults.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        public override USPackager MakePackager()
        {
            // The packager line count follows lineCount, so it is 128 here.
            return new USPackager(imagingParameter.lineCount, 32, 1);
        }

        /// <summary>
        /// Masking with 0x70 keeps only bits 4 to 6, so bits 0 to 3 and bit 7 never affect the
        /// index; for example 0x35 gives 3 and 0xFF gives 7.
        /// </summary>
        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            // Compound index from bits 4 to 6 of the angle code.
            return (cmpdAngleCode & 0b01110000) >> 4;
        }

        public override USCompounder MakeCompounder()
        {
            float[] scale = new float[4];
            // The bound 4 must match the four depth levels in namicDepth.
            for (int i = 0; i < 4; i++)
            {
                float f = SampleScale(i);
                scale[i] = f;
            }

            int _lineCount = LineCount();
            int _sampleCount = SampleCount();

            // Pitch follows the width and the current LineCount(), so a line count of 128 gives
            // 0.501.
            float _linePitch = imagingParameter.linearWidth / _lineCount;
            // This is 7 degrees in radians, the same magnitude as the ±7 color steer angles.
            float _steerAngle = 0.122173056f;

            // A new compounder is made on every call, unlike the shared static one in UW1CA and
            // UX2CAB.
            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(_lineCount, _sampleCount, _linePitch, _steerAngle, scale);
            return compounder;
        }

        internal override USReverter MakeReverter()
        {
            // The base reverter is built first, and only the fields below are overridden.
            USReverter reverter = base.MakeReverter();

            // Color lines carry half as many samples as B-scan lines, and colorDoubled stays false
            // to match that.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;

            reverter.enableBScanRevert = true;		// Enable BScane line revert after ExpandLines
            reverter.enableColorRevert = true;		// Enable Color line revert after ExpandLines
            // colorDoubled stays false because the color lines already have their own sample count
            // set above.
            reverter.colorDoubled = false;
            return reverter;
        }

        /// <summary>
        /// Together with the reverts enabled above, line order is flipped for this head.
        /// </summary>
        public override bool needCorrectFlipOver() { return true; }
    }
}
