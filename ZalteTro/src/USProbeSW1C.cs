/*
 * Configures a linear color probe with a 76.8 width, two focuses per mode and compounding enabled
 * by default. The constructor fills imagingParameter, enhanceParameter and colorParameter per
 * OPERATE_MODE_* index or level, registers per-exam defaults, and calls loadDefaultParams last,
 * once the tables are set. The Make* overrides build the processor, packager and compounder from
 * these values. The compounder lives in a static field, so all instances of this class share the
 * one built by the first call.
 */
using System;
using CUDA;

namespace ZalteTro.ZalteTro
{
    //SW1Color
    public class USProbeSW1C : USColorExProbe
    {
        /// <summary>
        /// Static, so one compounder serves every USProbeSW1C; only the first MakeCompounder call
        /// initializes it.
        /// </summary>
        private static USCompounder compounder;
        /// <summary>
        /// Assigns no parameters; a subclass must fill the tables itself.
        /// </summary>
        protected USProbeSW1C()
        {

        }

        public USProbeSW1C(string ssid) : base(ssid)
        {
            MakeProbeSN("WWP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // Only the sector-angle helper receives the 76.8 width; this constructor does not
            // assign linearWidth.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(76.8f);
            imagingParameter.isLinear = true;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[OPERATE_MODE_STANDARD] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FINE] = 512;
            imagingParameter.usingSample[OPERATE_MODE_HW] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FHW] = 512;
            // Per-mode depth rises 20, 40, 60, 100, and the abstractRate below is one tenth of it
            // in each mode (2, 4, 6, 10).
            imagingParameter.namicDepth[OPERATE_MODE_STANDARD] = 20;
            imagingParameter.namicDepth[OPERATE_MODE_FINE] = 40;
            imagingParameter.namicDepth[OPERATE_MODE_HW] = 60;
            imagingParameter.namicDepth[OPERATE_MODE_FHW] = 100;
            // This probe uses the extended map table 4 rather than MapTable(1).
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40 * ORIGIN_RATE_TO_M; // 40MHz or 1500M/sec
            imagingParameter.abstractRate[OPERATE_MODE_STANDARD] = 2;
            imagingParameter.abstractRate[OPERATE_MODE_FINE] = 4;
            imagingParameter.abstractRate[OPERATE_MODE_HW] = 6;
            imagingParameter.abstractRate[OPERATE_MODE_FHW] = 10;

            enhanceParameter.version = 1;
            // With two focuses per mode, columns 0 and 1 of focusPos are filled, and both
            // positions move deeper in the higher modes.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD, 0] = 10;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD, 1] = 20;

            enhanceParameter.focusPos[OPERATE_MODE_FINE, 0] = 10;
            enhanceParameter.focusPos[OPERATE_MODE_FINE, 1] = 25;

            enhanceParameter.focusPos[OPERATE_MODE_HW, 0] = 15;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 1] = 30;

            enhanceParameter.focusPos[OPERATE_MODE_FHW, 0] = 15;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 1] = 40;


            // Harmonic focuses repeat the fundamental ones except in FHW, where the second focus
            // sits at 35 instead of 40.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_STANDARD, 0] = 10;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_STANDARD, 1] = 20;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FINE, 0] = 10;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FINE, 1] = 25;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_HW, 0] = 15;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_HW, 1] = 30;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FHW, 0] = 15;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FHW, 1] = 35;

            // Three steer entries for compoundLevel 3. The ±7 degrees match the angle
            // MakeCompounder hands to the compounder.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0; // No Steer
            enhanceParameter.compoundSteer[1] = 7; // 7 degree
            enhanceParameter.compoundSteer[2] = -7; // -7 degree
            enhanceParameter.frequency = 7.5f; // 7.5MHz
            enhanceParameter.harmonicFrequency = 10.0f; // 10MHz

            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            // Color region limits follow.
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // bcMaxVolume uses integer division: 512 * 2 / 5 = 1024 / 5 = 204.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            // The bc window may span 16 to 64 lines.
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;//划分一下
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 6.6666667f; // 6.67MHz
            colorParameter.bcWFLevel = 16;
            // Five steer angles ordered straight, positive side (7, 12), then negative side (-7,
            // -12); the bd angles below use the same order.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = false;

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
            colorParameter.bdHarmonicAvailable = false;

            // Per-exam defaults with 'harmonic' as a JSON-like boolean. Only 'msk' turns harmonic
            // off, paired with a wider dr of 80.
            string defaultExaminationSettings = "" +
                @"{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                @"'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                @"'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                @"'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                @"'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                @"'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                @"'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";

            MakeExaminationSettings(defaultExaminationSettings);
            // Runs after every table is filled, so the base defaults it loads see this probe's
            // values.
            loadDefaultParams();
        }
        public override void loadDefaultParams()
        {
            // After the base defaults, only the bd dynamic range and the compound flag change. The
            // line window and the other defaults stay as the base loaded them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);

            // Compounding is on by default for this probe.
            SetDefaultCompound(true);
        }
        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor bp = base.MakeBCProcor();
            // Keeps the base processor and only sets its median smoothing level to 2.
            bp.setMedianSmoothLevel(2);
            return bp;
        }

        public override USPackager MakePackager()
        {
            // The packager's line count follows imagingParameter.lineCount, 256 here.
            return new USPackager(imagingParameter.lineCount, 32);
        }

        public override USCompounder MakeCompounder()
        {
            // Collects SampleScale for the four mode indices 0 to 3.
            float[] ss = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float f = SampleScale(i);
                ss[i] = f;
            }

            int length = LineCount();
            int depth = SampleCount();
            // Pitch 0.3 goes to the compounder together with the 7-degree angle, about 0.1222
            // radians.
            float pitch = 0.3f;
            float angle = 7 * ((float)Math.PI / 180);

            // Only the first call initializes the compounder; the values computed on later calls
            // are not applied.
            if (compounder == null)
            {
                compounder = new USCompounder();
                compounder.InitWithParams(length, depth, pitch, angle, ss);
            }

            return compounder;
        }

        public override int defaultImageEnhaneMode()
        {
            // The default enhance mode is OPERATE_MODE_HW, where namicDepth is 60 and the focuses
            // sit at 15 and 30.
            return OPERATE_MODE_HW;
        }

        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            // Keeps bits 4 to 6 and shifts them down, giving 0 to 7. For example, code 0x15 masks
            // to 0x10, which gives index 1.
            return (cmpdAngleCode & 0x70) >> 4;
        }
    }
}
