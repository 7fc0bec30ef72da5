/*
 * Builds a curved color probe (isLinear false) by filling the inherited imagingParameter,
 * enhanceParameter and colorParameter tables in its constructor, registering per-exam presets, and
 * then applying defaults through loadDefaultParams. The order of steps in the constructor matters.
 * MakeProbeSN runs first, sampleCount is set before bcMaxVolume is derived from it, and
 * loadDefaultParams runs last because it reads lineCount. The MakeBCProcor and MakeReverter
 * overrides then configure the processing objects for this probe, and both turn doubling on.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX5CA : USColorExProbe
    {
        /// <summary>
        /// Sets no parameters, so every table keeps what the base class gives it. Because it is
        /// protected, only this class and its subclasses can call it.
        /// </summary>
        protected USProbeSX5CA()
        {
        }

        public USProbeSX5CA(string ssid) : base(ssid)
        {
            MakeProbeSN("WCP");
            // 基础参数
            imagingParameter.deadRegion = 20.0f;
            imagingParameter.sectorAngle = 1.7453293f;
            imagingParameter.isLinear = false;
            // lineCount 160 also feeds the default color window and Doppler line in
            // loadDefaultParams.
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // usingSample, namicDepth and abstractRate are each filled at indices 0 to 3 in
            // parallel, and all four usingSample entries use the full 512 samples.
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
            // focusPos holds four rows of two positions each, matching focusCount 2. The positions
            // rise from 20/40 in row 0 to 50/100 in row 3, and harmonicFocusPos below repeats the
            // same values.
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
            // Each Level field here equals the number of entries filled after it: 4 focus
            // positions, 4 PRF values, 1 steer angle, and later 3 Doppler volumes.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 20.0f;
            colorParameter.bcFocusPos[1] = 40.0f;
            colorParameter.bcFocusPos[2] = 60.0f;
            colorParameter.bcFocusPos[3] = 80.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Derived from sampleCount, so it must come after the sampleCount assignment; 512 / 3
            // gives about 170.
            colorParameter.bcMaxVolume = (imagingParameter.sampleCount / 3);
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 5.0f;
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
            colorParameter.bdF0 = 5.0f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;
            // Single-quoted JSON-style text keyed by exam name, where each entry gives gain,
            // harmonic, dr, enhLevel and focuspos. Only cardiac and urology turn harmonic on.
            string examSettings = 
                "{" +

                    "'abdomen':{" +
                    "'gain':80," +
                    "'harmonic':false," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':3" +
                    "}," +

                    "'gynecology':{" +
                    "'gain':80," +
                    "'harmonic':false," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'obstetric':{" +
                    "'gain':80," +
                    "'harmonic':false," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'cardiac':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'urology':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'kidney':{" +
                    "'gain':80," +
                    "'harmonic':false," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}" +

                "}";
            MakeExaminationSettings(examSettings);
            // Runs after every table is filled, because loadDefaultParams reads
            // imagingParameter.lineCount.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults are applied first so that the probe-specific values below overwrite
            // them.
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
            // Starts from the base processor and enables doubling of both lines and samples.
            procor.setEnableDoubleLine(true);
            procor.setEnableDoubleSample(true);
            return procor;
        }

        internal override USReverter MakeReverter()
        {
            var reverter = base.MakeReverter();
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            // Color data uses half the B-mode samples per line: 512 / 2 = 256.
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            // colorDoubled is set to match the doubling enabled in MakeBCProcor.
            reverter.colorDoubled = true;
            return reverter;
        }
    }
}
