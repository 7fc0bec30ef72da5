/*
 * Describes one sector-scan probe model on top of USColorExProbe. The constructor fills the
 * inherited imagingParameter, enhanceParameter and colorParameter objects with fixed values,
 * registers per-examination presets from an inline JSON string, and finishes by calling
 * loadDefaultParams. The factory overrides for the packager, reverter, BC processor and compounder
 * read lineCount and sampleCount from imagingParameter. Editing those constructor values therefore
 * also resizes what the factories build.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS3HS : USColorExProbe
    {
        /// <summary>
        /// Assigns none of the values the public constructor sets; only derived classes can reach
        /// it.
        /// </summary>
        protected USProbeSS3HS()
        {
        }

        /// <summary>
        /// The order matters: parameters first, exam presets next, loadDefaultParams last. That
        /// method derives its fallback line positions from imagingParameter.lineCount, which is set
        /// below.
        /// </summary>
        public USProbeSS3HS(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            // usingSample, namicDepth and abstractRate are four-entry arrays filled in step for
            // indices 0 to 3, the same four levels MakeCompounder loops over.
            imagingParameter.deadRegion = 60;
            // Math.PI / 3.0 is 60 degrees in radians, narrowed to float. MakeCompounder repeats
            // this angle as its own double literal, so change both together.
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
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;
            // With focusCount 1, only column 0 of each of the four focusPos rows is set, stepping
            // 40, 60, 80, 100.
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
            // compoundLevel 3 matches the three steer entries: 0, 7 and -7.
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;

            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // Integer arithmetic on sampleCount: 512 * 2 = 1024, and 1024 / 5 = 204 with the
            // fraction dropped. The maximum volume follows sampleCount if that changes.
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
            // Three color steer angles, the same 0, 7, -7 set as compoundSteer.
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
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;


            // Six exam presets, each with gain, harmonic, dr, enhLevel and focuspos. Only abdomen
            // uses focuspos 3, and harmonic is true only for cardiac and urology. Booleans are
            // written as true and false here, while USProbeSS3SA writes 0 and 1.
            var json = @"{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},
'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},
'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},
'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},
'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},
'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";

            MakeExaminationSettings(json);

            loadDefaultParams();
        }

        /// <summary>
        /// The base defaults run first so the assignments after them take precedence.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            // Compound is on by default for this model; USProbeSS3SA and USProbeSS5C pass false.
            SetDefaultCompound(true);

            var pref = USPreferences.GetInstance();
            // A stored preference wins. Otherwise the window is centred on the line count: with
            // 160 lines the start is 80 - 30 = 50, the end is 80 + 30 = 110, and the BD line
            // position is 80.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            // Returns true unconditionally.
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            var ret = base.MakeBCProcor();
            ret.setMedianSmoothLevel(2);

            return ret;
        }

        public override USPackager MakePackager()
        {
            // Built with the 160-line count and a fixed 40 whose meaning is defined by USPackager.
            return new USPackager(imagingParameter.lineCount, 40);
        }

        internal override USReverter MakeReverter()
        {
            var ret = base.MakeReverter();
            // B-scan lines carry all 512 samples and color lines half of them, 256. colorDoubled
            // stays false here, unlike USProbeSS5C.
            ret.bscanSamplePerLine = imagingParameter.sampleCount;
            ret.colorSamplePerLine = imagingParameter.sampleCount / 2;
            ret.enableBScanRevert = true;
            ret.enableColorRevert = true;
            ret.colorDoubled = false;

            return ret;
        }

        public override USCompounder MakeCompounder()
        {
            // Collects SampleScale for levels 0 to 3 into the array passed to initWithLine.
            var sampleScale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = SampleScale(i);
                sampleScale[i] = scale;
            }

            var lineCount = LineCount();
            var sampleCount = SampleCount();
            // lineDepth 60.0 equals deadRegion, and lineAngle repeats the 60-degree sector angle.
            // startAngle is 7 degrees in radians (7π/180 ≈ 0.122).
            var lineDepth = 60.0;
            var lineAngle = Math.PI / 3.0;
            var startAngle = Math.PI * 7.0 / 180.0;

            var ret = new USCompounder();
            ret.initWithLine(lineCount, sampleCount, lineDepth, lineAngle, startAngle, sampleScale);

            return ret;
        }

        /// <summary>
        /// Returns 2, as USProbeSS3SA does; USProbeSS5C returns 1.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
    }
}
