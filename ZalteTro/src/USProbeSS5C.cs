/*
 * Configures a sector probe model on USColorExProbe with a single steer angle for color. The BC
 * processor doubles lines and samples, and the reverter marks color data as doubled. It does not
 * override MakePackager or MakeCompounder, so those come from the base class. The constructor sets
 * the parameters, registers exam presets from JSON and calls loadDefaultParams last.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS5C : USColorExProbe
    {
        /// <summary>
        /// Assigns none of the values the public constructor sets; only derived classes can reach
        /// it.
        /// </summary>
        protected USProbeSS5C()
        {
        }

        /// <summary>
        /// loadDefaultParams runs at the end because its fallback line positions are computed from
        /// imagingParameter.lineCount.
        /// </summary>
        public USProbeSS5C(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            imagingParameter.deadRegion = 60;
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
            // Gray map table 5 with a 40e6 sample rate, where USProbeSS3HS pairs 40e6 with table
            // 4.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            // No version, compoundLevel or compoundSteer is set in this constructor, unlike
            // USProbeSS3HS.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 40;
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;

            // colorParameter.version, bcMinLineCount and bcMaxLineCount are not assigned here and
            // keep the values they had before this constructor ran.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            // A color dead region of 10, half the 20 used by USProbeSS3HS.
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // 512 / 3 in integer math gives 170, below the 204 of the 2/5 rule used by the other
            // color models.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            // A single steer level, with only angle 0.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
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


            // The presets are the same text as in USProbeSS3HS.
            var json = @"{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},
'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},
'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},
'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},
'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},
'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";

            MakeExaminationSettings(json);

            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // The base defaults are loaded first so the settings below replace them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            // Compound is off by default.
            SetDefaultCompound(false);

            var pref = USPreferences.GetInstance();
            // A stored preference wins; otherwise, with 160 lines, the BC window runs from 50 to
            // 110 and the BD line sits at 80.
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
            // Enables both double line and double sample, without the median smoothing set in
            // USProbeSS3HS.
            ret.setEnableDoubleLine(true);
            ret.setEnableDoubleSample(true);

            return ret;
        }

        internal override USReverter MakeReverter()
        {
            var ret = base.MakeReverter();
            ret.bscanSamplePerLine = imagingParameter.sampleCount;
            ret.colorSamplePerLine = imagingParameter.sampleCount / 2;
            ret.enableBScanRevert = true;
            ret.enableColorRevert = true;
            ret.colorDoubled = true;

            return ret;
        }

        public override int defaultImageEnhaneMode()
        {
            // Returns 1, where USProbeSS3HS and USProbeSS3SA return 2.
            return 1;
        }
    }
}
