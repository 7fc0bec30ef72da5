/*
 * Configures a 128-line curved, non-linear transducer, which USProbeKX1CT creates as its probeB.
 * The constructor fills the imaging, enhancement and color tables and then loads defaults, but it
 * registers no exam presets; keyExamination builds the exam preference key from probeType.
 * MakeCompounder uses the sector form of initialization, repeating the dead region and sector
 * range that the constructor stores. The reverter, BC processor and flip-over overrides adjust how
 * the base pipeline treats this probe's data.
 */
using System;
using ZalteTro.Cal;
using ZalteTro.Util;
using Newtonsoft.Json;

namespace ZalteTro.ZalteTro
{
    public class USProbeKX1CTB : USColorExProbe
    {
        protected USProbeKX1CTB() {
            
        }


        public USProbeKX1CTB(string ssid) : base(ssid) {

            MakeProbeSN("KCB");
            // The dead region 45 and the 49.9-degree sector, converted here to about 0.871
            // radians, are repeated as literals in MakeCompounder, so any change here must be
            // copied there.
            imagingParameter.deadRegion = 45;
            imagingParameter.sectorAngle = 49.9f * (float)Math.PI / 180.0f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            //5G最大深度取502, 2G最大深度取603
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            //5G最大深度取502, 2G最大深度取603
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 80;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            //2G--80MHz， 5G--40MHz
            imagingParameter.originSampleRate = 40 * 1000 * 1000;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 8;

            enhanceParameter.version = (byte)0;
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0,0] = 6;
            enhanceParameter.focusPos[0,1] = 15;
            enhanceParameter.focusPos[1,0] = 9;
            enhanceParameter.focusPos[1,1] = 20;
            enhanceParameter.focusPos[2,0] = 12;
            enhanceParameter.focusPos[2,1] = 25;
            enhanceParameter.focusPos[3,0] = 15;
            enhanceParameter.focusPos[3,1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0,0] = 4;
            enhanceParameter.harmonicFocusPos[0,1] = 9;
            enhanceParameter.harmonicFocusPos[1,0] = 9;
            enhanceParameter.harmonicFocusPos[1,1] = 15;
            enhanceParameter.harmonicFocusPos[2,0] = 9;
            enhanceParameter.harmonicFocusPos[2,1] = 20;
            enhanceParameter.harmonicFocusPos[3,0] = 12;
            enhanceParameter.harmonicFocusPos[3,1] = 25;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10f;

            colorParameter.version = (byte)0;
            //微血管
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // 512 / 2 = 256, and subtracting 12 gives a cap of 244.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2 - 12;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 6.6666665f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            // Both the BC and BD steer tables run 0, -7, -12, 7, 12, which mirrors the signs of
            // the tables in the linear probe classes.
            colorParameter.bcSteerAngle[1] = -7;
            colorParameter.bcSteerAngle[2] = -12;
            colorParameter.bcSteerAngle[3] = 7;
            colorParameter.bcSteerAngle[4] = 12;
            colorParameter.bcHarmonicAvailable = true;
            //血流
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
            colorParameter.bdF0 = 6.6666665f;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = -7;
            colorParameter.bdSteerAngle[2] = -12;
            colorParameter.bdSteerAngle[3] = 7;
            colorParameter.bdSteerAngle[4] = 12;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            // This runs last for the same reason as in the other probe classes: the defaults read
            // lineCount, which is set above.
            loadDefaultParams();
        }


        public override void loadDefaultParams()
        {
            // As in USProbeKL4C, the base defaults come first, then dynamic range 40, compound on,
            // and stored line positions whose fallbacks are 34, 94 and 64 for 128 lines.
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
            USPreferences preferences = USPreferences.GetInstance();
            bcDefaultLineStart = preferences.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = preferences.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
     
        public override USCompounder MakeCompounder()
        {

            // One scale is read per depth step, indices 0 to 3.
            float[] sampleScale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = this.SampleScale(i);
                sampleScale[i] = scale;
            }

            int lineCount = this.LineCount();
            int sampleCount = this.SampleCount();

            double deadRegion = 45d;
			double sectorRange = 49.9 * Math.PI / 180.0;
			// The steer angle is 7 degrees in radians (about 0.122), the same as the angle
			// constant used by the linear compounders.
			double steerAngle = 7.0 * Math.PI / 180.0;

            USCompounder compounder = new USCompounder();
            // initWithLine takes the dead region and sector range in radians instead of the pitch
            // used by the linear compounders; a new compounder is built on every call.
            compounder.initWithLine(lineCount, sampleCount, deadRegion, sectorRange, steerAngle, sampleScale);

            return compounder;
        }


       

        internal override BCProcor MakeBCProcor()
        {

            BCProcor bcProcor = base.MakeBCProcor();

            bcProcor.setMedianSmoothLevel(2);

            return bcProcor;
        }
        protected override string keyExamination()
        {

            // The key is probeType followed by "_EXAM", so exam settings are stored per probe
            // type.
            return this.probeType + "_EXAM";
        }
        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();

            // B-scan revert covers all 512 samples per line and color revert covers 256, with both
            // enabled.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = false;

            return reverter;
        }


        /// <summary>
        /// Always reports that flip-over correction is needed for this transducer.
        /// </summary>
        public override bool needCorrectFlipOver()
        {
            return true;
        }
    }
}
