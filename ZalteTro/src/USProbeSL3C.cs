/*
 * Sets up a 128-line, 512-sample linear probe, 25.6 wide, that fills USColorExProbe's imaging,
 * enhance and colorParameter bc and bd tables. It follows the same sequence as the other color
 * probes here: fill the tables, pass the preset string to MakeExaminationSettings, then call
 * loadDefaultParams, which needs lineCount already set. MakeBCProcor applies the same three
 * processor settings as those probes. MakeCompounder hands pitch 0.200 and its compound angle to a
 * new USCompounder; USProbeSL3T returns the same two values from GetPitch and GetCompoundAngle.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSL3C : USColorExProbe
    {
        /// <summary>
        /// Runs only the base constructor, without any of the probe values below.
        /// </summary>
        protected USProbeSL3C() : base()
        {
        }

        public USProbeSL3C(string ssid) : base(ssid)
        {
            MakeProbeSN("WHP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // Width 25.6 is passed both to LINEAR_PROBE_SECTOR_ANGLE and to linearWidth, so change
            // both together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;

            // lineCount 128 yields the loadDefaultParams defaults 34, 94 and 64, and sampleCount
            // 512 yields bcMaxVolume 256.
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;

            // Depths rise with the index: 20, 30, 40, 55.
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 55;

            // Uses gray map 1, where the other probes in this document use 5.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(1);
            imagingParameter.originSampleRate = 5e7f;

            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            // Two focus columns per row. The harmonic rows below sit shallower; for example, row 0
            // is 4 and 9 against 6 and 12 here.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 12;

            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 15;

            enhanceParameter.focusPos[2, 0] = 9;
            enhanceParameter.focusPos[2, 1] = 20;

            enhanceParameter.focusPos[3, 0] = 9;
            enhanceParameter.focusPos[3, 1] = 25;

            // 谐波发射聚焦非均匀分布
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 9;

            enhanceParameter.harmonicFocusPos[1, 0] = 6;
            enhanceParameter.harmonicFocusPos[1, 1] = 12;

            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 15;

            enhanceParameter.harmonicFocusPos[3, 0] = 9;
            enhanceParameter.harmonicFocusPos[3, 1] = 20;

            // Harmonic frequency 14 against fundamental 10.
            enhanceParameter.frequency = 10;
            enhanceParameter.harmonicFrequency = 14;

            colorParameter.bcFocusLevel = 4;
            // Four bc focus positions, matching bcFocusLevel 4.
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 30;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Must follow the sampleCount assignment: 512 / 2 = 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;

            // The PRF doubles at each level: 1000, 2000, 4000, 8000.
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = (short)1000;
            colorParameter.bcPRF[1] = (short)2000;
            colorParameter.bcPRF[2] = (short)4000;
            colorParameter.bcPRF[3] = (short)8000;
            colorParameter.bcF0 = 7.142857f;

            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;

            // Steer angles are 0 plus the symmetric pairs ±7 and ±12, five entries for
            // bcSteerLevel 5.
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;

            colorParameter.bcHarmonicAvailable = true;

            //BD
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 30;

            // bdPRFLevel 3 matches the three entries written, which are the first three bc PRFs,
            // so 8000 is not among them.
            colorParameter.bdPRFLevel = 3;
            colorParameter.bdPRF[0] = (short)1000;
            colorParameter.bdPRF[1] = (short)2000;
            colorParameter.bdPRF[2] = (short)4000;

            colorParameter.bdWaveDiv = 8;
            // bdF0 repeats the bcF0 value.
            colorParameter.bdF0 = 7.142857f;


            colorParameter.bdSteerLevel = 5;

            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;

            colorParameter.bdVolumeLevel = 3;
            // Three volume levels, each about half the previous one: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;

            colorParameter.bdHarmonicAvailable = true;
            // The same seven presets as the other probes; only msk has harmonic false and dr 80.
            string examinationSettingsStr =
                "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(examinationSettingsStr);

            // Called last because it reads lineCount; the virtual call runs this class's override.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // The base runs first; then bd dynamic range 40 and default compounding are set, and
            // the line defaults are read from USPreferences.
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
            var pref = USPreferences.GetInstance();
            // Fallbacks around the middle line: 128 / 2 − 30 = 34, 128 / 2 + 30 = 94, and the bd
            // line is 64.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Adjusts the base processor: double line off, double sample on and median smoothing level
        /// 2.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            procor.setEnableDoubleLine(false);
            procor.setEnableDoubleSample(true);
            procor.setMedianSmoothLevel(2);
            return procor;
        }

        /// <summary>
        /// Gathers SampleScale for indices 0 to 3, then initializes a new USCompounder with line
        /// and sample counts and this probe's constants.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            var samplescales = new float[4];
            for (int x = 0; x < 4; x++)
            {
                var sovfreq = SampleScale(x);
                samplescales[x] = sovfreq;
            }
            var lineCount = LineCount();
            var sampleCount = SampleCount();

            // The pitch and angle have the same values that USProbeSL3T returns from GetPitch and
            // GetCompoundAngle.
            const float pitch = 0.200f;
            const float compoundAngle = 0.122173056f;

            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lineCount, sampleCount, pitch, compoundAngle, samplescales);

            return compounder;
        }
    }
}
