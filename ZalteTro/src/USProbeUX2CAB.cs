namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Convex head of UX2CA with a 151 degree sector of 256 lines, and a shared compounder set up
    /// with arc geometry.
    /// </summary>
    public class USProbeUX2CAB : USColorExProbe
    {
        /// <summary>
        /// The static compounder is shared across instances and duplicates.
        /// </summary>
        static USCompounder compounder = null;
        /// <summary>
        /// This parameterless constructor skips all of the configuration below.
        /// </summary>
        protected USProbeUX2CAB() { }

        /// <summary>
        /// The base constructor runs first, and the body ends with loadDefaultParams, so lineCount
        /// is set before the fallback line positions are computed from it.
        /// </summary>
        public USProbeUX2CAB(string ssid) : base(ssid)
        {
             MakeProbeSN("USC");

            // Imaging parameters
            imagingParameter.deadRegion = 10.0f;
            // 151 degrees is about 2.635 radians; the compounder uses the same arc.
            imagingParameter.sectorAngle = 151.0f * (float)USDefines.DEGREE_TO_RADIANS;
            // No linearWidth is set; MakeCompounder describes the geometry by radius and arc
            // instead of line pitch.
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 256;
            // With 512 samples, bcMaxVolume becomes 170, and the reverter gets 512 B-scan and 256
            // color samples per line.
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Depth levels 30 to 120, each paired with a decimation of 3 to 12 times the 40 MHz
            // rate.
            imagingParameter.namicDepth[0] = 30;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 90;
            imagingParameter.namicDepth[3] = 120;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            // The integer 40000000 is the same rate the linear heads write as 40e6f.
            imagingParameter.originSampleRate = 40000000;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 9;
            imagingParameter.abstractRate[3] = 12;

            // EnhanceParameter
            enhanceParameter.version = 0x1;
            // The far zones 20, 30, 40 and 60 follow the four depth levels, so the deepest level,
            // 120, focuses at 60.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.focusPos[0, 1] = 20;
            enhanceParameter.focusPos[1, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.focusPos[1, 1] = 30;
            enhanceParameter.focusPos[2, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.focusPos[2, 1] = 40;
            enhanceParameter.focusPos[3, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/3
            enhanceParameter.focusPos[3, 1] = 60;
            // Harmonic far zones top out at 40, shallower than the fundamental 60.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 10;		// inagingParameter.namicDepth[dynamicRange]/2.25
            enhanceParameter.harmonicFocusPos[0, 1] = 20;
            enhanceParameter.harmonicFocusPos[1, 0] = 10;		// imagingParameter.namicDepth[dynamicRange]/2.5
            enhanceParameter.harmonicFocusPos[1, 1] = 25;
            enhanceParameter.harmonicFocusPos[2, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/2.75
            enhanceParameter.harmonicFocusPos[2, 1] = 30;
            enhanceParameter.harmonicFocusPos[3, 0] = 15;		// imagingParameter.namicDepth[dynamicRange]/3
            enhanceParameter.harmonicFocusPos[3, 1] = 40;
            // compoundLevel 3 matches the three compoundSteer entries. The 7 here is the angle
            // MakeCompounder passes in radians.
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = 7;
            enhanceParameter.compoundSteer[2] = -7;
            enhanceParameter.frequency = 6.5f;				// enhanceParameter.frequency = peakFrequency * 0.8
            enhanceParameter.harmonicFrequency = 8;

            // ColorParameter
            colorParameter.version = 0x0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;	// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bcFocusPos[1] = 20;	// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bcFocusPos[2] = 30;	// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bcFocusPos[3] = 40;	// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bcDeadRegion = 12;
            colorParameter.bcMinVolume = 16;
            // 170 with 512 samples after integer truncation.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;	// max(C)*2 < max(B)
            // The fallback color box is 158 - 98 = 60 lines wide, which lies within these limits
            // of 16 to 64.
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 30.0f / 4.5f;		// math.floor(peakFrequency / 1e+6)*2/3
            colorParameter.bcWFLevel = 16;
            // The three steer angles 0, +7 and -7 match bcSteerLevel 3.
            colorParameter.bcSteerLevel = 3;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = -7;
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;	// imagingParameter.namicDepth[dynamicRange]/2.25;
            colorParameter.bdFocusPos[1] = 20;	// imagingParameter.namicDepth[dynamicRange]/2.5;
            colorParameter.bdFocusPos[2] = 30;	// imagingParameter.namicDepth[dynamicRange]/2.75;
            colorParameter.bdFocusPos[3] = 40;	// imagingParameter.namicDepth[dynamicRange]/3;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 30.0f / 4.5f;		// peakFrequency;
            // bdSteerLevel 1 with only entry 0 filled means Doppler on this head uses a single
            // steer angle of 0.
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            // The three Doppler volumes halve at each step: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // Default examination
            string defaultExaminationJson = @"{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},"
                            + @"'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},"
                            + @"'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";

            // Exam keys here are abdominal and obstetric presets; only cardiac and urology have
            // harmonic set to 1, and all use dr 80.
            MakeExaminationSettings(defaultExaminationJson);
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults load first, so the values below override them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            // Compounding starts off even though compoundLevel 3 and its steer angles are
            // configured.
            SetDefaultCompound(false);

            // GetInt returns the saved value for the key, or the computed fallback when nothing is
            // stored.
            USPreferences userDefaults = USPreferences.GetInstance();

            // The fallback color box spans lines 98 to 158, around center line 128.
            bcDefaultLineStart = userDefaults.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = userDefaults.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            // The fallback Doppler line is 256 / 2 = 128, the center of the color box.
            bdDefaultLinePos = userDefaults.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe() { return true; }

        internal override BCProcor MakeBCProcor()
        {
            // The base processor is built first, and only the two doubling switches are changed.
            BCProcor bcProcor = base.MakeBCProcor();

            bcProcor.setEnableDoubleLine(false);
            // Doubles color samples while leaving line doubling off.
            bcProcor.setEnableDoubleSample(true);

            return bcProcor;
        }

        public override USPackager MakePackager()
        {
            // The packager line count follows lineCount, so it is 256 here.
            return new USPackager(imagingParameter.lineCount, 32, 1);
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();

            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            // Color lines get half the B-scan sample count: 512 / 2 = 256.
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;		// Enable BScane line revert after ExpandLines
            reverter.enableColorRevert = true;		// Enable Color line revert after ExpandLines
            reverter.colorDoubled = false;

            return reverter;
        }

        /// <summary>
        /// Together with the two reverts enabled in MakeReverter, this requests line-order flip
        /// correction.
        /// </summary>
        public override bool needCorrectFlipOver() { return true; }

        public override USCompounder MakeCompounder()
        {
            float[] scale = new float[4];

            // The bound 4 must stay equal to the number of depth levels.
            for (int i = 0; i < 4; i++)
            {
                float f = SampleScale(i);
                scale[i] = f;
            }

            int _lineCount = LineCount();
            int _sampleCount = SampleCount();

            // Radius and arc replace the line pitch that the linear heads pass to InitWithParams.
            double _radius = 10;
            // The arc matches sectorAngle, and the 7 degree steer matches the ±7 compound steer.
            double _arcAngle = 151.0 * USDefines.DEGREE_TO_RADIANS;
            // This evaluates to about 0.1222 radians, the value the linear heads write as a
            // literal.
            double _steerAngle = 7 * USDefines.DEGREE_TO_RADIANS;

            // Geometry is fixed by the first instance; later probes with other counts would get a
            // mismatched compounder.
            if (compounder == null)
            {
                compounder = new USCompounder();
                // initWithLine takes radius and arc angle, so the convex geometry needs this call
                // and not InitWithParams.
                compounder.initWithLine(_lineCount, _sampleCount, _radius, _arcAngle, _steerAngle, scale);
            }
            // Because the field is static, every UX2CAB instance returns this same object, so
            // changes made through one caller are seen by all.
            return compounder;
        }

        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            // Bits 4 to 6 give an index from 0 to 7; for example 0x35 gives 3, and bits outside
            // the mask are ignored.
            return (cmpdAngleCode & 0b01110000) >> 4;
        }
    }
}
