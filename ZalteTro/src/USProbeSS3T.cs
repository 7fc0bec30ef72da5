/*
 * Describes a sector probe model on USEnhanceProbe. Its constructor sets the same imaging and
 * two-focus enhance values as USProbeSS3S but registers no exam presets and sets no color
 * parameters. MakeDriver enables flip-over on the packager of the driver the base builds.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS3T : USEnhanceProbe
    {
        /// <summary>
        /// Assigns none of the values the public constructor sets; only derived classes can reach
        /// it.
        /// </summary>
        protected USProbeSS3T()
        {
        }

        public USProbeSS3T(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            // Sector geometry with 160 lines of 512 samples and a 60-degree angle.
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
            // Depths 90, 160, 200, 280 pair with the 50e6 sample rate set below.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 200;
            imagingParameter.namicDepth[3] = 280;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 11;
            imagingParameter.abstractRate[1] = 20;
            imagingParameter.abstractRate[2] = 25;
            imagingParameter.abstractRate[3] = 36;

            // Two focal positions per row, columns 0 and 1, from 20/60 in row 0 to 50/100 in row
            // 3.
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
            // The constructor ends here, with neither MakeExaminationSettings nor
            // loadDefaultParams called.
            enhanceParameter.harmonicFrequency = 5;
        }

        public override USDriver MakeDriver()
        {
            // The local holds the USDriver; flip-over is enabled on its thePackager member before
            // the driver is returned.
            var thePackager = base.MakeDriver();
            thePackager.thePackager.EnableFlipOver(true);
            return thePackager;
        }
    }
}
