/*
 * Configures a single-mode probe. The constructor fills the imaging, enhance and color tables,
 * passes the per-examination settings, then calls loadDefaultParams. That method reads stored line
 * positions from USPreferences and falls back to positions computed from the current lineCount.
 * MakeDriver and MakePackager build a WiFi-core driver and an NT packager, both sized from that
 * lineCount, so it has to be set before either is called. IsColorProbe and IsColorExProbe both
 * return false, even though the color tables inherited from USColorExProbe are filled.
 */
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalteTro.ZalteTro
{
    public class USProbeMT50 : USColorExProbe
    {
        protected USProbeMT50() : base() { }

        public USProbeMT50(string ssid) : base(ssid)
        {
            MakeProbeSN("MTC");

            imagingParameter.deadRegion = 30f;
            // Unlike the linear probes, this one has no dead-region or width helpers: deadRegion
            // and sectorAngle are given as literal values with isLinear false.
            imagingParameter.sectorAngle = 1.7453293f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 200;
            imagingParameter.namicDepth[3] = 240;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            imagingParameter.originSampleRate = 40000000;

            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 24;



            enhanceParameter.version = 1;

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

            // A compound level of 1 with a single steer of 0. loadDefaultParams then also sets the
            // compound default to false.
            enhanceParameter.compoundLevel = 1;
            enhanceParameter.compoundSteer[0] = 0;

            enhanceParameter.frequency = 3.3f;
            enhanceParameter.harmonicFrequency = 4.0f;

            colorParameter.version = 1;

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // 512 / 3 = 170 in integer division, with the remainder 2 dropped.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 48;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 800;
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

            // Six examination sections, each with gain 80, dr 80 and enhLevel 2. Harmonic is 1
            // only for cardiac and urology, and focuspos is 3 only for abdomen.
            var settingsJson = "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            this.MakeExaminationSettings(settingsJson);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);

            USPreferences userDefault = USPreferences.GetInstance();

            // Stored preference values take priority. Without them the window centres on the
            // middle line: with lineCount 160, start is 80 - 30 = 50, end is 80 + 30 = 110, and
            // the BD line is 80.
            bcDefaultLineStart = userDefault.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = userDefault.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = userDefault.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);

        }

        public override bool Is5GProbe()
        {
            return true;
        }

        public override bool IsTi5GProbe()
        {
            return true;
        }

        public override bool IsColorProbe()
        {
            return false;
        }

        public override bool IsColorExProbe()
        {
            return false;
        }

        public override USPackager MakePackager()
        {
            // lineCount is read at call time, which gives 160 after construction.
            return new USNTPackage(imagingParameter.lineCount, 32);
        }

        public override USDriver MakeDriver()
        {


            // The cast throws InvalidCastException if the base returns another driver type. The
            // driver gets this probe, then a WiFi core that wraps it and holds an NTPackager.
            // SetBMLine then uses 160 / 2 = 80.
            USColorExDriver theDriver = (USColorExDriver)base.MakeDriver();
            theDriver.theProbe = this;

            NTDriverWiFiCore driverWiFiCore = new NTDriverWiFiCore(theDriver);

            NTPackager packager = new NTPackager();
            driverWiFiCore.setPackager(packager);

            theDriver.setDriverCore(driverWiFiCore);

            theDriver.SetBMLine(imagingParameter.lineCount / 2);

            return theDriver;
        }
    }
}
