/*
 * Configures a 256-line linear probe the same way as the other probe classes: the constructor
 * fills the imaging, enhancement and color tables, registers exam presets and then loads defaults.
 * Unlike USProbeKL4C, it also sets version fields, explicit compound steer angles and BC
 * line-count limits, and it overrides the packager, the reverter and compound-code decoding. Its
 * compounder is kept in a static field. The first MakeCompounder call builds it, and every
 * instance of this class then shares it for the life of the process.
 */
using System;
using ZalteTro.Cal;
using ZalteTro.Util;
using Newtonsoft.Json;

namespace ZalteTro.ZalteTro
{
    public class USProbeKW1C : USColorExProbe
    {
        /// <summary>
        /// This field is shared by all instances and, once set, is never rebuilt, so a later
        /// instance with different sample scales still receives the first compounder.
        /// </summary>
        private static USCompounder compounder;

        protected USProbeKW1C()
        {

        }

        public USProbeKW1C(string ssid) : base(ssid)
        {

            MakeProbeSN("KWA");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The sector angle is derived from 76.8; unlike USProbeKL4C, no linearWidth is stored
            // here.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(76.8f);
            imagingParameter.isLinear = true;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            // The deepest step goes to 100 with abstractRate 10, while the other three steps match
            // USProbeKL4C.
            imagingParameter.namicDepth[3] = 100;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            //2G--80MHz， 5G--40MHz
            imagingParameter.originSampleRate = 40 * 1000 * 1000;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 2;
            // Rows are the four depth steps and columns are the two foci; step 3 uses 15 and 40
            // here but 15 and 35 in the harmonic table below.
            enhanceParameter.focusPos[0,0] = 10;
            enhanceParameter.focusPos[0,1] = 20;
            enhanceParameter.focusPos[1,0] = 10;
            enhanceParameter.focusPos[1,1] = 25;
            enhanceParameter.focusPos[2,0] = 15;
            enhanceParameter.focusPos[2,1] = 30;
            enhanceParameter.focusPos[3,0] = 15;
            enhanceParameter.focusPos[3,1] = 40;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0,0] = 10;
            enhanceParameter.harmonicFocusPos[0,1] = 20;
            enhanceParameter.harmonicFocusPos[1,0] = 10;
            enhanceParameter.harmonicFocusPos[1,1] = 25;
            enhanceParameter.harmonicFocusPos[2,0] = 15;
            enhanceParameter.harmonicFocusPos[2,1] = 30;
            enhanceParameter.harmonicFocusPos[3,0] = 15;
            enhanceParameter.harmonicFocusPos[3,1] = 35;
            // compoundLevel 3 pairs with three steer entries: straight, -7 and +7.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10;

           
            colorParameter.version = 1;
            //微血管
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // Integer arithmetic gives 512 * 2 = 1024 and 1024 / 5 = 204, so the cap is 204, not
            // 204.8.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            // BC line-count limits of 16 and 64 are set here; the USProbeKL4C constructor does not
            // assign them.
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 6.666667f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            // Harmonic is marked unavailable for BC here and for BD further down.
            colorParameter.bcHarmonicAvailable = false;
            //血流
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 40;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 6.666667f;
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
            colorParameter.bdHarmonicAvailable = false;
            // The exam presets are identical to those in USProbeKL4C.
            String examjson = "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(examjson);

            loadDefaultParams();
        }

        /// <summary>
        /// No default line positions are read from preferences here, unlike USProbeKL4C; only the
        /// base defaults, dynamic range 40 and compound on are applied.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Only the median smoothing level is changed, so the double-line and double-sample
            // options keep whatever the base processor set.
            BCProcor bcProcor = base.MakeBCProcor();

            bcProcor.setMedianSmoothLevel(2);

            return bcProcor;
        }

        public override USPackager MakePackager()
        {
           
            // The packager is sized from lineCount, which is 256 here; the other two constants are
            // passed as they stand.
            return new USPackager(imagingParameter.lineCount, 32, 1);
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();

            // B-scan revert works on the full 512 samples per line, and color revert on half of
            // them, 256.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = false;

            return reverter;
        }

        public override USCompounder MakeCompounder()
        {
            float[] sampleScale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = this.SampleScale(i);
                sampleScale[i] = scale;
            }

            int lineCount = this.LineCount();
            int sampleCount = this.SampleCount();

            float pitch = 0.3f;
            float angle = 0.122173056f;

            // The compounder is built only while the static field is still null, so the line
            // count, sample count and scales passed on any later call are ignored.
            if (compounder == null)
            {
                compounder = new USCompounder();
                compounder.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScale);
            }


            return compounder;

        }

        /// <summary>
        /// Returns the fixed mode 2, whereas USProbePA1C returns 0.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 2;
        }
        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            // Keeps bits 4 to 6 of the code and shifts them down, which gives an index from 0 to
            // 7; for example, 0x25 masks to 0x20 and shifts to 2.
            return (cmpdAngleCode & 0x70) >> 4;
        }
    }
}
