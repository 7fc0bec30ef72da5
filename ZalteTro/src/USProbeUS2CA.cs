/*
 * Describes one curved-array probe with built-in PA support. The constructor fills the imaging,
 * enhancement and color parameter blocks for a 151-degree, 256-line sector, loads six examination
 * presets, and then derives line defaults through loadDefaultParams. setIsPAEnabled later rewrites
 * the same blocks for either the full sector or a 75.5-degree, 128-line PA layout, then reruns
 * loadDefaultParams so the line defaults follow the current lineCount. MakePackager and the line
 * defaults read the blocks at call time, so they change with the mode. MakeCompounder returns null
 * in PA mode and otherwise hands out one static compounder.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Gets its PA behaviour from USPAColorExProbe; MakeBCProcor and MakeCompounder read the
    /// isPAEnabled value that the base setIsPAEnabled call sets.
    /// </summary>
    public class USProbeUS2CA : USPAColorExProbe
    {
        /// <summary>
        /// Static, so every USProbeUS2CA instance shares one compounder, while each other probe
        /// class keeps its own. It is created on the first non-PA MakeCompounder call, using the
        /// line and sample counts of that moment.
        /// </summary>
        static USCompounder compounder;

        /// <summary>
        /// Sets none of this probe's parameters and leaves each block as the base constructor made
        /// it; only the ssid constructor fills them in.
        /// </summary>
        protected USProbeUS2CA() : base()
        {
        }

        /// <summary>
        /// All parameter blocks are filled first and loadDefaultParams runs last, because it
        /// derives the color line fallbacks from the imagingParameter.lineCount set here.
        /// </summary>
        public USProbeUS2CA(String ssid) : base(ssid)
        {
            MakeProbeSN("USC"); //默认值，用于兼容旧的系统
            imagingParameter.deadRegion = 10.0f;
            // Converts degrees to radians: 151 * pi / 180 is about 2.635 rad, the same 151 degrees
            // that MakeCompounder passes as its angle.
            imagingParameter.sectorAngle = 151.0f * (float)Math.PI / 180.0f;
            imagingParameter.isLinear = false;
            // 256 lines across 151 degrees gives about 0.59 degrees per line; the PA branch of
            // setIsPAEnabled halves both values, which keeps that spacing.
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 512;
            // The usingSample, namicDepth and abstractRate tables each have four entries, indexed
            // 0 to 3; MakeCompounder reads SampleScale for the same four indexes.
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
            // With focusCount 2, two columns of each focusPos row are used; the rows hold pairs
            // from 10/20 at index 0 to 15/60 at index 3.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 10;
            enhanceParameter.focusPos[0, 1] = 20;
            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 30;
            enhanceParameter.focusPos[2, 0] = 15;
            enhanceParameter.focusPos[2, 1] = 40;
            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 60;
            // At the deeper indexes the harmonic focus pairs sit shallower than the fundamental
            // ones, for example 15/40 against 15/60 at index 3.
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
            // compoundSteer holds compoundLevel entries: straight, then plus and minus 7, matching
            // the 7-degree steerAngle given to the compounder.
            enhanceParameter.compoundSteer[0] = (sbyte)0;
            enhanceParameter.compoundSteer[1] = (sbyte)7;
            enhanceParameter.compoundSteer[2] = (sbyte)-7;
            enhanceParameter.frequency = 6.5f;
            enhanceParameter.harmonicFrequency = 8.0f;
            colorParameter.version = (byte)0;
            // Keep each level count equal to the number of entries filled after it: four
            // bcFocusPos, four bcPRF and three bcSteerAngle.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 10;
            colorParameter.bcFocusPos[1] = 20;
            colorParameter.bcFocusPos[2] = 30;
            colorParameter.bcFocusPos[3] = 40;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // One third of the 512 samples per line; it is computed once here, so a later change
            // to sampleCount does not update it.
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
            // Color steering repeats the 0, +7, -7 pattern of compoundSteer.
            colorParameter.bcSteerLevel = 3;
            colorParameter.bcSteerAngle[0] = (sbyte)0;
            colorParameter.bcSteerAngle[1] = (sbyte)7;
            colorParameter.bcSteerAngle[2] = (sbyte)-7;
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
            // Doppler keeps a single unsteered angle, so only bdSteerAngle[0] is filled.
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = (sbyte)0;
            // The three bdVolume entries halve at each step: 255, 128, 64.
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = (byte)255;
            colorParameter.bdVolume[1] = (byte)128;
            colorParameter.bdVolume[2] = (byte)64;
            colorParameter.bdHarmonicAvailable = false;
            // Six examination presets written as single-quoted JSON-like text, each with gain,
            // harmonic, dr, enhLevel and focuspos. Abdomen uses focuspos 3 and the rest use 2;
            // only cardiac and urology set harmonic to 1. USProbeUS2TA and USProbeUS3CA pass the
            // same string.
            String script = @"{'abdomen':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':1,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':0,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(script);
            loadDefaultParams();
        }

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

        /// <summary>
        /// Starts from the base processor and, only in PA mode, sets median smoothing level 2 and
        /// smoothing divider 3; both paths return the same object.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            if (isPAEnabled)
            {
                procor.setMedianSmoothLevel(2);
                procor.setSmoothDivider(3);
                return procor;
            }
            return procor;
        }



        /// <summary>
        /// Reads lineCount at call time, so a packager made after switching to PA gets 128 lines
        /// instead of 256.
        /// </summary>
        public override USPackager MakePackager()
        {
            return new USPackager(imagingParameter.lineCount, 32, 1);
        }

        /// <summary>
        /// Returns null while PA is enabled, so callers must handle a missing compounder.
        /// Otherwise, radius 10 and angle 151 degrees repeat the constructor's deadRegion and
        /// sectorAngle.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            if (isPAEnabled) // 暂不支持
                return null;
            // One scale for each depth index, 0 to 3, taken from SampleScale.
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
            double steerAngle = 7 * Math.PI / 180; // 7度
            // Only the first call initialises the compounder; later calls from any instance return
            // that same object with its original line and sample counts.
            if (compounder == null)
            {
                compounder = new USCompounder();
                compounder.initWithLine(bscanLineCount, bscanSamplePerLine, radius, angle, steerAngle, bscAbstractRates);
            }
            return compounder;
        }

        /// <summary>
        /// Builds a fresh probe through the ssid constructor, which sets the full-sector defaults,
        /// then applies this probe's PA flag so setIsPAEnabled rewrites the copy's parameters for
        /// that mode.
        /// </summary>
        public override USColorExProbe duplicate()
        {
            USProbeUS2CA probe = new USProbeUS2CA(probeSSID);
            if (probe != null) probe.setIsPAEnabled(isPAEnabled);
            return probe;
        }

        /// <summary>
        /// Keeps bits 4 to 6 and shifts them down, giving an index from 0 to 7; 0x25 gives 0x20
        /// &gt;&gt; 4 = 2, and 0x9F gives 0x10 &gt;&gt; 4 = 1 because bit 7 is dropped.
        /// </summary>
        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            return (cmpdAngleCode & 0x70) >> 4;
        }

        public override bool buildInPAFunction()
        {
            return true;
        }

        /// <summary>
        /// Calls the base first; the branch then tests the parameter, which shadows the member of
        /// the same name. Both branches rewrite the imaging, enhancement and color blocks and end
        /// in loadDefaultParams, but the probe serial and examination presets are left unchanged.
        /// </summary>
        public override void setIsPAEnabled(bool isPAEnabled)
        {
            base.setIsPAEnabled(isPAEnabled);
            // Restores the constructor's full-sector values: 151 degrees, 256 lines and three
            // compound steers.
            if (!isPAEnabled)
            {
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
                imagingParameter.originSampleRate = 40e6f;
                imagingParameter.abstractRate[0] = 3;
                imagingParameter.abstractRate[1] = 6;
                imagingParameter.abstractRate[2] = 9;
                imagingParameter.abstractRate[3] = 12;
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);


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
                enhanceParameter.frequency = 6.5f;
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
                colorParameter.bcSteerLevel = 3;
                colorParameter.bcSteerAngle[0] = (sbyte)0;
                colorParameter.bcSteerAngle[1] = (sbyte)7;
                colorParameter.bcSteerAngle[2] = (sbyte)-7;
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
                colorParameter.bcHarmonicAvailable = false;
                colorParameter.bdHarmonicAvailable = false;
                // Must run after lineCount is set above; otherwise the line fallbacks would use
                // the previous mode's line count.
                loadDefaultParams();
            }
            else
            {

                // PA layout: half the sector (75.5 degrees) over half the lines (128), which keeps
                // about 0.59 degrees per line; the remaining imaging values match the full-sector
                // branch.
                imagingParameter.deadRegion = 10.0f;
                imagingParameter.sectorAngle = 75.5f * (float)Math.PI / 180.0f;
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 128;
                imagingParameter.sampleCount = 512;
                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;
                imagingParameter.namicDepth[0] = 30;
                imagingParameter.namicDepth[1] = 60;
                imagingParameter.namicDepth[2] = 90;
                imagingParameter.namicDepth[3] = 120;
                imagingParameter.originSampleRate = 40e6f;
                imagingParameter.abstractRate[0] = 3;
                imagingParameter.abstractRate[1] = 6;
                imagingParameter.abstractRate[2] = 9;
                imagingParameter.abstractRate[3] = 12;
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);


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
                // Compounding drops to a single unsteered frame, in line with MakeCompounder
                // returning null in PA mode.
                enhanceParameter.compoundLevel = 1;
                enhanceParameter.compoundSteer[0] = (sbyte)0;
                enhanceParameter.frequency = 6.5f;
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
                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 1250;//hz 超声采样频率High	
                colorParameter.bcPRF[1] = 2000;//hz 超声采样频率
                colorParameter.bcPRF[2] = 3200;//hz 超声采样频率
                colorParameter.bcPRF[3] = 4000;//hz 超声采样频率
                colorParameter.bcF0 = 6.6666665f;
                colorParameter.bcWFLevel = 16;
                colorParameter.bcSteerLevel = 3;
                colorParameter.bcSteerAngle[0] = (sbyte)0;
                colorParameter.bcSteerAngle[1] = (sbyte)7;
                colorParameter.bcSteerAngle[2] = (sbyte)-7;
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
                loadDefaultParams();
            }
        }
    }

}
