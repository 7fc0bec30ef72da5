/*
 * Defines a combined color probe that owns two child probes, plus the convex color child used as
 * its first one. The parent constructor derives an SSID for each child by inserting A or B before
 * the first space, builds both children, then switches to A; linearity is answered by whichever
 * child is current. USProbeSX1CA fills its own imaging, enhance and color tables, registers exam
 * defaults and loads preferences. Its processor and reverter overrides double lines and samples
 * and enable sample reordering.
 */
using System;

namespace ZalteTro.ZalteTro
{
    //SX1Combined
    public class USProbeSX1C : USDTColorExProbe
    {
        protected USProbeSX1C()
        {
        }

        public USProbeSX1C(string ssid) : base(ssid)
        {

            MakeProbeSN("WXP");

            // The space position comes from probeSSID but is used to cut ssid; for "ab 12" the
            // index is 2, giving "abA 12" and "abB 12". With no space, IndexOf returns -1 and
            // Substring throws ArgumentOutOfRangeException.
            int index = probeSSID.IndexOf(" ");
            string ssidA = ssid.Substring(0, index) + "A" + ssid.Substring(index);
            string ssidB = ssid.Substring(0, index) + "B" + ssid.Substring(index);

            // Both children exist before the switch below, so switchTransducer has either one to
            // choose from.
            probeA = new USProbeSX1CA(ssidA);
            probeB = new USProbeSX1CB(ssidB);

            switchTransducer(TRANSDUCER_SELECTION_A);

        }

        public override bool IsLinearProbe()
        {
            // Delegates to the current child and is false while no child is current.
            return currentProbe != null && currentProbe.IsLinearProbe();
        }

        public override bool Is5GProbe()
        {
            return true;
        }

    }

    // 160C
    public class USProbeSX1CA : USColorExProbe
    {
        /// <summary>
        /// Assigns no parameters; a subclass must fill the tables itself.
        /// </summary>
        protected USProbeSX1CA()
        {

        }

        public USProbeSX1CA(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            // Sector geometry: 60 degrees is about 1.047 radians; this constructor does not assign
            // linearWidth.
            imagingParameter.deadRegion = 60f;
            imagingParameter.sectorAngle = 60 * ((float)Math.PI / 180);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[OPERATE_MODE_STANDARD] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FINE] = 512;
            imagingParameter.usingSample[OPERATE_MODE_HW] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FHW] = 512;
            // Depths 90, 160, 220, 305 pair with abstractRate 9, 16, 22, 31, about one tenth in
            // each mode.
            imagingParameter.namicDepth[OPERATE_MODE_STANDARD] = 90;
            imagingParameter.namicDepth[OPERATE_MODE_FINE] = 160;
            imagingParameter.namicDepth[OPERATE_MODE_HW] = 220;
            imagingParameter.namicDepth[OPERATE_MODE_FHW] = 305;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 40 * ORIGIN_RATE_TO_M; // 40MHz or 1500M/sec
            imagingParameter.abstractRate[OPERATE_MODE_STANDARD] = 9;
            imagingParameter.abstractRate[OPERATE_MODE_FINE] = 16;
            imagingParameter.abstractRate[OPERATE_MODE_HW] = 22;
            imagingParameter.abstractRate[OPERATE_MODE_FHW] = 31;

            // One focus per mode, so only column 0 is filled, deepening from 40 to 100.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD, 0] = 40;
            enhanceParameter.focusPos[OPERATE_MODE_FINE, 0] = 60;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 0] = 80;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 0] = 100;

            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_STANDARD, 0] = 40; 
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FINE, 0] = 60;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_HW, 0] = 80;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FHW, 0] = 100;
            enhanceParameter.frequency = 3.2f; // 3.2MHz
            enhanceParameter.harmonicFrequency = 5.0f; // 5MHZ

            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Integer division: 512 / 3 gives 170 as the largest bc volume.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            // Four PRF steps; the bd list below starts higher, at 1250, and ends at 2500.
            colorParameter.bcPRF[0] = 1000;//划分一下
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 3.3333333f; // 3.3MHZ
            colorParameter.bcWFLevel = 16;
            // A single steer level with angle 0, so the bc and bd settings carry no steering.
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
            colorParameter.bdF0 = 3.3333333f; // 3.3MHZ
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            // Each volume entry is half the one before: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;
            
            // Per-exam defaults where only 'cardiac' and 'urology' enable harmonic; every entry
            // uses dr 80.
            string defaultExaminationSettings = "" +
                @"{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3}," +
                @"'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                @"'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                @"'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                @"'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                @"'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";

            MakeExaminationSettings(defaultExaminationSettings);
            // Runs after every table is filled, because the line defaults it sets depend on
            // lineCount.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // After the base defaults load, bd dynamic range, compounding and the line defaults
            // are overwritten.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);

            SetDefaultCompound(false);


            USPreferences pref = USPreferences.GetInstance();
            // Without stored preferences, 160 lines give a bc window of 50 to 110 and a bd line of
            // 80.
            bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        // set double sample and double line
        internal override BCProcor MakeBCProcor()
        {
            BCProcor bp = base.MakeBCProcor();

            // Both doublings are switched on over the base processor's settings.
            bp.setEnableDoubleLine(true);
            bp.setEnableDoubleSample(true);
            return bp;
        }

        // revert, bscan re-order samples
        internal override USReverter MakeReverter()
        {
            USReverter ur = base.MakeReverter();
            // B-scan rows keep all 512 samples while color rows use half, 256, with reordering on
            // for both and colorDoubled set.
            ur.bscanSamplePerLine = imagingParameter.sampleCount;
            ur.colorSamplePerLine = imagingParameter.sampleCount / 2;
            ur.enableBScanRevert = true;
            ur.enableColorRevert = true;
            ur.colorDoubled = true;

            return ur;
        }

        public override int defaultImageEnhaneMode()
        {
            // This child starts in OPERATE_MODE_FINE, where namicDepth is 160 and the focus sits
            // at 60.
            return OPERATE_MODE_FINE;
        }
    }
}
