/*
 * Configures one transducer that runs in either ordinary ultrasound or photoacoustic mode and
 * hands the imaging pipeline mode-specific parameters and processing stages. The constructor fills
 * the imaging, enhance and colour parameter groups with the ultrasound set, builds per-exam
 * presets, then loads defaults. setIsPAEnabled later rewrites all three groups for the chosen mode
 * and reloads defaults. The factory and query methods read isPAEnabled each time they are called,
 * so stages built before a mode switch keep the settings they were made with, and callers need to
 * rebuild them after switching.
 */
using System;

namespace ZalteTro.ZalteTro
{
	/// <summary>
	/// Transducer A with a photoacoustic mode. When isPAEnabled is set, setIsPAEnabled swaps the
	/// geometry, focus and PRF sets, and the pipeline factories return different stages.
	/// </summary>
	public class USProbeSX1CTSA : USPAColorExProbe
    {
		/// <summary>
		/// Sets no parameters, so an instance made this way has none of the values the public
		/// constructor assigns.
		/// </summary>
		protected USProbeSX1CTSA() { ;}

		/// <summary>
		/// MakeProbeSN runs first, then the three parameter groups are filled in order, then
		/// presets and defaults, which read the fields already set.
		/// </summary>
		public USProbeSX1CTSA(string ssid): base(ssid)
		{
			MakeProbeSN("WAP");

			// The ultrasound sector is 60 degrees, about 1.047 radians, with a dead region of 60.
			imagingParameter.deadRegion			= 60;
			imagingParameter.sectorAngle		= (float)(60 * Math.PI / 180);
			imagingParameter.isLinear			= false;
			// This uses 128 lines, unlike the 160 lines of USProbeSX1CSSA.
			imagingParameter.lineCount = 128;
			// sampleCount must be set before bcMaxVolume, which is derived from it further down.
			imagingParameter.sampleCount		= 512;
			imagingParameter.usingSample[0]		= 512;
			imagingParameter.usingSample[1]		= 512;
			imagingParameter.usingSample[2]		= 512;
			imagingParameter.usingSample[3]		= 512;
			imagingParameter.namicDepth[0]		= 90;
			imagingParameter.namicDepth[1]		= 160;
			imagingParameter.namicDepth[2]		= 220;
			imagingParameter.namicDepth[3]		= 305;
			// The same gray map table, MapTableEx(4), is assigned in both modes.
			imagingParameter.mapTable			= GrayMapTable.GetInstance().MapTableEx(4);
			imagingParameter.originSampleRate	= 40000000f;
			imagingParameter.abstractRate[0]	= 9;
			imagingParameter.abstractRate[1]	= 16;
			imagingParameter.abstractRate[2]	= 22;
			imagingParameter.abstractRate[3]	= 31;

			enhanceParameter.version			= 1;
			// With focusCount 1, only column 0 of each focusPos row is filled; the four rows hold
			// 40, 60, 80 and 100.
			enhanceParameter.focusCount			= 1;
			enhanceParameter.focusPos[0, 0]		= 40;
			enhanceParameter.focusPos[1, 0]		= 60;
			enhanceParameter.focusPos[2, 0]		= 80;
			enhanceParameter.focusPos[3, 0]		= 100;
			enhanceParameter.harmonicFocusCount	= 1;
			enhanceParameter.harmonicFocusPos[0, 0]= 40;
			enhanceParameter.harmonicFocusPos[1, 0]= 60;
			enhanceParameter.harmonicFocusPos[2, 0]= 80;
			enhanceParameter.harmonicFocusPos[3, 0]= 100;

			// compoundLevel 3 matches the three compoundSteer entries 0, -7 and +7.
			enhanceParameter.compoundLevel		= 3;
			enhanceParameter.compoundSteer[0]	= 0;
			enhanceParameter.compoundSteer[1]	= -7;
			enhanceParameter.compoundSteer[2]	= 7;
			enhanceParameter.frequency			= (float)3.2;
			enhanceParameter.harmonicFrequency	= (float)5.0;			
			
			colorParameter.version				= 1;
			// bcFocusLevel 4 matches the four bcFocusPos entries.
			colorParameter.bcFocusLevel			= 4;
			colorParameter.bcFocusPos[0]		= 40;
			colorParameter.bcFocusPos[1]		= 60;
			colorParameter.bcFocusPos[2]		= 80;
			colorParameter.bcFocusPos[3]		= 100;

			colorParameter.bcDeadRegion			= 20;
			colorParameter.bcMinVolume			= 16;
			// 512 * 2 / 5 = 204 in integer arithmetic, so the colour gate may span at most 204
			// samples.
			colorParameter.bcMaxVolume			= imagingParameter.sampleCount*2/5;
			colorParameter.bcMinLineCount		= 16;
			colorParameter.bcMaxLineCount		= 64;
			// bcPRFLevel 4 matches the four bcPRF entries, 1250 to 2500.
			colorParameter.bcPRFLevel			= 4;
			colorParameter.bcPRF[0]				= 1250;
			colorParameter.bcPRF[1]				= 1600;
			colorParameter.bcPRF[2]				= 2000;
			colorParameter.bcPRF[3]				= 2500;
			colorParameter.bcF0					= (float)2.5;
			colorParameter.bcWFLevel			= 16;
			colorParameter.bcSteerLevel			= 1;
			colorParameter.bcSteerAngle[0]		= 0;
			colorParameter.bcHarmonicAvailable	= false;

			colorParameter.bdFocusLevel			= 4;
			colorParameter.bdFocusPos[0]		= 40;
			colorParameter.bdFocusPos[1]		= 60;
			colorParameter.bdFocusPos[2]		= 80;
			colorParameter.bdFocusPos[3]		= 100;
			// In ultrasound mode the bdPRF table holds the same four values as bcPRF.
			colorParameter.bdPRFLevel			= 4;
			colorParameter.bdPRF[0]				= 1250;
			colorParameter.bdPRF[1]				= 1600;
			colorParameter.bdPRF[2]				= 2000;
			colorParameter.bdPRF[3]				= 2500;
			colorParameter.bdWaveDiv			= 8;
			colorParameter.bdF0					= (float)2.5;
			colorParameter.bdSteerLevel			= 1;
			colorParameter.bdSteerAngle[0]		= 0;
			// bdVolumeLevel 3 matches the three bdVolume entries, each half the one before: 255,
			// 128, 64.
			colorParameter.bdVolumeLevel		= 3;
			colorParameter.bdVolume[0]			= 255;
			colorParameter.bdVolume[1]			= 128;
			colorParameter.bdVolume[2]			= 64;
			colorParameter.bdHarmonicAvailable	= false;

			// Unlike USProbeSX1CSSA, the presets also carry PRF and WF indices. The cardiac preset
			// uses the highest PRF level (3).
			String defaultParams = "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3,'PRF':0,'WF':3},"+
				"'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},"+
				"'obstetric':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},"+
				"'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':3,'WF':10},"+
				"'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},"+
				"'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3}}";

			// The presets are built only after every parameter field is set.
			MakeExaminationSettings(defaultParams);
			// Defaults load last, so the base defaults see the complete ultrasound set.
			loadDefaultParams();
		}

