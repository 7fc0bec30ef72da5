/*
 * Configures one linear probe type. The constructor fills the inherited imagingParameter,
 * enhanceParameter and colorParameter tables, whose per-mode arrays are indexed by the four
 * OPERATE_MODE_* constants. It then registers per-exam defaults and finally calls
 * loadDefaultParams, which must come after lineCount is set because its line defaults are derived
 * from it. The Make* overrides give the rest of the pipeline objects built from these same
 * parameters. MakeCompounder keeps one compounder in a static field that every instance of the
 * class shares.
 */
using System;
using CUDA;

namespace ZalteTro.ZalteTro
{
    //SP7 Linear
    public class USProbeSU3 : USColorExProbe
    {
        /// <summary>
        /// Shared by every USProbeSU3 instance and initialized only by the first MakeCompounder
        /// call. Later calls reuse it even if the line or sample counts have changed since.
        /// </summary>
        private static USCompounder compounder;

        public USProbeSU3(string ssid) : base(ssid)
        {
            MakeProbeSN("WUP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The same width, 180, is assigned to linearWidth two lines below, so a width change
            // touches both lines.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(180);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 180;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 512;
            // Every mode uses all 512 samples of sampleCount.
            imagingParameter.usingSample[OPERATE_MODE_STANDARD] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FINE] = 512; 
            imagingParameter.usingSample[OPERATE_MODE_HW] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FHW] = 512;
            // Each mode's abstractRate below is one tenth of its namicDepth here (80 to 8, 120 to
            // 12, 140 to 14, 160 to 16), so both step up together from STANDARD to FHW.
            imagingParameter.namicDepth[OPERATE_MODE_STANDARD] = 80;
            imagingParameter.namicDepth[OPERATE_MODE_FINE] = 120;
            imagingParameter.namicDepth[OPERATE_MODE_HW] = 140;
            imagingParameter.namicDepth[OPERATE_MODE_FHW] = 160;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            imagingParameter.originSampleRate = 40 * ORIGIN_RATE_TO_M; // 40MHz or 1500M/sec
            imagingParameter.abstractRate[OPERATE_MODE_STANDARD] = 8;
            imagingParameter.abstractRate[OPERATE_MODE_FINE] = 12;
            imagingParameter.abstractRate[OPERATE_MODE_HW] = 14;
            imagingParameter.abstractRate[OPERATE_MODE_FHW] = 16;


            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;
            // With focusCount 1 only column 0 of focusPos is filled, and the focus deepens from 20
            // to 80 as the mode goes from STANDARD to FHW.
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD, 0] = 20;
            enhanceParameter.focusPos[OPERATE_MODE_FINE, 0] = 40;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 0] = 60;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 0] = 80;

            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_STANDARD, 0] = 20;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FINE, 0] = 40;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_HW, 0] = 60;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FHW, 0] = 80;

            // Three steer entries match compoundLevel 3: straight, then -7 and +7. The 7 degrees
            // also appear as the angle that MakeCompounder passes to the compounder.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;
            enhanceParameter.frequency = 3.5f; // 3.5MHz
            enhanceParameter.harmonicFrequency = 5.0f; // 5MHZ

            colorParameter.version = 1;
            // Each *Level value equals the number of entries filled after it: 4 focus positions, 4
            // PRFs and 5 steer angles.
            colorParameter.bcFocusLevel = 4; // 4 focus
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;//划分一下
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 6.6666667f; // 6.67MHz
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            // Steer angles run straight first, then the positive side (7, 12), then the negative
            // side (-7, -12).
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 40;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 6.6666667f; // 6.67MHz
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            colorParameter.bdVolumeLevel = 3;
            // Each volume entry is half the one before: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;

            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdHarmonicAvailable = false;

            // Per-exam defaults as single-quoted JSON-like text, one object per exam key. Here
            // 'harmonic' is written as 1 or 0, and only 'msk' has 0, paired with dr 80.
            string defaultExaminationSettings = "" +
                @"{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3}," +
                @"'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2}," +
                @"'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2}," +
                @"'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3}," +
                @"'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3}," +
                @"'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2}," +
                @"'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";

            // loadDefaultParams runs last, after every table above is filled, because it reads
            // imagingParameter.lineCount.
            MakeExaminationSettings(defaultExaminationSettings);
            loadDefaultParams();
        }
        public override void loadDefaultParams()
        {
            // Base defaults load first, and the calls below then overwrite the ones this probe
            // changes.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);

            SetDefaultCompound(false);

            USPreferences pref = USPreferences.GetInstance();
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);

            // Without stored preferences, focus, enhance level, dynamic range and harmonic fall
            // back to 2, 0, 80 and false.
            defaultFocusPos = pref.GetInt(KeyFocusPos(), 2);
            defaultEnhanceLevel = pref.GetInt(KeyEnhanceLevel(), 0);
            defaultDynamicRange = pref.GetInt(KeyDynamicRange(), 80);
            defaultHarmonic = pref.GetBoolean(KeyHarmonic(), false);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Answers false to both color checks, independent of the USColorExProbe base class.
        /// </summary>
        public override bool IsColorProbe()
        {
            return false;
        }

        public override bool IsColorExProbe()
        {
            return false;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Keeps the base processor and only sets its median smoothing level to 2.
            BCProcor bp = base.MakeBCProcor();
            bp.setMedianSmoothLevel(2);
            return bp;
        }

        public override USPackager MakePackager()
        {
            // The packager's line count follows imagingParameter.lineCount, which is 256 for this
            // probe.
            return new USPackager(imagingParameter.lineCount, 32);
        }

        public override USCompounder MakeCompounder()
        {
            // Collects SampleScale for the four mode indices 0 to 3 and passes them to the
            // compounder.
            float[] ss = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float f = SampleScale(i);
                ss[i] = f;
            }

            int length = LineCount();
            int depth = SampleCount();
            float pitch = 0.696f;
            // 7 degrees in radians, about 0.1222, which matches the ±7 entries of compoundSteer.
            float angle = 7 * ((float)Math.PI / 180);

            // Only the first call initializes the compounder. The length, depth, pitch and angle
            // computed on later calls are not applied.
            if (compounder == null)
            {
                compounder = new USCompounder();
                compounder.InitWithParams(length, depth, pitch, angle, ss);
            }

            return compounder;
        }

        public override int defaultImageEnhaneMode()
        {
            // The default enhance mode is OPERATE_MODE_HW; for this probe that mode has namicDepth
            // 140 and its focus at 60.
            return OPERATE_MODE_HW;
        }

        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            // Keeps bits 4 to 6 and shifts them down, giving 0 to 7 and ignoring all other bits.
            // For example, 0x25 masks to 0x20, and 0x20 >> 4 = 2.
            return (cmpdAngleCode & 0x70) >> 4;
        }
    }
}
