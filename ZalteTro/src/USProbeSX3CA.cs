/*
 * Configures the A-side curved transducer of USProbeSX3C, with 160 lines and the same depth
 * levels, focus positions and PRF steps as USProbeSX2CSA. It sets no compounding, uses a color and
 * Doppler F0 of 10 / 3, and has a color dead region of 10 and a smaller color volume limit. Its BC
 * processor doubles both lines and samples, and its reverter marks color output as doubled.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX3CA : USColorExProbe
    {
        protected USProbeSX3CA() { }

        public USProbeSX3CA(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP"); // 探头类型

            imagingParameter.deadRegion = 60.0f;
            imagingParameter.sectorAngle = 1.0471976f;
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
            imagingParameter.originSampleRate = 40E6f;
            // abstractRate is close to namicDepth / 10 at each level: exact for the first three,
            // and 305/31 is about 9.84.
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            // One focus per level, so only column 0 of each focusPos row is filled.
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
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40.0f;
            colorParameter.bcFocusPos[1] = 60.0f;
            colorParameter.bcFocusPos[2] = 80.0f;
            colorParameter.bcFocusPos[3] = 100.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is a third of sampleCount (512 / 3), whereas USProbeSX2CSA allows two fifths.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            // 10 / 3 is about 3.333, half the F0 of the 128-line transducers; the Doppler block
            // reuses it.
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
            // The Doppler PRF steps (1250–2500) run higher than the color steps (1000–2000).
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

            // The same six exam presets as the sibling probes, loaded before the stored defaults.
            string defExamSettingJsonString = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defExamSettingJsonString);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            // Compounding stays off, and no compoundSteer values are set in this constructor.
            SetDefaultCompound(false);

            USPreferences ins = USPreferences.GetInstance();
            // With 160 lines, the centered values passed after the keys are 50 and 110 for the
            // color box and 80 for the Doppler line.
            bcDefaultLineStart = ins.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = ins.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            bdDefaultLinePos = ins.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            // Enables both double line and double sample on top of the base processor;
            // USProbeSX2CSA enables only double sample.
            procor.setEnableDoubleLine(true);
            procor.setEnableDoubleSample(true);
            return procor;
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            // Color lines still carry 256 samples, but this is the only reverter in these files
            // with colorDoubled set to true.
            reverter.colorDoubled = true;
            return reverter;
        }

        /// <summary>
        /// This probe's default enhance mode is 1, where USProbeSX2CSA returns 2.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 1;
        }
    }
}
