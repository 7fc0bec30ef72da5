/*
 * Configures one curved-array probe model with two fixed parameter sets: a default set and an
 * alternate set used while the PA flag is on. The ssid constructor writes the default imaging,
 * enhancement and colour/Doppler tables, applies examination presets for matching SSIDs, then
 * calls loadDefaultParams. setIsPAEnabled rewrites the same three groups for the chosen mode and
 * calls loadDefaultParams again. The processor, compounder, flip-correction, enhance-mode and
 * imaging-parameter overrides branch on the isPAEnabled field, so they follow whichever mode was
 * last set. Default-mode values appear both in the constructor and in the non-PA branch of
 * setIsPAEnabled, and PA imaging values appear twice as well.
 */
using System;
using Oraycn.MPlayer;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Holds no fields of its own; all parameter groups and the PA flag come from USPAColorExProbe
    /// and are filled in here.
    /// </summary>
    public class USProbeSX8CTA : USPAColorExProbe
    {
        /// <summary>
        /// Writes no parameters: an instance built this way keeps whatever the base parameterless
        /// constructor leaves, and only the ssid constructor loads this model's tables.
        /// </summary>
        protected USProbeSX8CTA()
        {

        }

        /// <summary>
        /// The SN is made first, then every parameter group, then the presets, and
        /// loadDefaultParams runs last so its overrides land on the freshly written tables. ssid
        /// must not be null, since StartsWith is called on it below.
        /// </summary>
        public USProbeSX8CTA(string ssid):base(ssid)
        {
            MakeProbeSN("WAP");

            // Default geometry is a curved array with 160 lines of 512 samples. MakeCompounder
            // repeats the dead region of 45 as its radius.
            imagingParameter.deadRegion = 45.0f;
            imagingParameter.sectorAngle = 0.8709193f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Four depth levels, index 0 to 3. namicDepth and abstractRate rise together level by
            // level, from 90/9 up to 305/31, while usingSample stays 512 at every level.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 4e7f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;
            // focusPos is indexed [level, focus]; with focusCount 1 only column 0 is filled, which
            // gives one focus per depth level.
            enhanceParameter.focusPos[0, 0] = 40;
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;

            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;

            // compoundLevel 3 matches the three steer entries written. The ±7 here must agree with
            // the 7-degree steerAngle hard-coded in MakeCompounder.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;

            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;

            colorParameter.version = 1;
            // Each *Level count equals the number of array entries written after it: 4 focus
            // positions, 4 PRFs, 1 steer angle, 3 volumes. Keep counts and entries in step when
            // editing.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;

            colorParameter.bcDeadRegion = 20;

            colorParameter.bcMinVolume = 16;
            // Integer arithmetic on sampleCount, which must already be set: 512 * 2 / 5 = 1024 / 5
            // = 204, with the fraction truncated.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;

            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 1600;
            colorParameter.bcPRF[2] = 2000;
            colorParameter.bcPRF[3] = 2500;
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

            // Per-examination presets as single-quoted JSON-style text, handed to
            // MakeExaminationSettings.
            string examinationSet = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3,'PRF':0,'WF':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'obstetric':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':3,'WF':10},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3}}";

            // The trailing space is part of the prefix, so an ssid of exactly "SX-8CTA" gets no
            // presets, and neither does "SX-8CTAB". Presets are applied only here; setIsPAEnabled
            // does not reapply them.
            if (ssid.StartsWith("SX-8CTA "))
            {
                MakeExaminationSettings(examinationSet);
            }
            
            loadDefaultParams();
        }

        /// <summary>
        /// The copy is rebuilt from the SSID alone, so it gets the constructor's default tables and
        /// presets. Only the PA flag is then carried over, and setIsPAEnabled rewrites the tables
        /// for that mode. Other state changed on this instance after construction is not copied.
        /// </summary>
        public override USColorExProbe duplicate() 
        {
            USProbeSX8CTA pdup = new USProbeSX8CTA(probeSSID);
            if (pdup!=null)
            {
                pdup.setIsPAEnabled(isPAEnabled);
            }
            return pdup;
        }

        /// <summary>
        /// In default mode this returns the stored imaging parameters. In PA mode it first writes
        /// the PA geometry into tmpParams: no dead region, a wider sector, 128 lines and depths 90
        /// to 160. These values repeat the PA branch of setIsPAEnabled and must stay in step with
        /// it.
        /// </summary>
        public override USProbe.IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            USProbe.IMAGING_PARAMETER tmpParams = imagingParameter;
            if (isPAEnabled)
            {
                tmpParams.deadRegion = 0.0f;
                tmpParams.sectorAngle = 1.186824f;
                tmpParams.isLinear = false;
                tmpParams.lineCount = 128;
                tmpParams.sampleCount = 512;
                tmpParams.usingSample[0] = 512;
                tmpParams.usingSample[1] = 512;
                tmpParams.usingSample[2] = 512;
                tmpParams.usingSample[3] = 512;
                tmpParams.namicDepth[0] = 90;
                tmpParams.namicDepth[1] = 120;
                tmpParams.namicDepth[2] = 140;
                tmpParams.namicDepth[3] = 160;
                tmpParams.originSampleRate = 4e7f;
                tmpParams.abstractRate[0] = 9;
                tmpParams.abstractRate[1] = 12;
                tmpParams.abstractRate[2] = 14;
                tmpParams.abstractRate[3] = 16;
            }
            return tmpParams;
        }

        /// <summary>
        /// Runs the base defaults first, then sets the Doppler dynamic range to 40 and turns
        /// compounding off by default. The constructor and both setIsPAEnabled branches end with
        /// this call, so these two settings are reapplied after every table reload.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
        }

        /// <summary>
        /// Returns true in both modes.
        /// </summary>
        public override bool Is5GProbe()
        {
            return true;
        }
        /// <summary>
        /// Starts from the base processor and tunes smoothing per mode. PA mode uses divider 3,
        /// adds mean smoothing level 1 and enables the dark-pass filter with 48. Default mode keeps
        /// median level 2 with divider 2. The PA branch returns early, so the default settings
        /// never overwrite it.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor pbc = base.MakeBCProcor();
            if (isPAEnabled)
            {
                pbc.setMedianSmoothLevel(2);
                pbc.setSmoothDivider(3);
                pbc.setMeanSmoothLevel(1);
                pbc.EnableDarkPassFilter(true, 48);
                return pbc;
            }
            pbc.setMedianSmoothLevel(2);
            pbc.setSmoothDivider(2);
            return pbc;
        }

        /// <summary>
        /// Returns 0 in PA mode and 1 in default mode. The flag is read at call time, so the result
        /// follows the current mode.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            if (isPAEnabled)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns null in both modes.
        /// </summary>
        internal override USReverter MakeReverter()
        {
            return null;
        }


        /// <summary>
        /// True only while PA is enabled.
        /// </summary>
        public override bool needCorrectFlipOver()
        {
            if (isPAEnabled)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// PA mode gets no compounder. The literals below describe only the default-mode geometry.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            if (isPAEnabled)//PA RETURN
            {
                return null;
            }
            // One scale per depth level, k = 0 to 3, the same four levels the depth arrays hold.
            float[] zooms = new float[4];
            for (int k = 0; k < 4; k++)
            {
                float zoom = SampleScale(k);
                zooms[k] = zoom;
            }
            int numLine = LineCount();
            int maxSample = SampleCount();

            // radius and sectorAngle repeat the default deadRegion (45) and sectorAngle
            // (0.8709193f) as doubles. steerAngle turns 7 degrees into radians: 7 * π / 180 ≈
            // 0.1222, the magnitude of compoundSteer ±7. If those fields change without these
            // literals, the compounder keeps the old geometry.
            double radius = 45.0f;
            double sectorAngle = 0.8709192967451703;
            double steerAngle = 7 * Math.PI / 180;

            USCompounder compounder = new USCompounder();
            compounder.initWithLine(numLine, maxSample, radius, sectorAngle, steerAngle, zooms);
            return compounder;
        }

        /// <summary>
        /// Returns true in both modes.
        /// </summary>
        public override bool buildInPAFunction()
        {
            return true;
        }

        /// <summary>
        /// The base call comes first, so the inherited flag is updated before the tables are
        /// rewritten. The branch tests the argument, which shadows the isPAEnabled field; the other
        /// methods here read the field. Each branch rewrites the imaging, enhancement and colour
        /// groups in full for its mode, then calls loadDefaultParams.
        /// </summary>
        public override void setIsPAEnabled(bool isPAEnabled)
        {
            base.setIsPAEnabled(isPAEnabled);
            if (!isPAEnabled)
            {
                // Default mode writes the same values as the constructor, so change both places
                // together.
                imagingParameter.deadRegion = 45.0f;
                imagingParameter.sectorAngle = 0.8709193f;
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 160;
                imagingParameter.sampleCount = 512;
                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;
                imagingParameter.namicDepth[0] = 90;
                imagingParameter.namicDepth[1] = 160;
                imagingParameter.namicDepth[2] = 220;
                imagingParameter.namicDepth[3] = 305;
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
                imagingParameter.originSampleRate = 4e7f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 16;
                imagingParameter.abstractRate[2] = 22;
                imagingParameter.abstractRate[3] = 31;

                enhanceParameter.version = 1;
                enhanceParameter.focusCount = 1;
                enhanceParameter.focusPos[0, 0] = 40;
                enhanceParameter.focusPos[1, 0] = 60;
                enhanceParameter.focusPos[2, 0] = 80;
                enhanceParameter.focusPos[3, 0] = 100;

                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 40;
                enhanceParameter.harmonicFocusPos[1, 0] = 60;
                enhanceParameter.harmonicFocusPos[2, 0] = 80;
                enhanceParameter.harmonicFocusPos[3, 0] = 100;

                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;

                enhanceParameter.frequency = 3.2f;
                enhanceParameter.harmonicFrequency = 5.0f;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 40;
                colorParameter.bcFocusPos[1] = 60;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 100;

                colorParameter.bcDeadRegion = 20;

                colorParameter.bcMinVolume = 16;
                // Recomputed from the sampleCount written above: 512 * 2 / 5 = 204.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;

                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 1250;
                colorParameter.bcPRF[1] = 1600;
                colorParameter.bcPRF[2] = 2000;
                colorParameter.bcPRF[3] = 2500;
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

                // Reapplies the Doppler dynamic range and compound-off defaults over the
                // default-mode tables.
                loadDefaultParams();
            }
            else
            {
                // PA mode has no dead region, a wider sector of 1.1868238, 128 lines, and
                // shallower depth levels 90/120/140/160 with abstractRate 9/12/14/16.
                imagingParameter.deadRegion = 0.0f;
                imagingParameter.sectorAngle = 1.1868238f;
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
                imagingParameter.originSampleRate = 4e7f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 12;
                imagingParameter.abstractRate[2] = 14;
                imagingParameter.abstractRate[3] = 16;

                enhanceParameter.version = 1;
                enhanceParameter.focusCount = 1;
                // Focus positions come in pairs per level (50, 50, 80, 80) instead of rising at
                // each level.
                enhanceParameter.focusPos[0, 0] = 50;
                enhanceParameter.focusPos[1, 0] = 50;
                enhanceParameter.focusPos[2, 0] = 80;
                enhanceParameter.focusPos[3, 0] = 80;

                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 50;
                enhanceParameter.harmonicFocusPos[1, 0] = 50;
                enhanceParameter.harmonicFocusPos[2, 0] = 80;
                enhanceParameter.harmonicFocusPos[3, 0] = 80;

                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;

                // The transmit frequency drops to 2.5 from the default 3.2; the harmonic frequency
                // stays 5.0.
                enhanceParameter.frequency = 2.5f;
                enhanceParameter.harmonicFrequency = 5.0f;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 50;
                colorParameter.bcFocusPos[1] = 50;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 80;

                colorParameter.bcDeadRegion = 20;

                colorParameter.bcMinVolume = 16;
                // Same arithmetic as in default mode: sampleCount is still 512, so this is 204.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;

                colorParameter.bcPRFLevel = 4;
                // Colour PRFs are double the default set, 2500 to 5000 against 1250 to 2500.
                colorParameter.bcPRF[0] = 2500;
                colorParameter.bcPRF[1] = 3200;
                colorParameter.bcPRF[2] = 4000;
                colorParameter.bcPRF[3] = 5000;
                colorParameter.bcF0 = 2.5f;

                colorParameter.bcWFLevel = 16;
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcHarmonicAvailable = false;

                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 50;
                colorParameter.bdFocusPos[1] = 50;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 80;

                colorParameter.bdPRFLevel = 4;
                // Doppler PRFs rise to 2000–4000, against 1250–2500 in default mode.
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
                // Reapplies the Doppler dynamic range and compound-off defaults over the PA
                // tables.
                loadDefaultParams();
            }
        }
    }
}
