/*
 * Sets up a 128-line, 512-sample linear probe that inherits imaging, enhance and colorParameter
 * tables from USColorExProbe and fills all of them, including the bc and bd groups. The
 * constructor writes every table, then passes a preset string to MakeExaminationSettings. It ends
 * with loadDefaultParams, which reads lineCount and so has to run after that value is set.
 * MakeBCProcor and MakeCompounder then build per-probe helpers from this state. The Is* overrides
 * report the probe as color, color-ex, linear and 5G.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeHL1C : USColorExProbe
    {
        /// <summary>
        /// Runs only the base constructor, so none of the probe values assigned in the other
        /// constructor are applied.
        /// </summary>
        protected USProbeHL1C() : base()
        {
        }

        public USProbeHL1C(string ssid) : base(ssid)
        {
            MakeProbeSN("HLA");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The same 51.84 width goes to LINEAR_PROBE_SECTOR_ANGLE and to linearWidth, so change
            // both together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(51.84f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 51.84f;

            // Both counts are read later: sampleCount 512 gives bcMaxVolume 256, and lineCount 128
            // gives the line defaults 34, 94 and 64 in loadDefaultParams.
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            // Each four-entry table here and below is filled at indices 0 to 3, and the 502 used
            // samples stay under the sampleCount of 512.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;

            // Depths rise with the index: 30, 40, 60, 100.
            imagingParameter.namicDepth[0] = 30;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;

            // Gray map 5 is taken from the shared GrayMapTable instance.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 40000000.0f;

            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            // focusCount is 2, so each of the four focusPos rows fills columns 0 and 1 with two
            // rising positions.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10;
            enhanceParameter.focusPos[0, 1] = 20;

            enhanceParameter.focusPos[1, 0] = 15;
            enhanceParameter.focusPos[1, 1] = 30;

            enhanceParameter.focusPos[2, 0] = 15;
            enhanceParameter.focusPos[2, 1] = 40;

            enhanceParameter.focusPos[3, 0] = 20;
            enhanceParameter.focusPos[3, 1] = 50;

            // 谐波发射聚焦非均匀分布
            enhanceParameter.harmonicFocusCount = 2;
            // For this probe the harmonic rows repeat the focusPos values exactly.
            enhanceParameter.harmonicFocusPos[0, 0] = 10;
            enhanceParameter.harmonicFocusPos[0, 1] = 20;

            enhanceParameter.harmonicFocusPos[1, 0] = 15;
            enhanceParameter.harmonicFocusPos[1, 1] = 30;

            enhanceParameter.harmonicFocusPos[2, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 1] = 40;

            enhanceParameter.harmonicFocusPos[3, 0] = 20;
            enhanceParameter.harmonicFocusPos[3, 1] = 50;

            enhanceParameter.frequency = 5;
            enhanceParameter.harmonicFrequency = 7;

            // Each level count in colorParameter matches the number of entries written: four focus
            // positions, four PRFs and five steer angles.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Derived from sampleCount, so it must follow that assignment: 512 / 2 = 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = (short) 1250;
            colorParameter.bcPRF[1] = (short) 2000;
            colorParameter.bcPRF[2] = (short) 3200;
            colorParameter.bcPRF[3] = (short) 4000;

            colorParameter.bcF0 = 5.0f;

            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;

            // The steer angles are 0 plus the symmetric pairs ±7 and ±12.
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;

            colorParameter.bcHarmonicAvailable = true;

            //BD
            colorParameter.bdFocusLevel = 4;
            // The bd focus, PRF and steer tables copy the bc ones value for value.
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 40;

            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = (short) 1250;
            colorParameter.bdPRF[1] = (short) 2000;
            colorParameter.bdPRF[2] = (short) 3200;
            colorParameter.bdPRF[3] = (short) 4000;

            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 5.0f;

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

            // Holds seven presets in a single-quoted, JSON-like string. Every preset has gain 80
            // and enhLevel 2, and only msk turns harmonic off and raises dr to 80.
            String examinationSettingsStr =
                "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(examinationSettingsStr);
            // Called last because it reads lineCount. As a virtual call, it runs this class's
            // override.
            loadDefaultParams();
        }

        /// <summary>
        /// Runs the base version first, so the assignments that follow come after it: bd dynamic
        /// range 40, default compounding on, and the bc line window and bd line read from
        /// USPreferences.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
            var pref = USPreferences.GetInstance();
            // The fallbacks center on the middle line. With 128 lines, 64 − 30 = 34 and 64 + 30 =
            // 94, and the bd line falls back to 64.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        /// <summary>
        /// Takes the base processor and changes three settings: double line off, double sample on
        /// and median smoothing level 2.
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
        /// Collects SampleScale for indices 0 to 3 and passes them, with LineCount, SampleCount and
        /// this probe's fixed pitch and angle, to a new USCompounder. Each call builds a new
        /// compounder.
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

            const float pitch = 0.405f;
            const float compoundAngle = 0.17453294f;

            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lineCount, sampleCount, pitch, compoundAngle, samplescales);
            return compounder;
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
