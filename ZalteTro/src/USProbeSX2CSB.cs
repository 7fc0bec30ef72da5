/*
 * Configures the B-side curved transducer of USProbeSX2CS. It uses the same geometry, focus, color
 * and Doppler values as USProbeSX2CB but differs in its serial prefix, uses gray map table 4 and
 * sets version 0 in both parameter blocks. loadDefaultParams and MakeReverter apply the same
 * defaults and reverter sizing, and needCorrectFlipOver reports true.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX2CSB: USColorExProbe
    {
        protected USProbeSX2CSB() { }

        public USProbeSX2CSB(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP"); // 探头类型

            imagingParameter.deadRegion = 10.0f;
            imagingParameter.sectorAngle = 2.5399776f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Each depth level's abstractRate is a tenth of its namicDepth: 30/3, 60/6, 90/9,
            // 120/12.
            imagingParameter.namicDepth[0] = 30;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 90;
            imagingParameter.namicDepth[3] = 120;
            // Gray map index 4 is where this class departs from USProbeSX2CB, which passes 5.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40E6f;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 9;
            imagingParameter.abstractRate[3] = 12;

            // An explicit version 0 contrasts with the A side, USProbeSX2CSA, which sets version
            // 1.
            enhanceParameter.version = 0;
            // Two focus positions per row match focusCount = 2. The harmonic rows below keep the
            // same shallow first focus but pull the second one in, to 25, 30 and 40.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10.0f;
            enhanceParameter.focusPos[0, 1] = 20.0f;
            enhanceParameter.focusPos[1, 0] = 10.0f;
            enhanceParameter.focusPos[1, 1] = 30.0f;
            enhanceParameter.focusPos[2, 0] = 15.0f;
            enhanceParameter.focusPos[2, 1] = 40.0f;
            enhanceParameter.focusPos[3, 0] = 15.0f;
            enhanceParameter.focusPos[3, 1] = 60.0f;

            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 10.0f;
            enhanceParameter.harmonicFocusPos[0, 1] = 20.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 10.0f;
            enhanceParameter.harmonicFocusPos[1, 1] = 25.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 15.0f;
            enhanceParameter.harmonicFocusPos[2, 1] = 30.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 15.0f;
            enhanceParameter.harmonicFocusPos[3, 1] = 40.0f;

            enhanceParameter.frequency = 6.5f;
            enhanceParameter.harmonicFrequency = 8.0f;

            colorParameter.version = 0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10.0f;
            colorParameter.bcFocusPos[1] = 20.0f;
            colorParameter.bcFocusPos[2] = 30.0f;
            colorParameter.bcFocusPos[3] = 40.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is a third of sampleCount (512 / 3), so it depends on sampleCount having been
            // set above.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            // The color and Doppler PRF tables are identical: 1250, 2000, 3200, 4000.
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // About 6.667, the same F0 the Doppler block uses.
            colorParameter.bcF0 = 20.0f / 3.0f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 40;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 20.0f / 3.0f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            // The three Doppler volume levels step down from 255 to 128 to 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // The same six presets as the sibling probes: harmonic is on only for cardiac and
            // urology, and only abdomen uses focuspos 3.
            string defExamSettingJsonString = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defExamSettingJsonString);
            loadDefaultParams();
        }

        /// <summary>
        /// Applies base defaults, then a Doppler dynamic range of 40 with compounding off. It then
        /// restores the stored color box and Doppler line, passing centered values of 34, 94 and 64
        /// for 128 lines.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(false);
            USPreferences ins = USPreferences.GetInstance();
            bcDefaultLineStart = ins.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = ins.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);

            bdDefaultLinePos = ins.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = false;
            return reverter;
        }

        /// <summary>
        /// Returns true, as USProbeSX2CB does.
        /// </summary>
        public override bool needCorrectFlipOver()
        {
            return true;
        }
    }
}
