/*
 * Sets up a wider curved-array probe, filling the inherited imaging, enhancement and colour tables
 * in the constructor and finishing with loadDefaultParams. Compared with USProbeAS200 it uses a
 * 99.9167° sector, marks 502 of 512 samples as used, requests gray map table 5 and presets a
 * different set of examinations. loadDefaultParams turns harmonic off by default and reads no
 * saved line positions. The driver, packager and reverter factories build their objects from
 * lineCount and sampleCount, and both colour-type queries answer false.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeAS600 : USColorExProbe
    {
        /// <summary>
        /// Protected and empty, so an instance built through it carries none of the settings below.
        /// </summary>
        protected USProbeAS600() { }

        public USProbeAS600(string ssid) : base(ssid)
        {
            MakeProbeSN("ASP");
            imagingParameter.deadRegion = 20.0f;
            // Degrees to radians: 99.9167 × π / 180 ≈ 1.744 rad.
            imagingParameter.sectorAngle = 99.9167f * (float)Math.PI / 180.0f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // Only 502 of the 512 samples per line are marked as used at each of the four depth
            // levels.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 140;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 180;

            // Gray map table 5 comes from the shared GrayMapTable instance.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);

            imagingParameter.originSampleRate = 40e6f;
       
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 14;
            imagingParameter.abstractRate[2] = 16;
            imagingParameter.abstractRate[3] = 18;
            // With focusCount 1 only column 0 of each focusPos row is filled; raising the count
            // needs the second column set for every row.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 20.0f;
            enhanceParameter.focusPos[1, 0] = 40.0f;
            enhanceParameter.focusPos[2, 0] = 60.0f;
            enhanceParameter.focusPos[3, 0] = 80.0f;

            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 20.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 60.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 80.0f;

            enhanceParameter.compoundLevel = 1;
            enhanceParameter.compoundSteer[0] = 0;

            enhanceParameter.frequency = 3.5f;
            enhanceParameter.harmonicFrequency = 5.0f;

            /// Color Parameters
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40.0f;
            colorParameter.bcFocusPos[1] = 60.0f;
            colorParameter.bcFocusPos[2] = 80.0f;
            colorParameter.bcFocusPos[3] = 100.0f;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Derived from sampleCount: 512 / 3 gives 170 under integer division.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;

            // Each Level count equals the number of entries filled after it (4 PRFs, 1 steer
            // angle, 4 Doppler focus positions, 3 volumes).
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

            // Presets keyed by examination name; harmonic is written as true or false here, and
            // msk is the only preset with harmonic false and dr 80.
            String defaultExaminationSettings =
                "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defaultExaminationSettings);

            // Kept last so the defaults it applies run after all tables above are filled.
            loadDefaultParams();
        }


        /// <summary>
        /// loadDefaultParams for custom setting
        /// </summary>
        public override void loadDefaultParams()
        {
            // Base defaults first, then the overrides below take precedence.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
            // Harmonic starts off; bcDefaultLineStart, bcDefaultLineEnd and bdDefaultLinePos are
            // not assigned in this override.
            defaultHarmonic = false;
        }

        /// <summary>
        /// Both 5G queries answer true for this probe.
        /// </summary>
        public override bool Is5GProbe() { return true; }

        public override bool IsTi5GProbe() { return true; }

        public override USDriver MakeDriver()
        {
            // The cast requires base.MakeDriver to return a USColorExDriver, or
            // InvalidCastException is thrown.
            USColorExDriver driver = (USColorExDriver)base.MakeDriver();

            // The Wi-Fi core wraps the driver and gets its own NTPackager.
            NTDriverWiFiCore core = new NTDriverWiFiCore(driver);
            NTPackager packager = new NTPackager();
            core.setPackager(packager);

            // The host address is hard-coded for this probe class.
            core.setHost("203.0.113.2");

            driver.setDriverCore(core);
            // The starting line is set after the core is attached, at the centre 160 / 2 = 80.
            driver.SetBMLine(imagingParameter.lineCount / 2);

            return driver;
        }

        public override USPackager MakePackager()
        {
            // Sized from LineCount() rather than from imagingParameter.lineCount directly.
            USNTPackage pkg = new USNTPackage(LineCount(), 32);
            return pkg;
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = new USReverter();
            // B-scan keeps all 512 samples per line, colour uses half, 256.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            return reverter;
        }

        public override bool IsColorExProbe()
        {
            // Answers false, as IsColorProbe below does, despite the USColorExProbe base.
            return false;
        }

        public override Boolean IsColorProbe()
        {
            return false;
        }
    }
}
