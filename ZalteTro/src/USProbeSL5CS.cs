/*
 * Sets up a linear-array probe with color Doppler and builds the objects that run it. The
 * constructor fills imagingParameter, enhanceParameter and colorParameter in turn, then calls
 * loadDefaultParams, so this class's override runs after every table is set. Each factory override
 * starts from a base-class product or a plain constructor and then adjusts it. The adjustments are
 * a median smooth level, a packager size, a Wi-Fi core with host and packager, and per-segment
 * scales for the compounder.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSL5CS : USColorExProbe
    {
        protected USProbeSL5CS()
        {

        }
        public USProbeSL5CS(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");
            // 通用成像配置
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // Takes the same 38.4 as linearWidth, so the two must change together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Each of the four segments uses 502 of the 512 samples per line.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;  // 不同深度采样时间分段L1:<20mm,L2:20-40mm,L3:40-60mm,L4:60-100
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.originSampleRate = 40000000f;  // 采样率
            imagingParameter.abstractRate[0] = 2; // 不同深度的抽取倍率
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            // 增强成像配置
            enhanceParameter.version = 0;
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6.0f;
            enhanceParameter.focusPos[0, 1] = 15.0f;
            enhanceParameter.focusPos[1, 0] = 9.0f;
            enhanceParameter.focusPos[1, 1] = 20.0f;
            enhanceParameter.focusPos[2, 0] = 12.0f;
            enhanceParameter.focusPos[2, 1] = 25.0f;
            enhanceParameter.focusPos[3, 0] = 15.0f;
            enhanceParameter.focusPos[3, 1] = 30.0f;
            // Two harmonic positions are filled in each of the four rows, which matches
            // harmonicFocusCount.
            enhanceParameter.harmonicFocusCount = 2;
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
            // 彩色多普勒配置
            colorParameter.version = 0;
            // Each level count in this block equals the number of entries filled after it: 4 focus
            // positions, 4 and 8 PRF values, 5 steering angles and 3 volumes. A count changed
            // without its entries leaves the two out of step.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6.0f;
            colorParameter.bcFocusPos[1] = 12.0f;
            colorParameter.bcFocusPos[2] = 20.0f;
            colorParameter.bcFocusPos[3] = 25.0f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is half the sample count, so 512 / 2 gives 256. It is read after sampleCount is
            // set, so a change to sampleCount moves this limit too.
            colorParameter.bcMaxVolume = (imagingParameter.sampleCount / 2);
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = (1250);
            colorParameter.bcPRF[1] = (2000);
            colorParameter.bcPRF[2] = (3200);
            colorParameter.bcPRF[3] = (4000);
            colorParameter.bcF0 = 6.66666651f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            // The angles are symmetric around 0: indexes 1 and 3 are +7 and -7, and indexes 2 and
            // 4 are +12 and -12.
            colorParameter.bcSteerAngle[0] = (0);
            colorParameter.bcSteerAngle[1] = (7);
            colorParameter.bcSteerAngle[2] = (12);
            colorParameter.bcSteerAngle[3] = (-7);
            colorParameter.bcSteerAngle[4] = (-12);
            colorParameter.bdFocusLevel = 4;

            colorParameter.bdFocusPos[0] = (6);
            colorParameter.bdFocusPos[1] = (12);
            colorParameter.bdFocusPos[2] = (20);
            colorParameter.bdFocusPos[3] = (25);

            colorParameter.bdPRFLevel = 8;
            colorParameter.bdPRF[0] = (1250);
            colorParameter.bdPRF[1] = (2000);
            colorParameter.bdPRF[2] = (3200);
            colorParameter.bdPRF[3] = (4000);
            // Entries 4 to 7 are entries 0 to 3 doubled, so 1250 becomes 2500 and 4000 becomes
            // 8000.
            colorParameter.bdPRF[4] = (2500);
            colorParameter.bdPRF[5] = (4000);
            colorParameter.bdPRF[6] = (6400);
            colorParameter.bdPRF[7] = (8000);

            colorParameter.bdWaveDiv = (8);
            colorParameter.bdF0 = 6.66666651f;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = (0);
            colorParameter.bdSteerAngle[1] = (7);
            colorParameter.bdSteerAngle[2] = (12);
            colorParameter.bdSteerAngle[3] = (-7);
            colorParameter.bdSteerAngle[4] = (-12);
            colorParameter.bdVolumeLevel = 3;
            // Each volume is about half of the one before it: 255, 128, 64.
            colorParameter.bdVolume[0] = (255);
            colorParameter.bdVolume[1] = (128);
            colorParameter.bdVolume[2] = (64);
            colorParameter.bcHarmonicAvailable = true;
            colorParameter.bdHarmonicAvailable = true;
            // 建立检查类型配置
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Runs the base defaults first, so the dynamic range of 40 and compound-on are set
            // after them.
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
        }

        public override bool Is5GProbe() { return true; }
        public override bool IsTi5GProbe() { return true; }
        
        internal override BCProcor MakeBCProcor()
        {
            // The processor comes from the base factory, and only its median smooth level is
            // changed, to 2, before it is returned.
            BCProcor bP = base.MakeBCProcor();
            bP.setMedianSmoothLevel(2);
            return bP;
        }
        public override USPackager MakePackager()
        {
            // Sizes the packager from lineCount (128 here) with a fixed second argument of 32.
            return new USPackager(imagingParameter.lineCount, 32);
        }
        public override USDriver MakeDriver()
        {
            // The cast expects the base factory to return a USColorExDriver. Any other type throws
            // InvalidCastException here.
            USColorExDriver theDrv = (USColorExDriver)base.MakeDriver();
            NTDriverWiFiCore driverCore = new NTDriverWiFiCore(theDrv);
            NTPackager packager = new NTPackager();
            driverCore.setHost("190.188.1.1");
            driverCore.setPackager(packager);
            // The core gets its host and packager before it is attached, so the driver receives a
            // core that is already set up.
            theDrv.setDriverCore(driverCore);
            return theDrv;
        }
        public override USCompounder MakeCompounder()
        {
            float[] depthRatio = new float[4];
            // Collects SampleScale for segments 0 to 3, in index order, into a four-entry array
            // that initWithLine receives.
            for (int j = 0; j < 4; j++)
            {
                float oneS = SampleScale(j);
                depthRatio[j] = oneS;
            }

            int lc = LineCount();
            int sc = SampleCount();

            // Fixed constants that are passed unchanged to initWithLine along with the probe's
            // line and sample counts.
            float pitch = 0.3f;
            float angle = 0.122173048f;
            USCompounder theComp = new USCompounder();
            theComp.initWithLine(lc, sc, pitch, angle, depthRatio);
            return theComp;
        }
    }
}
