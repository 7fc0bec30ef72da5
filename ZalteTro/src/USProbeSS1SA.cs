/*
 * Sets up a convex probe with enhanced imaging. The constructor fills imagingParameter and the
 * three-focus enhanceParameter tables and registers per-exam defaults. It then calls
 * loadDefaultParams, whose override sets preference-backed defaults after the base ones.
 * MakeDriver builds an enhance driver bound to this probe, gives it a Wi-Fi core, attaches the
 * reverter from MakeReverter and sets the BM line to the middle line.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS1SA : USEnhanceProbe
    {
        protected USProbeSS1SA()
        {

        }
        public USProbeSS1SA(string ssid) : base(ssid)
        {
            MakeProbeSN("WSP");
            imagingParameter.deadRegion = 60.0f;
            imagingParameter.sectorAngle = 1.0471975803375244f;
            imagingParameter.isLinear = false;
            // Uses 160 lines, more than the 128 of the other probes here, and the BM line in
            // MakeDriver follows this count.
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 130;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;
            // Builds the gray map from the four-argument MapTableS rather than from a single-value
            // MapTable.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableS(-0.12, 1.0, 0.4, 1.8);
            imagingParameter.originSampleRate = 50.0E6f;
            imagingParameter.abstractRate[0] = 11;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 25;
            //增加增强成像配置
            enhanceParameter.focusCount = 3;
            // Fills three positions (columns 0 to 2) in each of the four rows, which matches
            // focusCount 3. Each row's positions rise from column 0 to column 2.
            enhanceParameter.focusPos[0, 0] = 20.0f;
            enhanceParameter.focusPos[0, 1] = 40.0f;
            enhanceParameter.focusPos[0, 2] = 60.0f;
            enhanceParameter.focusPos[1, 0] = 30.0f;
            enhanceParameter.focusPos[1, 1] = 50.0f;
            enhanceParameter.focusPos[1, 2] = 70.0f;
            enhanceParameter.focusPos[2, 0] = 30.0f;
            enhanceParameter.focusPos[2, 1] = 50.0f;
            enhanceParameter.focusPos[2, 2] = 80.0f;
            enhanceParameter.focusPos[3, 0] = 30.0f;
            enhanceParameter.focusPos[3, 1] = 60.0f;
            enhanceParameter.focusPos[3, 2] = 100.0f;
            // harmonicFocusCount 2 uses only columns 0 and 1 of harmonicFocusPos.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 30.0f;
            enhanceParameter.harmonicFocusPos[0, 1] = 50.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 30.0f;
            enhanceParameter.harmonicFocusPos[1, 1] = 70.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[2, 1] = 80.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 50.0f;
            enhanceParameter.harmonicFocusPos[3, 1] = 100.0f;
            enhanceParameter.frequency = 3.5f;
            enhanceParameter.harmonicFrequency = 5.0f;
            //建立检查配置
            String examSettings = "{\'abdomen\':{\'gain\':80,\'harmonic\':0,\'dr\':80,\'enhLevel\':2,\'focuspos\':3},\'gynecology\':{\'gain\':80,\'harmonic\':0,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'obstetric\':{\'gain\':80,\'harmonic\':0,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'cardiac\':{\'gain\':80,\'harmonic\':1,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'urology\':{\'gain\':80,\'harmonic\':1,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'kidney\':{\'gain\':80,\'harmonic\':0,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            // Every exam sets dr 80 and enhLevel 2. Abdomen alone has focuspos 3, and only cardiac
            // and urology turn harmonic on.
            MakeExaminationSettings(examSettings);

            //默认赋值
            loadDefaultParams();
        }
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            // Compound is switched off after the base defaults have run.
            SetDefaultCompound(false);
            USPreferences theP = USPreferences.GetInstance();
            // Each preference read passes its own fallback: focus position 2, enhance level 0,
            // dynamic range 80 and harmonic off. Range 80 matches every exam and focus 2 matches
            // most of them, but enhance level 0 differs from the exam value of 2.
            defaultFocusPos = theP.GetInt(KeyFocusPos(), 2);
            defaultEnhanceLevel = theP.GetInt(KeyEnhanceLevel(), 0);
            defaultDynamicRange = theP.GetInt(KeyDynamicRange(), 80);
            defaultHarmonic = theP.GetBoolean(KeyHarmonic(), false);
        }
        public override bool Is5GProbe() { return true; }
        public override bool IsTi5GProbe() { return true; }

        public override USDriver MakeDriver()
        {
            USEnhanceDriver theD = new USEnhanceDriver() { theProbe = this };
            NTDriverWiFiCore driverCore = new NTDriverWiFiCore(theD);
            NTPackager packager = new NTPackager();
            driverCore.setPackager(packager);
            driverCore.setHost("190.166.7.1");
            theD.setDriverCore(driverCore);
            // The reverter is attached after the core is set. The BM line is then put in the
            // middle: 160 / 2 gives 80.
            theD.theReverter = MakeReverter();
            theD.SetBMLine(imagingParameter.lineCount / 2);
            return theD;
        }
        internal override USReverter MakeReverter()
        {
            // sampleCount is read when this method is called, so the reverter gets the 512 set in
            // the constructor.
            return new USReverter()
            {
                bscanSamplePerLine = imagingParameter.sampleCount,
                enableBScanRevert = true
            };
        }
    }
}
