/*
 * Sets up a 60-degree sector probe of 160 lines and 512 samples, which USProbeSX4C creates as its
 * first sub-probe. The constructor fills the inherited imaging, enhance and color parameters and
 * registers exam presets. It then calls loadDefaultParams, which needs lineCount to be set
 * already. Each Make override takes the object the base class builds and changes a few fields, so
 * base defaults stay in force for anything not set here.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSX4CA : USColorExProbe
{
    protected USProbeSX4CA() { }
    public USProbeSX4CA(String ssid) : base(ssid)
    {
            MakeProbeSN("WAP");

            imagingParameter.deadRegion = 60.0f;
            // Math.PI / 3 is about 1.047 radians.
            imagingParameter.sectorAngle = (float) (Math.PI / 3); // 60degree....
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Depths and abstractRate keep a ratio of about ten to one: 90/9, 160/16 and 220/22,
            // with 305/31 just under ten.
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
            // With focusCount 1, only column 0 of each focus row is filled.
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
            enhanceParameter.harmonicFrequency = 5f;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is a third of the 512 samples, about 170.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            // 10/3 is about 3.33, slightly above the 3.2 set in enhanceParameter.frequency. bdF0
            // below uses the same value.
            colorParameter.bcF0 = 10.0f / 3.0f;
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
            colorParameter.bdF0 = 10.0f / 3.0f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // These are the same presets as USProbeSX3CB: harmonic is on only for cardiac and
            // urology, and focuspos is 3 only for abdomen.
            String settings =
              "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3}," +
              "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(settings);
            // This call runs last because its line defaults are computed from the lineCount set
            // above.
            loadDefaultParams();
    }

        public override void loadDefaultParams()
    {
            // The base defaults go first so that the settings below replace them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);

            USPreferences pf = USPreferences.GetInstance();
            // With 160 lines, the GetInt fallbacks give a color window from 50 to 110 and a line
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
            // Both doubling flags are turned on, as in USProbeSX3CB.
            bcp.setEnableDoubleLine(true);
            bcp.setEnableDoubleSample(true);
            return bcp;
    }

        internal override USReverter MakeReverter()
    {
            USReverter bzf = base.MakeReverter();
            bzf.bscanSamplePerLine = imagingParameter.sampleCount;
            // Color lines get half the samples of bscanSamplePerLine: 256 against 512.
            bzf.colorSamplePerLine = imagingParameter.sampleCount / 2;
            bzf.enableBScanRevert = true;
            bzf.enableColorRevert = true;
            // This is true here, while USProbeSX4CSA sets it false with an otherwise identical
            // reverter setup.
            bzf.colorDoubled = true;
            return bzf;
    }

        public override int defaultImageEnhaneMode()
        {
            // Returns 1, where USProbeSX4CSA returns 2.
            return 1;
        }
}
}
