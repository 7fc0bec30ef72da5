/*
 * Sets up a linear probe, 25.6 wide with 128 lines and 512 samples, which both USProbeSX4C and
 * USProbeSX4CS create as their second sub-probe. Unlike the sector variants, it makes harmonics
 * available in the color parameters, uses five steer angles, turns compounding on by default and
 * supplies its own compounder. The constructor fills the inherited parameters, registers presets
 * and calls loadDefaultParams last. MakeCompounder builds its compounder from LineCount,
 * SampleCount and SampleScale, so the result follows whatever those parameters hold when it is
 * called.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSX4CB : USColorExProbe
{
        /// <summary>
        /// This constructor skips all probe setup; only subclasses can call it.
        /// </summary>
        protected USProbeSX4CB()
        {

        }
        public USProbeSX4CB(String ssid) : base(ssid)
    {
            MakeProbeSN("WHP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The sector angle is derived from 25.6, the same width stored in linearWidth, so a
            // change of width has to be made on both lines.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Only 502 of the 512 samples are used, at every index.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            // Each namicDepth is ten times the abstractRate with the same index: 20/2, 40/4, 60/6
            // and 80/8.
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 80;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40.0e6f;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 8;
            // There are two foci per row. The harmonic table below differs from this one, and its
            // rows 1 and 2 both start at 9.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 12;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 9;
            enhanceParameter.harmonicFocusPos[1, 0] = 9;
            enhanceParameter.harmonicFocusPos[1, 1] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 12;
            enhanceParameter.harmonicFocusPos[3, 1] = 25;
            enhanceParameter.frequency = 10f;
            enhanceParameter.harmonicFrequency = 12f;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6f;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20f;
            colorParameter.bcFocusPos[3] = 25f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is half of sampleCount, 256 for 512 samples, a larger share than the third used
            // by the sector probes.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // 20/3 is about 6.67, used for both bcF0 and bdF0.
            colorParameter.bcF0 = 20.0f / 3.0f;
            colorParameter.bcWFLevel = 16;
            // Five levels match the five angles filled below: 0, 7, 12, -7 and -12. The Doppler
            // steer list repeats them.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;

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
            colorParameter.bdF0 = 20.0f / 3.0f;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;
            // Harmonic is on for every preset except msk, which also uses dr 80 where the others
            // use 70.
            String settings =
              "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
              "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
              "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
              "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
              "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
              "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
              "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(settings);
            loadDefaultParams();
    }

        public override void loadDefaultParams()
    {
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            // Compounding is on by default here, unlike USProbeSX4CA.
            SetDefaultCompound(true);
            USPreferences pf = USPreferences.GetInstance();
            // With 128 lines, the GetInt fallbacks give a window from 34 to 94 and a line position
            // of 64.
            bcDefaultLineStart = pf.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pf.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pf.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
    }

        public override Boolean Is5GProbe()
    {
            return true;
    }

        public override USCompounder MakeCompounder()
    {
            // Holds SampleScale for indices 0 to 3, one value for each of the four-entry parameter
            // tables.
            float[] rate = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float rt = SampleScale(i);
                rate[i] = rt;
            }
            int lc = LineCount();
            int sc = SampleCount();
            // pa is 0.2. theta is 7 degrees, about 0.122 radians, the same 7 as the smaller steer
            // angle above.
            float pa = 0.2f;
            float theta = (float)DegToRad(7);
            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lc, sc, pa, theta, rate);

            return compounder;
    }

        internal override BCProcor MakeBCProcor()
    {
            BCProcor bcp = base.MakeBCProcor();
            // Double line is off for this linear probe while double sample stays on, and median
            // smoothing is set to level 2.
            bcp.setEnableDoubleLine(false);
            bcp.setEnableDoubleSample(true);
            bcp.setMedianSmoothLevel(2);
            return bcp;
    }
    }
}
