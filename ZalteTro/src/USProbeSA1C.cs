/*
 * Defines a USColorExProbe with a narrow sector and 256 lines. The constructor fills the imaging,
 * enhance and colour parameter blocks, registers per-exam presets, and calls loadDefaultParams
 * last. MakeCompounder keeps a single compounder in a static field, so every instance of this
 * class shares the first one that is built. compoundCodeToIndex takes a compound index from bits 4
 * to 6 of an angle code byte.
 */
using System;
namespace ZalteTro.ZalteTro
{
    public class USProbeSA1C:USColorExProbe
    {
        /// <summary>
        /// Lets a derived class be built without running any of the setup in the ssid constructor.
        /// </summary>
        protected USProbeSA1C()
        { 
        }

        public USProbeSA1C(string ssid) :base(ssid)
        {
            MakeProbeSN("WAP");

            // This is negative here, unlike the other probes in these files.
            this.imagingParameter.deadRegion = -360;
            // Degrees converted to radians: 11.47 × π / 180 ≈ 0.2002.
            this.imagingParameter.sectorAngle = (float)(11.47f * Math.PI / 180f);
            this.imagingParameter.isLinear = false;
            this.imagingParameter.lineCount = 256;
            this.imagingParameter.sampleCount = 512;
            this.imagingParameter.usingSample[0] = 512;
            this.imagingParameter.usingSample[1] = 512;
            this.imagingParameter.usingSample[2] = 512;
            this.imagingParameter.usingSample[3] = 512;
            this.imagingParameter.namicDepth[0] = 20;
            this.imagingParameter.namicDepth[1] = 40;
            this.imagingParameter.namicDepth[2] = 60;
            this.imagingParameter.namicDepth[3] = 100;
            this.imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            this.imagingParameter.originSampleRate = (float)40e6;
            this.imagingParameter.abstractRate[0] = 2;
            this.imagingParameter.abstractRate[1] = 4;
            this.imagingParameter.abstractRate[2] = 6;
            this.imagingParameter.abstractRate[3] = 10;


            this.enhanceParameter.version = 1;
            // With two foci, every row fills columns 0 and 1, with the nearer focus first. The
            // harmonic table matches except row 3, whose second focus is 35 instead of 40.
            this.enhanceParameter.focusCount = 2;
            this.enhanceParameter.focusPos[0, 0] = 10;
            this.enhanceParameter.focusPos[0, 1] = 20;
            this.enhanceParameter.focusPos[1, 0] = 10;
            this.enhanceParameter.focusPos[1, 1] = 25;
            this.enhanceParameter.focusPos[2, 0] = 15;
            this.enhanceParameter.focusPos[2, 1] = 30;
            this.enhanceParameter.focusPos[3, 0] = 15;
            this.enhanceParameter.focusPos[3, 1] = 40;
            this.enhanceParameter.harmonicFocusCount = 2;
            this.enhanceParameter.harmonicFocusPos[0, 0] = 10;
            this.enhanceParameter.harmonicFocusPos[0, 1] = 20;
            this.enhanceParameter.harmonicFocusPos[1, 0] = 10;
            this.enhanceParameter.harmonicFocusPos[1, 1] = 25;
            this.enhanceParameter.harmonicFocusPos[2, 0] = 15;
            this.enhanceParameter.harmonicFocusPos[2, 1] = 30;
            this.enhanceParameter.harmonicFocusPos[3, 0] = 15;
            this.enhanceParameter.harmonicFocusPos[3, 1] = 35;
            // Three steer entries (0, 7, −7) match compoundLevel 3.
            this.enhanceParameter.compoundLevel = 3;
            this.enhanceParameter.compoundSteer[0] = 0;
            this.enhanceParameter.compoundSteer[1] = 7;
            this.enhanceParameter.compoundSteer[2] = -7;
            this.enhanceParameter.frequency = 7.5f;
            this.enhanceParameter.harmonicFrequency = 10f;


            this.colorParameter.version = 1;
            this.colorParameter.bcFocusLevel = 4;
            this.colorParameter.bcFocusPos[0] = 10;
            this.colorParameter.bcFocusPos[1] = 20;
            this.colorParameter.bcFocusPos[2] = 30;
            this.colorParameter.bcFocusPos[3] = 40;
            this.colorParameter.bcDeadRegion =  20;
            this.colorParameter.bcMinVolume = 16;
            // With integer fields, multiplying first matters: 512 × 2 / 5 = 204, whereas computing
            // 2 / 5 first would give 0.
            this.colorParameter.bcMaxVolume = this.imagingParameter.sampleCount * 2 / 5;
            this.colorParameter.bcMinLineCount = 16;
            this.colorParameter.bcMaxLineCount = 64;
            this.colorParameter.bcPRFLevel = 4;
            this.colorParameter.bcPRF[0] = 1250;
            this.colorParameter.bcPRF[1] = 2000;
            this.colorParameter.bcPRF[2] = 3200;
            this.colorParameter.bcPRF[3] = 4000;
            // The f suffix makes this float division, about 6.667. Without it, 20 / 3 would be
            // integer division and give 6.
            this.colorParameter.bcF0 = 20f / 3;
            this.colorParameter.bcWFLevel = 16;
            // Three steer angles match bcSteerLevel 3. The bd steer settings below repeat them.
            this.colorParameter.bcSteerLevel = 3;
            this.colorParameter.bcSteerAngle[0] = 0;
            this.colorParameter.bcSteerAngle[1] = 7;
            this.colorParameter.bcSteerAngle[2] = -7;
            this.colorParameter.bcHarmonicAvailable = false;
            this.colorParameter.bdFocusLevel = 4;
            this.colorParameter.bdFocusPos[0] = 10;
            this.colorParameter.bdFocusPos[1] = 20;
            this.colorParameter.bdFocusPos[2] = 30;
            this.colorParameter.bdFocusPos[3] = 40;
            this.colorParameter.bdPRFLevel = 4;
            this.colorParameter.bdPRF[0] = 1250;
            this.colorParameter.bdPRF[1] = 2000;
            this.colorParameter.bdPRF[2] = 3200;
            this.colorParameter.bdPRF[3] = 4000;
            this.colorParameter.bdWaveDiv = 8;
            this.colorParameter.bdF0 = 20f / 3;
            this.colorParameter.bdSteerLevel = 3;
            this.colorParameter.bdSteerAngle[0] = 0;
            this.colorParameter.bdSteerAngle[1] = 7;
            this.colorParameter.bdSteerAngle[2] = -7;
            this.colorParameter.bdVolumeLevel = 3;
            this.colorParameter.bdVolume[0] = 255;
            this.colorParameter.bdVolume[1] = 128;
            this.colorParameter.bdVolume[2] = 64;
            this.colorParameter.bdHarmonicAvailable = false;

            // Per-exam presets in JSON. msk is the only exam with harmonic off and dr 80; all the
            // others use dr 70.
            string szProbejson = "{\'thyroid\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'smallparts\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'pediatrics\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'vascular\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'carotid\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'breast\':{\'gain\':80,\'harmonic\':true,\'dr\':70,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'msk\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            MakeExaminationSettings(szProbejson);

            // This is called last so the defaults are built on the parameters set above.
            this.loadDefaultParams();
        }

