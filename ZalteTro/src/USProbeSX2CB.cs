/*
 * Configures one curved transducer (isLinear is false). The constructor fills the imaging,
 * enhancement and color/Doppler parameter blocks it inherits from USColorExProbe, loads the exam
 * presets, and then calls loadDefaultParams to apply stored line positions. The overrides then
 * adjust objects the base class builds: MakeReverter sizes its reverter from the sampleCount set
 * here. USProbeSX2CT uses this class as its B transducer. USProbeSX2CSB repeats nearly the same
 * values but with another gray map index and serial prefix.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX2CB : USColorExProbe
    {
        protected USProbeSX2CB() { }

        public USProbeSX2CB(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP"); // 探头类型

            imagingParameter.deadRegion = 10.0f;
            imagingParameter.sectorAngle = 2.5399776f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // usingSample holds one entry for each of the four levels 0–3, and every entry uses
            // the full 512 of sampleCount.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // At every level abstractRate is namicDepth divided by 10 (30/3, 60/6, 90/9, 120/12),
            // so changing a depth without its matching rate breaks that ratio.
            imagingParameter.namicDepth[0] = 30;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 90;
            imagingParameter.namicDepth[3] = 120;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 40E6f;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 9;
            imagingParameter.abstractRate[3] = 12;

            // Each of the four focusPos rows holds two positions, which matches focusCount = 2.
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
            // The harmonic table has the same layout as focusPos but shallower second foci: 25, 30
            // and 40 instead of 30, 40 and 60.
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

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10.0f;
            colorParameter.bcFocusPos[1] = 20.0f;
            colorParameter.bcFocusPos[2] = 30.0f;
            colorParameter.bcFocusPos[3] = 40.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This value is derived from sampleCount, so it must stay after the sampleCount
            // assignment; with 512 samples it is 512 / 3.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            // The color and Doppler blocks use the same four PRF steps here, one per level slot.
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // 20 / 3 is about 6.667, and bdF0 below uses the same value.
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
            // The Doppler volume roughly halves at each of its three levels: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // The six presets all use gain 80, dr 80 and enhLevel 2. Only abdomen uses focuspos 3,
            // and harmonic is on only for cardiac and urology. The presets are built before
            // loadDefaultParams runs.
            string defExamSettingJsonString = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defExamSettingJsonString);
            loadDefaultParams();
        }

        /// <summary>
        /// Runs the base defaults first, then overrides the Doppler dynamic range and turns off
        /// default compounding. It then reads the color box edges and the Doppler line from
        /// USPreferences, passing centered values after each key: with 128 lines these are 34 and
        /// 94 for the box and 64 for the line.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(false);
            USPreferences ins=USPreferences.GetInstance();
            bcDefaultLineStart = ins.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2-30);
            bcDefaultLineEnd = ins.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2+30);

            bdDefaultLinePos = ins.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Starts from the base reverter and sizes it for this probe. B-scan lines keep all 512
        /// samples, color lines carry half of that (256), and color is not doubled, whereas
        /// USProbeSX3CA sets colorDoubled to true.
        /// </summary>
        internal override USReverter MakeReverter()
        {
            USReverter reverter =base.MakeReverter();
            reverter.bscanSamplePerLine =imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled =false;
            return reverter;
        }

        /// <summary>
        /// Among these probes, only this one and USProbeSX2CSB override this method to return true.
        /// </summary>
        public override bool needCorrectFlipOver()
        {
            return true;
        }
    }
}
