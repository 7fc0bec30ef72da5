/*
 * Describes a curved-array probe with a dead region of 20 and a 109.15-degree, 256-line sector,
 * using single-focus tables and bcF0 and bdF0 of 5.0. The constructor fills the imaging,
 * enhancement and color blocks, loads the shared examination presets, and ends with
 * loadDefaultParams, which centres the color box and Doppler line on lineCount / 2. MakeCompounder
 * builds one static compounder for every instance from the same geometry. duplicate rebuilds a
 * probe from its ssid alone.
 */
using System;

namespace ZalteTro.ZalteTro
{

    public class USProbeUS3CA:USColorExProbe
    {
        /// <summary>
        /// Static for this class: initialised on the first MakeCompounder call and shared by all
        /// USProbeUS3CA instances.
        /// </summary>
        static USCompounder compounder;

        /// <summary>
        /// Protected, and fills no parameters, so the blocks keep whatever the base constructor
        /// sets.
        /// </summary>
        protected USProbeUS3CA() : base()
        {

        }

        public USProbeUS3CA(String ssid) : base(ssid)
        {
            MakeProbeSN("USC"); //默认值，用于兼容旧的系统
            imagingParameter.deadRegion = 20.0f;
            // 109.15 degrees in radians is about 1.905; MakeCompounder passes the same angle, with
            // radius 20 matching deadRegion.
            imagingParameter.sectorAngle = 109.15f * (float)Math.PI / 180.0f;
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
            // With focusCount 1, only column 0 of each focusPos row is filled: 15, 25, 40 and 60
            // for indexes 0 to 3. bcFocusPos and bdFocusPos use the same depths.
            enhanceParameter.focusCount = 1;
            enhanceParameter.focusPos[0, 0] = 15;
            enhanceParameter.focusPos[1, 0] = 25;
            enhanceParameter.focusPos[2, 0] = 40;
            enhanceParameter.focusPos[3, 0] = 60;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 15;
            enhanceParameter.harmonicFocusPos[1, 0] = 25;
            enhanceParameter.harmonicFocusPos[2, 0] = 40;
            enhanceParameter.harmonicFocusPos[3, 0] = 60;
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = (sbyte)0;
            enhanceParameter.compoundSteer[1] = (sbyte)7;
            enhanceParameter.compoundSteer[2] = (sbyte)-7;
            enhanceParameter.frequency = 6.0f;
            enhanceParameter.harmonicFrequency = 8.0f;
            colorParameter.version = (byte)0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 15;
            colorParameter.bcFocusPos[1] = 25;
            colorParameter.bcFocusPos[2] = 40;
            colorParameter.bcFocusPos[3] = 60;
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
            colorParameter.bcF0 = 5.0f;
            colorParameter.bcWFLevel = 16;
            // Color keeps a single unsteered angle, so only bcSteerAngle[0] is filled.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = (sbyte)0;
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 15;
            colorParameter.bdFocusPos[1] = 25;
            colorParameter.bdFocusPos[2] = 40;
            colorParameter.bdFocusPos[3] = 60;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;//hz 超声采样频率High	
            colorParameter.bdPRF[1] = 2000;//hz 超声采样频率
            colorParameter.bdPRF[2] = 3200;//hz 超声采样频率
            colorParameter.bdPRF[3] = 4000;//hz 超声采样频率
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 5.0f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = (sbyte)0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = (byte)255;
            colorParameter.bdVolume[1] = (byte)128;
            colorParameter.bdVolume[2] = (byte)64;
            colorParameter.bdHarmonicAvailable = false;
        
            String script=@"{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(script);
            loadDefaultParams();
        }

        /// <summary>
        /// With 256 lines and no stored preferences, the fallbacks are a color box from 98 to 158
        /// and a Doppler line at 128.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
	        SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
	        USPreferences pref = USPreferences.GetInstance();
	        bcDefaultLineStart = pref.GetInt(keyBCLineStart(),imagingParameter.lineCount / 2 - 30);
	        bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(),imagingParameter.lineCount / 2 + 30);
	        bdDefaultLinePos = pref.GetInt(keyBDLinePos(),imagingParameter.lineCount / 2);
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
        /// Radius 20 and angle 109.15 degrees restate the constructor's deadRegion and sectorAngle,
        /// so change them together to keep the compounder geometry in step with imagingParameter.
        /// Because the compounder is static, only the first call's line and sample counts are used.
        /// </summary>
        public override USCompounder MakeCompounder()
        {			
	        float[] bscAbstractRates = new float[4];
	        for (int i=0; i < 4; i++) {
		        float rate = SampleScale(i);
		        bscAbstractRates[i] = rate;
	        }
	        int bscanLineCount = LineCount();
	        int bscanSamplePerLine = SampleCount();
	        double radius = 20;
	        double angle = 109.15 * Math.PI / 180;
	        double steerAngle = 7 * Math.PI / 180; // 7度
	        if(compounder == null)
	        {
		        compounder = new USCompounder();
		        compounder.initWithLine(bscanLineCount, bscanSamplePerLine, radius, angle, steerAngle, bscAbstractRates);
	        }
            return compounder;
        }

        /// <summary>
        /// Keeps bits 4 to 6 and shifts them down, so 0x25 gives 0x20 &gt;&gt; 4 = 2.
        /// </summary>
        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            return (cmpdAngleCode & 0x70) >> 4;
        }

        /// <summary>
        /// Carries over only probeSSID; the copy gets the constructor defaults and none of this
        /// instance's later changes.
        /// </summary>
        public override USColorExProbe duplicate()
        {
            USProbeUS3CA probe = new USProbeUS3CA(probeSSID);
            return probe;
        }

        public override bool buildInPAFunction()
        {
            return true;
        }
    }

}
