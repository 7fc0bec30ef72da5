/*
 * Configures a sector probe model on USColorExProbe with the same geometry, focus and Doppler
 * tables as USProbeSS3HS. It differs in a 3.5 frequency, compound off by default, double sampling
 * in the BC processor, and presets with enhLevel 0. IsColorProbe and IsColorExProbe both return
 * false even though the base class is USColorExProbe, so checks made through those methods report
 * neither. The constructor sets the parameters, registers exam presets from JSON and then calls
 * loadDefaultParams, whose fallbacks depend on imagingParameter.lineCount.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS3SA : USColorExProbe
    {
        /// <summary>
        /// Assigns none of the values the public constructor sets; only derived classes can reach
        /// it.
        /// </summary>
        protected USProbeSS3SA()
        {
        }

        /// <summary>
        /// loadDefaultParams must stay at the end, after imagingParameter.lineCount is set, because
        /// its fallback positions are computed from it.
        /// </summary>
        public USProbeSS3SA(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            imagingParameter.deadRegion = 60;
            // 60 degrees in radians, narrowed to float; MakeCompounder uses the same angle as a
            // separate literal.
            imagingParameter.sectorAngle = (float)(Math.PI / 3.0);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            // Gray map table 4 with a 40e6 sample rate and abstractRate 9, 16, 22, 31, as in
            // USProbeSS3HS.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;
            // One focus per row, so only column 0 is filled: 40, 60, 80, 100.
            enhanceParameter.focusPos[0, 0] = 40;
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;
            // 3.5 here against 3.2 in USProbeSS3HS; the harmonic frequency stays 5.0.
            enhanceParameter.frequency = 3.5f;
            enhanceParameter.harmonicFrequency = 5.0f;

            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // 512 * 2 / 5 in integer math gives 204.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 80;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            // Three color steer angles, matching compoundSteer 0, 7, -7.
            colorParameter.bcSteerLevel = 3;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = -7;
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 40;
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 2.5f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            // Three volume steps, each about half the previous: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // harmonic is written as 0 or 1 rather than a boolean, and enhLevel is 0 for all six
            // exams, where USProbeSS3HS uses 2. Abdomen alone has focuspos 3.
            var json = @"{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':0,'focuspos':3},
'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':0,'focuspos':2},
'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':0,'focuspos':2},
'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':0,'focuspos':2},
'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':0,'focuspos':2},
'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':0,'focuspos':2}}";

            MakeExaminationSettings(json);

            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // The base defaults are loaded first so the settings below replace them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            // Compound is off by default here even though compoundLevel and compoundSteer are set
            // above.
            SetDefaultCompound(false);

            var pref = USPreferences.GetInstance();
            // Stored preferences take precedence. With 160 lines the fallbacks are 50 and 110 for
            // the BC window and 80 for the BD line.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            // Returns true unconditionally.
            return true;
        }

        public override bool IsColorProbe()
        {
            // Reports false regardless of the USColorExProbe base.
            return false;
        }

        public override bool IsColorExProbe()
        {
            // Also false, so this model reports itself as neither a color nor a color-ex probe.
            return false;
        }

        internal override BCProcor MakeBCProcor()
        {
            var ret = base.MakeBCProcor();
            // Turns on double sampling in addition to median smoothing at level 2; USProbeSS3HS
            // sets only the smoothing.
            ret.setEnableDoubleSample(true);
            ret.setMedianSmoothLevel(2);

            return ret;
        }

        public override USPackager MakePackager()
        {
            // 160 lines and a fixed 40, the same as USProbeSS3HS.
            return new USPackager(imagingParameter.lineCount, 40);
        }

        internal override USReverter MakeReverter()
        {
            var ret = base.MakeReverter();
            // 512 samples per B-scan line and 512 / 2 = 256 per color line, with colorDoubled off.
            ret.bscanSamplePerLine = imagingParameter.sampleCount;
            ret.colorSamplePerLine = imagingParameter.sampleCount / 2;
            ret.enableBScanRevert = true;
            ret.enableColorRevert = true;
            ret.colorDoubled = false;

            return ret;
        }

        public override USCompounder MakeCompounder()
        {
            // One scale per level, 0 to 3, taken from SampleScale and handed to initWithLine.
            var sampleScale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = SampleScale(i);
                sampleScale[i] = scale;
            }

            var lineCount = LineCount();
            var sampleCount = SampleCount();
            // Depth 60.0 equals deadRegion, the angle repeats the 60-degree sector, and the start
            // angle is 7 degrees converted to radians (≈ 0.122).
            var lineDepth = 60.0;
            var lineAngle = Math.PI / 3.0;
            var startAngle = Math.PI * 7.0 / 180.0;

            var ret = new USCompounder();
            ret.initWithLine(lineCount, sampleCount, lineDepth, lineAngle, startAngle, sampleScale);

            return ret;
        }

        public override int defaultImageEnhaneMode()
        {
            // Returns 2, as USProbeSS3HS does.
            return 2;
        }
    }
}
