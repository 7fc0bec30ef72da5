/*
 * Sets up a linear probe model with steerable colour and pulsed Doppler: the SSID constructor
 * fills the inherited parameter tables, loads the examination presets and then calls
 * loadDefaultParams so the derived defaults use the final tables. loadDefaultParams turns
 * compounding on and reads the colour box and Doppler line defaults from user preferences, falling
 * back to values computed from lineCount. MakeCompounder builds a linear compounder from the
 * current line and sample counts and the per-step sample scales, so it reflects whatever geometry
 * is loaded when it is called.
 */
using Oraycn.MPlayer;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Linear probe that is 38.4 wide with 128 lines, five steer angles for colour and Doppler, and
    /// compounding on by default.
    /// </summary>
    public class USProbeUL1HA : USColorExProbe
    {
        /// <summary>
        /// Leaves every parameter table as the base parameterless constructor sets it; none of the
        /// setup below runs, and no presets or defaults are loaded.
        /// </summary>
        protected USProbeUL1HA()
        {

        }


        /// <summary>
        /// sampleCount is assigned before bcMaxVolume uses it, and loadDefaultParams comes last so
        /// lineCount is final when the preference fallbacks are computed.
        /// </summary>
        public USProbeUL1HA(string ssid) : base(ssid)
        {
            MakeProbeSN("ULC");
            imagingParameter.deadRegion = USDefineHeader.LINEAR_PROBE_DEAD_REGION;
            // The width here and linearWidth hold the same 38.4 as separate literals. The
            // compounder's pitch also fits it: 128 lines × 0.3 = 38.4.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            // The last step jumps from 60 to 100 and its rate from 6 to 10, so depth stays at ten
            // times the rate.
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 12;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            // The harmonic focal zones sit shallower than the fundamental ones at each step; for
            // example step 3 uses 12 and 25 against 15 and 30.
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 9;
            enhanceParameter.harmonicFocusPos[1, 0] = 9;
            enhanceParameter.harmonicFocusPos[1, 1] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 12;
            enhanceParameter.harmonicFocusPos[3, 1] = 25;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10.0f;

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;
            colorParameter.bcDeadRegion = 10;

            colorParameter.bcMinVolume = 16;
            // 512 / 2 = 256 samples at most for the colour box.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2500;
            colorParameter.bcPRF[2] = 4000;
            colorParameter.bcPRF[3] = 6400;
            colorParameter.bcF0 = 20.0f / 3;
            colorParameter.bcWFLevel = 16;
            // Steer indexes: 0 is straight, then +7, +12, -7, -12.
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

            // Eight PRF levels: the second group of four overlaps and reaches higher values, up to
            // 8000.
            colorParameter.bdPRFLevel = 8;
            // With bdPRFLevel 8 the valid indexes are 0 to 7, and 4000 appears at both index 3 and
            // index 5.
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdPRF[4] = 2500;
            colorParameter.bdPRF[5] = 4000;
            colorParameter.bdPRF[6] = 6400;
            colorParameter.bdPRF[7] = 8000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 20.0f / 3;
            // Pulsed Doppler uses the same five steer angles as colour, in the same index order.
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

            // Presets here give 'harmonic' as 1/0 rather than true/false.
            string examinationSets = "{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";

            // Presets load for any SSID; there is no prefix check.
            MakeExaminationSettings(examinationSets);

            loadDefaultParams();
        }

        /// <summary>
        /// Compounding is on by default for this model.
        /// </summary>
        public override void loadDefaultParams()
        {
            // The base defaults are set first, and the settings after it override them.
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);

            // Each default below reads its own preference key, so a saved start can pair with a
            // computed end when only one key has been stored.
            USPreferences userPref = USPreferences.GetInstance();
            // The colour box defaults to 60 lines centred on the middle line, so 34 to 94 for 128
            // lines. Any value saved in user preferences overrides this.
            bcDefaultLineStart = userPref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            // With 128 lines the fallbacks are 64 − 30 = 34 and 64 + 30 = 94. lineCount is read at
            // call time, so a different count moves both.
            bcDefaultLineEnd = userPref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            // The Doppler line defaults to the centre line, 64.
            bdDefaultLinePos = userPref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe()
        {
            return true;
        }


        /// <summary>
        /// Adds median smoothing level 2 to the base processor and changes nothing else.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor pbc = base.MakeBCProcor();
            pbc.setMedianSmoothLevel(2);
            return pbc;
        }

        /// <summary>
        /// Unlike the convex model, this uses InitWithParams with a pitch and a steer angle, and
        /// no sector angle.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            // One zoom per depth step, taken from SampleScale for indexes 0 to 3, matching the
            // four namicDepth entries.
            float[] zooms = new float[4];
            for (int k = 0; k < 4; k++)
            {
                float zoom = SampleScale(k);
                zooms[k] = zoom;
            }
            // LineCount and SampleCount are read when the compounder is built, so it follows the
            // geometry that is current at that moment.
            int numLine = LineCount();
            int maxSample = SampleCount();
            float pitch = 0.3f;

            // 7 degrees in radians (0.122173).
            float angle = 0.122173056f;

            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(numLine, maxSample, pitch, angle, zooms);
            // Turns on compound checking with both flags set.
            compounder.EnableCompoundCheck(true, true);
            return compounder;
        }
    }
}
