/*
 * Sets up a linear probe head. The constructor fills the imaging, enhance and color tables, parses
 * the exam presets and then calls loadDefaultParams, which reads what those steps filled in.
 * loadDefaultParams applies the base defaults first, then this head's Doppler dynamic range, turns
 * compounding on, and places the color box and Doppler line from saved preferences. MakeCompounder
 * and MakeBCProcor build processing objects from the current line and sample counts and from the
 * base processor.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Linear head for shallow work, with two focal zones per depth and five steer angles available
    /// to color and Doppler.
    /// </summary>
    public class USProbeUX8CAB : USColorExProbe
    {
        /// <summary>
        /// Leaves the tables unfilled and skips loadDefaultParams, so an instance built this way
        /// holds none of this head's values.
        /// </summary>
        protected USProbeUX8CAB() { }

        public USProbeUX8CAB(string ssid)
            : base(ssid)
        {
            MakeProbeSN("WLP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The angle comes from the linear width, and these two values must match linearWidth
            // below.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Only 502 of the 512 samples are used at every depth.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000;
            // The rate grows in step with depth, so depth divided by rate is 10 at every step:
            // 20/2, 40/4, 60/6 and 100/10.
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            // Two focal zones per depth step: [step, 0] is the shallow zone and [step, 1] the deep
            // one.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 15;
            enhanceParameter.focusPos[2, 1] = 30;
            enhanceParameter.focusPos[3, 0] = 20;
            enhanceParameter.focusPos[3, 1] = 40;
            // Each harmonic focal zone sits at or above the matching fundamental zone. For
            // example, step 3 uses 15 and 30 where the fundamental uses 20 and 40.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 6;
            enhanceParameter.harmonicFocusPos[0, 1] = 10;
            enhanceParameter.harmonicFocusPos[1, 0] = 10;
            enhanceParameter.harmonicFocusPos[1, 1] = 20;
            enhanceParameter.harmonicFocusPos[2, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 1] = 25;
            enhanceParameter.harmonicFocusPos[3, 0] = 15;
            enhanceParameter.harmonicFocusPos[3, 1] = 30;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10.0f;


            // B&C mode parameters
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 15;
            colorParameter.bcFocusPos[2] = 25;
            colorParameter.bcFocusPos[3] = 35;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Color box at most half the samples, so 512 / 2 = 256.
            colorParameter.bcMaxVolume = this.imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 5;
            colorParameter.bcWFLevel = 16;
            // The level gives the number of entries, indexes 0 to 4. Positive angles come before
            // negative ones, so the index order is not the same as the angle order.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;

            // B&D mode parameters
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 15;
            colorParameter.bdFocusPos[2] = 25;
            colorParameter.bdFocusPos[3] = 35;
            // Eight PRF entries; entries 4 to 7 are exactly double entries 0 to 3.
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
            colorParameter.bdF0 = 5;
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

            // These presets carry only gain, harmonic, dr, enhLevel and focuspos. msk is the one
            // preset with harmonic 0 and dr 80; every other preset uses harmonic 1 and dr 70.
            string exams = "{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(exams);

            // This call must stay last. The defaults it loads read the tables and presets filled
            // above, and its preference fallbacks read lineCount.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // The base defaults go first, so the calls after it can override them.
            base.loadDefaultParams();

            // default dr 40
            SetBdDefaultDynamicRange(40);

            // Compounding is on by default for this head, and MakeCompounder always returns a
            // compounder to match.
            SetDefaultCompound(true);

            USPreferences pref = USPreferences.GetInstance();
            // Saved preferences take priority; without them the color box spans the centre ±30
            // lines, so 34 to 94 with 128 lines, and the Doppler line sits at 64.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// This method is not an override. It returns true whatever default was set through
        /// SetDefaultCompound.
        /// </summary>
        public bool compoundEnable()
        {
            return true;
        }

        public override USCompounder MakeCompounder()
        {
            // Holds one scale per depth step, taken from SampleScale for indexes 0 to 3, which
            // matches the four-entry depth tables.
            float[] scale = new float[4];
            for (int ix = 0; ix < 4; ix++)
            {
                float v = SampleScale(ix);
                scale[ix] = v;
            }

            // The counts are read when the compounder is built, so it follows the line and sample
            // counts current at that moment.
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            // Element pitch of 0.2 times 128 lines gives 25.6, which equals linearWidth.
            float pitch = 0.2f;
            // The steer angle has the same 7-degree size as the ±7 entries in the color steer
            // tables. It is converted to radians before it is passed in.
            float angle = DEG2RAD(7.0f);
            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lineCount, sampleCount, pitch, angle, scale);

            return compounder;
        }

        #region BCProcor
        /// <summary>
        /// Adds only median smoothing at level 2 on top of the base processor. The smoothing
        /// divider and the other filters keep their base settings.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            procor.setMedianSmoothLevel(2);
            return procor;
        }
        #endregion BCProcor
    }
}