        public override USColorExProbe duplicate()
        {
            // A fresh instance reloads defaults from the SSID. Only the photoacoustic flag is
            // carried over, and it is re-applied through setIsPAEnabled so that the matching
            // parameter set loads.
            USProbeSX1CTSA probe = new USProbeSX1CTSA(probeSSID);
            if (probe != null) {
                probe.setIsPAEnabled(this.isPAEnabled);
            }
            return probe;
        }

        public override USProbe.IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            // The base result is taken first, and only in photoacoustic mode are its geometry
            // fields replaced.
            USProbe.IMAGING_PARAMETER newParam = base.getImagingParameterWithZoom(zoom);
            // In photoacoustic mode the base zoom parameters are overridden with the photoacoustic
            // geometry: an 80-degree sector, no dead region and shallower depths.
            if (this.isPAEnabled == true)
            {
                newParam.deadRegion = 0;
                newParam.sectorAngle = 80 * (float)Math.PI / 180;
                newParam.isLinear = false;
                newParam.lineCount = 128;
                newParam.sampleCount = 512;
                newParam.usingSample[0] = 512;
                newParam.usingSample[1] = 512;
                newParam.usingSample[2] = 512;
                newParam.usingSample[3] = 512;
                // These depths and the abstract rates below match the photoacoustic branch of
                // setIsPAEnabled, so zoomed and unzoomed parameters agree in that mode.
                newParam.namicDepth[0] = 90;
                newParam.namicDepth[1] = 120;
                newParam.namicDepth[2] = 140;
                newParam.namicDepth[3] = 160;
                newParam.originSampleRate = 40000000f;
                newParam.abstractRate[0] = 9;
                newParam.abstractRate[1] = 12;
                newParam.abstractRate[2] = 14;
                newParam.abstractRate[3] = 16;
            }
            return newParam;
        }

