/*
 * Describes a linear probe with colour Doppler support. The constructor fills the imaging,
 * enhancement and colour parameter tables, including the bc and bd groups, then loads per-exam
 * presets and finally applies the defaults. The factory overrides build the packager, compounder
 * and bc processor from the line and sample counts set here, so they depend on construction having
 * finished. Values stored in preferences can replace the default bc line range and bd line
 * position.
 */
using ZalteTro.Enums;

using System;
namespace ZalteTro.ZalteTro
{
    /**
	 * SX1 LINEAR PROBE
	 */
    public class USProbeSX1CSSB : USColorExProbe
    {
        protected USProbeSX1CSSB(){}
        public USProbeSX1CSSB(String ssid)
            : base(ssid)
		{
			MakeProbeSN("WLP");
			// Linear geometry: the base helper derives the sector angle from the 38.4 width, and
			// linearWidth stores the same width.
			imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
			imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4f);
			imagingParameter.isLinear = true;
			imagingParameter.linearWidth = 38.4f;
			imagingParameter.lineCount = 128;
			imagingParameter.sampleCount = 512;
			// All four depth levels use the same 502 of the 512 samples; only namicDepth and
			// abstractRate change from level to level.
			imagingParameter.usingSample[0]=502;
			imagingParameter.usingSample[1]=502;
			imagingParameter.usingSample[2]=502;
			imagingParameter.usingSample[3]=502;

			imagingParameter.namicDepth[0]=20;
			imagingParameter.namicDepth[1]=40;
			imagingParameter.namicDepth[2]=60;
			imagingParameter.namicDepth[3]=80;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

			imagingParameter.originSampleRate = 4e7f;
			imagingParameter.abstractRate[0]=2;
			imagingParameter.abstractRate[1]=4;
			imagingParameter.abstractRate[2]=6;
			imagingParameter.abstractRate[3]=8;

			// Imaging Parameters for Linear probe
			//EnhanceParameter
			enhanceParameter.version = 0;
			enhanceParameter.focusCount = 2;
		
			// focusPos is indexed as [depth level, focus]; with focusCount 2, each of the four
			// levels lists two positions, so level 2 uses 12 and 25.
			enhanceParameter.focusPos[0, 0] = 6;
			enhanceParameter.focusPos[0, 1] = 15;
			enhanceParameter.focusPos[1, 0] = 9;
			enhanceParameter.focusPos[1, 1] = 20;

			enhanceParameter.focusPos[2, 0] = 12;
			enhanceParameter.focusPos[2, 1] = 25;
			enhanceParameter.focusPos[3, 0] = 15;
			enhanceParameter.focusPos[3, 1] = 30;

			enhanceParameter.harmonicFocusCount = 2;	
	
			// harmonicFocusPos uses the same [level, focus] layout, with harmonicFocusCount 2
			// entries per level.
			enhanceParameter.harmonicFocusPos[0, 0] = 4;
			enhanceParameter.harmonicFocusPos[0, 1] = 9;	
			enhanceParameter.harmonicFocusPos[1, 0] = 9;		
			enhanceParameter.harmonicFocusPos[1, 1] = 15;

			enhanceParameter.harmonicFocusPos[2, 0] = 9;		
			enhanceParameter.harmonicFocusPos[2, 1] = 20;
			enhanceParameter.harmonicFocusPos[3, 0] = 12;			
			enhanceParameter.harmonicFocusPos[3, 1] = 25;

			enhanceParameter.frequency = 7.5f;
			enhanceParameter.harmonicFrequency = 10f;

			// ColorDopplerParameter.
            colorParameter.version = 0;
			// BCInfo
			colorParameter.bcFocusLevel = 4;
			colorParameter.bcFocusPos[0] = 6;
			colorParameter.bcFocusPos[1] = 12;
			colorParameter.bcFocusPos[2] = 20;
			colorParameter.bcFocusPos[3] = 25;

			colorParameter.bcDeadRegion = 10;
			colorParameter.bcMinVolume = 16;
			// Integer arithmetic: 512 * 3 / 7 = 1536 / 7 = 219, so this maximum follows
			// sampleCount instead of being fixed.
			colorParameter.bcMaxVolume = imagingParameter.sampleCount * 3 / 7;
			colorParameter.bcMinLineCount = 16;
			colorParameter.bcMaxLineCount = 64;
			colorParameter.bcPRFLevel = 4;
			colorParameter.bcPRF[0] = 1250;
			colorParameter.bcPRF[1] = 2000;
			colorParameter.bcPRF[2] = 3200;
			colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 6.6666665f;
			colorParameter.bcWFLevel = 16;  //count of colorwaveforms

			colorParameter.bcSteerLevel = 5;
			// bcSteerLevel counts the five entries filled here: zero first, then the positive
			// angles, then their negatives.
			colorParameter.bcSteerAngle[0] = 0;
			colorParameter.bcSteerAngle[1] = 7;
			colorParameter.bcSteerAngle[2] = 12;
			colorParameter.bcSteerAngle[3] = -7;
			colorParameter.bcSteerAngle[4] = -12;
			colorParameter.bcHarmonicAvailable = true;

			// BDInfo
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
			colorParameter.bdSteerAngle[1] = 7;
			colorParameter.bdSteerAngle[2] = 12;
			colorParameter.bdSteerAngle[3] = -7;
			colorParameter.bdSteerAngle[4] = -12;
			colorParameter.bdVolumeLevel = 3;
			// There are three volume levels, halving from 255 to 64; bdVolumeLevel matches that
			// count.
			colorParameter.bdVolume[0] = 255;
			colorParameter.bdVolume[1] = 128;
			colorParameter.bdVolume[2] = 64;
			colorParameter.bdHarmonicAvailable = true;
            // Per-exam presets written as single-quoted JSON-like text; each sets gain, harmonic,
            // dr, enhLevel and focuspos, and only msk turns harmonic off and raises dr to 80.
            String defaultExam = "{" +
                "'thyroid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"+
                "'smallparts':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"+
                "'pediatrics':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"+
                "'vascular':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"+
                "'carotid':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':3},"+
                "'breast':{'gain':80,'harmonic':1,'dr':70,'enhLevel':2,'focuspos':2},"+
                "'msk':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(defaultExam);

            // Called last, because the defaults derived from lineCount need the values set above.
            loadDefaultParams();
		}

		public override void loadDefaultParams()
		{
			// The base defaults run first so that the probe-specific settings below replace them.
			base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
        	USPreferences p = USPreferences.GetInstance();
            bcDefaultLineStart = p.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = p.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = p.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
		}

        public override bool Is5GProbe() { return true; }
        public override bool IsTi5GProbe() { return true; }

        public override USPackager MakePackager()
        {
            return new USNTPackage(imagingParameter.lineCount, 32);
        }

        public override USCompounder MakeCompounder()
        {
			// Holds one scale per depth level, read through SampleScale so the compounder matches
			// the four levels configured above.
			float[] sampleScales = new float[4]; 
			for (int i = 0; i < 4; i++)
			{
				float s = SampleScale(i);
				sampleScales[i] = s;
			}
			int lineCount = LineCount();
			int sampleCount = SampleCount();
			// These fixed geometry values are passed to the compounder together with the line and
			// sample counts read back from the probe.
			float pitch = 0.3f;
			float angle = 0.122173056f;

            USCompounder c = new USCompounder();
            c.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScales);
			return c;
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor bc = base.MakeBCProcor();
            // Keeps the base processor's setup and changes only its median smoothing level.
            bc.setMedianSmoothLevel(2);
            return bc;
        }
    }
}
