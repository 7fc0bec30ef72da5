/*
 * Sets up a 128-line, 512-sample linear probe, 38.4 wide, that fills USColorExProbe's imaging,
 * enhance and colorParameter bc and bd tables. The constructor writes all tables, passes the
 * shared preset string to MakeExaminationSettings and ends with loadDefaultParams, which reads
 * lineCount and so must come after it. MakeBCProcor tunes the base processor, and MakeCompounder
 * builds a USCompounder with pitch 0.300. The Is* overrides report color, color-ex, linear and 5G.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSL5C : USColorExProbe
    {
        /// <summary>
        /// Runs only the base constructor, without the probe values below.
        /// </summary>
        protected USProbeSL5C() : base()
        {
        }

        public USProbeSL5C(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The double 38.4 is cast to float and used for both the sector angle and linearWidth,
            // so change both together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE((float) 38.4);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = (float) 38.4;

            // lineCount 128 gives loadDefaultParams its 34, 94 and 64 defaults, and sampleCount
            // 512 gives bcMaxVolume 256.
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;

            // Depths rise with the index: 20, 40, 60, 100.
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            // The double 40e6 is cast to float for originSampleRate.
            imagingParameter.originSampleRate = (float) 40e6;

            // Index 0 uses 2, where the other probes in this document start at 3.
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            // Two focus columns per row, with both positions rising row by row: 6/15 up to 15/30.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;

            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 20;

            enhanceParameter.focusPos[2, 0] = 12;
            enhanceParameter.focusPos[2, 1] = 25;

            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 30;

            // 谐波发射聚焦非均匀分布
            enhanceParameter.harmonicFocusCount = 2;
            // Harmonic rows sit shallower than focusPos, for example 4 and 9 against 6 and 15 in
            // row 0.
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 9;

            enhanceParameter.harmonicFocusPos[1, 0] = 9;
            enhanceParameter.harmonicFocusPos[1, 1] = 15;

            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 20;


            enhanceParameter.harmonicFocusPos[3, 0] = 12;
            enhanceParameter.harmonicFocusPos[3, 1] = 25;

            // Fundamental 7.5 and harmonic 10.
            enhanceParameter.frequency = (float) 7.5;
            enhanceParameter.harmonicFrequency = 10;

            // Four bc focus positions, matching bcFocusLevel 4.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Must follow sampleCount: 512 / 2 = 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;

            colorParameter.bcPRFLevel = 4;
            // Four PRFs for bcPRFLevel 4, each cast to short.
            colorParameter.bcPRF[0] = (short) 1250;
            colorParameter.bcPRF[1] = (short) 2000;
            colorParameter.bcPRF[2] = (short) 3200;
            colorParameter.bcPRF[3] = (short) 4000;
            // bdF0 below is given this same value.
            colorParameter.bcF0 = (float) (6.6666665);

            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;

            // Five steer angles for bcSteerLevel 5: 0 plus ±7 and ±12.
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;

            colorParameter.bcHarmonicAvailable = true;

            //BD
            colorParameter.bdFocusLevel = 4;
            // The bd focus, PRF and steer tables repeat the bc values entry for entry.
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 25;

            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = (short) 1250;
            colorParameter.bdPRF[1] = (short) 2000;
            colorParameter.bdPRF[2] = (short) 3200;
            colorParameter.bdPRF[3] = (short) 4000;

            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = (float) (6.6666665);


            colorParameter.bdSteerLevel = 5;

            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;

            // Three volume levels, each about half the previous one: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;

            colorParameter.bdHarmonicAvailable = true;

            // Same seven presets as the other probes: gain 80 and enhLevel 2 throughout, with msk
            // alone at harmonic false and dr 80.
            string examinationSettingsStr =
                "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(examinationSettingsStr);
            // Called last so lineCount is already 128; the virtual call runs this class's
            // override.
            loadDefaultParams();
        }

        /// <summary>
        /// Runs the base version, then sets bd dynamic range 40, turns default compounding on and
        /// loads the bc line window and bd line from USPreferences.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
            USPreferences pref = USPreferences.GetInstance();
            // Fallbacks: 64 − 30 = 34 and 64 + 30 = 94 for the bc window, and 64 for the bd line.
            bcDefaultLineStart = pref.GetInt(this.keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(this.keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(this.keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        /// <summary>
        /// Adjusts three settings on the base processor: double line off, double sample on and
        /// median smoothing level 2.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            var procor = base.MakeBCProcor();
            procor.setEnableDoubleLine(false);
            procor.setEnableDoubleSample(true);
            procor.setMedianSmoothLevel(2);
            return procor;
        }

        /// <summary>
        /// Collects SampleScale for indices 0 to 3 and initializes a new USCompounder with the line
        /// and sample counts and this probe's constants.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            float[] samplescales = new float[4];
            for (int i = 0; i < 4; i++)
            {
                var sovfreq = SampleScale(i);
                samplescales[i] = sovfreq;
            }
            var lineCount = LineCount();
            var sampleCount = SampleCount();

            // Pitch 0.300 is specific to this probe; the compound angle matches USProbeSL3C's.
            const float pitch = 0.300f;
            const float compoundAngle = 0.122173056f;


            USCompounder compouder = new USCompounder();
            compouder.InitWithParams(lineCount, sampleCount, pitch, compoundAngle, samplescales);

            return compouder;
        }

        /// <summary>
        /// Fixed capability flag; each Is* override in this class returns true.
        /// </summary>
        public override bool IsColorExProbe()
        {
            return true;
        }

        public override bool IsColorProbe()
        {
            return true;
        }

        public override bool IsLinearProbe()
        {
            return true;
        }

        public override bool Is5GProbe()
        {
            return true;
        }
    }
}
