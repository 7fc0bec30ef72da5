/*
 * Configures a 512-sample linear probe with enhancement, compounding and per-exam presets, and
 * builds its network driver. The constructor sets the imaging and enhance parameters and registers
 * the exam presets. Only then does it call loadDefaultParams, which lays stored preferences over
 * the base defaults. MakeDriver assembles the driver, core and packager in a fixed order and sets
 * the BM line to the middle of the scan.
 */
using System;
using ZalteTro.ZalteTro.PICK;

namespace ZalteTro.ZalteTro
{
    public class USProbeSU3A : USEnhanceProbe
    {
        public USProbeSU3A(string ssid) : base(ssid)
        {
            MakeProbeSN("WUP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(180);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 180;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 80;
            imagingParameter.namicDepth[1] = 120;
            imagingParameter.namicDepth[2] = 140;
            imagingParameter.namicDepth[3] = 160;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            imagingParameter.originSampleRate = 4e+7f;
            imagingParameter.abstractRate[0] = 8;
            imagingParameter.abstractRate[1] = 12;
            imagingParameter.abstractRate[2] = 14;
            imagingParameter.abstractRate[3] = 16;

            enhanceParameter.version = 1;

            //border
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 20;
            enhanceParameter.focusPos[1, 0] = 40;
            enhanceParameter.focusPos[2, 0] = 60;
            enhanceParameter.focusPos[3, 0] = 80;
            
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 20;
            enhanceParameter.harmonicFocusPos[1, 0] = 40;
            enhanceParameter.harmonicFocusPos[2, 0] = 60;
            enhanceParameter.harmonicFocusPos[3, 0] = 80;
            
            //compound
            enhanceParameter.compoundLevel = 3;
            // compoundLevel 3 matches the three steer entries: one straight at 0, then -7 and 7 on
            // either side.
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;

            enhanceParameter.frequency = 3.5f;

            enhanceParameter.harmonicFrequency = 5.0f;
            
            //preconfig
            String examSettings =
                    "{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3}," +
                    "'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2}," +
                    "'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2}," +
                    "'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3}," +
                    "'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3}," +
                    "'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2}," +
                    "'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            // Seven exam presets are given in a single-quoted object literal. All of them use gain
            // 80 and enhLevel 2; only msk turns harmonic off and uses dr 80 instead of 70.
            MakeExaminationSettings(examSettings);
            
            // This call runs last, so the defaults it loads see the complete parameter set
            // assigned above.
            loadDefaultParams();
        }
        
        public override void loadDefaultParams()
        {
            // The base defaults load first so that the assignments below override them.
            base.loadDefaultParams();
            SetDefaultCompound(false);
            var preference = USPreferences.GetInstance();
            // For each stored preference, the second argument serves as the default: focus
            // position 2, enhance level 0, dynamic range 80 and harmonic off.
            defaultFocusPos = preference.GetInt(KeyFocusPos(), 2);
            defaultEnhanceLevel = preference.GetInt(KeyEnhanceLevel(), 0);
            defaultDynamicRange = preference.GetInt(KeyDynamicRange(), 80);
            defaultHarmonic = preference.GetBoolean(KeyHarmonic(), false);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
        
        public override bool IsTi5GProbe()
        {
            return true;
        }
        
        public override USDriver MakeDriver()
        {
            USEnhanceDriver driver = new USEnhanceDriver();
            driver.theProbe = this;

            //packager        
            NTDriverWiFiCore core = new NTDriverWiFiCore(driver);
            NTPackager packager = new NTPackager();
            // Here the packager is owned by the core rather than assigned to the driver's
            // thePackager field.
            core.setPackager(packager);

            //core
            core.setHost("203.0.113.2");
            // The core receives its packager and host before it is handed to the driver.
            driver.setDriverCore(core);

            // With 256 lines, this sets the BM line to 128.
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }
    }
}
