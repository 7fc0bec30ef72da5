/*
 * Configures one linear colour-capable probe model. The ssid constructor fills the imaging,
 * enhance and colour parameter fields, parses the per-exam presets with MakeExaminationSettings
 * and then calls loadDefaultParams, which must run last because its line defaults read
 * imagingParameter.lineCount. loadDefaultParams layers this model's Doppler range, compounding and
 * stored or computed line positions over the base defaults. MakeCompounder and MakeBCProcor build
 * processing objects from the configured counts and the base processor.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX7CA : USColorExProbe
    {
        /// <summary>
        /// Sets no parameters and does not call loadDefaultParams, so an instance built this way
        /// keeps whatever the base class gives it and has no presets.
        /// </summary>
        protected USProbeSX7CA()
        {
        }

        /// <summary>
        /// The ssid goes to the base constructor first; the body then assigns every field before
        /// the presets are parsed and the defaults are loaded.
        /// </summary>
        public USProbeSX7CA(string ssid) : base(ssid)
        {
            // A 38.4 mm linear sub-probe with the "WLP" prefix. Its parameters match USProbeSX5CB
            // apart from the versions, the presets and the Doppler range.
            MakeProbeSN("WLP");
            // 基础参数
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The angle is derived from the same 38.4 width assigned to linearWidth two lines
            // below, so change both values together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Each of the four depth levels uses 502 of the 512 samples per line.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            // Each depth is 10 times its abstractRate entry, e.g. 80 / 8.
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
            // The enhance and colour parameter versions are set to 0 here.
            enhanceParameter.version = 0;
            // Rows are the four depth levels and columns are the two foci; for example, level 3
            // offers foci at 15 and 30.
            enhanceParameter.focusCount = 2;  // 可选的对焦只有2种，浅表对焦和中深对焦
            enhanceParameter.focusPos[0, 0] = 6.0f;
            enhanceParameter.focusPos[0, 1] = 15.0f;
            enhanceParameter.focusPos[1, 0] = 9.0f;
            enhanceParameter.focusPos[1, 1] = 20.0f;
            enhanceParameter.focusPos[2, 0] = 12.0f;
            enhanceParameter.focusPos[2, 1] = 25.0f;
            enhanceParameter.focusPos[3, 0] = 15.0f;
            enhanceParameter.focusPos[3, 1] = 30.0f;
            enhanceParameter.harmonicFocusCount = 2;
            // At each level the harmonic foci are no deeper than the fundamental ones: level 0 has
            // 4 and 9 against 6 and 15, and level 1 has 9 and 15 against 9 and 20.
            enhanceParameter.harmonicFocusPos[0, 0] = 4.0f;
            enhanceParameter.harmonicFocusPos[0, 1] = 9.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 9.0f;
            enhanceParameter.harmonicFocusPos[1, 1] = 15.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 9.0f;
            enhanceParameter.harmonicFocusPos[2, 1] = 20.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 12.0f;
            enhanceParameter.harmonicFocusPos[3, 1] = 25.0f;
            // The harmonic transmit frequency, 10, is set above the fundamental, 7.5.
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10.0f;
            colorParameter.version = 0;
            // bcFocusLevel tells how many bcFocusPos entries are read, so it must match the four
            // entries filled below.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6.0f;
            colorParameter.bcFocusPos[1] = 12.0f;
            colorParameter.bcFocusPos[2] = 20.0f;
            colorParameter.bcFocusPos[3] = 25.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Integer division: 512 / 2 = 256.
            colorParameter.bcMaxVolume = (imagingParameter.sampleCount / 2);
            // bcPRFLevel counts the bcPRF entries that follow; the values rise from 1250 to 4000.
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // Works out to about 6.667.
            colorParameter.bcF0 = 200.0f / 30.0f;
            colorParameter.bcWFLevel = 16;
            // bcSteerLevel 5 matches the five angles filled in: 0, ±7 and ±12.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;
            // The Doppler foci use the same four depths as the colour foci, stored as whole
            // numbers.
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 25;
            // The Doppler PRF table repeats the four colour PRF values.
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            // Same value as bcF0, about 6.667.
            colorParameter.bdF0 = 200.0f / 30.0f;
            // Five Doppler steer angles are filled in (0, 7, 12, −7, −12), matching bdSteerLevel.
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            // bdVolumeLevel 3 matches the three bdVolume entries, 255, 128 and 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;
            // Uses the same six exam keys as the convex models.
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
            // The presets are parsed before loadDefaultParams, which runs after them.
            MakeExaminationSettings(examSettings);
            // A virtual call, so the override in this class runs and reads the lineCount of 128
            // set above.
            loadDefaultParams();
        }

        /// <summary>
        /// Calls the base defaults, then sets this model's values; a stored preference wins over
        /// each computed line position.
        /// </summary>
        public override void loadDefaultParams()
        {
            // The base defaults run first so that the settings below replace them rather than
            // being overwritten.
            base.loadDefaultParams();
            // This head's Doppler dynamic range is 60, where the other models use 40.
            SetBdDefaultDynamicRange(60);
            // With compounding on by default, the compounder built by MakeCompounder is the one in
            // use.
            SetDefaultCompound(true);
            USPreferences pref = USPreferences.GetInstance();
            // With 128 lines, the default colour box covers lines 34 to 94 and the Doppler line is
            // at 64.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }
        
        /// <summary>
        /// This model reports true, like the other models with the same base class.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Sizes the compounder to the current lines and samples, with one scale for each of the
        /// four depth levels.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            // Each entry holds SampleScale for one of the depth levels 0 to 3.
            float[] scale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float temp = SampleScale(i);
                scale[i] = temp;
            }
            // 配置成像矩阵
            int matrixLines = LineCount();
            int matrixSamples = SampleCount();
            float matrixPitch = 0.3f;
            // 7 degrees in radians.
            float matrixAngle = (float)0.1221730560726952;
            USCompounder theSingleCompounder = new USCompounder();
            // Arguments go in the order lines, samples, pitch, angle and scales; every call builds
            // and returns a new compounder.
            theSingleCompounder.InitWithParams(matrixLines, matrixSamples
                    , matrixPitch, matrixAngle, scale);
            return theSingleCompounder;
        }

        /// <summary>
        /// Only median smoothing is changed here; the double-line and double-sample flags keep
        /// whatever base.MakeBCProcor sets.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            var procor = base.MakeBCProcor();
            // Median smoothing is turned off for this head.
            procor.setMedianSmoothLevel(0);
            return procor;
        }
    }
}
