/*
 * Configures the curved transducer that USProbeSX2CS uses as its A side: 160 lines, deeper depth
 * levels, one focus per level, and three-angle spatial compounding that loadDefaultParams turns on
 * by default. Its factory overrides customize the objects built from these parameters: the BC
 * processor, packager, reverter and compounder. MakeCompounder repeats the dead region and sector
 * angle as literals rather than reading them from imagingParameter.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX2CSA : USColorExProbe
    {
        protected USProbeSX2CSA() { }

        public USProbeSX2CSA(string ssid) : base(ssid)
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
            // abstractRate tracks namicDepth / 10: 90/9, 160/16 and 220/22 are exact, and 305/31
            // is about 9.84.
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            // Both parameter blocks get version 1 here, while USProbeSX2CSB sets both to 0.
            enhanceParameter.version = 1;
            // With focusCount = 1, only column 0 of each focusPos row is filled, and the harmonic
            // table follows the same pattern.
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
            // compoundLevel = 3 matches the three compoundSteer entries: 0, -7 and 7.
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
            // The color dead region is 20 here; the other single transducers in these files use
            // 10.
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // This is two fifths of sampleCount, evaluated as 512 * 2 / 5. Like the other derived
            // limit, it must follow the sampleCount assignment.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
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
            // The Doppler PRF steps (1250–2500) sit one notch above the color steps (1000–2000).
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

            string defExamSettingJsonString = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defExamSettingJsonString);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            // Among these files, this is the only transducer that turns compounding on by default,
            // which pairs with the compoundLevel set in the constructor.
            SetDefaultCompound(true);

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

        /// <summary>
        /// Starts from the base BC processor and enables double sampling with median smoothing
        /// level 2. USProbeSX3CA instead enables double line as well and sets no smoothing level.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor=base.MakeBCProcor();
            procor.setEnableDoubleSample(true);
            procor.setMedianSmoothLevel(2);
            return procor;
        }

        public override USPackager MakePackager()
        {
            // Replaces the base packager with one built from this probe's 160 lines and a second
            // argument of 40.
            return new USPackager(imagingParameter.lineCount,40);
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
        /// Gathers one SampleScale value for each index 0–3, then the current line and sample
        /// counts, and passes them with fixed geometry to initWithLine.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            float[] sampleScales = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float sampleScale = SampleScale(i);
                sampleScales[i] = sampleScale;
            }
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            // baseOffsetR equals deadRegion (60), and scanAngle is the double form of the
            // 1.0471976f sectorAngle. Because these are literals, any change to those constructor
            // values must be repeated here by hand.
            double baseOffsetR = 60.0;
            double scanAngle = 1.0471975511965976;
            double steerAngle = 0.12217304763960307;

            USCompounder compounder=new USCompounder();
            compounder.initWithLine(lineCount, sampleCount, baseOffsetR, scanAngle, steerAngle, sampleScales);
            return compounder;
        }

        /// <summary>
        /// This probe's default enhance mode is 2; USProbeSX3CA returns 1.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
    }
}
