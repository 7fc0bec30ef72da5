/*
 * Configures a linear imaging setup with serial prefix "WTP" and 128 lines over a 38.4 width. It
 * fills imagingParameter, enhanceParameter and colorParameter before calling loadDefaultParams.
 * Unlike the sector setup in USProbeSS5H, it uses two focus positions per depth slot, five steer
 * angles for both bc and bd, and sets both harmonic flags. It passes no examination presets and
 * leaves the base defaults for line positions in place. Its compounder is a USTCompounder
 * initialised from fixed offset, spacing and angle values plus the per-depth sample scales.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeST1C : USColorExProbe
    {
        public USProbeST1C(string ssid) :base(ssid)
        {
            MakeProbeSN("WTP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // Derived from the same 38.4 width assigned to linearWidth two lines down, so change
            // both together.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // 502 of the 512 samples per line are used in every depth slot.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.originSampleRate = 40000000.0f;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 10;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            enhanceParameter.version = 0;
            enhanceParameter.focusCount = 2;
            // focusCount 2 fills two columns per depth slot, and in each the second position is
            // deeper than the first, e.g. 6 then 15 for slot 0.
            enhanceParameter.focusPos[0, 0] = 6.0f;
            enhanceParameter.focusPos[0, 1] = 15.0f;
            enhanceParameter.focusPos[1, 0] = 9.0f;
            enhanceParameter.focusPos[1, 1] = 20.0f;
            enhanceParameter.focusPos[2, 0] = 12.0f;
            enhanceParameter.focusPos[2, 1] = 25.0f;
            enhanceParameter.focusPos[3, 0] = 15.0f;
            enhanceParameter.focusPos[3, 1] = 30.0f;
            // Harmonic focus rows follow the same two-column layout with their own positions.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4.0f;
            enhanceParameter.harmonicFocusPos[0, 1] = 9.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 9.0f;
            enhanceParameter.harmonicFocusPos[1, 1] = 15.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 9.0f;
            enhanceParameter.harmonicFocusPos[2, 1] = 20.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 12.0f;
            enhanceParameter.harmonicFocusPos[3, 1] = 25.0f;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10.0f;

            colorParameter.version = 0;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Integer result 512 / 2 = 256; this depends on sampleCount being assigned first.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            // 768.0f forces float division: 5120 / 768 is about 6.667, where integer division
            // would give 6.
            colorParameter.bcF0 = (float)(5120 / 768.0f);
            colorParameter.bcWFLevel = 16;
            // bcSteerLevel counts the entries written below: 0, ±7 and ±12.
            colorParameter.bcSteerLevel = 5;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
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
            colorParameter.bdF0 = (float)(5120 / 768.0f);
            // Same five-angle table as the bc steer set above.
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
            // Both flags are true here, while the sector setup clears them.
            colorParameter.bcHarmonicAvailable = true;
            colorParameter.bdHarmonicAvailable = true;

            // Runs after all parameter fields are set, as in the sector setup's constructor.
            loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults run first so the dynamic range and compound settings below take
            // precedence.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
        }
        public override bool Is5GProbe()
        {
            return true;
        }
        internal override BCProcor MakeBCProcor()
        {
            BCProcor ret = base.MakeBCProcor();
            // Only median smoothing is changed; setEnableDoubleSample is not called, so the base
            // processor's setting stands.
            ret.setMedianSmoothLevel(2);
            return ret;
        }
        public override USCompounder MakeCompounder()
        {
            // One SampleScale per depth slot, indexes 0 to 3.
            float[] scales = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                float scale = SampleScale(i);
                scales[i] = scale;
            }
            LineCount();
            int samples = SampleCount();
            float spacing = 0.3f;
            // 7 degrees in radians, about 0.1222, the same magnitude as the ±7 steer entries.
            float theta = (float)Math.PI * 7 / 180;
            int off = 48;
            int longSamples = 80;
            USTCompounder compounder = new USTCompounder();
            // Unlike the sector compounder, this init takes no line count; the sample count is the
            // only value read from the probe.
            compounder.initWithLineSectorOne(off, longSamples, samples, spacing, theta, scales);
            return compounder;
        }
    }
}
