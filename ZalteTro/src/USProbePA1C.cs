/*
 * Configures a 128-line sector probe with deeper depth steps and lower frequencies than the other
 * probe classes. The constructor gives each depth step a single focus and both color modes one
 * straight steer angle, sets exam presets for abdominal-type exams, and then loads defaults with
 * compounding turned off. The overrides adjust the BC processor smoothing, the reverter's per-line
 * sample counts and the default enhancement mode. MakeCompounder is not overridden, so the
 * inherited one is used.
 */
using System;
using ZalteTro.Cal;
using ZalteTro.Util;
using Newtonsoft.Json;

namespace ZalteTro.ZalteTro
{
    public class USProbePA1C : USColorExProbe
    {

        protected USProbePA1C() {
            
        }

        public USProbePA1C(string ssid) : base(ssid) {

            MakeProbeSN("WPA");

            // The dead region is 0, compared with 45 for the curved USProbeKX1CTB.
            imagingParameter.deadRegion = 0f;
            imagingParameter.sectorAngle = 1.3962634f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // The four depth steps run from 90 to 160 and are matched index by index with
            // usingSample and abstractRate.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 120;
            imagingParameter.namicDepth[2] = 140;
            imagingParameter.namicDepth[3] = 160;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            //40MHz
            imagingParameter.originSampleRate = 40 * 1000 * 1000;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 12;
            imagingParameter.abstractRate[2] = 14;
            imagingParameter.abstractRate[3] = 16;

            enhanceParameter.version = 1;
            // focusCount 1 means only column 0 of each focusPos row is filled, and the same holds
            // for harmonicFocusCount below.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0,0] = 40;
            enhanceParameter.focusPos[1,0] = 60;
            enhanceParameter.focusPos[2,0] = 80;
            enhanceParameter.focusPos[3,0] = 100;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0,0] = 40;
            enhanceParameter.harmonicFocusPos[1,0] = 60;
            enhanceParameter.harmonicFocusPos[2,0] = 80;
            enhanceParameter.harmonicFocusPos[3,0] = 100;
            // Compound steer entries are defined, but loadDefaultParams turns compounding off by
            // default.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;
            enhanceParameter.frequency = 5.0f;
            enhanceParameter.harmonicFrequency = 6.5f;

            colorParameter.version = (byte)1;
            //微血管
            colorParameter.bcFocusLevel = 4;
            // All four focus levels share 80, so the color focus does not move when the level
            // changes.
            colorParameter.bcFocusPos[0] = 80;
            colorParameter.bcFocusPos[1] = 80;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 80;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // Integer arithmetic gives 512 * 2 / 5 = 204.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 2500;
            colorParameter.bcPRF[1] = 3200;
            colorParameter.bcPRF[2] = 4000;
            colorParameter.bcPRF[3] = 5000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            // With a steer level of 1, only index 0 is used, so BC and BD each have a single
            // straight steer.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;
            //血流
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 80;
            colorParameter.bdFocusPos[1] = 80;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 80;
            colorParameter.bdPRFLevel = 4;
        
            // BD PRF starts at 2000, while BC PRF starts at 2500.
            colorParameter.bdPRF[0] = 2000;
            colorParameter.bdPRF[1] = 2500;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 2.5f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;
            // Every preset uses dr 80, and harmonic is on only for obstetric, cardiac and urology.
            String examjson = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},"
                + "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'obstetric':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";

            MakeExaminationSettings(examjson);

            loadDefaultParams();
        }




		public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            // Compounding defaults to off here, while the other probe classes in these files
            // default it to on.
            SetDefaultCompound(false);

        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor bcProcor = base.MakeBCProcor();

            bcProcor.setMedianSmoothLevel(2);
            // A smoothing divider of 3 is set in addition to median level 2; the other probe
            // classes here set only the median level.
            bcProcor.setSmoothDivider(3);

            return bcProcor;
        }

        internal override USReverter MakeReverter() {
            USReverter reverter=base.MakeReverter();

			reverter.bscanSamplePerLine = imagingParameter.sampleCount;
			// Color revert uses half the B-scan samples per line: 512 / 2 = 256.
			reverter.colorSamplePerLine = imagingParameter.sampleCount/2;
			reverter.enableBScanRevert = true;
			reverter.enableColorRevert = true;
			reverter.colorDoubled = false;

            return reverter;
        }

        public override int defaultImageEnhaneMode()
        {
            // Returns the fixed mode 0, whereas USProbeKW1C returns 2.
            return 0;
        }
    }
}
