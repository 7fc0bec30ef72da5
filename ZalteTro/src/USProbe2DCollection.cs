/*
 * Sets up two probes, one linear and one not, by filling the imaging, enhancement and colour
 * parameter tables they inherit. Each constructor writes every table, passes a JSON preset string
 * to MakeExaminationSettings, and calls loadDefaultParams last. That order matters because
 * loadDefaultParams derives colour line defaults from imagingParameter.lineCount. USProbeUX2DAA
 * builds its compounder inside MakeDriver from a pitch and an angle. USProbeUX2DAB overrides
 * MakeCompounder and builds one from a radius and an angle instead. Both report Is5GProbe as true
 * and leave compounding off by default.
 */
using OpenCLNet;

namespace ZalteTro.ZalteTro
{
    public class USProbeUX2DAA : USColorExProbe
    {
        /// <summary>
        /// The parameterless constructor writes none of the tables; only the ssid constructor fills
        /// them.
        /// </summary>
        protected USProbeUX2DAA() { }
        public USProbeUX2DAA(string ssid) : base(ssid)
        {
            MakeProbeSN("WRP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The 51.2 passed here is the same figure stored in linearWidth two lines down, but
            // from a separate literal, so changing one does not change the other.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(51.2f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 51.2f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Every imaging array has four entries, indexes 0 to 3. Each usingSample entry is 502,
            // inside the 512 sampleCount.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 40;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40.0e6f;
            // Each abstractRate is one tenth of the namicDepth at the same index (40 and 4 up to
            // 100 and 10). The same ten-to-one ratio holds in every such table in these files.
            imagingParameter.abstractRate[0] = 4;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 8;
            imagingParameter.abstractRate[3] = 10;

            // focusPos is indexed [row, focus]. With focusCount 2, each of the four rows fills
            // columns 0 and 1; for example, row 3 focuses at 15 and 70.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10;
            enhanceParameter.focusPos[0, 1] = 20;

            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 30;

            enhanceParameter.focusPos[2, 0] = 15;
            enhanceParameter.focusPos[2, 1] = 40;

            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 70;

            // The harmonic table shares the first column of focusPos, but its second column is
            // equal or shallower: 20, 25, 30, 40 against 20, 30, 40, 70.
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

            // Each colour Level count matches the entries written to its array: four focus
            // positions, four PRFs and three steer angles.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 50;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is computed from sampleCount, so it has to follow that assignment above. 512 /
            // 2 gives 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // The casts force float division, so 200 / 30 gives about 6.67; integer division would
            // give 6.
            colorParameter.bcF0 = (float)200 / (float)(5 * 3 * 2);
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 3;
            // The steer angles are symmetric: straight, +7 and -7, with the same values used for
            // the Doppler steering below.
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = -7;
            colorParameter.bcHarmonicAvailable = true;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 50;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = (float)200 / (float)(5 * 3 * 2);
            colorParameter.bdSteerLevel = 3;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = -7;
            colorParameter.bdVolumeLevel = 3;
            // Each volume step halves the previous one: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;
            // There are seven presets keyed by exam name, each with gain, harmonic as 0 or 1, dr,
            // enhLevel and focuspos. Only msk differs, with harmonic 0 and dr 80.
            string tjson = @"{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings (tjson);

            // This call runs last so the defaults it derives read the lineCount of 128 set above.
            loadDefaultParams();
        }
        /// <summary>
        /// The base defaults load first; then the Doppler dynamic range becomes 40 and compounding
        /// defaults to off. A value stored in preferences wins over each computed line default.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);

            USPreferences preference = USPreferences.GetInstance();
            // The fallbacks centre on the middle line. 128 / 2 = 64 gives a colour range of 34 to
            // 94 and a Doppler line at 64.
            bcDefaultLineStart = preference.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preference.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = preference.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe()
        {
            return true;
        }
        /// <summary>
        /// Extends the base driver with a new BCProcor and a compounder initialised from the line
        /// count, the sample count and one sample scale per index.
        /// </summary>
        public override USDriver MakeDriver()
        {
            // The cast needs base.MakeDriver to return a USColorExDriver; any other type throws
            // InvalidCastException.
            USColorExDriver driver = (USColorExDriver)base.MakeDriver();

            BCProcor bc = new BCProcor();
            driver.theBCProcor = bc;

            var mss = new float[4];
            // SampleScale is queried for indexes 0 to 3, the same range the four-entry imaging
            // arrays use.
            for (int i = 0; i < 4; i++)
            {
                float ms = SampleScale(i);
                mss[i] = ms;
            }
            int lc = LineCount();
            int sc = SampleCount();
            // 0.4 equals linearWidth 51.2 divided by the 128 lines. Because it is a literal, it
            // does not follow a change to either value.
            float pitch = 0.4f;
            // The angle is about 7 degrees in radians. That matches the ±7 steer angles used for
            // colour steering.
            float angle = 0.1221730476396030665f;
            USCompounder compounder = new USCompounder();
            // InitWithParams takes a pitch for this linear probe, whereas USProbeUX2DAB calls
            // initWithLine with a radius instead.
            compounder.InitWithParams(lc, sc, pitch, angle, mss);
            driver.theCompounder = compounder;

            return driver;
        }
    }

