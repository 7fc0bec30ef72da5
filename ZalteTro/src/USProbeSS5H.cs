/*
 * Configures a sector (non-linear) imaging setup tagged with serial prefix "WAP". The public
 * constructor fills imagingParameter, enhanceParameter and colorParameter, passes six examination
 * presets to MakeExaminationSettings, then calls loadDefaultParams. loadDefaultParams reads stored
 * bc/bd line positions from USPreferences and falls back to values centred on lineCount, so
 * lineCount must already be set when it runs. The Make* overrides then build the BCProcor,
 * packager, reverter and compounder from the same line and sample counts. The compounder repeats
 * the dead-region and angle values as literals.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS5H : USColorExProbe
    {
        /// <summary>
        /// Leaves every parameter unset and calls neither MakeProbeSN nor loadDefaultParams; only
        /// the string constructor below produces a configured instance.
        /// </summary>
        protected USProbeSS5H() {  }
        public USProbeSS5H(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            // Dead region and sector angle are the values the compounder below is built with
            // (radius 60, 60 degrees), so changing one means changing both.
            imagingParameter.deadRegion = 60; 
            // 60 degrees converted to radians, about 1.0472, narrowed to float.
            imagingParameter.sectorAngle = (float)(60.0 * Math.PI / 180.0);
            imagingParameter.isLinear = false;
            // lineCount 160 feeds the line fallbacks in loadDefaultParams and the packager size,
            // so it must be assigned before loadDefaultParams runs.
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512; 
            imagingParameter.usingSample[0] = 512; 
            imagingParameter.usingSample[1] = 512; 
            imagingParameter.usingSample[2] = 512; 
            imagingParameter.usingSample[3] = 512; 
            // Four depth slots, indexed 0 to 3 like usingSample, abstractRate and the focus tables
            // below; MakeCompounder also gathers one SampleScale per slot for indexes 0 to 3.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000.0f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            enhanceParameter.version = 1; 
            enhanceParameter.focusCount = 1;
            // With focusCount 1, only column 0 of each depth slot's focus row is filled.
            enhanceParameter.focusPos[0, 0] = 40.0f;
            enhanceParameter.focusPos[1, 0] = 60.0f;
            enhanceParameter.focusPos[2, 0] = 80.0f;
            enhanceParameter.focusPos[3, 0] = 100.0f;
            enhanceParameter.harmonicFocusCount = 1; 
            enhanceParameter.harmonicFocusPos[0, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 60.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 80.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 100.0f;
            enhanceParameter.compoundLevel = 3;
            // Three entries to match compoundLevel 3: one zero entry and a symmetric pair.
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
            // Integer arithmetic: 512 * 2 = 1024, and dividing by 5 gives 204, not 204.8. This
            // reads sampleCount, so it must stay after that assignment.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            // Three steer entries, the same 0, 7, -7 set as compoundSteer.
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

            // Six presets keyed by examination name, each with the same five keys. harmonic is
            // true only for cardiac and urology, and focuspos is 3 only for abdomen.
            string settings = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(settings);
            // Called last so the defaults see the finished parameter set.
            loadDefaultParams();
        }
        public override void loadDefaultParams()
        {
            // Base defaults run first so the values set below override them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);

            USPreferences preferences = USPreferences.GetInstance();
            bcDefaultLineStart = preferences.GetInt(keyBCLineStart(),
                imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(keyBCLineEnd(),
                imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = preferences.GetInt(keyBDLinePos(),
                imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe()
        {
            return true;
        }
        internal override BCProcor MakeBCProcor()
        {
            BCProcor ret = base.MakeBCProcor();
            // Adjusts the processor built by the base factory rather than constructing a new one.
            ret.setMedianSmoothLevel(2);
            ret.setEnableDoubleSample(true);
            return ret;
        }
        public override USPackager MakePackager()
        {
            // Builds a new packager on each call, sized by lineCount (160 here).
            return new USPackager(imagingParameter.lineCount, 32);
        }
        internal override USReverter MakeReverter()
        {
            USReverter ret = base.MakeReverter();
            ret.bscanSamplePerLine = imagingParameter.sampleCount;
            // colorSamplePerLine is half of bscanSamplePerLine: 512 / 2 = 256.
            ret.colorSamplePerLine = imagingParameter.sampleCount / 2;
            ret.enableBScanRevert = true;
            ret.enableColorRevert = true;
            ret.colorDoubled = false;
            return ret;
        }
        public override USCompounder MakeCompounder()
        {
            float[] scales = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                float scale = SampleScale(i);
                scales[i] = scale;
            }
            int line = LineCount(), sample = SampleCount();
            // The radius matches deadRegion, the sector angle is 60 degrees in radians, and the
            // steer angle is the 7 degrees from compoundSteer.
            double radius = 60, sectorAngle = 60 * Math.PI / 180.0, steerAngle = 7 * Math.PI / 180.0;
            USCompounder compounder = new USCompounder();
            // The four scales are passed in depth-slot order 0 to 3.
            compounder.initWithLine(line, sample, radius, sectorAngle, steerAngle, scales);
            return compounder;
        }
        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
    }
}
