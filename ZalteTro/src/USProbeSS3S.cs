/*
 * Describes a sector probe model on top of USEnhanceProbe that sets no color parameters. The
 * constructor fills imagingParameter and a two-focus enhanceParameter setup, then registers exam
 * presets from JSON. Unlike the color models in this document, it does not call loadDefaultParams
 * itself. MakeDriver takes the driver built by the base and turns on flip-over in its packager
 * before returning it.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS3S : USEnhanceProbe
    {
        protected USProbeSS3S()
        {
        }

        public USProbeSS3S(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            // Same sector geometry as the color models: 60 dead region, 60-degree sector, 160
            // lines of 512 samples.
            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = (float)(Math.PI / 3.0);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // The last two depths, 200 and 280, are shallower than the 220 and 305 used by the
            // 40e6 models.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 200;
            imagingParameter.namicDepth[3] = 280;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            // A 50e6 sample rate with abstractRate 11, 20, 25, 36, where the 40e6 models use 9,
            // 16, 22, 31.
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 11;
            imagingParameter.abstractRate[1] = 20;
            imagingParameter.abstractRate[2] = 25;
            imagingParameter.abstractRate[3] = 36;

            // focusCount 2 fills both columns of every row: row 0 holds 20 and 60, and row 3 holds
            // 50 and 100.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 20;
            enhanceParameter.focusPos[0, 1] = 60;
            enhanceParameter.focusPos[1, 0] = 30;
            enhanceParameter.focusPos[1, 1] = 70;
            enhanceParameter.focusPos[2, 0] = 40;
            enhanceParameter.focusPos[2, 1] = 80;
            enhanceParameter.focusPos[3, 0] = 50;
            enhanceParameter.focusPos[3, 1] = 100;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 20;
            enhanceParameter.harmonicFocusPos[0, 1] = 60;
            enhanceParameter.harmonicFocusPos[1, 0] = 30;
            enhanceParameter.harmonicFocusPos[1, 1] = 70;
            enhanceParameter.harmonicFocusPos[2, 0] = 40;
            enhanceParameter.harmonicFocusPos[2, 1] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 50;
            enhanceParameter.harmonicFocusPos[3, 1] = 100;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5;

            var json = @"{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},
'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},
'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},
'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},
'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},
'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";

            // The presets are the same text as in USProbeSS3HS.
            MakeExaminationSettings(json);
        }

        public override USDriver MakeDriver()
        {
            // The local named thePackager is the USDriver. Flip-over is switched on in its
            // thePackager member, so every driver returned from here has it enabled.
            var thePackager = base.MakeDriver();
            thePackager.thePackager.EnableFlipOver(true);
            return thePackager;
        }
    }
}
