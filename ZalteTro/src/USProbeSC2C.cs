/*
 * Defines a USColorExProbe with 160 lines, three compound steers and a fixed-width default bc line
 * window. The constructor fills the imaging, enhance and colour parameter blocks, registers
 * presets, and calls loadDefaultParams last because that method reads lineCount. MakeReverter
 * enables reversal for both B-scan and colour data, with colour lines half the sample count.
 * MakeCompounder builds a new compounder on every call from this probe's line count, sample count
 * and scales.
 */
using System;
namespace ZalteTro.ZalteTro
{
    public class USProbeSC2C:USColorExProbe
    {
        /// <summary>
        /// Lets a derived class skip all of the ssid constructor's setup.
        /// </summary>
        protected USProbeSC2C()
        {

        }
        public USProbeSC2C(string ssid) :base(ssid)
        {
            MakeProbeSN("WCP");

            this.imagingParameter.deadRegion = 20;
            // Degrees converted to radians: 99.9 × π / 180 ≈ 1.7436.
            this.imagingParameter.sectorAngle = (float)(99.9f * Math.PI / 180f);
            this.imagingParameter.isLinear = false;
            this.imagingParameter.lineCount = 160;
            this.imagingParameter.sampleCount = 512;
            this.imagingParameter.usingSample[0] = 512;
            this.imagingParameter.usingSample[1] = 512;
            this.imagingParameter.usingSample[2] = 512;
            this.imagingParameter.usingSample[3] = 512;
            this.imagingParameter.namicDepth[0] = 60;
            this.imagingParameter.namicDepth[1] = 90;
            this.imagingParameter.namicDepth[2] = 120;
            this.imagingParameter.namicDepth[3] = 160;
            this.imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            this.imagingParameter.originSampleRate = (float)40e6;
            this.imagingParameter.abstractRate[0] = 6;
            this.imagingParameter.abstractRate[1] = 9;
            this.imagingParameter.abstractRate[2] = 12;
            this.imagingParameter.abstractRate[3] = 16;

            this.enhanceParameter.version = 1;
            this.enhanceParameter.focusCount = 1;
            // There is one focus per row, stepping 20, 40, 60, 80, and the harmonic table below
            // uses the same values.
            this.enhanceParameter.focusPos[0, 0] = 20;
            this.enhanceParameter.focusPos[1, 0] = 40;
            this.enhanceParameter.focusPos[2, 0] = 60;
            this.enhanceParameter.focusPos[3, 0] = 80;
            this.enhanceParameter.harmonicFocusCount = 1;
            this.enhanceParameter.harmonicFocusPos[0, 0] = 20;
            this.enhanceParameter.harmonicFocusPos[1, 0] = 40;
            this.enhanceParameter.harmonicFocusPos[2, 0] = 60;
            this.enhanceParameter.harmonicFocusPos[3, 0] = 80;
            this.enhanceParameter.compoundLevel = 3;
            this.enhanceParameter.compoundSteer[0] = 0;
            this.enhanceParameter.compoundSteer[1] = 7;
            this.enhanceParameter.compoundSteer[2] = -7;
            this.enhanceParameter.frequency = 5f;
            this.enhanceParameter.harmonicFrequency = 7f;

            this.colorParameter.version = 1;
            this.colorParameter.bcFocusLevel = 4;
            this.colorParameter.bcFocusPos[0] = 20;
            this.colorParameter.bcFocusPos[1] = 40;
            this.colorParameter.bcFocusPos[2] = 60;
            this.colorParameter.bcFocusPos[3] = 80;
            this.colorParameter.bcDeadRegion = 20;
            this.colorParameter.bcMinVolume = 16;
            // With integer fields, 512 × 2 / 5 gives 204. Multiplying first keeps 2 / 5 from
            // becoming 0.
            this.colorParameter.bcMaxVolume = this.imagingParameter.sampleCount * 2 / 5;
            this.colorParameter.bcMinLineCount = 16;
            // loadDefaultParams here does not read this value; it uses a fixed half-width of 30
            // instead.
            this.colorParameter.bcMaxLineCount = 80;
            this.colorParameter.bcPRFLevel = 4;
            // The four PRF steps, 1250 to 2500, are lower than those set for the SA1C probe.
            this.colorParameter.bcPRF[0] = 1250;
            this.colorParameter.bcPRF[1] = 1600;
            this.colorParameter.bcPRF[2] = 2000;
            this.colorParameter.bcPRF[3] = 2500;
            this.colorParameter.bcF0 = 5f;
            this.colorParameter.bcWFLevel = 16;
            this.colorParameter.bcSteerLevel = 3;
            this.colorParameter.bcSteerAngle[0] = 0;
            this.colorParameter.bcSteerAngle[1] = 7;
            this.colorParameter.bcSteerAngle[2] = -7;
            this.colorParameter.bcHarmonicAvailable = false;
            this.colorParameter.bdFocusLevel = 4;
            this.colorParameter.bdFocusPos[0] = 20;
            this.colorParameter.bdFocusPos[1] = 40;
            this.colorParameter.bdFocusPos[2] = 60;
            this.colorParameter.bdFocusPos[3] = 80;
            this.colorParameter.bdPRFLevel = 4;
            this.colorParameter.bdPRF[0] = 1250;
            this.colorParameter.bdPRF[1] = 1600;
            this.colorParameter.bdPRF[2] = 2000;
            this.colorParameter.bdPRF[3] = 2500;
            this.colorParameter.bdWaveDiv = 8;
            this.colorParameter.bdF0 = 5f;
            // bd has a single steer angle of 0, while bc above has three.
            this.colorParameter.bdSteerLevel = 1;
            this.colorParameter.bdSteerAngle[0] = 0;
            this.colorParameter.bdVolumeLevel = 3;
            this.colorParameter.bdVolume[0] = 255;
            this.colorParameter.bdVolume[1] = 128;
            this.colorParameter.bdVolume[2] = 64;
            this.colorParameter.bdHarmonicAvailable = false;

            // Per-exam presets in JSON. Only cardiac and urology start with harmonic on.
            string szProbejson = "{\'abdomen\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'gynecology\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'obstetric\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'cardiac\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'urology\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'kidney\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            MakeExaminationSettings(szProbejson);

            // This is called last so the lineCount-based defaults see the value set above.
            this.loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(true);
            USPreferences pref = USPreferences.GetInstance();
            // With 160 lines, the fallbacks are 80 − 30 = 50 for the start and 80 + 30 = 110 for
            // the end. The bd line fallback is 80. Each value is passed as GetInt's fallback for
            // its key.
            this.bcDefaultLineStart = pref.GetInt(keyBCLineStart(), this.imagingParameter.lineCount / 2 - 30);
            this.bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), this.imagingParameter.lineCount / 2 + 30);
            this.bdDefaultLinePos = pref.GetInt(keyBDLinePos(), this.imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            procor.setMedianSmoothLevel(2);
            return procor;
        }
        public override USPackager MakePackager()
        {
            // The packager gets this probe's line count and 40.
            return new USPackager(this.imagingParameter.lineCount, 40);
        }
        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            // B-scan lines use all 512 samples, while colour lines use half of them, 256.
            reverter.bscanSamplePerLine = this.imagingParameter.sampleCount;
            reverter.colorSamplePerLine = this.imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
	        // colorDoubled is left false while both reversals are on.
	        reverter.colorDoubled = false;
            return reverter;

        }
        public override USCompounder MakeCompounder()
        {
            // Fills four scales from SampleScale for indices 0 to 3.
            float[] sampleScales = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = SampleScale(i);
                sampleScales[i] = scale;
            }
            int lineCount = this.LineCount();
            int sampleCount = this.SampleCount();
            // These constants are passed to initWithLine in the order line count, sample count,
            // extremeAngle, sectorAngle, imagepos.
            double extremeAngle = 20.0;
            double sectorAngle = 1.7435839227423353;
            double imagepos = 0.12217304763960307;
            // A new compounder is built on every call, unlike the shared static one in
            // USProbeSA1C.
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(lineCount, sampleCount, extremeAngle, sectorAngle, imagepos, sampleScales);
            return compounder;
        }
        public override int defaultImageEnhaneMode()
        {
            // The default image enhance mode for this probe is 2.
            return 2;
        }

    }
}
