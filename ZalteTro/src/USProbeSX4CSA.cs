/*
 * Sets up the sector sub-probe of USProbeSX4CS. It shares its geometry, depths and sample rate
 * with USProbeSX4CA but uses version 1 enhance and color parameters, which add compound steering
 * and color line-count limits. It also has a lower color frequency, compounding on by default and
 * a compounder built by initWithLine. As in the other probes, the constructor fills the
 * parameters, then registers presets, then calls loadDefaultParams, which reads lineCount. The
 * Make overrides adjust the objects the base class builds.
 */
using System;


namespace ZalteTro.ZalteTro
{
    public class USProbeSX4CSA : USColorExProbe
{
    protected USProbeSX4CSA() { }

    public USProbeSX4CSA(String ssid) : base(ssid)
    {
            MakeProbeSN("WAP");

            imagingParameter.deadRegion = 60.0f;
            imagingParameter.sectorAngle = (float)(Math.PI / 3); // 60degree....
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
            imagingParameter.originSampleRate = 40.0e6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;
            // This probe sets version 1 on both parameter objects, and it is also the probe that
            // fills compoundLevel, compoundSteer and the color line-count limits.
            enhanceParameter.version = 1;   // new version of enhance parameters....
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
            // The three compound angles are straight, -7 and +7, matching the 7 degrees used as
            // theta in MakeCompounder.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5f;
            colorParameter.version = 1;		// new version color parameter....
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            // This uses 20, where the other probes use 10.
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // This is two fifths of sampleCount: 512 * 2 = 1024, divided by 5, about 204.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            // The upper limit of 80 is half of the 160 lines.
            colorParameter.bcMaxLineCount = 80;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            // 10/4 is 2.5, below the 3.33 used by USProbeSX4CA. bdF0 below matches it.
            colorParameter.bcF0 = 10.0f / 4.0f;
            colorParameter.bcWFLevel = 16;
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
            colorParameter.bdF0 = 10.0f / 4.0f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

    // Harmonic is written as 0 and 1 here, with 1 only for cardiac and urology.
    String settings =
              "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3}," +
              "'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
    MakeExaminationSettings(settings);

            loadDefaultParams();
    }

        public override void loadDefaultParams()
    {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            // Compounding is on by default, unlike USProbeSX4CA.
            SetDefaultCompound(true);
            USPreferences pf = USPreferences.GetInstance();
            // With 160 lines, the GetInt fallbacks give a window from 50 to 110 and a line
            // position of 80.
            bcDefaultLineStart = pf.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pf.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pf.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
    }

        public override Boolean Is5GProbe()
    {
            return true;
    }


        internal override BCProcor MakeBCProcor()
    {
            BCProcor bcp = base.MakeBCProcor();
            // Only median smoothing is changed; the doubling flags stay as the base class sets
            // them.
            bcp.setMedianSmoothLevel(2);
            return bcp;
    }

        internal override USReverter MakeReverter()
    {
            USReverter bzf = base.MakeReverter();
            bzf.bscanSamplePerLine = imagingParameter.sampleCount;
            // This is 256, half of sampleCount, and colorDoubled stays false, unlike USProbeSX4CA.
            bzf.colorSamplePerLine = imagingParameter.sampleCount / 2;
            bzf.enableBScanRevert = true;
            bzf.enableColorRevert = true;
            bzf.colorDoubled = false;
            return bzf;
    }

        public override USCompounder MakeCompounder()
    {
            float[] rate = new float[4];

            for (int i = 0; i < 4; i++)
            {
                float rt = SampleScale(i);
                rate[i] = rt;
            }
            int lc = LineCount();
            int sc = SampleCount();
            // All values are doubles for initWithLine. za is DegToRad(60), about 1.047, the same
            // angle as sectorAngle π/3, and theta is 7 degrees, about 0.122.
            double pa = 60;
            double za = DegToRad(60);
            double theta = DegToRad(7);
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(lc, sc, pa, za, theta, rate);
            return compounder;
    }

        public override int defaultImageEnhaneMode()
        {
            // Returns 2, where USProbeSX4CA returns 1.
            return 2;
        }
}
}
