/*
 * Configures a color-capable probe in its constructor, then adjusts its defaults, BC processor and
 * reverter. The constructor fills imagingParameter, enhanceParameter and colorParameter. It
 * applies the Bd dynamic range, the compound setting and the preference-backed line defaults
 * before registering six exam presets. It then calls loadDefaultParams, which runs those same
 * steps again after the base defaults. The line fallbacks derive from lineCount and the reverter's
 * line sizes from sampleCount. MakeBCProcor enables double-line and double-sample, and
 * MakeReverter marks color as doubled.
 */
using ZalteTro.ZalteTro;

//5G腹部
namespace ZalteTro.ZalteTro
{
    public class USProbeKC2C : USColorExProbe
    {
        /// <summary>
        /// Protected and parameterless, so only derived classes can call it; it sets none of the
        /// parameters below.
        /// </summary>
        protected USProbeKC2C() { }
        public USProbeKC2C(string ssid) : base(ssid)
        {
            MakeProbeSN("KCB");
            imagingParameter.deadRegion = 20;
            imagingParameter.sectorAngle = 1.7453293f;  //100度
            imagingParameter.isLinear = false;
            // lineCount 160 gives the line fallbacks 50, 110 and 80 used in the constructor and in
            // loadDefaultParams.
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Depths 60, 90, 120, 160 pair by index with abstractRate 6, 9, 12, 16, each rate a
            // tenth of its depth.
            imagingParameter.namicDepth[0] = 60;
            imagingParameter.namicDepth[1] = 90;
            imagingParameter.namicDepth[2] = 120;
            imagingParameter.namicDepth[3] = 160;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 6;
            imagingParameter.abstractRate[1] = 9;
            imagingParameter.abstractRate[2] = 12;
            imagingParameter.abstractRate[3] = 16;

            // Two focus columns per slot, and the second is twice the first in every row (20/40,
            // 30/60, 40/80, 50/100); the harmonic table below repeats these exact values.
            enhanceParameter.focusCount = 2;

            enhanceParameter.focusPos[0, 0] = 20;
            enhanceParameter.focusPos[0, 1] = 40;

            enhanceParameter.focusPos[1, 0] = 30;
            enhanceParameter.focusPos[1, 1] = 60;

            enhanceParameter.focusPos[2, 0] = 40;
            enhanceParameter.focusPos[2, 1] = 80;

            enhanceParameter.focusPos[3, 0] = 50;
            enhanceParameter.focusPos[3, 1] = 100;

            enhanceParameter.harmonicFocusCount = 2;

            enhanceParameter.harmonicFocusPos[0, 0] = 20;
            enhanceParameter.harmonicFocusPos[0, 1] = 40;

            enhanceParameter.harmonicFocusPos[1, 0] = 30;
            enhanceParameter.harmonicFocusPos[1, 1] = 60;

            enhanceParameter.harmonicFocusPos[2, 0] = 40;
            enhanceParameter.harmonicFocusPos[2, 1] = 80;

            enhanceParameter.harmonicFocusPos[3, 0] = 50;
            enhanceParameter.harmonicFocusPos[3, 1] = 100;


            enhanceParameter.frequency = 5.0f;
            enhanceParameter.harmonicFrequency = 7.0f;

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 20;
            colorParameter.bcFocusPos[1] = 40;
            colorParameter.bcFocusPos[2] = 60;
            colorParameter.bcFocusPos[3] = 80;
            colorParameter.bcDeadRegion = 10;

            colorParameter.bcMinVolume = 16;
            // Derived from sampleCount, so it must stay after that assignment; 512 / 3 gives 170
            // under integer division.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;

            colorParameter.bcPRFLevel = 4;
            // Color PRF steps run from 1000 to 2000, below the bdPRF steps of 1250 to 2500 set
            // further down.
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            // 16000 / 3200 gives 5.0, the same value as enhanceParameter.frequency; bdF0 below
            // uses the same quotient.
            colorParameter.bcF0 = 16000.0f / 3200;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 20;
            colorParameter.bdFocusPos[1] = 40;
            colorParameter.bdFocusPos[2] = 60;
            colorParameter.bdFocusPos[3] = 80;

            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 16000.0f / 3200;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // These values are set here before the presets are registered and are set again by
            // loadDefaultParams at the end of the constructor, after the base defaults have run.
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(false);
            USPreferences preferences = USPreferences.GetInstance();
            this.bcDefaultLineStart = preferences.GetInt(this.keyBCLineStart(), this.imagingParameter.lineCount / 2 - 30);
            this.bcDefaultLineEnd = preferences.GetInt(this.keyBCLineEnd(), this.imagingParameter.lineCount / 2 + 30);
            this.bdDefaultLinePos = preferences.GetInt(this.keyBDLinePos(), this.imagingParameter.lineCount / 2);


            string exam = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            this.MakeExaminationSettings(exam);
            // Runs the override below, so the steps above run a second time after
            // base.loadDefaultParams.
            this.loadDefaultParams();
        }
        /// <summary>
        /// Base defaults first, then the Bd range, compound off and line defaults on top, so these
        /// win over anything the base set for the same fields.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(false);
            USPreferences preferences = USPreferences.GetInstance();
            this.bcDefaultLineStart = preferences.GetInt(this.keyBCLineStart(), this.imagingParameter.lineCount / 2 - 30);
            this.bcDefaultLineEnd = preferences.GetInt(this.keyBCLineEnd(), this.imagingParameter.lineCount / 2 + 30);
            this.bdDefaultLinePos = preferences.GetInt(this.keyBDLinePos(), this.imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Starts from the base processor and enables both double-line and double-sample.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor bcProcor = base.MakeBCProcor();
            bcProcor.setEnableDoubleLine(true);
            bcProcor.setEnableDoubleSample(true);
            return bcProcor;
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            // Color is marked as doubled for this probe, with both reverts enabled above.
            reverter.colorDoubled = true;
            return reverter;
        }
    }
}
