/*
 * Configures a non-linear sector color probe with two parameter sets, one for PA mode and one for
 * non-PA mode. The constructor fills the imaging, enhance and color parameters, registers six
 * examination presets and then calls loadDefaultParams. setIsPAEnabled overwrites the same three
 * parameter groups for the chosen mode and reloads the defaults. The zoomed imaging parameters, BC
 * processor, compounder, enhance level and flip-over flag all branch on isPAEnabled, so they must
 * be built after the flag is set to match the current mode. The reverter is null in both modes.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeUX8CAA : USPAColorExProbe
    {
        protected USProbeUX8CAA() { }

        public USProbeUX8CAA(string ssid)
            : base(ssid)
        {
            MakeProbeSN("WAP");

            // imaging parameters
            imagingParameter.deadRegion = 45;
            // The constructor sets 49.9 degrees, the same as the non-PA branch of setIsPAEnabled
            // and the compounder.
            imagingParameter.sectorAngle = DEG2RAD(49.9f);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Each of these arrays has four slots, indexes 0 to 3, and every slot is written here.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;

            // enhance parameters
            enhanceParameter.version = 1;
            enhanceParameter.focusCount = 1;
            // focusCount is 1, so only column 0 of each focus row is filled.
            enhanceParameter.focusPos[0, 0] = 30;
            enhanceParameter.focusPos[1, 0] = 50;
            enhanceParameter.focusPos[2, 0] = 70;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;

            // Three compound steers are given here: 0, -7 and +7. The ±7 matches the 7-degree
            // steer angle in MakeCompounder. Both branches of setIsPAEnabled later set
            // compoundLevel to 0.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5.0f;


            // color parameters
            colorParameter.version = 1;
            // B&C mode parameters
            colorParameter.bcFocusLevel = 4;
            // The non-PA branch of setIsPAEnabled writes 30/50/70/100 here instead of
            // 40/60/80/100.
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // This depends on sampleCount being set above. With integer division, 512 * 2 / 5 =
            // 1024 / 5 = 204.
            colorParameter.bcMaxVolume = this.imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 1600;
            colorParameter.bcPRF[2] = 2500;
            colorParameter.bcPRF[3] = 3200;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;

            // B&D mode parameters
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 30;
            colorParameter.bdFocusPos[1] = 50;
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

            // There are six presets: abdomen, gynecology, obstetric, cardiac, urology and kidney.
            // They share gain 80, dr 80 and enhLevel 2. Cardiac differs with PRF 3 and WF 10.
            // Abdomen uses focuspos 3 where the others use 2. Harmonic is 1 for obstetric, cardiac
            // and urology. The string uses single quotes and is handed to MakeExaminationSettings
            // as is.
            string exams = "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3,'PRF':0,'WF':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'obstetric':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':3,'WF':10},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3}}";
            MakeExaminationSettings(exams);

            // This comes last, so the defaults are loaded after every parameter and preset above
            // is in place. The virtual call runs this class's override.
            loadDefaultParams();
        }

        public override USColorExProbe duplicate()
        {
            // The copy gets a fresh constructor setup, and then only the PA flag is carried over.
            // Other runtime changes to this instance's parameters are not copied.
            USProbeUX8CAA probe = new USProbeUX8CAA(probeSSID);
            if (probe != null)
            {
                probe.setIsPAEnabled(isPAEnabled);
            }

            return probe;
        }

        public override USProbe.IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            // In PA mode the fields written below replace the zoom-based values from the base
            // call, so zoom does not change them. Fields not written here, such as mapTable, keep
            // the base result.
            USProbe.IMAGING_PARAMETER param = base.getImagingParameterWithZoom(zoom);
            if (isPAEnabled)
            {
                // These values match the PA branch of setIsPAEnabled, so changing one set without
                // the other makes zoomed and stored PA geometry differ.
                param.deadRegion = 0;
                param.sectorAngle = DEG2RAD(48);
                param.isLinear = false;
                param.lineCount = 128;
                param.sampleCount = 512;
                param.usingSample[0] = 512;
                param.usingSample[1] = 512;
                param.usingSample[2] = 512;
                param.usingSample[3] = 512;
                param.namicDepth[0] = 90;
                param.namicDepth[1] = 120;
                param.namicDepth[2] = 140;
                param.namicDepth[3] = 160;
                param.originSampleRate = 40000000;
                param.abstractRate[0] = 9;
                param.abstractRate[1] = 12;
                param.abstractRate[2] = 14;
                param.abstractRate[3] = 16;
            }

            return param;
        }

        public override void loadDefaultParams()
        {
            // The base defaults run first, so the dynamic range and compound settings below are
            // the last values this method writes.
            base.loadDefaultParams();

            // default dr 40
            SetBdDefaultDynamicRange(40);

            SetDefaultCompound(false);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        #region BCProcor
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            if (isPAEnabled)
            {
                // In PA mode smoothing uses median level 2, divider 3 and mean level 1. The
                // dark-pass filter is enabled with value 48.
                procor.setMedianSmoothLevel(2);
                procor.setSmoothDivider(3);
                procor.setMeanSmoothLevel(1);

                // With power_enable at 1, the examination delegate receives bc_darkPassFilter =
                // "1", matching the filter enabled just above.
                int power_enable = 1;

                procor.EnableDarkPassFilter(true, 48);
                if (power_enable != 0)
                {
                    InvokeExamiantionDelegate("bc_darkPassFilter", "1");
                }
                else
                {
                    InvokeExamiantionDelegate("bc_darkPassFilter", "0");
                }

                return procor;
            }
            else
            {
                // In non-PA mode only the median level (2) and divider (2) are set. No mean
                // smoothing or dark-pass filter is applied here.
                procor.setMedianSmoothLevel(2);
                procor.setSmoothDivider(2);
            }
            
            return procor;
        }
        #endregion BCProcor

        public override int defaultImageEnhaneMode()
        {
            // PA mode defaults to no enhancement, and non-PA mode defaults to the low level.
            if (isPAEnabled)
                return (int)IMAGE_ENHANCE_LEVEL.IMAGING_ENHANCE_NONE;

            return (int)IMAGE_ENHANCE_LEVEL.IMAGING_ENHANCE_LOW;
        }

        internal override USReverter MakeReverter()
        {
            // Returns null whether or not PA is enabled.
            return null;
        }

        public override bool needCorrectFlipOver()
        {
            // Flip-over correction is requested only in PA mode.
            if (isPAEnabled)
                return true;

            return false;
        }

        public override USCompounder MakeCompounder()
        {
            // PA mode has no compounder. In PA mode setIsPAEnabled sets compoundLevel to 0.
            if (isPAEnabled)
                return null;

            // Holds one scale per sample slot, indexes 0 to 3, read from SampleScale.
            float[] scale = new float[4];
            for (int ix = 0; ix < 4; ix++)
            {
                float v = SampleScale(ix);
                scale[ix] = v;
            }

            // These counts come from the current parameters, which are 128 lines and 512 samples
            // in both modes as configured here.
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            // The radius of 45 matches deadRegion, and the sector and steer angles are given in
            // radians.
            double radius = 45;
            // 49.9 degrees is about 0.871 rad and 7 degrees is about 0.122 rad. The sector angle
            // matches the non-PA imagingParameter.sectorAngle.
            double sectorAngle = DEG2RAD(49.9f);
            double steerAngle = DEG2RAD(7.0f);
            USCompounder compounder = new USCompounder();
            compounder.initWithLine(lineCount, sampleCount, radius, sectorAngle, steerAngle, scale);

            return compounder;
        }

        public override bool buildInPAFunction()
        {
            return true;
        }

        public override void setIsPAEnabled(bool isPAEnabled)
        {
            // The base call runs first. Both branches test the argument, which hides the field of
            // the same name.
            base.setIsPAEnabled(isPAEnabled);

            if (!isPAEnabled)
            {
                //origin
                imagingParameter.deadRegion = 45;
                imagingParameter.sectorAngle = DEG2RAD(49.9f);
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 128;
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
                imagingParameter.originSampleRate = 40000000;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 16;
                imagingParameter.abstractRate[2] = 22;
                imagingParameter.abstractRate[3] = 31;

                enhanceParameter.version = 1;
                enhanceParameter.focusCount = 1;
                enhanceParameter.focusPos[0, 0] = 30;
                enhanceParameter.focusPos[1, 0] = 50;
                enhanceParameter.focusPos[2, 0] = 70;
                enhanceParameter.focusPos[3, 0] = 100;
                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 40;
                enhanceParameter.harmonicFocusPos[1, 0] = 60;
                enhanceParameter.harmonicFocusPos[2, 0] = 80;
                enhanceParameter.harmonicFocusPos[3, 0] = 100;
                // Only compoundSteer[0] is written, so slots 1 and 2 keep their earlier values,
                // such as -7 and +7 from the constructor.
                enhanceParameter.compoundLevel = 0; //no composite
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.frequency = 3.2f;
                enhanceParameter.harmonicFrequency = 5.0f;

                // color parameters
                colorParameter.version = 1;
                // B&C mode parameters
                colorParameter.bcFocusLevel = 4;
                // These are 30/50/70/100, where the constructor writes 40/60/80/100.
                colorParameter.bcFocusPos[0] = 30;
                colorParameter.bcFocusPos[1] = 50;
                colorParameter.bcFocusPos[2] = 70;
                colorParameter.bcFocusPos[3] = 100;
                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                // sampleCount was set to 512 above, so this is again 204.
                colorParameter.bcMaxVolume = this.imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;
                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 1250;
                colorParameter.bcPRF[1] = 1600;
                colorParameter.bcPRF[2] = 2500;
                colorParameter.bcPRF[3] = 3200;
                colorParameter.bcF0 = 2.5f;
                colorParameter.bcWFLevel = 16;
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcHarmonicAvailable = false;

                // B&D mode parameters
                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 30;
                colorParameter.bdFocusPos[1] = 50;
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


                // Defaults are reloaded only after the whole non-PA set is written, so they see
                // the new values.
                loadDefaultParams();
            }
            else
            {
                // The PA set has no dead region, a 48-degree sector and shallower depths,
                // 90/120/140/160, with abstract rates 9/12/14/16.
                imagingParameter.deadRegion = 0;
                imagingParameter.sectorAngle = DEG2RAD(48);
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

                enhanceParameter.version = 1;
                enhanceParameter.focusCount = 1;
                // PA focus rows repeat in pairs (50, 50, 80, 80) for both fundamental and
                // harmonic.
                enhanceParameter.focusPos[0, 0] = 50;
                enhanceParameter.focusPos[1, 0] = 50;
                enhanceParameter.focusPos[2, 0] = 80;
                enhanceParameter.focusPos[3, 0] = 80;
                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 50;
                enhanceParameter.harmonicFocusPos[1, 0] = 50;
                enhanceParameter.harmonicFocusPos[2, 0] = 80;
                enhanceParameter.harmonicFocusPos[3, 0] = 80;
                enhanceParameter.compoundLevel = 0; //not composite
                enhanceParameter.compoundSteer[0] = 0;
                // The PA fundamental frequency is 2.5 against 3.2 in non-PA mode. The harmonic
                // frequency stays 5.0 in both.
                enhanceParameter.frequency = 2.5f;
                enhanceParameter.harmonicFrequency = 5.0f;

                // color parameters
                colorParameter.version = 1;
                // B&C mode parameters
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 50;
                colorParameter.bcFocusPos[1] = 50;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 80;
                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                colorParameter.bcMaxVolume = this.imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;
                colorParameter.bcPRFLevel = 4;
                // PA mode uses higher B&C PRF steps, 2500 to 5000, against 1250 to 3200 in non-PA
                // mode.
                colorParameter.bcPRF[0] = 2500;
                colorParameter.bcPRF[1] = 3200;
                colorParameter.bcPRF[2] = 4000;
                colorParameter.bcPRF[3] = 5000;
                colorParameter.bcF0 = 2.5f;
                colorParameter.bcWFLevel = 16;
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcHarmonicAvailable = false;

                // B&D mode parameters
                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 50;
                colorParameter.bdFocusPos[1] = 50;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 80;
                colorParameter.bdPRFLevel = 4;
                // PA mode uses B&D PRF steps from 2000 to 4000, against 1250 to 2500 in non-PA
                // mode.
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

                // As in the other branch, defaults are reloaded last so they reflect the PA
                // parameter set.
                loadDefaultParams();
            }
        }
    }
}
