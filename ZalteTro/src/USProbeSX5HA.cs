/*
 * Configures the curved color probe that the dual SX5H probe uses as probe A. Its constructor
 * fills the inherited imaging, enhancement and color tables, registers six exam presets, and then
 * applies defaults through loadDefaultParams. The geometry and B-mode tables follow a 160-line,
 * 512-sample layout, and the color and Doppler center frequency is 4.0. MakeBCProcor adds median
 * smoothing and a smoothing divider. MakeReverter enables B-mode and color reversal, with color
 * using half the samples per line.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX5HA : USColorExProbe
    {
        /// <summary>
        /// Sets no parameters and leaves the base defaults in place. Because it is protected, only
        /// this class and its subclasses can call it.
        /// </summary>
        protected USProbeSX5HA()
        {
        }
        public USProbeSX5HA(string ssid) : base(ssid)
        {
            MakeProbeSN("WCP");
            // 基础参数
            imagingParameter.deadRegion = 20.0f;
            imagingParameter.sectorAngle = 1.7453293f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // All four usingSample entries use the full 512 samples, and namicDepth and
            // abstractRate are filled at the same indices 0 to 3.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 60;
            imagingParameter.namicDepth[1] = 90;
            imagingParameter.namicDepth[2] = 120;
            imagingParameter.namicDepth[3] = 160;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = (float)40000000.0;
            imagingParameter.abstractRate[0] = 6;
            imagingParameter.abstractRate[1] = 9;
            imagingParameter.abstractRate[2] = 12;
            imagingParameter.abstractRate[3] = 16;
            enhanceParameter.focusCount = 2;
            // Four rows of two focus positions each, matching focusCount 2. The harmonic table
            // below repeats them exactly.
            enhanceParameter.focusPos[0, 0] = 20.0f;
            enhanceParameter.focusPos[0, 1] = 40.0f;
            enhanceParameter.focusPos[1, 0] = 30.0f;
            enhanceParameter.focusPos[1, 1] = 60.0f;
            enhanceParameter.focusPos[2, 0] = 40.0f;
            enhanceParameter.focusPos[2, 1] = 80.0f;
            enhanceParameter.focusPos[3, 0] = 50.0f;
            enhanceParameter.focusPos[3, 1] = 100.0f;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 20.0f;
            enhanceParameter.harmonicFocusPos[0, 1] = 40.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 30.0f;
            enhanceParameter.harmonicFocusPos[1, 1] = 60.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[2, 1] = 80.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 50.0f;
            enhanceParameter.harmonicFocusPos[3, 1] = 100.0f;
            enhanceParameter.frequency = 5.0f;
            enhanceParameter.harmonicFrequency = 7.0f;
            // Each Level field equals the count of entries filled after it: 4 focus positions and
            // 4 PRFs here, 1 steer angle, and 3 Doppler volumes.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 20.0f;
            colorParameter.bcFocusPos[1] = 40.0f;
            colorParameter.bcFocusPos[2] = 60.0f;
            colorParameter.bcFocusPos[3] = 80.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Computed from sampleCount, so that assignment must come first; 512 / 3 is about 170.
            colorParameter.bcMaxVolume = (imagingParameter.sampleCount / 3);
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            // bcF0 and bdF0 are both 4.0, while the B-mode frequency above is 5.0.
            colorParameter.bcF0 = 4.0f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 20;
            colorParameter.bdFocusPos[1] = 40;
            colorParameter.bdFocusPos[2] = 60;
            colorParameter.bdFocusPos[3] = 80;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 4.0f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;
            // Presets are keyed by exam name in single-quoted JSON-style text, with harmonic
            // written as 0 or 1. Cardiac and urology set it to 1.
            string examSettings =
                "{" +

                    "'abdomen':{" +
                    "'gain':80," +
                    "'harmonic':0," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':3" +
                    "}," +

                    "'gynecology':{" +
                    "'gain':80," +
                    "'harmonic':0," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'obstetric':{" +
                    "'gain':80," +
                    "'harmonic':0," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'cardiac':{" +
                    "'gain':80," +
                    "'harmonic':1," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'urology':{" +
                    "'gain':80," +
                    "'harmonic':1," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'kidney':{" +
                    "'gain':80," +
                    "'harmonic':0," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}" +

                "}";
            MakeExaminationSettings(examSettings);
            // Runs last, since loadDefaultParams reads the lineCount set above.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults are applied first, then this probe's Doppler dynamic range of 40 and
            // compounding off.
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
            USPreferences pref = USPreferences.GetInstance();
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            var procor = base.MakeBCProcor();
            // No doubling flag is set here, so the base setting stands. Median smoothing level and
            // smoothing divider are both set to 2.
            procor.setMedianSmoothLevel(2);
            procor.setSmoothDivider(2);
            return procor;
        }

        internal override USReverter MakeReverter()
        {
            var reverter = base.MakeReverter();
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            // Color gets 512 / 2 = 256 samples per line. colorDoubled is not set, so it keeps
            // whatever the base reverter holds.
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            return reverter;
        }
    }
}
