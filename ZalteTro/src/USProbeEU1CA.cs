/*
 * Builds one probe model's fixed imaging, enhancement and color-flow settings in its constructor,
 * then registers per-exam presets and applies defaults. The constructor writes into the inherited
 * imagingParameter, enhanceParameter and colorParameter. The order of these writes matters:
 * bcMaxVolume is derived from sampleCount, and loadDefaultParams runs only after the exam presets
 * exist. The overrides then shape the BC processor and the packager, and return a few fixed
 * capability answers to callers.
 */
using ZalteTro.ZalteTro;

//5G小凸阵
namespace ZalteTro.ZalteTro
{
    public class USProbeEU1CA : USColorExProbe
    {
        /// <summary>
        /// Passes ssid straight to the base constructor, then overwrites the inherited parameter
        /// objects field by field.
        /// </summary>
        public USProbeEU1CA(string ssid) : base(ssid)
        {
            MakeProbeSN("WEP");
            imagingParameter.deadRegion = 13f;
            imagingParameter.sectorAngle = 1.2217305F;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;

            // Each table here has four slots, indexed 0 to 3, in step with namicDepth and
            // abstractRate below; all four slots use the full 512 samples.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Depths 30, 50, 70, 90 pair by index with abstractRate 3, 5, 7, 9, so a deeper slot
            // always gets a larger rate.
            imagingParameter.namicDepth[0] = 30;
            imagingParameter.namicDepth[1] = 50;
            imagingParameter.namicDepth[2] = 70;
            imagingParameter.namicDepth[3] = 90;
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 5;
            imagingParameter.abstractRate[2] = 7;
            imagingParameter.abstractRate[3] = 9;

            // Takes table index 4 from the shared GrayMapTable instance.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            enhanceParameter.version = 1;
            // focusCount 1 means only column 0 of each focusPos and harmonicFocusPos row is
            // filled. The positions 12, 20, 30, 40 are the same ones given to bcFocusPos and
            // bdFocusPos below.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 12;
            enhanceParameter.focusPos[1, 0] = 20;
            enhanceParameter.focusPos[2, 0] = 30;
            enhanceParameter.focusPos[3, 0] = 40;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 12;
            enhanceParameter.harmonicFocusPos[1, 0] = 20;
            enhanceParameter.harmonicFocusPos[2, 0] = 30;
            enhanceParameter.harmonicFocusPos[3, 0] = 40;

            enhanceParameter.frequency = 8.0F;
            enhanceParameter.harmonicFrequency = 11.0F;
            // Compound level 1 with a single steer entry of 0; loadDefaultParams also sets the
            // default compound off, and compoundEnable reports false.
            enhanceParameter.compoundLevel = 1;
            enhanceParameter.compoundSteer[0] = 0;

            colorParameter.version = 1;

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 12;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            colorParameter.bcDeadRegion = 10;

            colorParameter.bcMinVolume = 16;
            // Derived from sampleCount, so it must stay after the sampleCount assignment; 512 / 3
            // gives 170 under integer division.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // Evaluates to about 6.667 (16000 / 2400); bdF0 below uses the same quotient.
            colorParameter.bcF0 = 16000.0f / 2400;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 12;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 40;

            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 16000.0f / 2400;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            // bdVolumeLevel 3 matches the three filled entries, and each entry is half the one
            // before: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;

            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdHarmonicAvailable = false;

            // Seven presets share the same keys; all use gain 80 and enhLevel 2. Only msk turns
            // harmonic off and raises dr from 70 to 80, and focuspos is 2 or 3 depending on the
            // exam.
            string exam = "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            this.MakeExaminationSettings(exam);
            // Called last so it runs after the presets and every parameter above are in place;
            // since it is virtual, the call reaches this class's override.
            this.loadDefaultParams();
        }

        /// <summary>
        /// Runs the base defaults first, then sets a Bd dynamic range of 40 and compound off, so
        /// these two values replace whatever the base call set for them.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(false);
        }

        /// <summary>
        /// Always returns false; it is a new method, not an override.
        /// </summary>
        public bool compoundEnable()
        {
            return false;
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Starts from the base processor and adjusts it: median smoothing level 2, double-line
        /// off, double-sample on.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor bcProcor = base.MakeBCProcor();
            bcProcor.setMedianSmoothLevel(2);
            bcProcor.setEnableDoubleLine(false);
            bcProcor.setEnableDoubleSample(true);
            return bcProcor;
        }

        public override USPackager MakePackager()
        {
            // The packager is sized by lineCount, which is 160 for this probe.
            return new USPackager(imagingParameter.lineCount, 32, 1);
        }

        /// <summary>
        /// Returns mode 0 unconditionally.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 0;
        }
    }
}
