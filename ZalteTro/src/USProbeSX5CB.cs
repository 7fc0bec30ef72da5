/*
 * Configures a linear color probe, 38.4 wide with 128 lines, by filling the inherited parameter
 * tables in the constructor, registering presets for seven exams, and applying defaults through
 * loadDefaultParams, which turns compounding on. Both color and Doppler get five steer angles and
 * harmonic support. MakeCompounder builds a compounder sized from this probe's current line and
 * sample counts. MakeBCProcor enables sample doubling but not line doubling, and sets median
 * smoothing to level 2.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX5CB : USColorExProbe
    {
        /// <summary>
        /// Sets no parameters and leaves the base defaults in place. Because it is protected, only
        /// this class and its subclasses can use it.
        /// </summary>
        protected USProbeSX5CB()
        {
        }

        public USProbeSX5CB(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");
            // 基础参数
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Only 502 of the 512 samples are used, at each of the four indices.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            // namicDepth runs from 20 to 80 in steps of 20, and abstractRate rises from 2 to 8 at
            // the same indices.
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 80;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = (float)40000000.0;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 8;
            enhanceParameter.focusCount = 2;  // 可选的对焦只有2种，浅表对焦和中深对焦
            // Each row holds the two focus choices, and the rows move deeper from 6/15 in row 0 to
            // 15/30 in row 3.
            enhanceParameter.focusPos[0, 0] = 6.0f;
            enhanceParameter.focusPos[0, 1] = 15.0f;
            enhanceParameter.focusPos[1, 0] = 9.0f;
            enhanceParameter.focusPos[1, 1] = 20.0f;
            enhanceParameter.focusPos[2, 0] = 12.0f;
            enhanceParameter.focusPos[2, 1] = 25.0f;
            enhanceParameter.focusPos[3, 0] = 15.0f;
            enhanceParameter.focusPos[3, 1] = 30.0f;
            enhanceParameter.harmonicFocusCount = 2;
            // The harmonic focus rows are shallower than the fundamental ones, starting at 4/9,
            // and rows 1 and 2 share the same first position of 9.
            enhanceParameter.harmonicFocusPos[0, 0] = 4.0f;
            enhanceParameter.harmonicFocusPos[0, 1] = 9.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 9.0f;
            enhanceParameter.harmonicFocusPos[1, 1] = 15.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 9.0f;
            enhanceParameter.harmonicFocusPos[2, 1] = 20.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 12.0f;
            enhanceParameter.harmonicFocusPos[3, 1] = 25.0f;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10.0f;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6.0f;
            colorParameter.bcFocusPos[1] = 12.0f;
            colorParameter.bcFocusPos[2] = 20.0f;
            colorParameter.bcFocusPos[3] = 25.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Derived from the sampleCount set above: 512 / 2 = 256.
            colorParameter.bcMaxVolume = (imagingParameter.sampleCount / 2);
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // 200 / 30 evaluates to about 6.67, and bdF0 below uses the same expression.
            colorParameter.bcF0 = 200.0f / 30.0f;
            colorParameter.bcWFLevel = 16;
            // The five steer entries match bcSteerLevel 5: straight, then 7 and 12 to one side and
            // -7 and -12 to the other. The Doppler table repeats the same list.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            // Harmonic is available for color, and six of the seven presets below turn it on.
            colorParameter.bcHarmonicAvailable = true;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 25;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 200.0f / 30.0f;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;
            // Seven exam presets in single-quoted JSON-style text. msk alone turns harmonic off
            // and uses dr 80 instead of 70.
            string examSettings =
                "{" +

                    "'thyroid':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':70," +
                    "'enhLevel':2," +
                    "'focuspos':3" +
                    "}," +

                    "'smallparts':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':70," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'pediatrics':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':70," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'vascular':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':70," +
                    "'enhLevel':2," +
                    "'focuspos':3" +
                    "}," +

                    "'carotid':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':70," +
                    "'enhLevel':2," +
                    "'focuspos':3" +
                    "}," +

                    "'breast':{" +
                    "'gain':80," +
                    "'harmonic':true," +
                    "'dr':70," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}," +

                    "'msk':{" +
                    "'gain':80," +
                    "'harmonic':false," +
                    "'dr':80," +
                    "'enhLevel':2," +
                    "'focuspos':2" +
                    "}" +

                "}";
            MakeExaminationSettings(examSettings);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            // Compounding defaults to on for this probe, while the curved probes pass false.
            SetDefaultCompound(true);
            USPreferences pref = USPreferences.GetInstance();
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        public override USCompounder MakeCompounder()
        {
            // Collects one scale per index 0 to 3 from SampleScale and passes them to the
            // compounder. The loop bound 4 matches the four-entry depth tables.
            float[] scale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float temp = SampleScale(i);
                scale[i] = temp;
            }
            // 配置成像矩阵
            int matrixLines = LineCount();
            int matrixSamples = SampleCount();
            // 0.3 equals linearWidth 38.4 divided by lineCount 128, so it stays consistent only
            // while those two values are unchanged.
            float matrixPitch = 0.3f;
            float matrixAngle = (float)0.1221730560726952;
            // A new compounder is created on every call.
            USCompounder theSingleCompounder = new USCompounder();
            theSingleCompounder.InitWithParams(matrixLines, matrixSamples
                    , matrixPitch, matrixAngle, scale);
            return theSingleCompounder;
        }

        internal override BCProcor MakeBCProcor()
        {
            var procor = base.MakeBCProcor();
            // Line doubling stays off while sample doubling is on, and median smoothing is set to
            // level 2.
            procor.setEnableDoubleLine(false);
            procor.setEnableDoubleSample(true);
            procor.setMedianSmoothLevel(2);
            return procor;
        }
    }
}
