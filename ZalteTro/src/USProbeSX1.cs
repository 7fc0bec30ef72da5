/*
 * Models one probe with two transducers whose parameters are swapped in place.
 * SetTransducerSelection records the choice and then rewrites imagingParameter and
 * enhanceParameter from selectTransducer_A (linear) or selectTransducer_B (sector). The
 * constructor starts on A. Switching rewrites only these tables and touches no object already
 * built from them. MakeDriver additionally turns on flip-over in the driver's packager.
 */
using System;

namespace ZalteTro.ZalteTro
{
    // A: 160L形状 7.5-10MHz    B: 160C形状 3.2-5MHz
    public class USProbeSX1 : USDoubleTransducerProbe
    {
        /// <summary>
        /// Assigns no parameters and selects no transducer.
        /// </summary>
        protected USProbeSX1()
        {

        }

        public USProbeSX1(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP");
            // A is applied here, so a new instance always starts with the linear parameters.
            SetTransducerSelection(TRANSDUCER_SELECTION_A);
        }

        // switchTransducer
        public override void SetTransducerSelection(int transducerSelection)
        {
            // The field is stored before the tables are rewritten. Any value other than
            // TRANSDUCER_SELECTION_A, including an unknown one, takes the B branch.
            this.transducerSelection = transducerSelection;
            if (transducerSelection == TRANSDUCER_SELECTION_A)
            {
                selectTransducer_A();
            }
            else 
            {
                selectTransducer_B();
            }
        }

        // 160L 

        protected void selectTransducer_A()
        {
            // Linear setup: the 33.6 width goes to both the sector-angle helper and linearWidth.
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(33.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 33.6f;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // All four modes use the full 512 samples.
            imagingParameter.usingSample[OPERATE_MODE_STANDARD] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FINE] = 512;
            imagingParameter.usingSample[OPERATE_MODE_HW] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FHW] = 512;
            imagingParameter.namicDepth[OPERATE_MODE_STANDARD] = 20;
            imagingParameter.namicDepth[OPERATE_MODE_FINE] = 30;
            imagingParameter.namicDepth[OPERATE_MODE_HW] = 40;
            imagingParameter.namicDepth[OPERATE_MODE_FHW] = 60;
            // Both transducers use extended map table 5 and a 50 MHz origin rate; they differ
            // mainly in geometry, depth and abstractRate.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50 * ORIGIN_RATE_TO_M; // 50MHz or 1500M/sec
            imagingParameter.abstractRate[OPERATE_MODE_STANDARD] = 3;
            imagingParameter.abstractRate[OPERATE_MODE_FINE] = 4;
            imagingParameter.abstractRate[OPERATE_MODE_HW] = 5;
            imagingParameter.abstractRate[OPERATE_MODE_FHW] = 8;

            // Three focuses per mode fill columns 0 to 2, each set deepening with the mode.
            enhanceParameter.focusCount = 3;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD,0] = 6;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD,1] = 15;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD,2] = 25;
            
            enhanceParameter.focusPos[OPERATE_MODE_FINE, 0] = 10;
            enhanceParameter.focusPos[OPERATE_MODE_FINE,1] = 20;
            enhanceParameter.focusPos[OPERATE_MODE_FINE,2] = 30;
            
            enhanceParameter.focusPos[OPERATE_MODE_HW, 0] = 10;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 1] = 25;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 2] = 35;
            
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 0] = 10;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 1] = 25;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 2] = 40;

            // Harmonic imaging uses two focuses, the first two of the fundamental ones except in
            // FHW, where the second is 35.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_STANDARD, 0] = 6;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_STANDARD, 1] = 15;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FINE, 0] = 10;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FINE, 1] = 20;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_HW, 0] = 10;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_HW, 1] = 25;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FHW, 0] = 10;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FHW, 1] = 35;
            
            enhanceParameter.frequency = 7.5f; // 7.5MHZ
            enhanceParameter.harmonicFrequency = 10.0f; // 10.0MHZ
        }

        // 160C

        protected void selectTransducer_B()
        {
            // Sector setup: deadRegion 60 and 60 degrees converted to radians, about 1.047;
            // linearWidth 0 and isLinear false.
            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = 60 * ((float)Math.PI / 180);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[OPERATE_MODE_STANDARD] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FINE] = 512;
            imagingParameter.usingSample[OPERATE_MODE_HW] = 512;
            imagingParameter.usingSample[OPERATE_MODE_FHW] = 512;
            // Depths run 90, 160, 200, 240 against abstractRate 11, 20, 25, 30, far deeper than
            // the linear side's 20 to 60.
            imagingParameter.namicDepth[OPERATE_MODE_STANDARD] = 90;
            imagingParameter.namicDepth[OPERATE_MODE_FINE] = 160;
            imagingParameter.namicDepth[OPERATE_MODE_HW] = 200;
            imagingParameter.namicDepth[OPERATE_MODE_FHW] = 240;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50 * ORIGIN_RATE_TO_M; // 50MHz or 1500M/sec
            imagingParameter.abstractRate[OPERATE_MODE_STANDARD] = 11;
            imagingParameter.abstractRate[OPERATE_MODE_FINE] = 20;
            imagingParameter.abstractRate[OPERATE_MODE_HW] = 25;
            imagingParameter.abstractRate[OPERATE_MODE_FHW] = 30;
           

            // Again three focuses per mode, overwriting every focus slot that A filled.
            enhanceParameter.focusCount = 3;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD, 0] = 20;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD, 1] = 40;
            enhanceParameter.focusPos[OPERATE_MODE_STANDARD, 2] = 60;
            enhanceParameter.focusPos[OPERATE_MODE_FINE, 0] = 30;
            enhanceParameter.focusPos[OPERATE_MODE_FINE, 1] = 50;
            enhanceParameter.focusPos[OPERATE_MODE_FINE, 2] = 70;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 0] = 30;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 1] = 60;
            enhanceParameter.focusPos[OPERATE_MODE_HW, 2] = 80;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 0] = 30;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 1] = 60;
            enhanceParameter.focusPos[OPERATE_MODE_FHW, 2] = 100;
            
            // Only slot 0 is written and harmonicFocusCount drops to 1. A slot 1 value left by an
            // earlier A selection stays in the array.
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_STANDARD,0] = 30;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FINE,0] = 50;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_HW,0 ] = 60;
            enhanceParameter.harmonicFocusPos[OPERATE_MODE_FHW,0] = 80;
            enhanceParameter.frequency = 3.2f; // 3.2MHz
            enhanceParameter.harmonicFrequency = 5.0f; // 5MHZ
        }

        /// <summary>
        /// Builds the base driver, then enables flip-over on its packager before returning it.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USDriver ud = base.MakeDriver();
            ud.thePackager.EnableFlipOver(true);
            return ud;
        }
    }
}
