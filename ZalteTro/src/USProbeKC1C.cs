/*
 * Configures a color-capable probe in its constructor, then tailors its defaults, BC processor and
 * reverter. The constructor fills imagingParameter, enhanceParameter and colorParameter, registers
 * six exam presets and calls loadDefaultParams last. loadDefaultParams layers a Bd dynamic range,
 * compound off and three line-position values read through USPreferences on top of the base
 * defaults. The fallbacks for those line positions are computed from lineCount. MakeReverter sizes
 * B-scan and color lines from sampleCount, so both results follow whatever the constructor set
 * there.
 */
using ZalteTro.ZalteTro;

//5G腹部
namespace ZalteTro.ZalteTro
{
    public class USProbeKC1C : USColorExProbe
    {
        /// <summary>
        /// Protected and parameterless, so only derived classes can call it; it sets no serial
        /// prefix and none of the parameters below.
        /// </summary>
        protected USProbeKC1C() { }
        public USProbeKC1C(string ssid) : base(ssid)
        {
            MakeProbeSN("KCB");
            imagingParameter.deadRegion = 10;
            imagingParameter.sectorAngle = 2.5399776f;
            imagingParameter.isLinear = false;
            // lineCount 128 feeds the line fallbacks in loadDefaultParams: 64 - 30, 64 + 30 and
            // 64.
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Depths 30, 60, 90, 120 pair by index with abstractRate 3, 6, 9, 12, each rate a
            // tenth of its depth.
            imagingParameter.namicDepth[0] = 30;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 90;
            imagingParameter.namicDepth[3] = 120;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 9;
            imagingParameter.abstractRate[3] = 12;

            // Two focus columns per slot. The second position grows with the slot (20, 30, 40,
            // 60), while the first moves from 10 to 15 at slot 2.
            enhanceParameter.focusCount = 2;

            enhanceParameter.focusPos[0, 0] = 10;
            enhanceParameter.focusPos[0, 1] = 20;

            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 30;

            enhanceParameter.focusPos[2, 0] = 15;
            enhanceParameter.focusPos[2, 1] = 40;

            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 60;

            // Same first column as the normal focus table, but with shallower second positions:
            // 20, 25, 30, 40.
            enhanceParameter.harmonicFocusCount = 2;

            enhanceParameter.harmonicFocusPos[0, 0] = 10;
            enhanceParameter.harmonicFocusPos[0, 1] = 20;

            enhanceParameter.harmonicFocusPos[1, 0] = 10;
            enhanceParameter.harmonicFocusPos[1, 1] = 25;

            enhanceParameter.harmonicFocusPos[2, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 1] = 30;

            enhanceParameter.harmonicFocusPos[3, 0] = 15;
            enhanceParameter.harmonicFocusPos[3, 1] = 40;

            enhanceParameter.frequency = 6.5f;
            enhanceParameter.harmonicFrequency = 8.0f;

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            colorParameter.bcDeadRegion = 10;

            colorParameter.bcMinVolume = 16;
            // Derived from sampleCount, so it must follow that assignment; 512 / 3 gives 170 under
            // integer division.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // About 6.667 from 16000 / 2400, the same value bdF0 receives below.
            colorParameter.bcF0 = 16000.0f / 2400;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;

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
            colorParameter.bdF0 = 16000.0f / 2400;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // Six presets, all with gain 80, dr 80 and enhLevel 2; harmonic is on only for cardiac
            // and urology, and only abdomen uses focuspos 3.
            string exam = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            this.MakeExaminationSettings(exam);
            // Called after the presets and all parameters are set; the virtual call reaches the
            // override below.
            this.loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults come first, so every assignment after this call replaces what the base
            // set for the same fields.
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
        /// Returns the base processor as is; unlike the other overrides, it applies no smoothing or
        /// doubling settings.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            return base.MakeBCProcor();
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            // B-scan lines take all 512 samples and color lines take half, 256; both follow
            // sampleCount as it stands when this runs.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            // Both reverts are enabled above, with color marked as not doubled.
            reverter.colorDoubled = false;
            return reverter;
        }
        /// <summary>
        /// Always returns true for this probe.
        /// </summary>
        public override bool needCorrectFlipOver()
        {
            return true;
        }
    }
}
