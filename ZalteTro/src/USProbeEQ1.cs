/*
 * Sets up a linear-array probe: the constructor fills the inherited imaging, enhancement and
 * colour tables, registers examination presets, then calls loadDefaultParams. Unlike the curved
 * probes it uses two focal zones per depth level, three steer angles for compounding and colour,
 * and allows harmonic in colour and Doppler. loadDefaultParams adds base defaults, switches
 * compounding off and reads saved line positions. MakeBCProcor raises median smoothing on the base
 * processor, and MakeCompounder gathers four per-level scale factors before initialising a
 * USCompounder from line and sample counts.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeEQ1 : USColorExProbe
    {
        /// <summary>
        /// Protected and empty; an instance built through it skips all settings below.
        /// </summary>
        protected USProbeEQ1() { }

        public USProbeEQ1(string ssid) : base(ssid)
        {
            MakeProbeSN("EQC");
            // Dead region and sector angle come from shared linear-probe helpers; the width 64
            // passed to LINEAR_PROBE_SECTOR_ANGLE matches linearWidth, so change both together.
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(64f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 64f;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            // Shallower depth table than the curved probes: 40, 60, 80 and 100 for levels 0–3.
            imagingParameter.namicDepth[0] = 40;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;


            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            imagingParameter.originSampleRate = 40e6f;

            imagingParameter.abstractRate[0] = 4;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 8;
            imagingParameter.abstractRate[3] = 10;
            enhanceParameter.version = 1;
            // focusCount 2 means each depth row holds two focal positions in columns 0 and 1, e.g.
            // level 3 uses 15 and 70.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10.0f;
            enhanceParameter.focusPos[0, 1] = 20.0f;
            enhanceParameter.focusPos[1, 0] = 10.0f;
            enhanceParameter.focusPos[1, 1] = 30.0f;
            enhanceParameter.focusPos[2, 0] = 15.0f;
            enhanceParameter.focusPos[2, 1] = 40.0f;
            enhanceParameter.focusPos[3, 0] = 15.0f;
            enhanceParameter.focusPos[3, 1] = 70.0f;

            // Harmonic rows also hold two positions but reach less deep: level 3 uses 15 and 40.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 10.0f;
            enhanceParameter.harmonicFocusPos[0, 1] = 20.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 10.0f;
            enhanceParameter.harmonicFocusPos[1, 1] = 25.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 15.0f;
            enhanceParameter.harmonicFocusPos[2, 1] = 30.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 15.0f;
            enhanceParameter.harmonicFocusPos[3, 1] = 40.0f;

            // Three compound frames steered at 0, +7 and −7; compoundLevel must equal the number
            // of filled compoundSteer entries.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;

            enhanceParameter.frequency = 6.5f;
            enhanceParameter.harmonicFrequency = 8.0f;

            /// Color Parameters
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10.0f;
            colorParameter.bcFocusPos[1] = 20.0f;
            colorParameter.bcFocusPos[2] = 30.0f;
            colorParameter.bcFocusPos[3] = 50.0f;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Half the samples: 512 / 2 = 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 5.0f;
            colorParameter.bcWFLevel = 16;

            // Three steer angles, matching bcSteerLevel and the same set as compounding.
            colorParameter.bcSteerLevel = 3;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = -7;

            // Harmonic is offered in colour here and in Doppler below.
            colorParameter.bcHarmonicAvailable = true;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 50;

            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 5.0f;

            colorParameter.bdSteerLevel = 3;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = -7;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            // Presets keyed by examination name with gain, harmonic (0 or 1), dr, enhLevel and
            // focuspos; msk alone has harmonic 0 and dr 80.
            String defaultExaminationSettings =
                "{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defaultExaminationSettings);

            // Kept last so line defaults see the final lineCount.
            loadDefaultParams();
        }

        /// <summary>
        /// loadDefaultParams for custom setting
        /// </summary>
        public override void loadDefaultParams()
        {
            // Base defaults first, then the overrides below take precedence.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            // Compounding is off by default even though three steer angles are configured.
            SetDefaultCompound(false);

            USPreferences pref = USPreferences.GetInstance();

            // A saved preference wins; otherwise start is 160 / 2 − 30 = 50 and end is 80 + 30 =
            // 110.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            // Default Doppler line is the centre, 80.
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        /// <summary>
        /// Only the 5G query is overridden to true; IsTi5GProbe is not overridden in this class.
        /// </summary>
        public override bool Is5GProbe() { return true; }
        /// <summary>
        /// 探头类型：彩色 vs. 彩色EX探头
        /// </summary>
        public override Boolean IsColorProbe()
        {
            // Answers false, as does IsColorExProbe, despite the USColorExProbe base.
            return false;
        }
        public override bool IsColorExProbe() { return false; }



        /// <summary>
        /// MakeBCProcor：IQ采样方式不一样
        /// </summary>
        /// <returns></returns>
        internal override BCProcor MakeBCProcor()
        {
            // Reuses the base processor and only sets its median smoothing level to 2.
            BCProcor procor = base.MakeBCProcor();
            procor.setMedianSmoothLevel(2);
            return procor;
        }

        public override USCompounder MakeCompounder()
        {
            // Fixed at four slots, one per depth level k = 0–3, each filled from SampleScale(k);
            // adding a depth level means widening both the array and the loop.
            float[] frameScaleFactor = new float[4];
            // compute frame scale factor.
            for (int k = 0; k < 4; k++)
            {
                float scale = SampleScale(k);
                frameScaleFactor[k] = scale;
            }

            // init compounder.
            int lines = LineCount();
            // Grid size comes from LineCount() and SampleCount(); interval and delta are fixed
            // constants passed through as given.
            int points = SampleCount();
            float interval = 0.4f;
            float delta = 0.122173056f;

            USCompounder compounder = new USCompounder();
            // A new compounder is built on every call and receives the per-level scale table at
            // initialisation.
            compounder.InitWithParams(lines, points, interval, delta, frameScaleFactor);

            return compounder;
        }
    }
}
