/*
 * Configures transducer A of a dual probe with B-mode, enhancement and color/Doppler settings,
 * then derives its processing pipeline. The constructor fills the inherited parameter objects,
 * registers per-examination defaults and calls loadDefaultParams, whose line positions depend on
 * lineCount already being set. The Make methods build the BC processor, packager, reverter and
 * compounder from the same line and sample counts, so changing lineCount or sampleCount reshapes
 * all of them.
 */
using System;

namespace ZalteTro.ZalteTro
{
	public class USProbeSX1CSSA:USColorExProbe
	{
		protected USProbeSX1CSSA() { ;}

		public USProbeSX1CSSA(string ssid): base(ssid)
		{
			MakeProbeSN("WAP");

			imagingParameter.deadRegion			= 60;
			// 60 degrees in radians, about 1.047. MakeCompounder computes the same angle
			// separately.
			imagingParameter.sectorAngle		= (float)(60 * Math.PI / 180);
			imagingParameter.isLinear			= false;
			imagingParameter.lineCount			= 160;
			imagingParameter.sampleCount		= 512;
			imagingParameter.usingSample[0]		= 512;
			imagingParameter.usingSample[1]		= 512;
			imagingParameter.usingSample[2]		= 512;
			imagingParameter.usingSample[3]		= 512;
			imagingParameter.namicDepth[0]		= 90;
			imagingParameter.namicDepth[1]		= 160;
			imagingParameter.namicDepth[2]		= 220;
			imagingParameter.namicDepth[3]		= 305;
			imagingParameter.mapTable			= GrayMapTable.GetInstance().MapTableEx(4);
			imagingParameter.originSampleRate	= 40000000f;
			imagingParameter.abstractRate[0]	= 9;
			imagingParameter.abstractRate[1]	= 16;
			imagingParameter.abstractRate[2]	= 22;
			imagingParameter.abstractRate[3]	= 31;

			enhanceParameter.version			= 1;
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

			// Level 3 matches the three steer entries that follow: 0, -7 and 7.
			enhanceParameter.compoundLevel		= 3;
			enhanceParameter.compoundSteer[0]	= 0;
			enhanceParameter.compoundSteer[1]	= -7;
			enhanceParameter.compoundSteer[2]	= 7;
			enhanceParameter.frequency			= 3.2f;
			enhanceParameter.harmonicFrequency	= 5.0f;			
			
			colorParameter.version				= 1;
			colorParameter.bcFocusLevel			= 4;
			colorParameter.bcFocusPos[0]		= 40;
			colorParameter.bcFocusPos[1]		= 60;
			colorParameter.bcFocusPos[2]		= 80;
			colorParameter.bcFocusPos[3]		= 100;

			colorParameter.bcDeadRegion			= 20;
			colorParameter.bcMinVolume			= 16;
			// This uses integer arithmetic on the sampleCount set above: 512*2/5 = 1024/5 = 204,
			// so sampleCount must be assigned before this line.
			colorParameter.bcMaxVolume			= imagingParameter.sampleCount*2/5;
			colorParameter.bcMinLineCount		= 16;
			colorParameter.bcMaxLineCount		= 64;
			colorParameter.bcPRFLevel			= 4;
			colorParameter.bcPRF[0]				= 1000;
			colorParameter.bcPRF[1]				= 1250;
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
			colorParameter.bdPRFLevel			= 4;
			colorParameter.bdPRF[0]				= 1250;
			colorParameter.bdPRF[1]				= 1600;
			colorParameter.bdPRF[2]				= 2000;
			colorParameter.bdPRF[3]				= 2500;
			colorParameter.bdWaveDiv			= 8;
			colorParameter.bdF0					= (float)2.5;
			colorParameter.bdSteerLevel			= 1;
			colorParameter.bdSteerAngle[0]		= 0;
			colorParameter.bdVolumeLevel		= 3;
			colorParameter.bdVolume[0]			= 255;
			colorParameter.bdVolume[1]			= 128;
			colorParameter.bdVolume[2]			= 64;
			colorParameter.bdHarmonicAvailable	= false;

			// Six examination presets, each with gain, harmonic, dr, enhLevel and focuspos; only
			// cardiac and urology turn harmonic on.
			String defaultParams = "{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},"+
				"'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},"+
				"'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},"+
				"'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},"+
				"'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},"+
				"'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
			MakeExaminationSettings(defaultParams);

			// Runs last so that the line defaults it computes see the final lineCount of 160.
			loadDefaultParams();
		}

		public override void loadDefaultParams()
		{
			// Base defaults are loaded first and this probe's overrides after them, so the values
			// below win.
			base.loadDefaultParams();
			SetBdDefaultDynamicRange(40);            
	
			SetDefaultCompound(false);

			USPreferences sp = USPreferences.GetInstance();
			bcDefaultLineStart = sp.GetInt(keyBCLineStart(), imagingParameter.lineCount/2-30);
			bcDefaultLineEnd = sp.GetInt(keyBCLineEnd(), imagingParameter.lineCount/2+30);
			bdDefaultLinePos = sp.GetInt(keyBDLinePos(), imagingParameter.lineCount/2);
		}

		public override bool Is5GProbe()
		{
			return true;
		}

		public override bool IsTi5GProbe()
		{
			return true;
		}

		internal override BCProcor MakeBCProcor()
		{
			BCProcor bcProcor = base.MakeBCProcor();
			bcProcor.setMedianSmoothLevel(2);
			return bcProcor;
		}

		public override USPackager MakePackager()
		{
			// The packager is sized from lineCount, 160 here, with a second argument of 32.
			return new USNTPackage(imagingParameter.lineCount, 32);
		}

		internal override USReverter MakeReverter()
		{
			USReverter reverter = base.MakeReverter();
			reverter.bscanSamplePerLine = imagingParameter.sampleCount;
			// Color lines carry half the B-scan samples: 256 against 512.
			reverter.colorSamplePerLine = imagingParameter.sampleCount/2;
			reverter.enableBScanRevert = true;
			reverter.enableColorRevert = true;
			reverter.colorDoubled = false;
			return reverter;
		}

		override public USCompounder MakeCompounder()
		{
			float[] sampleScales = new float[4];
			// One scale per depth slot, taken from SampleScale for slots 0 to 3.
			for(int i=0; i<4; i++) 
			{
				float hz = SampleScale(i);
				sampleScales[i] = hz;
			}

			int _lineCount = LineCount();
			int _sampleCount = SampleCount();
			// A radius of 60 equals the deadRegion set in the constructor, but the two are not
			// linked, so changing one leaves the other as it was.
			double _radius = 60;
			// The sector angle works out to 60 degrees in radians. The steer angle is 7 degrees,
			// matching the ±7 compound steer.
			double _sectorAngle = 2 * Math.PI / 180 * 30;
			double _steerAngle = Math.PI / 180 * 7;
            
			USCompounder compounder = new USCompounder();
			// Uses the counts returned by LineCount and SampleCount together with the fixed
			// geometry above.
			compounder.initWithLine(_lineCount, _sampleCount, _radius, _sectorAngle,_steerAngle, sampleScales);
			return compounder;
		}
        
		override public int defaultImageEnhaneMode()
		{
			return (int)End_Image_Enhance.IMAGE_ENHANCE_MEDIUM;
		}
	}
}
