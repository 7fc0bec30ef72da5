/*
 * Sets up a wide linear color probe. The constructor fills the B-mode, enhance and Doppler tables,
 * then builds the exam presets from a settings string, and calls loadDefaultParams last so the
 * defaults see the finished tables and presets. loadDefaultParams applies the base defaults, then
 * this model's overrides, then reads any stored color box and Doppler line positions, falling back
 * to positions centered on the scan. MakeCompounder takes its geometry from the same tables: the
 * line count, the sample count, the linear width and one sample scale for each of the four depth
 * segments.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSR1C : USColorExProbe
    {
        protected USProbeSR1C()
        {

        }
        /// <summary>
        /// Sets up a 64.128-wide linear color probe. Its depth segments are deeper than SL5CS,
        /// running from 40 to 100 mm.
        /// </summary>
        public USProbeSR1C(string ssid) : base(ssid)
        {
            MakeProbeSN("WRP");
            // 通用成像配置
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(64.128f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 64.128f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Each of the four depth segments uses 502 of the 512 acquired samples. Indices 0 to 3
            // here line up with the same indices in namicDepth and abstractRate.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 40;  // 不同深度采样时间分段L1:<40mm,L2:40-60mm,L3:60-80mm,L4:80-100
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000f;  // 采样率
            // From the 40 MHz origin rate, this gives 10 MHz below 40 mm and 4 MHz in the 80 to
            // 100 mm segment.
            imagingParameter.abstractRate[0] = 4; // 不同深度的抽取倍率
            // The middle segments get about 6.67 MHz (40 / 6) from 40 to 60 mm and 5 MHz (40 / 8)
            // from 60 to 80 mm.
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 8;
            imagingParameter.abstractRate[3] = 10;
            // 增强成像配置
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10.0f;
            enhanceParameter.focusPos[0, 1] = 20.0f;
            enhanceParameter.focusPos[1, 0] = 10.0f;
            enhanceParameter.focusPos[1, 1] = 30.0f;
            enhanceParameter.focusPos[2, 0] = 15.0f;
            enhanceParameter.focusPos[2, 1] = 40.0f;
            enhanceParameter.focusPos[3, 0] = 15.0f;
            enhanceParameter.focusPos[3, 1] = 70.0f;
            // The harmonic rows stay shallower than the fundamental ones. In the last segment the
            // second focus is 40 rather than 70.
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
            // 彩色多普勒配置
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10.0f;
            colorParameter.bcFocusPos[1] = 20.0f;
            colorParameter.bcFocusPos[2] = 30.0f;
            colorParameter.bcFocusPos[3] = 50.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This reads sampleCount, so it must stay after that field is set. With 512 samples it
            // gives 256.
            colorParameter.bcMaxVolume = (imagingParameter.sampleCount / 2);
            // bcPRFLevel gives how many bcPRF entries are valid, so it must match the four values
            // filled below.
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = (1250);
            colorParameter.bcPRF[1] = (2000);
            colorParameter.bcPRF[2] = (3200);
            colorParameter.bcPRF[3] = (4000);
            colorParameter.bcF0 = 6.66666651f;
            colorParameter.bcWFLevel = 16;
            // Only three steer angles are used (0, 7 and -7), so entries past index 2 are not set.
            colorParameter.bcSteerLevel = 3;
            colorParameter.bcSteerAngle[0] = (0);
            colorParameter.bcSteerAngle[1] = (7);
            colorParameter.bcSteerAngle[2] = (-7);
            colorParameter.bcHarmonicAvailable = true;
            // The Doppler focus depths repeat the color focus depths: 10, 20, 30 and 50.
            colorParameter.bdFocusLevel = 4;

            colorParameter.bdFocusPos[0] = (10);
            colorParameter.bdFocusPos[1] = (20);
            colorParameter.bdFocusPos[2] = (30);
            colorParameter.bdFocusPos[3] = (50);

            // Unlike SL5CS, only the four base Doppler PRFs are offered.
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = (1250);
            colorParameter.bdPRF[1] = (2000);
            colorParameter.bdPRF[2] = (3200);
            colorParameter.bdPRF[3] = (4000);

            colorParameter.bdWaveDiv = (8);
            colorParameter.bdF0 = 6.66666651f;
            // The Doppler steer set matches the color set, with three angles and the same count.
            colorParameter.bdSteerLevel = 3;
            colorParameter.bdSteerAngle[0] = (0);
            colorParameter.bdSteerAngle[1] = (7);
            colorParameter.bdSteerAngle[2] = (-7);
            // Three volume entries are filled to match bdVolumeLevel, and each one halves the
            // last: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = (255);
            colorParameter.bdVolume[1] = (128);
            colorParameter.bdVolume[2] = (64);
            colorParameter.bdHarmonicAvailable = true;
            //建立检查类型配置
            string examSettings = "{\'thyroid\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':3},\'smallParts\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':2},\'pediatrics\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':2},\'vascular\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':3},\'carotid\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':3},\'breast\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':2},\'msk\':{\'gain\':80,\'harmonic\':0,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            // The presets are built before loadDefaultParams runs on the next line.
            MakeExaminationSettings(examSettings);
            loadDefaultParams();
        }
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            // Unlike SL5CS, compounding is off by default for this model.
            SetDefaultCompound(false);
            {
                // The braces only limit the scope of theP. The three lines read saved values and
                // fall back to the centered defaults.
                USPreferences theP = USPreferences.GetInstance();
                // These values apply only when nothing is stored under the key. They center the
                // color box on the middle line: 128 / 2 gives lines 34 to 94, and the Doppler line
                // defaults to 64.
                bcDefaultLineStart = theP.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
                bcDefaultLineEnd = theP.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
                bdDefaultLinePos = theP.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
            }
        }
        public override bool Is5GProbe() { return true; }
        internal override BCProcor MakeBCProcor()
        {
            // The base processor is returned unchanged, so this model keeps the base BC processing
            // settings.
            BCProcor bP = base.MakeBCProcor();
            return bP;
        }
        public override USCompounder MakeCompounder()
        {
            float[] depthRatio = new float[4];
            // Collects one scale factor for each of the four depth segments, in segment order, for
            // the compounder.
            for (int j = 0; j < 4; j++)
            {
                float oneS = SampleScale(j);
                depthRatio[j] = oneS;
            }
            int lc = LineCount();
            int sc = SampleCount();
            float pitch = imagingParameter.linearWidth / lc;
            float angle = 0.122173056f;
            USCompounder theComp = new USCompounder();
            // The pitch is linearWidth / lineCount, 64.128 / 128 = 0.501 mm, as in SX7TB.
            theComp.InitWithParams(lc, sc, pitch, angle, depthRatio);
            return theComp;
        }
    }
}