        public override void loadDefaultParams()
        {
            // No bc line window is set here, so the values from base.loadDefaultParams stay in
            // effect.
            base.loadDefaultParams();
            this.SetBdDefaultDynamicRange(40);
            this.SetDefaultCompound(true);
        }
        public override bool Is5GProbe()
        {
            return true;
        }
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();
            procor.setMedianSmoothLevel(2);
            return procor;
        }
        public override USPackager MakePackager()
        {
            // Same packager as the other probes, but with a third argument of 1.
            return new USPackager(this.imagingParameter.lineCount, 32,1);
        }
        /// <summary>
        /// This field is static, so one compounder is shared by every USProbeSA1C instance.
        /// </summary>
        private static USCompounder compounder = null;
        public override USCompounder MakeCompounder()
        {
            // Fills four scale values from SampleScale for indices 0 to 3.
            float[] abstractRates = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = SampleScale(i);
                abstractRates[i] = scale;
            }
            int lineCount = this.LineCount();
            int sampleCount = this.SampleCount();
            // These constants are passed unchanged to initWithLine.
            float extremeAngle = -360f;
            float imagePos = 0.20018928f;
            double sectorAngle = 0.12217304763960307;
            // The compounder is built only on the first call, using that caller's line and sample
            // counts. Every later call, from any instance, returns the same object and ignores the
            // values computed above.
            if (compounder == null)
            {
                compounder = new USCompounder ();
                compounder.initWithLine(lineCount, sampleCount, extremeAngle, imagePos, sectorAngle, abstractRates);
            }
            return compounder;
        }
        public override int defaultImageEnhaneMode()
        {
            // The default image enhance mode for this probe is 2.
            return 2;
        }
        public override int compoundCodeToIndex(Byte cmpdAngleCode)
        {
            // Masks bits 4 to 6 and shifts them down, giving 0 to 7. For example, 0x25 → 0x20 → 2,
            // and 0x7F → 0x70 → 7.
            return (cmpdAngleCode & 0x70) >>4;
        }

    }
}