        public override void loadDefaultParams()
		{
			// The base call comes first, so the dynamic range of 40 and compound off are applied
			// last and take precedence over anything the base call sets for them. Unlike
			// USProbeSX1CSSA, no colour-box line defaults are read from preferences here.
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

		public override bool IsTi5GProbe()
		{
			return true;
		}

		/// <summary>
		/// USNTPackage reads lineCount when called, which is 128 in both modes.
		/// </summary>
		public override USPackager MakePackager()
		{
			return new USNTPackage(imagingParameter.lineCount, 32);
		}

        internal override BCProcor MakeBCProcor()
		{
			BCProcor bcProcor = base.MakeBCProcor();
            // The photoacoustic path adds mean smoothing, a divider of 3 and a dark-pass filter at
            // threshold 24, and returns early. Otherwise only the median level and a divider of 2
            // are set.
            if (this.isPAEnabled)
            {
                bcProcor.setMedianSmoothLevel(2);
                bcProcor.setSmoothDivider(3);
                bcProcor.setMeanSmoothLevel(1);
                bcProcor.EnableDarkPassFilter(true,24);
                return bcProcor;

            }
            // The ultrasound path makes no mean-smoothing or dark-pass calls, so those stay as
            // base.MakeBCProcor configured them.
            bcProcor.setMedianSmoothLevel(2);
			bcProcor.setSmoothDivider(2);
            return bcProcor;
        }

		public override int defaultImageEnhaneMode()
		{
            // Enhancement is off in photoacoustic mode and low otherwise.
            if (this.isPAEnabled) return (int)End_Image_Enhance.IMAGE_ENHANCE_OFF;
            return (int)End_Image_Enhance.IMAGE_ENHANCE_LOW;
        }

		/// <summary>
		/// Flip-over correction is requested only in photoacoustic mode.
		/// </summary>
		public override bool needCorrectFlipOver()
		{
            if (this.isPAEnabled) return true;
            return false;
        }

		internal override USReverter MakeReverter()
		{
			// This transducer builds no reverter, so consumers must handle a null reverter.
			return null;
		}

        override public USCompounder MakeCompounder()
		{
            // No compounding in photoacoustic mode. The caller gets null and must cope with it.
            if (this.isPAEnabled) return null;

            // One SampleScale value is gathered for each of the four zoom levels 0 to 3, matching
            // the four-entry depth and rate tables.
            float[] sampleScales = new float[4];
			for(int i=0; i<4; i++) 
			{
				float hz = SampleScale(i);
				sampleScales[i] = hz;
			}

			// Line and sample counts are read at call time, so they follow the current mode's
			// parameters.
			int _lineCount = LineCount();
			int _sampleCount = SampleCount();
			// The radius of 60 equals the ultrasound dead region.
			double _radius = 60;
			// 2 * π / 180 * 30 is 60 degrees, about 1.047 radians, the same as the ultrasound
			// sectorAngle.
			double _sectorAngle = 2 * Math.PI / 180 * 30;
			// 7 degrees is about 0.122 radians.
			double _steerAngle = Math.PI / 180 * 7;

			USCompounder compounder = new USCompounder();
			compounder.initWithLine(_lineCount, _sampleCount, _radius, _sectorAngle, _steerAngle, sampleScales);
			return compounder;
		}

		/// <summary>
		/// Reports built-in photoacoustic support regardless of the current mode.
		/// </summary>
		public override bool buildInPAFunction()
        {
            return true;
        }

        /// <summary>
        /// Calls base first so isPAEnabled is already updated, then rewrites every parameter set
        /// and reloads defaults, leaving nothing from the previous mode.
        /// </summary>
        public override void setIsPAEnabled(bool isPAEnabled)
        {
            base.setIsPAEnabled(isPAEnabled);
            // Each branch assigns every field of all three groups, so the result does not depend
            // on the previous mode.
            if (isPAEnabled == false) {
                // The ultrasound set is the same as the constructor's, so switching back restores
                // the initial state.
                imagingParameter.deadRegion = 60;
                imagingParameter.sectorAngle = 60 * (float)Math.PI / 180;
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
                // The map table is fetched again here, as in the constructor.
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
                imagingParameter.originSampleRate = 40000000f;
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
                enhanceParameter.frequency = (float)3.2;
                enhanceParameter.harmonicFrequency = (float)5.0;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 40;
                colorParameter.bcFocusPos[1] = 60;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 100;

                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                // sampleCount was just set to 512, so this again yields 204.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;
                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 1250;
                colorParameter.bcPRF[1] = 1600;
                colorParameter.bcPRF[2] = 2000;
                colorParameter.bcPRF[3] = 2500;
                colorParameter.bcF0 = (float)2.5;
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
                colorParameter.bdF0 = (float)2.5;
                colorParameter.bdSteerLevel = 1;
                colorParameter.bdSteerAngle[0] = 0;
                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 255;
                colorParameter.bdVolume[1] = 128;
                colorParameter.bdVolume[2] = 64;
                colorParameter.bdHarmonicAvailable = false;

                // Defaults reload after the fields, so they use the restored ultrasound values.
                loadDefaultParams();
            }
            else {
                // The photoacoustic set uses an 80-degree sector, no dead region, depths up to
                // 160, abstract rates 9 to 16, focus positions of 50 and 80, and PRFs doubled
                // relative to the ultrasound set.
                imagingParameter.deadRegion = 0;
                // 80 degrees is about 1.396 radians, the same value getImagingParameterWithZoom
                // uses in this mode.
                imagingParameter.sectorAngle = 80 * (float)Math.PI / 180;
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 128;
                imagingParameter.sampleCount = 512;
                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;
                // The depths run 90, 120, 140 and 160, against 90 to 305 in ultrasound mode.
                imagingParameter.namicDepth[0] = 90;
                imagingParameter.namicDepth[1] = 120;
                imagingParameter.namicDepth[2] = 140;
                imagingParameter.namicDepth[3] = 160;
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
                imagingParameter.originSampleRate = 40000000f;
                // The abstract rates run 9, 12, 14 and 16, against 9, 16, 22 and 31 in ultrasound
                // mode.
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 12;
                imagingParameter.abstractRate[2] = 14;
                imagingParameter.abstractRate[3] = 16;

                enhanceParameter.version = 1;
                enhanceParameter.focusCount = 1;
                // Rows 0 and 1 share a focus of 50, and rows 2 and 3 share 80.
                enhanceParameter.focusPos[0, 0] = 50;
                enhanceParameter.focusPos[1, 0] = 50;
                enhanceParameter.focusPos[2, 0] = 80;
                enhanceParameter.focusPos[3, 0] = 80;
                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 50;
                enhanceParameter.harmonicFocusPos[1, 0] = 50;
                enhanceParameter.harmonicFocusPos[2, 0] = 80;
                enhanceParameter.harmonicFocusPos[3, 0] = 80;

                // The compound entries are still set, although MakeCompounder returns null in this
                // mode.
                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;
                enhanceParameter.frequency = (float)3.2;
                enhanceParameter.harmonicFrequency = (float)5.0;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 50;
                colorParameter.bcFocusPos[1] = 50;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 80;

                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                // The gate limit stays at 204 because sampleCount is still 512.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                colorParameter.bcMaxLineCount = 64;
                colorParameter.bcPRFLevel = 4;
                // Each colour PRF is twice its ultrasound value: 1250 becomes 2500, and 2500
                // becomes 5000.
                colorParameter.bcPRF[0] = 2500;
                colorParameter.bcPRF[1] = 3200;
                colorParameter.bcPRF[2] = 4000;
                colorParameter.bcPRF[3] = 5000;
                colorParameter.bcF0 = (float)2.5;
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
                // The Doppler PRFs run 2000 to 4000, against 1250 to 2500 in ultrasound mode.
                colorParameter.bdPRF[0] = 2000;
                colorParameter.bdPRF[1] = 2500;
                colorParameter.bdPRF[2] = 3200;
                colorParameter.bdPRF[3] = 4000;
                colorParameter.bdWaveDiv = 8;
                colorParameter.bdF0 = (float)2.5;
                colorParameter.bdSteerLevel = 1;
                colorParameter.bdSteerAngle[0] = 0;
                // The Doppler volume table is the same as in ultrasound mode.
                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 255;
                colorParameter.bdVolume[1] = 128;
                colorParameter.bdVolume[2] = 64;
                colorParameter.bdHarmonicAvailable = false;

                // This reloads after the fields so that defaults use the photoacoustic parameters.
                loadDefaultParams();
            }
        }
    }
}
