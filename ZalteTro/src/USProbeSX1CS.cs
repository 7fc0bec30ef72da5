/*
 * Defines a two-head probe and its non-linear head. USProbeSX1CS derives a name for each head from
 * its own ssid, builds a USProbeSX1CSA head and a USProbeSX1CB linear head, and only then selects
 * transducer 0. USProbeSX1CSA fills the shared parameter tables for a 160-line image with a π/3
 * sector angle and six examination presets, then loads line defaults. Its factory overrides size
 * the reverter, packager and compounder from those same values.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSX1CS : USDTColorExProbe
    {

        protected USProbeSX1CS()
        {
        }

        public USProbeSX1CS(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP");

            // With the space at index 3 and an ssid of "AB1 X", pSSID inserts A before the space
            // to give "AB1A X". lSSID replaces the character just before the space to give "ABB
            // X". If the space is at index 0 or missing, Substring throws.
            int idx = probeSSID.IndexOf(" ");
            string pSSID = ssid.Substring(0, idx) + "A" + ssid.Substring(idx);
            string lSSID = ssid.Substring(0, idx - 1) + "B" + ssid.Substring(idx);

            probeA = new USProbeSX1CSA(pSSID);
            probeB = new USProbeSX1CB(lSSID);
            // This runs only after probeA and probeB are assigned, and it starts on transducer
            // index 0.
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
    }

    public class USProbeSX1CSA : USColorExProbe
    {

        protected USProbeSX1CSA()
        {
        }

        public USProbeSX1CSA(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");
            // The dead region of 60 and sector angle of π/3 are repeated as literals in
            // MakeCompounder, so change both places together.
            imagingParameter.deadRegion = 60.0f;
            imagingParameter.sectorAngle = (float)Math.PI / 3.0f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;

            // usingSample is 512 at every index, the full sampleCount, unlike the linear head's
            // 502.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 40.0E6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            enhanceParameter.version = 1;
            // A focusCount of 1 goes with only column 0 being set in each focusPos row. The
            // harmonic table is filled the same way.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 40.0f;
            enhanceParameter.focusPos[1, 0] = 60.0f;
            enhanceParameter.focusPos[2, 0] = 80.0f;
            enhanceParameter.focusPos[3, 0] = 100.0f;

            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 60.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 80.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 100.0f;
            // A compoundLevel of 3 matches the three steer entries: 0, -7 and 7.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;

            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;

            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40.0f;
            colorParameter.bcFocusPos[1] = 60.0f;
            colorParameter.bcFocusPos[2] = 80.0f;
            colorParameter.bcFocusPos[3] = 100.0f;

            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // Integer arithmetic multiplies first: 512 * 2 = 1024, and 1024 / 5 truncates to 204.
            // This must come after the sampleCount assignment.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            // A bcMaxLineCount of 80 is half of the 160 lines.
            colorParameter.bcMaxLineCount = 80;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;

            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;

            // There is one steering level holding only 0, and colour harmonic is off, unlike the
            // linear head's five angles.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 40;
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;
            colorParameter.bdPRFLevel = 4;
            // The Doppler PRF list, 1250 to 2500, sits one step above the colour list, 1000 to
            // 2000.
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
            // Six presets in the same single-quoted form. Cardiac and urology are the only ones
            // with harmonic on.
            String settingsJSON = "{" +
                    "'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3}," +
                    "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                    "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                    "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                    "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                    "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                    "}";
            MakeExaminationSettings(settingsJSON);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);

            USPreferences settings = USPreferences.GetInstance();
            // With 160 lines, the fallbacks are 50 to 110 for the colour box and 80 for the
            // Doppler line.
            bcDefaultLineStart = settings.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = settings.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = settings.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor p = base.MakeBCProcor();
            // Sets median smoothing to 2 and turns double-sample on. Double-line keeps the base
            // setting.
            p.setMedianSmoothLevel(2);
            p.setEnableDoubleSample(true);
            return p;
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            // B-scan lines carry the full 512 samples and colour lines carry half, 256. Both
            // reversals are on and colorDoubled is off.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = false;
            return reverter;
        }

        public override USPackager MakePackager()
        {
            // Only the first argument follows imagingParameter; the 40 is fixed.
            return new USPackager(imagingParameter.lineCount, 40);
        }

        public override USCompounder MakeCompounder()
        {
            float[] scls = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scl = SampleScale(i);
                scls[i] = scl;
            }
            int selfLineCount = LineCount();
            int selfSampleCount = SampleCount();
            // USProbeSX1CB calls InitWithParams with a pitch. This head instead passes the dead
            // region and sector angle to initWithLine, in double precision.
            double deadRegion = 60.0;
            double sectorAngle = Math.PI / 3.0;
            // Equals 7π/180 (7° in radians), the same value as the linear head's angle.
            double steerAngle = 0.12217304763960307;
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(selfLineCount, selfSampleCount, deadRegion, sectorAngle, steerAngle, scls);
            return compounder;
        }

        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
    }
}
