/*
 * Defines a USEnhanceProbe, so it has imaging and enhance parameters but no colour parameter
 * block. The constructor sets a wide sector, three foci on every row and per-exam presets.
 * MakeDriver takes the base driver and turns on flip-over in its packager.
 */
using System;
namespace ZalteTro.ZalteTro
{
    public class USProbeSC1S:USEnhanceProbe
    {
        /// <summary>
        /// Lets a derived class skip all of the ssid constructor's setup.
        /// </summary>
        protected USProbeSC1S()
        {
        }

        public USProbeSC1S(string ssid) :base(ssid)
        {
            this.MakeProbeSN("WCP");

            this.imagingParameter.deadRegion = 10;
            // Degrees converted to radians: 145.53 × π / 180 ≈ 2.540.
            this.imagingParameter.sectorAngle = (float)(145.53f * Math.PI / 180f);
            this.imagingParameter.isLinear = false;
            // A linearWidth of 0 goes with isLinear being false.
            this.imagingParameter.linearWidth = 0;
            this.imagingParameter.lineCount = 128;
            this.imagingParameter.sampleCount = 512;
            this.imagingParameter.usingSample[0] = 512;
            this.imagingParameter.usingSample[1] = 512;
            this.imagingParameter.usingSample[2] = 512;
            this.imagingParameter.usingSample[3] = 512;
            this.imagingParameter.namicDepth[0] = 40;
            this.imagingParameter.namicDepth[1] = 60;
            this.imagingParameter.namicDepth[2] = 80;
            this.imagingParameter.namicDepth[3] = 100;
            // This probe uses map table 5 instead of the 4 used by the other probes in these
            // files.
            this.imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);

            // The sample rate is 50e6 here, compared with 40e6 for the other probes.
            this.imagingParameter.originSampleRate = (float)50e6;
            this.imagingParameter.abstractRate[0] = 5;
            this.imagingParameter.abstractRate[1] = 8;
            this.imagingParameter.abstractRate[2] = 10;
            this.imagingParameter.abstractRate[3] = 13;

            // Three foci at 10, 20 and 40 are set identically for rows 0 to 3. The harmonic table
            // below repeats the same values.
            this.enhanceParameter.focusCount = 3;
            this.enhanceParameter.focusPos[0, 0] = 10;
            this.enhanceParameter.focusPos[0, 1] = 20;
            this.enhanceParameter.focusPos[0, 2] = 40;
            this.enhanceParameter.focusPos[1, 0] = 10;
            this.enhanceParameter.focusPos[1, 1] = 20;
            this.enhanceParameter.focusPos[1, 2] = 40;
            this.enhanceParameter.focusPos[2, 0] = 10;
            this.enhanceParameter.focusPos[2, 1] = 20;
            this.enhanceParameter.focusPos[2, 2] = 40;
            this.enhanceParameter.focusPos[3, 0] = 10;
            this.enhanceParameter.focusPos[3, 1] = 20;
            this.enhanceParameter.focusPos[3, 2] = 40;
            this.enhanceParameter.harmonicFocusCount = 3;
            this.enhanceParameter.harmonicFocusPos[0, 0] = 10;
            this.enhanceParameter.harmonicFocusPos[0, 1] = 20;
            this.enhanceParameter.harmonicFocusPos[0, 2] = 40;
            this.enhanceParameter.harmonicFocusPos[1, 0] = 10;
            this.enhanceParameter.harmonicFocusPos[1, 1] = 20;
            this.enhanceParameter.harmonicFocusPos[1, 2] = 40;
            this.enhanceParameter.harmonicFocusPos[2, 0] = 10;
            this.enhanceParameter.harmonicFocusPos[2, 1] = 20;
            this.enhanceParameter.harmonicFocusPos[2, 2] = 40;
            this.enhanceParameter.harmonicFocusPos[3, 0] = 10;
            this.enhanceParameter.harmonicFocusPos[3, 1] = 20;
            this.enhanceParameter.harmonicFocusPos[3, 2] = 40;
            this.enhanceParameter.frequency = 6.5f;
            this.enhanceParameter.harmonicFrequency = 8f;

            // Per-exam presets in JSON. Only cardiac and urology start with harmonic on.
            string szProbejson = "{\'abdomen\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':3}," +
                                 "\'gynecology\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'obstetric\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'cardiac\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'urology\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}," +
                                 "\'kidney\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            // The constructor ends once the presets are registered.
            MakeExaminationSettings(szProbejson);
        }
        public bool isRevertProbe()
        {
            // Always returns true for this probe.
            return true;
        }
        public override USDriver MakeDriver()
        {
            // The base driver is built first so its packager exists before flip-over is enabled on
            // it.
            USDriver driver = base.MakeDriver();
            driver.thePackager.EnableFlipOver(true);
            return driver;
        }
    }
}
