/*
 * Sets up one linear probe model: the constructor fills the imaging, enhancement and
 * colour/Doppler parameter tables, hands a JSON string of per-examination presets to
 * MakeExaminationSettings, and finally calls loadDefaultParams. The overrides then build the
 * processing objects from those tables. The BC processor gets median smoothing, the packager takes
 * the line count, and the compounder takes per-depth sample scales and fixed steering geometry.
 * compoundCodeToIndex turns a compound angle code byte into an index.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Linear probe model with 192 lines, shallow depths (20 to 60), two focal zones and
    /// three-angle compounding.
    /// </summary>
    public class USProbePL1CA:USColorExProbe
    {
        public USProbePL1CA(String ssid) :base(ssid)
        {
            MakeProbeSN("PLC");

            this.imagingParameter.deadRegion = USProbe.LINEAR_PROBE_DEAD_REGION;
            // The linear geometry is built from the shared USProbe helpers rather than from a
            // radian sector.
            this.imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            this.imagingParameter.isLinear = true;
            // MakePackager reads this field directly, so changing the line count also changes the
            // packager width.
            this.imagingParameter.lineCount = 192;
            this.imagingParameter.sampleCount = 512;
            // Each of usingSample, namicDepth and abstractRate fills indices 0 to 3, as do the
            // first index of focusPos and harmonicFocusPos. Adding a depth means filling every one
            // of these tables at the same index.
            this.imagingParameter.usingSample[0] = 512;
            this.imagingParameter.usingSample[1] = 512;
            this.imagingParameter.usingSample[2] = 512;
            this.imagingParameter.usingSample[3] = 512;
            // The depths ascend, 20, 30, 40, 60, so index 0 is the shallowest.
            this.imagingParameter.namicDepth[0] = 20;
            this.imagingParameter.namicDepth[1] = 30;
            this.imagingParameter.namicDepth[2] = 40;
            this.imagingParameter.namicDepth[3] = 60;
            this.imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            // The cast is needed because 40e6 is a double literal.
            this.imagingParameter.originSampleRate = (float)40e6;
            this.imagingParameter.abstractRate[0] = 2;
            this.imagingParameter.abstractRate[1] = 3;
            this.imagingParameter.abstractRate[2] = 4;
            this.imagingParameter.abstractRate[3] = 6;

            this.enhanceParameter.version = 1;
            // focusCount 2 matches the second dimension of focusPos, [depth index, focus]. Within
            // each row the two positions ascend, for example 12 then 20 for index 3.
            this.enhanceParameter.focusCount = 2;
            this.enhanceParameter.focusPos[0, 0] = 6;
            this.enhanceParameter.focusPos[0, 1] = 9;
            this.enhanceParameter.focusPos[1, 0] = 6;
            this.enhanceParameter.focusPos[1, 1] = 12;
            this.enhanceParameter.focusPos[2, 0] = 9;
            this.enhanceParameter.focusPos[2, 1] = 15;
            this.enhanceParameter.focusPos[3, 0] = 12;
            this.enhanceParameter.focusPos[3, 1] = 20;
            // The harmonic focus table repeats the fundamental table entry for entry, so a change
            // to one usually needs the same change to the other.
            this.enhanceParameter.harmonicFocusCount = 2;
            this.enhanceParameter.harmonicFocusPos[0, 0] = 6;
            this.enhanceParameter.harmonicFocusPos[0, 1] = 9;
            this.enhanceParameter.harmonicFocusPos[1, 0] = 6;
            this.enhanceParameter.harmonicFocusPos[1, 1] = 12;
            this.enhanceParameter.harmonicFocusPos[2, 0] = 9;
            this.enhanceParameter.harmonicFocusPos[2, 1] = 15;
            this.enhanceParameter.harmonicFocusPos[3, 0] = 12;
            this.enhanceParameter.harmonicFocusPos[3, 1] = 20;
            // compoundLevel 3 matches the three compoundSteer entries: straight, then +7 and -7.
            this.enhanceParameter.compoundLevel = 3;
            this.enhanceParameter.compoundSteer[0] = 0;
            this.enhanceParameter.compoundSteer[1] = 7;
            this.enhanceParameter.compoundSteer[2] = -7;
            this.enhanceParameter.frequency = 10; 
            this.enhanceParameter.harmonicFrequency = 14f;

            this.colorParameter.version = 1;
            // bcFocusLevel 4 matches the four bcFocusPos entries, which ascend from 6 to 25.
            this.colorParameter.bcFocusLevel = 4;
            this.colorParameter.bcFocusPos[0] = 6;
            this.colorParameter.bcFocusPos[1] = 12;
            this.colorParameter.bcFocusPos[2] = 20;
            this.colorParameter.bcFocusPos[3] = 25;
            this.colorParameter.bcDeadRegion = 20;
            this.colorParameter.bcMinVolume = 16;
            // Integer arithmetic: 512 * 2 / 5 gives 204.
            this.colorParameter.bcMaxVolume = this.imagingParameter.sampleCount * 2 / 5;
            this.colorParameter.bcMinLineCount = 16;
            this.colorParameter.bcMaxLineCount = 64;
            // Four PRF entries, in ascending order, match bcPRFLevel 4.
            this.colorParameter.bcPRFLevel = 4;
            this.colorParameter.bcPRF[0] = 2500;
            this.colorParameter.bcPRF[1] = 4000;
            this.colorParameter.bcPRF[2] = 6400;
            this.colorParameter.bcPRF[3] = 8000;
            // Colour and Doppler use a centre frequency of 20/3, about 6.67, which is below the
            // B-mode frequency of 10.
            this.colorParameter.bcF0 = 20f / 3;
            this.colorParameter.bcWFLevel = 16;
            // Five steer angles match bcSteerLevel 5, ordered 0, then the positive angles, then
            // the negative ones.
            this.colorParameter.bcSteerLevel = 5;
            this.colorParameter.bcSteerAngle[0] = 0;
            this.colorParameter.bcSteerAngle[1] = 7;
            this.colorParameter.bcSteerAngle[2] = 12;
            this.colorParameter.bcSteerAngle[3] = -7;
            this.colorParameter.bcSteerAngle[4] = -12;
            this.colorParameter.bcHarmonicAvailable = true;
            this.colorParameter.bdFocusLevel = 4;
            this.colorParameter.bdFocusPos[0] = 6;
            this.colorParameter.bdFocusPos[1] = 12;
            this.colorParameter.bdFocusPos[2] = 20;
            this.colorParameter.bdFocusPos[3] = 25;
            // bdPRFLevel is 8, so all eight bdPRF entries are used. They form two ascending runs,
            // 1250 to 4000 and 2500 to 8000; the order is kept as written because the level index
            // selects the entry.
            this.colorParameter.bdPRFLevel = 8;
            this.colorParameter.bdPRF[0] = 1250;
            this.colorParameter.bdPRF[1] = 2000;
            this.colorParameter.bdPRF[2] = 3200;
            this.colorParameter.bdPRF[3] = 4000;
            this.colorParameter.bdPRF[4] = 2500;
            this.colorParameter.bdPRF[5] = 4000;
            this.colorParameter.bdPRF[6] = 6400;
            this.colorParameter.bdPRF[7] = 8000;
            this.colorParameter.bdWaveDiv = 8;
            this.colorParameter.bdF0 = 20f / 3;
            this.colorParameter.bdSteerLevel = 5;
            this.colorParameter.bdSteerAngle[0] = 0;
            this.colorParameter.bdSteerAngle[1] = 7;
            this.colorParameter.bdSteerAngle[2] = 12;
            this.colorParameter.bdSteerAngle[3] = -7;
            this.colorParameter.bdSteerAngle[4] = -12;
            // bdVolumeLevel 3 matches three volume entries, each one roughly half the previous:
            // 255, 128, 64.
            this.colorParameter.bdVolumeLevel = 3;
            this.colorParameter.bdVolume[0] = 255;
            this.colorParameter.bdVolume[1] = 128;
            this.colorParameter.bdVolume[2] = 64;
            this.colorParameter.bdHarmonicAvailable = true;

            // focuspos must index one of the four focus rows.
            string szProbejson = "{\'thyroid\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'smallparts\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'pediatrics\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'vascular\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'carotid\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'breast\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'msk\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            // The presets use single-quoted keys. Only msk turns harmonic off and raises dr to 80;
            // the others differ just in focuspos, which is 2 or 3.
            MakeExaminationSettings(szProbejson);

            // This call comes last so the tables above are filled before the default parameters
            // are loaded. Being virtual, it runs this class's override.
            this.loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // The base defaults load first, so the Doppler dynamic range of 40 and compounding set
            // below are applied after them.
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(true);
        }
        public override bool Is5GProbe()
        {
            // Returns true unconditionally for this probe.
            return true;
        }
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            // The processor comes from the base implementation, and only its median smoothing
            // level is changed here.
            procor.setMedianSmoothLevel(2);
            return procor;
        }
        public override USPackager MakePackager()
        {
            // The third argument, 1, sets a packager option that PA2CA's packager does not pass.
            return new USPackager(this.imagingParameter.lineCount, 40, 1);
        }
        public override USCompounder MakeCompounder()
        {
            // SampleScale is queried for indices 0 to 3, giving one scale per depth entry.
            float[] sampleScales = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = SampleScale(i);
                sampleScales[i] = scale;
            }
            // The counts come from the LineCount() and SampleCount() accessors, not straight from
            // imagingParameter.
            int lineCount = this.LineCount();
            int sampleCount = this.SampleCount();
            // These constants are the compound geometry. 0.122173056 rad is 7 degrees, which
            // matches the 7-degree compoundSteer values.
            float pitch = 0.20f;
            float angle = 0.122173056f;

            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScales);
            // Compound checking is turned on with both flags set.
            compounder.EnableCompoundCheck(true, true);
            return compounder;
        }

        public override int defaultImageEnhaneMode()
        {
             // Returns the fixed mode 2 whatever the current settings are.
             return 2;
        }
        /// <summary>
        /// The compound angle index is taken from bits 4 to 6 of the code. For example, 0x25 gives
        /// (0x20) &gt;&gt; 4 = 2.
        /// </summary>
        public override int  compoundCodeToIndex(Byte  cmpdAngleCode)
        {
	         // The mask drops every bit outside 0x70, so the result is always in 0 to 7. For
	         // example, 0x8F gives 0.
	         return (cmpdAngleCode & 0x70) >>4;
        }

    }
}