    public class USProbeUX2DAB : USColorExProbe
    {
        protected USProbeUX2DAB() { }
        public USProbeUX2DAB(string ssid) : base(ssid)
        {
            MakeProbeSN("UXC");

            // Unlike the linear probe, this probe uses a literal dead region of 10 rather than the
            // shared constant.
            imagingParameter.deadRegion = 10;
            // The same value is written again as maxTheta in MakeCompounder, from a separate
            // literal.
            imagingParameter.sectorAngle = (float)(2.1118483949131389);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 40;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40.0e6f;
            imagingParameter.abstractRate[0] = 4;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 8;
            imagingParameter.abstractRate[3] = 10;

            // Both version fields are set explicitly here, enhancement to 1 and colour to 0. The
            // linear probe leaves them at whatever the base sets.
            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10;
            enhanceParameter.focusPos[0, 1] = 20;

            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 30;

            enhanceParameter.focusPos[2, 0] = 15;
            enhanceParameter.focusPos[2, 1] = 40;

            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 60;

            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 10;
            enhanceParameter.harmonicFocusPos[0, 1] = 20;

            enhanceParameter.harmonicFocusPos[1, 0] = 10;
            enhanceParameter.harmonicFocusPos[1, 1] = 25;

            enhanceParameter.harmonicFocusPos[2, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 1] = 30;

            enhanceParameter.harmonicFocusPos[3, 0] = 15;
            enhanceParameter.harmonicFocusPos[3, 1] = 40;

            // Three compound steer entries, 0, 7 and -7, match compoundLevel 3 and mirror the
            // colour steer angles.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;

            enhanceParameter.frequency = 6.5f;
            enhanceParameter.harmonicFrequency = 8.0f;

            colorParameter.version = 0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            colorParameter.bcDeadRegion = 16;
            colorParameter.bcMinVolume = 16;
            // Integer division truncates here: 512 / 3 gives 170, not 170.67.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = (float)200 / (float)(5 * 3 * 2);
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 3;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = -7;
            colorParameter.bcHarmonicAvailable = true;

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
            colorParameter.bdF0 = (float)200 / (float)(5 * 3 * 2);
            colorParameter.bdSteerLevel = 3;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = -7;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            // Harmonic stays available for colour, set above, but is turned off for Doppler on
            // this probe.
            colorParameter.bdHarmonicAvailable = false;
            string tjson = @"{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings (tjson);

            loadDefaultParams();
        }
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();

            // This probe's Doppler dynamic range is 60, against 40 on the linear probe; the line
            // defaults use the same 34, 94 and 64 fallbacks.
            SetBdDefaultDynamicRange(60);
            SetDefaultCompound(false);

            USPreferences preference = USPreferences.GetInstance();
            bcDefaultLineStart = preference.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preference.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = preference.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe()
        {
            return true;
        }
        /// <summary>
        /// Builds a compounder from the line and sample counts, the per-index sample scales, the
        /// radius maxR and the angles maxTheta and rc.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            var mss = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float ms = SampleScale(i);
                mss[i] = ms;
            }
            int lc = LineCount();
            int sc = SampleCount();
            double maxR = 10;
            double maxTheta = 2.1118483949131389;
            // rc is the same value as the angle USProbeUX2DAA.MakeDriver passes to its compounder.
            double rc = 0.12217304763960307;
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(lc, sc, maxR, maxTheta, rc, mss);

            return compounder;
        }
        /// <summary>
        /// This override returns the base processor unchanged; unlike USProbeUX8PAA, it applies no
        /// smoothing settings.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor bc = base.MakeBCProcor();

            return bc;
        }
    }
}
