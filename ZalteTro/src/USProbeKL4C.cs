/*
 * Configures a linear probe with 128 lines by filling the base class's imaging, enhancement and
 * color-flow tables, then registering per-exam presets from a JSON string. The constructor calls
 * loadDefaultParams last. That order matters because the fallback line positions read there come
 * from lineCount. The remaining overrides change the processing objects the base class builds: the
 * BC processor gets fixed smoothing options, and the compounder is set up from the probe's line
 * and sample counts plus a fixed pitch and steer angle.
 */
using System;
using ZalteTro.Cal;
using ZalteTro.Util;
using Newtonsoft.Json;

namespace ZalteTro.ZalteTro
{
    public class USProbeKL4C : USColorExProbe
    {
        /// <summary>
        /// The parameterless constructor sets no parameter tables; only the ssid constructor
        /// configures the probe.
        /// </summary>
        protected USProbeKL4C(){
            
        }

        public USProbeKL4C(string ssid) : base(ssid) {

            MakeProbeSN("KHB");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The sector angle is derived from the width 25.6, which is also stored in linearWidth
            // two lines below, so the two values must change together.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            //5G最大深度取502, 2G最大深度取603
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            //5G最大深度取502, 2G最大深度取603
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 80;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            //2G--80MHz， 5G--40MHz
            imagingParameter.originSampleRate = 40 * 1000 * 1000;
            imagingParameter.abstractRate[0] = 2;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 6;
            imagingParameter.abstractRate[3] = 8;


            // Each focusPos row belongs to one of the four depth steps, and focusCount 2 means
            // columns 0 and 1 of every row are filled; depth step 0, for example, uses 6 and 15.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0,0] = 6;
            enhanceParameter.focusPos[0,1] = 15;
            enhanceParameter.focusPos[1,0] = 9;
            enhanceParameter.focusPos[1,1] = 20;
            enhanceParameter.focusPos[2,0] = 12;
            enhanceParameter.focusPos[2,1] = 25;
            enhanceParameter.focusPos[3,0] = 15;
            enhanceParameter.focusPos[3,1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0,0] = 4;
            enhanceParameter.harmonicFocusPos[0,1] = 9;
            enhanceParameter.harmonicFocusPos[1,0] = 9;
            enhanceParameter.harmonicFocusPos[1,1] = 15;
            enhanceParameter.harmonicFocusPos[2,0] = 9;
            enhanceParameter.harmonicFocusPos[2,1] = 20;
            enhanceParameter.harmonicFocusPos[3,0] = 12;
            enhanceParameter.harmonicFocusPos[3,1] = 25;
            enhanceParameter.frequency = 10;
            enhanceParameter.harmonicFrequency = 14;

            //微血管
            colorParameter.bcFocusLevel = 4;
            // bcFocusPos holds one entry per focus level, so its four entries must stay in step
            // with bcFocusLevel 4.
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 25;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // bcMaxVolume follows sampleCount, so it has to be set after sampleCount: 512 / 2
            // gives 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 6.6666665f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            // The five steer entries pair with bcSteerLevel 5: index 0 is straight, indices 1 and
            // 2 are +7 and +12, and indices 3 and 4 are -7 and -12.
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;
            //血流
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
            // bdVolume holds three entries to match bdVolumeLevel 3.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;
            // The per-exam presets use single-quoted JSON, which Newtonsoft.Json accepts. Every
            // exam sets the same five keys, and only msk turns harmonic off and raises dr to 80.
            String examjson = "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},"
                + "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},"
                + "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(examjson);

            // This runs last because the defaults computed there read lineCount and other tables
            // filled above.
            loadDefaultParams();
        }

       
     
        public override void loadDefaultParams()
        {
            // The base defaults are applied first and then overridden here with dynamic range 40
            // and compound on; the reverse order would let the base values win.
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
            USPreferences preferences = USPreferences.GetInstance();
            // GetInt returns the stored preference or else the fallback. With 128 lines the
            // fallbacks are 64 - 30 = 34 for the start, 64 + 30 = 94 for the end and 64 for the BD
            // line.
            bcDefaultLineStart = preferences.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preferences.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = preferences.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
        internal override BCProcor MakeBCProcor()
        {
            // The processor built by the base class is kept, and only three of its options are
            // changed.
            BCProcor bcProcor = base.MakeBCProcor();

            bcProcor.setEnableDoubleLine(false);
            bcProcor.setEnableDoubleSample(true);
            bcProcor.setMedianSmoothLevel(2);

            return bcProcor;
        }
        public override USCompounder MakeCompounder()
        {
            // This gets one scale per depth step, indices 0 to 3, read through SampleScale.
            float[] sampleScale = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = this.SampleScale(i);
                sampleScale[i] = scale;
            }

            int lineCount = this.LineCount();
            int sampleCount = this.SampleCount();

            float pitch = 0.2f;
            // This angle is about 7 degrees in radians, which equals the ±7 compound steer used by
            // other probes in this family.
            float angle = 0.122173056f;

            // A fresh compounder is created on every call, unlike the static one cached in
            // USProbeKW1C.
            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScale);

            return compounder;
        }
    }
}
