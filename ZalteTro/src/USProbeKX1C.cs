/*
 * Configures one probe model that runs either in a linear mode or in the mode switched on through
 * setIsPAEnabled. It does this by filling the inherited imagingParameter, enhanceParameter and
 * colorParameter tables and by choosing which processing objects to build. The constructor and
 * setIsPAEnabled(false) write the same linear values, and setIsPAEnabled(true) writes a second
 * set. Both paths end in loadDefaultParams, which clears isPAEnabled, so the true branch sets the
 * flag again afterwards. MakeBCProcor, MakeReverter, MakeCompounder, getImagingParameterWithZoom
 * and defaultImageEnhaneMode read isPAEnabled at call time, so what they return depends on the
 * mode at that moment.
 */
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ZalteTro.ZalteTro
{
    public class USProbeKX1C : USPAColorExProbe
    {
        /// <summary>
        /// Skips all of the setup done by the ssid constructor, so none of this class's table
        /// values or examination settings are written for such an instance.
        /// </summary>
        protected USProbeKX1C() : base() { }

        /// <summary>
        /// Builds the probe in linear mode. The order matters: sampleCount is set before
        /// bcMaxVolume is derived from it, and loadDefaultParams runs last so its defaults land on
        /// the finished tables. Every value from deadRegion down to bdHarmonicAvailable is repeated
        /// in the false branch of setIsPAEnabled. A change to one copy needs the same change in the
        /// other, or a new probe and one switched back to linear mode will differ.
        /// </summary>
        public USProbeKX1C(string ssid) : base(ssid)
        {
            MakeProbeSN("KXA");

            imagingParameter.deadRegion = 20.32f;
            imagingParameter.sectorAngle = 20.32f;
            imagingParameter.isLinear = true;

            // MakePackager reads lineCount through getImagingParameterWithZoom(0), so this 160
            // becomes the packager's line count in linear mode.
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;

            // usingSample, namicDepth and abstractRate each take one value for every index 0 to 3.
            // The rows of focusPos and harmonicFocusPos below use the same four indices.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;

            // MapTableEx(4) is requested again in both branches of setIsPAEnabled, so the gray map
            // is the same in either mode.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            imagingParameter.originSampleRate = 40000000;

            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;

            enhanceParameter.version = 0;

            // focusPos has a row for each index 0 to 3 and two columns. With focusCount 2 both
            // columns of every row are filled; for example, row 0 holds 6 and 15.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 12;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 30;

            // Same two-column layout as focusPos, with its own values; for example, row 1 holds 9
            // and 15.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 9;
            enhanceParameter.harmonicFocusPos[1, 0] = 9;
            enhanceParameter.harmonicFocusPos[1, 1] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 12;
            enhanceParameter.harmonicFocusPos[3, 1] = 25;

            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10.0f;

            colorParameter.version = 0;

            // Each level count matches the number of entries filled after it: four for bcFocusPos,
            // bcPRF, bdFocusPos and bdPRF, five for both steer tables, and three for bdVolume.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;

            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Derived rather than fixed: with sampleCount 512 this gives 512 / 2 = 256. Integer
            // division drops any remainder, so an odd sampleCount rounds down.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;

            colorParameter.bcF0 = 6.6666665f;

            colorParameter.bcWFLevel = 16;

            // Five steer entries for bcSteerLevel 5. The bd steer table below has the same count
            // but lists its angles in a different order.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = 12;

            colorParameter.bcHarmonicAvailable = true;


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
            colorParameter.bdSteerAngle[1] = 12;
            colorParameter.bdSteerAngle[2] = 7;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;

            // Three volume steps for bdVolumeLevel 3, each roughly half the one before: 255, 128,
            // 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;

            colorParameter.bdHarmonicAvailable = true;

            // The settings use single-quoted JSON with seven examination sections, each holding
            // gain, harmonic, dr, enhLevel and focuspos. All sections share gain 80 and enhLevel
            // 2. Thyroid, vascular and carotid use focuspos 3 and the rest use 2, and msk alone
            // has harmonic 0 and dr 80.
            var settingsJson = "{'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'smallParts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            this.MakeExaminationSettings(settingsJson);

            // Runs after the tables and the examination settings. With this class's
            // loadDefaultParams it also sets isPAEnabled to false, so a new probe starts in linear
            // mode.
            loadDefaultParams();
        }

        /// <summary>
        /// Builds a fresh probe from the same ssid, which runs the full constructor and starts in
        /// linear mode. It then passes only the current mode flag through setIsPAEnabled, so the
        /// copy rewrites its own tables for that mode. No other state of this instance is copied
        /// here.
        /// </summary>
        public override USColorExProbe duplicate()
        {
            USProbeKX1C probe = new USProbeKX1C(probeSSID);

            if (null != probe)
            {
                probe.setIsPAEnabled(isPAEnabled);
            }

            return probe;
        }

        public override USProbe.IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            // The base builds the parameter for the given zoom. With isPAEnabled the fields below
            // are then overwritten with fixed values, so in that mode zoom has no effect on them.
            USProbe.IMAGING_PARAMETER parameter = base.getImagingParameterWithZoom(zoom);

            // These match what setIsPAEnabled(true) writes into imagingParameter, apart from
            // mapTable. Editing one list without the other makes the zoom result disagree with the
            // stored table.
            if (isPAEnabled)
            {
                parameter.deadRegion = 0.0f;
                parameter.sectorAngle = 1.3962634f;
                parameter.isLinear = false;
                parameter.lineCount = 128;
                parameter.sampleCount = 512;

                parameter.usingSample[0] = 512;
                parameter.usingSample[1] = 512;
                parameter.usingSample[2] = 512;
                parameter.usingSample[3] = 512;

                parameter.namicDepth[0] = 90;
                parameter.namicDepth[1] = 120;
                parameter.namicDepth[2] = 140;
                parameter.namicDepth[3] = 160;

                parameter.originSampleRate = 40000000;

                parameter.abstractRate[0] = 9;
                parameter.abstractRate[1] = 12;
                parameter.abstractRate[2] = 14;
                parameter.abstractRate[3] = 16;
            }

            return parameter;
        }

        public override void loadDefaultParams()
        {
            // Base defaults come first, then this probe's BD dynamic range of 40 and a compound
            // default of true. Because isPAEnabled is cleared here, any caller that wants the
            // other mode must set the flag after calling this, as setIsPAEnabled does.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
            isPAEnabled = false;

        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            // Both modes use median smoothing level 2. Only the smoothing divider differs: 3 with
            // isPAEnabled and 2 without.
            BCProcor bcProcor = base.MakeBCProcor();

            if (isPAEnabled)
            {
                bcProcor.setMedianSmoothLevel(2);
                bcProcor.setSmoothDivider(3);
                return bcProcor;

            }

            bcProcor = base.MakeBCProcor();
            bcProcor.setMedianSmoothLevel(2);
            bcProcor.setSmoothDivider(2);

            return bcProcor;
        }

        public override int defaultImageEnhaneMode()
        {
            // Returns 0 with isPAEnabled and 1 otherwise, decided at call time so it follows the
            // current mode.
            if (isPAEnabled)
            {
                return 0;
            }
            else
                return 1;
        }
        public override USDriver MakeDriver()
        {
            // The cast throws InvalidCastException if the base returns any other driver type. The
            // driver gets a new BCProcor directly rather than one from MakeBCProcor, so the
            // smoothing settings chosen there are not applied to it.
            USColorExDriver theDriver = (USColorExDriver)base.MakeDriver();

            BCProcor theBCProcor = new BCProcor();

            theDriver.theBCProcor = theBCProcor;

            // Holds one scale for each index 0 to 3, taken from SampleScale and handed to the
            // compounder.
            float[] fFreqScale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float fScale = this.SampleScale(i);
                fFreqScale[i] = fScale;
            }

            int lineCount;
            int sampleCount;
            float pitch, startAngle;

            // Line and sample counts are read at call time. Unlike MakeCompounder, this attaches a
            // compounder in either mode, using the same pitch 0.127 and the same start angle.
            lineCount = this.LineCount();
            sampleCount = this.SampleCount();
            pitch = 0.127f;
            startAngle = 0.1221730560f;

            USCompounder theCompounder = new USCompounder();

            theCompounder.InitWithParams(lineCount, sampleCount, pitch, startAngle, fFreqScale);

            theDriver.theCompounder = theCompounder;

            return theDriver;
        }

        public override USPackager MakePackager()
        {
            // The line count comes from zoom 0: 160 in linear mode, or 128 with isPAEnabled,
            // because getImagingParameterWithZoom overwrites lineCount in that mode. The second
            // argument is a fixed 32.
            return new USPackager(this.getImagingParameterWithZoom(0).lineCount, 32);
        }


        internal override USReverter MakeReverter()
        {
            // Returns null in linear mode, so any caller must handle a missing reverter.
            if (!isPAEnabled)
            {
                return null;
            }
            USReverter theReverter = base.MakeReverter();

            // Values are copied from imagingParameter at creation. In this mode sampleCount is
            // 512, which gives 512 B-scan samples and 512 / 2 = 256 color samples per line.
            theReverter.bscanSamplePerLine = imagingParameter.sampleCount;
            theReverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            theReverter.enableBScanRevert = true;
            theReverter.enableColorRevert = true;
            theReverter.colorDoubled = false;

            return theReverter;
        }

        public override USCompounder MakeCompounder()
        {
            // Returns null with isPAEnabled. In linear mode it builds the same compounder as
            // MakeDriver, so changes to the pitch, start angle or scale table belong in both
            // places.
            if (isPAEnabled)
            {
                return null;
            }

            float[] fFreqScale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float fScale = this.SampleScale(i);
                fFreqScale[i] = fScale;
            }

            int lineCount;
            int sampleCount;
            float pitch, startAngle;

            lineCount = this.LineCount();
            sampleCount = this.SampleCount();
            pitch = 0.127f;
            startAngle = 0.1221730560f;

            USCompounder theCompounder = new USCompounder();

            theCompounder.InitWithParams(lineCount, sampleCount, pitch, startAngle, fFreqScale);

            return theCompounder;
        }

        /// <summary>
        /// Returns true for every instance, whatever the current value of isPAEnabled.
        /// </summary>
        public override bool buildInPAFunction()
        {
            return true;
        }

        public override void setIsPAEnabled(bool isPAEnabled)
        {

            // The base call runs first, then the tables for the chosen mode are rewritten. Both
            // branches end in loadDefaultParams so that the defaults follow the new tables.
            base.setIsPAEnabled(isPAEnabled);

            // This branch repeats the constructor's values one for one. Its closing
            // loadDefaultParams already leaves isPAEnabled false, so no reset of the flag follows.
            if (!isPAEnabled)
            {
                imagingParameter.deadRegion = 20.32f;
                imagingParameter.sectorAngle = 20.32f;
                imagingParameter.isLinear = true;

                imagingParameter.lineCount = 160;
                imagingParameter.sampleCount = 512;

                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;

                imagingParameter.namicDepth[0] = 20;
                imagingParameter.namicDepth[1] = 40;
                imagingParameter.namicDepth[2] = 60;
                imagingParameter.namicDepth[3] = 100;

                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

                imagingParameter.originSampleRate = 40000000;

                imagingParameter.abstractRate[0] = 2;
                imagingParameter.abstractRate[1] = 4;
                imagingParameter.abstractRate[2] = 6;
                imagingParameter.abstractRate[3] = 10;

                enhanceParameter.version = 0;

                enhanceParameter.focusCount = 2;
                enhanceParameter.focusPos[0, 0] = 6;
                enhanceParameter.focusPos[0, 1] = 15;
                enhanceParameter.focusPos[1, 0] = 9;
                enhanceParameter.focusPos[1, 1] = 20;
                enhanceParameter.focusPos[2, 0] = 12;
                enhanceParameter.focusPos[2, 1] = 25;
                enhanceParameter.focusPos[3, 0] = 15;
                enhanceParameter.focusPos[3, 1] = 30;

                enhanceParameter.harmonicFocusCount = 2;
                enhanceParameter.harmonicFocusPos[0, 0] = 4;
                enhanceParameter.harmonicFocusPos[0, 1] = 9;
                enhanceParameter.harmonicFocusPos[1, 0] = 9;
                enhanceParameter.harmonicFocusPos[1, 1] = 15;
                enhanceParameter.harmonicFocusPos[2, 0] = 9;
                enhanceParameter.harmonicFocusPos[2, 1] = 20;
                enhanceParameter.harmonicFocusPos[3, 0] = 12;
                enhanceParameter.harmonicFocusPos[3, 1] = 25;

                enhanceParameter.frequency = 7.5f;
                enhanceParameter.harmonicFrequency = 10.0f;

                colorParameter.version = 0;

                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 6;
                colorParameter.bcFocusPos[1] = 12;
                colorParameter.bcFocusPos[2] = 20;
                colorParameter.bcFocusPos[3] = 25;

                colorParameter.bcDeadRegion = 10;
                colorParameter.bcMinVolume = 16;
                // Same derivation as in the constructor: 512 / 2 = 256.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;

                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 1250;
                colorParameter.bcPRF[1] = 2000;
                colorParameter.bcPRF[2] = 3200;
                colorParameter.bcPRF[3] = 4000;

                colorParameter.bcF0 = 6.6666665f;

                colorParameter.bcWFLevel = 16;

                colorParameter.bcSteerLevel = 5;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcSteerAngle[1] = 7;
                colorParameter.bcSteerAngle[2] = 12;
                colorParameter.bcSteerAngle[3] = -7;
                colorParameter.bcSteerAngle[4] = 12;

                colorParameter.bcHarmonicAvailable = true;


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
                colorParameter.bdSteerAngle[1] = 12;
                colorParameter.bdSteerAngle[2] = 7;
                colorParameter.bdSteerAngle[3] = -7;
                colorParameter.bdSteerAngle[4] = -12;

                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 255;
                colorParameter.bdVolume[1] = 128;
                colorParameter.bdVolume[2] = 64;

                colorParameter.bdHarmonicAvailable = true;

                loadDefaultParams();
            }
            else
            {
                imagingParameter.deadRegion = 0.0f;
                imagingParameter.sectorAngle = 1.3962634f;
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 128;
                imagingParameter.sampleCount = 512;

                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;

                imagingParameter.namicDepth[0] = 90;
                imagingParameter.namicDepth[1] = 120;
                imagingParameter.namicDepth[2] = 140;
                imagingParameter.namicDepth[3] = 160;

                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

                imagingParameter.originSampleRate = 40000000;

                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 12;
                imagingParameter.abstractRate[2] = 14;
                imagingParameter.abstractRate[3] = 16;

                enhanceParameter.version = 0;

                // With focusCount 1 only column 0 of each row is written. Column 1 keeps whatever
                // it held, which after construction is 15, 20, 25 and 30.
                enhanceParameter.focusCount = 1;
                enhanceParameter.focusPos[0, 0] = 50;
                enhanceParameter.focusPos[1, 0] = 50;
                enhanceParameter.focusPos[2, 0] = 80;
                enhanceParameter.focusPos[3, 0] = 80;

                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 50;
                enhanceParameter.harmonicFocusPos[1, 0] = 50;
                enhanceParameter.harmonicFocusPos[2, 0] = 80;
                enhanceParameter.harmonicFocusPos[3, 0] = 80;

                // compoundLevel and compoundSteer are written only in this branch. The linear
                // branch leaves them as they are.
                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;

                enhanceParameter.frequency = 3.2f;
                enhanceParameter.harmonicFrequency = 5.0f;

                colorParameter.version = 1;

                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 50;
                colorParameter.bcFocusPos[1] = 50;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 80;

                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                // The multiplication runs before the division: 512 * 2 = 1024, and 1024 / 5 = 204
                // in integer arithmetic, with the remainder 4 dropped.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                // These line-count limits are set only in this branch and are not reset by the
                // linear branch.
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;

                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 2500;
                colorParameter.bcPRF[1] = 3200;
                colorParameter.bcPRF[2] = 4000;
                colorParameter.bcPRF[3] = 5000;

                colorParameter.bcF0 = 2.5f;

                colorParameter.bcWFLevel = 16;

                // With a steer level of 1 only index 0 is written. Indices 1 to 4 keep the angles
                // the linear setup stored; the same holds for the bd steer table below.
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;

                colorParameter.bcHarmonicAvailable = false;


                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 50;
                colorParameter.bdFocusPos[1] = 50;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 80;

                colorParameter.bdPRFLevel = 4;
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

                // As in the linear branch, defaults are reloaded after the parameters so they
                // follow the phased-array parameters. The mode flag is then set again.
                loadDefaultParams();
                this.isPAEnabled = isPAEnabled;
            }

        }
    }
}
