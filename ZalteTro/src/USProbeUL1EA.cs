/*
 * Sets up one linear probe model as fixed tables: the constructor fills the inherited imaging,
 * enhancement and colour/Doppler parameter structures, loads the examination presets from a quoted
 * string, then calls loadDefaultParams so the derived defaults see the finished tables. Because
 * loadDefaultParams is an override, any call to it, from the constructor or elsewhere, applies the
 * base defaults first and then sets the Bd dynamic range and the compound default. MakeBCProcor
 * only adjusts the processor the base class builds.
 */
using Oraycn.MPlayer;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Linear probe that is 33.6 wide with 160 lines and colour plus pulsed Doppler; no compounder
    /// is set up.
    /// </summary>
    public class USProbeUL1EA : USColorExProbe
    {

        /// <summary>
        /// The base constructor runs first with the SSID, and every assignment below overwrites
        /// what it set. The order matters in two places: sampleCount is set before bcMaxVolume is
        /// derived from it, and loadDefaultParams runs after all the tables.
        /// </summary>
        public USProbeUL1EA(string ssid) : base(ssid)
        {
            MakeProbeSN("ULC");

            // For a linear probe, sectorAngle comes from the array width rather than being a fan
            // angle.
            imagingParameter.deadRegion = USDefineHeader.LINEAR_PROBE_DEAD_REGION;
            // The width passed here and linearWidth below are separate literals that both hold
            // 33.6, so change them together.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(33.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 33.6f;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // Only 502 of the 512 samples are used at every depth step.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            // Depth steps pair with abstractRate by index; in this table each depth is ten times
            // its rate, from 20/2 up to 80/8.
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 80;
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 8;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            enhanceParameter.version = 0;
            // Two focal zones per depth step: [step, 0] is the near focus and [step, 1] the far
            // focus.
            enhanceParameter.focusCount = 2;
            // From step 1 on, the near focus stays at 9 while the far focus grows by 5 per step,
            // from 15 to 30.
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 9;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 9;
            enhanceParameter.focusPos[3, 1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            // The harmonic focal zones repeat the fundamental table exactly.
            enhanceParameter.harmonicFocusPos[0, 0] = 6;
            enhanceParameter.harmonicFocusPos[0, 1] = 15;
            enhanceParameter.harmonicFocusPos[1, 0] = 9;
            enhanceParameter.harmonicFocusPos[1, 1] = 20;
            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 25;
            enhanceParameter.harmonicFocusPos[3, 0] = 9;
            enhanceParameter.harmonicFocusPos[3, 1] = 30;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10.0f;

            colorParameter.version = 0;
            colorParameter.bcFocusLevel = 4;
            // One colour focus per depth step, indexed like namicDepth.
            colorParameter.bcFocusPos[0] = 9;
            colorParameter.bcFocusPos[1] = 15;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 30;
            colorParameter.bcDeadRegion = 10;

            colorParameter.bcMinVolume = 16;
            // Colour box depth limit is half the samples: 512 / 2 = 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount /2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // Doppler centre frequency 20/3 ≈ 6.67.
            colorParameter.bcF0 = 20.0f /3.0f;
            colorParameter.bcWFLevel = 16;
            // One steer level at angle 0, here and for pulsed Doppler below, leaves no steering
            // choice.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 9;
            colorParameter.bdFocusPos[1] = 15;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 30;

            colorParameter.bdPRFLevel = 4;
            // The pulsed Doppler PRF steps reach 6400, above the colour top of 4000.
            colorParameter.bdPRF[0] = 1600;
            colorParameter.bdPRF[1] = 2500;
            colorParameter.bdPRF[2] = 4000;
            colorParameter.bdPRF[3] = 6400;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 20.0f / 3.0f;

            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            // The sample volume levels halve at each step: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;

            // Harmonic mode is available for both colour and pulsed Doppler on this probe.
            colorParameter.bcHarmonicAvailable = true;
            colorParameter.bdHarmonicAvailable = true;

            // Presets carry no PRF/WF keys, so Doppler starts from the base class defaults.
            string examinationSets = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            // Presets load for any SSID; there is no prefix check.
            MakeExaminationSettings(examinationSets);


            loadDefaultParams();
        }
        /// <summary>
        /// Compounding is off by default, with Bd dynamic range 40.
        /// </summary>
        public override void loadDefaultParams()
        {
            // The base defaults are set first, so the two calls after it override them.
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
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
    }
}
