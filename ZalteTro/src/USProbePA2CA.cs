/*
 * Defines one probe type as a USColorExProbe and sets its parameters. The constructor fills the
 * inherited imaging, enhance and colour parameter blocks, registers per-exam presets from a JSON
 * string, and then calls loadDefaultParams. loadDefaultParams reads lineCount and bcMaxLineCount,
 * so it has to run after those are set. It centres the bc line window and the bd line position on
 * the image, and each computed value is passed to the preferences store as the fallback for its
 * key. The factory overrides adjust the base BC processor, give the packager this probe's line
 * count, and return no compounder.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbePA2CA:USColorExProbe
    {
        public USProbePA2CA(string ssid) : base(ssid)
        {
            this.MakeProbeSN("PAC");

            this.imagingParameter.deadRegion = 0;
            // Degrees converted to radians: 80 × π / 180 ≈ 1.396.
            this.imagingParameter.sectorAngle = (float)(80f * Math.PI / 180f);
            this.imagingParameter.isLinear = false;
            this.imagingParameter.lineCount = 128;
            this.imagingParameter.sampleCount = 512;
            // All four usingSample entries equal sampleCount (512), so every index uses the full
            // sample line.
            this.imagingParameter.usingSample[0] = 512;
            this.imagingParameter.usingSample[1] = 512;
            this.imagingParameter.usingSample[2] = 512;
            this.imagingParameter.usingSample[3] = 512;
            // namicDepth, usingSample and abstractRate are each filled for indices 0 to 3 in the
            // same way.
            this.imagingParameter.namicDepth[0] = 90;
            this.imagingParameter.namicDepth[1] = 130;
            this.imagingParameter.namicDepth[2] = 160;
            this.imagingParameter.namicDepth[3] = 190;
            this.imagingParameter.originSampleRate = (float)40e6;
            this.imagingParameter.abstractRate[0] = 9;
            this.imagingParameter.abstractRate[1] = 13;
            this.imagingParameter.abstractRate[2] = 16;
            this.imagingParameter.abstractRate[3] = 19;
            this.imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            this.enhanceParameter.version = 1;
            this.enhanceParameter.focusCount = 1;
            // focusPos is indexed [row, focus]. Rows 0 to 3 each get only column 0 because
            // focusCount is 1. The harmonic table below repeats the same values.
            this.enhanceParameter.focusPos[0, 0] = 50;
            this.enhanceParameter.focusPos[1, 0] = 50;
            this.enhanceParameter.focusPos[2, 0] = 80;
            this.enhanceParameter.focusPos[3, 0] = 80;
            this.enhanceParameter.harmonicFocusCount = 1;
            this.enhanceParameter.harmonicFocusPos[0, 0] = 50;
            this.enhanceParameter.harmonicFocusPos[1, 0] = 50;
            this.enhanceParameter.harmonicFocusPos[2, 0] = 80;
            this.enhanceParameter.harmonicFocusPos[3, 0] = 80;
            this.enhanceParameter.frequency = 2.20f;
            this.enhanceParameter.harmonicFrequency = 3.6f;
            // A compoundLevel of 1 with a single steer entry of 0 gives one unsteered angle.
            this.enhanceParameter.compoundLevel = 1;
            this.enhanceParameter.compoundSteer[0] = 0;

            this.colorParameter.version = 1;
            this.colorParameter.bcFocusLevel = 4;
            this.colorParameter.bcFocusPos[0] = 50;
            this.colorParameter.bcFocusPos[1] = 50;
            this.colorParameter.bcFocusPos[2] = 80;
            this.colorParameter.bcFocusPos[3] = 80;
            this.colorParameter.bcDeadRegion = 10;
            this.colorParameter.bcMinVolume = 16;
            // This is derived from sampleCount, so it must stay below that assignment. With
            // integer fields, 512 / 3 gives 170.
            this.colorParameter.bcMaxVolume = this.imagingParameter.sampleCount / 3;
            this.colorParameter.bcMinLineCount = 16;
            // This value also sets the width of the default bc line window that loadDefaultParams
            // computes.
            this.colorParameter.bcMaxLineCount = 54;
            this.colorParameter.bcPRFLevel = 4;
            this.colorParameter.bcPRF[0] = 2000;
            this.colorParameter.bcPRF[1] = 2500;
            this.colorParameter.bcPRF[2] = 3200;
            this.colorParameter.bcPRF[3] = 4000;
            this.colorParameter.bcF0 = 2.5f;
            this.colorParameter.bcWFLevel = 16;
            this.colorParameter.bcSteerLevel = 1;
            this.colorParameter.bcSteerAngle[0] = 0;
            this.colorParameter.bdFocusLevel = 4;
            this.colorParameter.bdFocusPos[0] = 50;
            this.colorParameter.bdFocusPos[1] = 50;
            this.colorParameter.bdFocusPos[2] = 80;
            this.colorParameter.bdFocusPos[3] = 80;
            this.colorParameter.bdPRFLevel = 4;
            this.colorParameter.bdPRF[0] = 2000;
            this.colorParameter.bdPRF[1] = 2500;
            this.colorParameter.bdPRF[2] = 3200;
            this.colorParameter.bdPRF[3] = 4000;
            this.colorParameter.bdWaveDiv = 8;
            this.colorParameter.bdF0 = 2.5f;
            this.colorParameter.bdSteerLevel = 1;
            this.colorParameter.bdSteerAngle[0] = 0;
            this.colorParameter.bdVolumeLevel = 3;
            // There are three entries to match bdVolumeLevel 3, and each one halves the last: 255,
            // 128, 64.
            this.colorParameter.bdVolume[0] = 255;
            this.colorParameter.bdVolume[1] = 128;
            this.colorParameter.bdVolume[2] = 64;
            this.colorParameter.bcHarmonicAvailable = true;
            this.colorParameter.bdHarmonicAvailable = true;

            // Per-exam presets in JSON with single-quoted keys. Each exam sets gain, harmonic, dr,
            // enhLevel and focuspos. Only cardiac and urology start with harmonic on.
            string szProbejson = "{\'abdomen\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'gynecology\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'obstetric\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'cardiac\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'urology\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'kidney\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            MakeExaminationSettings(szProbejson);

            // This is called last because the defaults it computes read lineCount and
            // bcMaxLineCount, which are set above.
            this.loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // Base defaults are loaded first, so the probe-specific settings below are applied on
            // top of them.
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(true);
            USPreferences pref = USPreferences.GetInstance();
            // With lineCount 128 and bcMaxLineCount 54, the fallbacks are 64 − 27 − 1 = 36 for the
            // start and 64 + 27 − 1 = 90 for the end. That is a 55-line window, and each value is
            // passed as GetInt's fallback for its key.
            this.bcDefaultLineStart = pref.GetInt(keyBCLineStart(), this.imagingParameter.lineCount / 2 - this.colorParameter.bcMaxLineCount / 2- 1);
            this.bcDefaultLineEnd = pref.GetInt(keyBCLineEnd(), this.imagingParameter.lineCount / 2 + this.colorParameter.bcMaxLineCount / 2 -1);
            // The fallback is the middle line, 128 / 2 = 64.
            this.bdDefaultLinePos = pref.GetInt(keyBDLinePos(), this.imagingParameter.lineCount / 2);
        }
        public override bool Is5GProbe()
        {
            return true;
        }
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            // The processor comes from the base class, and only its smoothing settings and
            // dark-pass filter are changed here.
            procor.setMedianSmoothLevel(2);
            procor.setSmoothDivider(3);
            procor.setMeanSmoothLevel(1);
            procor.EnableDarkPassFilter(true, 48);
            return procor;
        }
        public override USPackager MakePackager()
        {
            // The packager gets this probe's line count and 32.
            return new USPackager(this.imagingParameter.lineCount, 32);
        }
        public override USCompounder MakeCompounder()
        {
            // Returns null, so callers receive no compounder object for this probe.
            return null;
        }

        public override int defaultImageEnhaneMode()
        {
            // The default image enhance mode for this probe is 0.
            return 0;
        }

    }
}
