/*
 * Describes a curved-array probe with the same 151-degree, 256-line sector as USProbeUS2CA, but
 * with a fundamental frequency of 6.0, unsteered color and no PA mode switch. The constructor
 * fills the imaging, enhancement and color blocks, loads the six examination presets, and finishes
 * with loadDefaultParams, which places the color box and Doppler line around the sector center.
 * The factory methods read the blocks at call time: MakeReverter sizes color lines at half the
 * B-scan samples, and MakeCompounder builds one static compounder shared by every instance of this
 * class.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeUS2TA : USColorExProbe
    {
        /// <summary>
        /// Static for this class: created on the first MakeCompounder call and returned to every
        /// instance after that.
        /// </summary>
        static USCompounder compounder;

        /// <summary>
        /// Public here, and sets none of the probe's parameters, so the blocks keep the base
        /// defaults.
        /// </summary>
        public USProbeUS2TA() : base()
        {
        }

        /// <summary>
        /// lineCount must be set before loadDefaultParams runs at the end, which derives the
        /// fallbacks 98, 158 and 128 from the 256 lines.
        /// </summary>
        public USProbeUS2TA(String ssid) : base(ssid)
        {
            MakeProbeSN("USC"); //默认值，用于兼容旧的系统
            imagingParameter.deadRegion = 10.0f;
            imagingParameter.sectorAngle = 151.0f * (float)Math.PI / 180.0f;
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 30;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 90;
            imagingParameter.namicDepth[3] = 120;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 6;
            imagingParameter.abstractRate[2] = 9;
            imagingParameter.abstractRate[3] = 12;

            enhanceParameter.version = (byte)1;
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
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = (sbyte)0;
            enhanceParameter.compoundSteer[1] = (sbyte)7;
            enhanceParameter.compoundSteer[2] = (sbyte)-7;
            enhanceParameter.frequency = 6.0f;
            enhanceParameter.harmonicFrequency = 8.0f;
            colorParameter.version = (byte)0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcMinLineCount = 16;
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;//hz 超声采样频率High	
            colorParameter.bcPRF[1] = 2000;//hz 超声采样频率
            colorParameter.bcPRF[2] = 3200;//hz 超声采样频率
            colorParameter.bcPRF[3] = 4000;//hz 超声采样频率
            colorParameter.bcF0 = 6.6666665f;
            colorParameter.bcWFLevel = 16;
            // Color uses one unsteered angle, unlike the three compoundSteer entries used for
            // B-scan compounding.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = (sbyte)0;
            colorParameter.bcHarmonicAvailable = false;			
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 10;
            colorParameter.bdFocusPos[1] = 20;
            colorParameter.bdFocusPos[2] = 30;
            colorParameter.bdFocusPos[3] = 40;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;//hz 超声采样频率High	
            colorParameter.bdPRF[1] = 2000;//hz 超声采样频率
            colorParameter.bdPRF[2] = 3200;//hz 超声采样频率
            colorParameter.bdPRF[3] = 4000;//hz 超声采样频率
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 6.6666665f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = (sbyte)0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = (byte)255;
            colorParameter.bdVolume[1] = (byte)128;
            colorParameter.bdVolume[2] = (byte)64;
            colorParameter.bdHarmonicAvailable = false;
            String script = @"{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(script);
            loadDefaultParams();
        }

        /// <summary>
        /// Loads base defaults first, then sets a Doppler dynamic range of 40 and compound off; the
        /// line positions come from preferences, with fallbacks centred on lineCount / 2.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
	        SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
	        USPreferences pref = USPreferences.GetInstance();
	        bcDefaultLineStart = pref.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
	        bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
	        bdDefaultLinePos = pref.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            return base.MakeBCProcor();
        }

        public override USPackager MakePackager()
        {
            return new USPackager(imagingParameter.lineCount, 32, 1);
        }

        /// <summary>
        /// Adjusts the base reverter from sampleCount at call time: B-scan lines use the full 512
        /// samples and color lines use half, 256. Both reversals are switched on and color data is
        /// not doubled.
        /// </summary>
        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = false;
            return reverter;
        }

        public override bool needCorrectFlipOver()
        {
            return true;
        }

        /// <summary>
        /// Has no PA check, so the result is never null. Radius 10 and angle 151 degrees repeat
        /// deadRegion and sectorAngle from the constructor.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            float[] bscAbstractRates = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float rate = SampleScale(i);
                bscAbstractRates[i] = rate;
            }
            int bscanLineCount = LineCount();
            int bscanSamplePerLine = SampleCount();
            double radius = 10;
            double angle = 151 * Math.PI / 180;
            // The fixed 7-degree steerAngle must match the plus and minus 7 in compoundSteer.
            double steerAngle = 7 * Math.PI / 180; // 7度
            if (compounder == null)
            {
                compounder = new USCompounder();
                compounder.initWithLine(bscanLineCount, bscanSamplePerLine, radius, angle, steerAngle, bscAbstractRates);
            }
            return compounder;
        }

        /// <summary>
        /// Same mapping as the other probes: keeps bits 4 to 6, so 0x35 gives 0x30 &gt;&gt; 4 = 3.
        /// </summary>
        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            return (cmpdAngleCode & 0x70) >> 4;
        }
    }
}
