/*
 * Sets up one linear transducer head. The constructor fills the shared imagingParameter,
 * enhanceParameter and colorParameter tables with fixed geometry, focus, PRF and steering values,
 * and registers seven examination presets. It calls loadDefaultParams last, because that method
 * reads lineCount. The factory overrides then build processing objects from those values:
 * MakeCompounder reads the line count, the sample count and four sample scales, and MakeBCProcor
 * adjusts the base processor. USProbeSX1CS and USProbeSX1CT both create this class as their second
 * head.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX1CB : USColorExProbe
    {
        /// <summary>
        /// Sets nothing, so the tables keep whatever the base parameterless constructor leaves in
        /// them.
        /// </summary>
        protected USProbeSX1CB()
        {
        }

        public USProbeSX1CB(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");
            // The dead region and sector angle come from base-class members. The 38.4 passed here
            // is the same width assigned to linearWidth below, so change both together.
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4F;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            // Indices 0 to 3 are filled in usingSample, namicDepth and abstractRate. Each
            // usingSample value here is 502, which stays below the sampleCount of 512.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;

            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 80;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 40.0E6f;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 8;

            // A focusCount of 2 goes with two columns, [i,0] and [i,1], filled in each of the four
            // focusPos rows. The harmonic table below has the same shape.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6.0F;
            enhanceParameter.focusPos[0, 1] = 15.0F;
            enhanceParameter.focusPos[1, 0] = 9.0F;
            enhanceParameter.focusPos[1, 1] = 20.0F;
            enhanceParameter.focusPos[2, 0] = 12.0F;
            enhanceParameter.focusPos[2, 1] = 25.0F;
            enhanceParameter.focusPos[3, 0] = 15.0F;
            enhanceParameter.focusPos[3, 1] = 30.0F;

            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4.0F;
            enhanceParameter.harmonicFocusPos[0, 1] = 9.0F;
            enhanceParameter.harmonicFocusPos[1, 0] = 9.0F;
            enhanceParameter.harmonicFocusPos[1, 1] = 15.0F;
            enhanceParameter.harmonicFocusPos[2, 0] = 9.0F;
            enhanceParameter.harmonicFocusPos[2, 1] = 20.0F;
            enhanceParameter.harmonicFocusPos[3, 0] = 12.0F;
            enhanceParameter.harmonicFocusPos[3, 1] = 25.0F;

            enhanceParameter.frequency = 7.5F;
            enhanceParameter.harmonicFrequency = 10.0F;

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6.0F;
            colorParameter.bcFocusPos[1] = 12.0F;
            colorParameter.bcFocusPos[2] = 20.0F;
            colorParameter.bcFocusPos[3] = 25.0F;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is computed from sampleCount, so it must come after that assignment: 512 / 2
            // gives 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;

            // 20/3 evaluates to about 6.667. The Doppler bdF0 below uses the same expression.
            colorParameter.bcF0 = 20.0F / 3.0F;
            colorParameter.bcWFLevel = 16;

            // bcSteerLevel matches the five angles filled next, which are symmetric around 0: 0,
            // 7, 12, -7, -12. The bd steering table repeats this list.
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
            colorParameter.bdF0 = 20.0F / 3.0F;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            // Three volume entries follow, each half of the one before: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            // The preset text uses single quotes, not the double quotes that standard JSON
            // requires. msk is the only preset with harmonic off and dr 80.
            string settingsJSON = "{" +
                    "'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                    "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                    "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                    "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                    "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                    "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                    "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                    "}";
            MakeExaminationSettings(settingsJSON);

            // This runs last because the override below reads imagingParameter.lineCount. The call
            // is virtual, so it goes to the override of the object's runtime type.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults are applied first, and the calls that follow then set this head's own
            // values.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);

            USPreferences settings = USPreferences.GetInstance();
            bcDefaultLineStart = settings.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = settings.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = settings.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        public override bool IsLinearProbe()
        {
            return true;
        }

        public override USCompounder MakeCompounder()
        {
            // Collects SampleScale(0) through SampleScale(3) into the four-element array that
            // InitWithParams receives.
            float[] scls = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scl = SampleScale(i);
                scls[i] = scl;
            }
            int selfLineCount = LineCount();
            int selfSampleCount = SampleCount();
            // Fixed pitch and angle for the linear compounder. A pitch of 0.3 × 128 lines ≈ 38.4,
            // which matches linearWidth.
            float pitch = 0.300000f;
            // This is the same value, in single precision, as the steerAngle in the USProbeSX1CSA
            // compounder.
            float angle = 0.122173056f;
            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(selfLineCount, selfSampleCount, pitch, angle, scls);
            return compounder;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Starts from the base processor, turns double-line off and double-sample on, and sets
            // median smoothing to 2. USProbeSX1CSA leaves the double-line setting at the base
            // value.
            BCProcor p = base.MakeBCProcor();
            p.setEnableDoubleLine(false);
            p.setEnableDoubleSample(true);
            p.setMedianSmoothLevel(2);
            return p;
        }
    }
}
