/*
 * Configures a 128-line linear enhance probe, 25.6 wide, with the same depth, focus and frequency
 * tables as USProbeSL3C. On top of those it adds biopsy-angle lookup and its own driver factory.
 * Compounding geometry is exposed through GetPitch and GetCompoundAngle. MakeDriver wires a new
 * USEnhanceDriver with a compounder initialized from this probe, a packager sized to lineCount,
 * this probe itself and a centered BM line.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSL3T : USEnhanceProbe
    {
        /// <summary>
        /// Runs only the base constructor.
        /// </summary>
        protected USProbeSL3T() : base()
        {
        }

        public USProbeSL3T(string ssid) : base(ssid)
        {
            MakeProbeSN("WHP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // Width 25.6 is used for both the sector angle and linearWidth.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;

            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            // 502 of the 512 samples are used at every index 0 to 3.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;

            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 55;

            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 5e7f;

            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            // Two focus columns per row; the harmonic rows below are shallower, for example 4 and
            // 9 against 6 and 12.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 12;

            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 15;

            enhanceParameter.focusPos[2, 0] = 9;
            enhanceParameter.focusPos[2, 1] = 20;

            enhanceParameter.focusPos[3, 0] = 9;
            enhanceParameter.focusPos[3, 1] = 25;

            // 谐波发射聚焦非均匀分布
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 9;

            enhanceParameter.harmonicFocusPos[1, 0] = 6;
            enhanceParameter.harmonicFocusPos[1, 1] = 12;

            enhanceParameter.harmonicFocusPos[2, 0] = 9;
            enhanceParameter.harmonicFocusPos[2, 1] = 15;

            enhanceParameter.harmonicFocusPos[3, 0] = 9;
            enhanceParameter.harmonicFocusPos[3, 1] = 20;

            // Harmonic frequency 14 against fundamental 10.
            enhanceParameter.frequency = 10;
            enhanceParameter.harmonicFrequency = 14;

            // Compounding is enabled here in the constructor, before the presets are built.
            SetDefaultCompound(true);

            string examinationSettingsStr =
                "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";

            MakeExaminationSettings(examinationSettingsStr);
        }

        /// <summary>
        /// Not an override; it returns true for every instance.
        /// </summary>
        public bool biopsyEnhancable()
        {
            return true;
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        /// <summary>
        /// Same pitch and angle values that USProbeSL3C passes to its compounder.
        /// </summary>
        public override float GetPitch()
        {
            return 0.2f;
        }

        public override float GetCompoundAngle()
        {
            return 0.122173056f;
        }

        /// <summary>
        /// Looks up one of eight fixed angles, and any index outside 0 to 7 returns 0, the same as
        /// index 0. For example, index 3 gives 20, while 8 or −1 gives 0. The table is rebuilt on
        /// each call.
        /// </summary>
        public override float GetBiopsyEnhanceAngle(int index)
        {
            int[] angles = new int[] {0, 8, 16, 20, 24, 28, 32, 36};
            if (index >= 0 && index < 8)
            {
                return angles[index];
            }

            return 0;
        }

        /// <summary>
        /// Each call builds a new driver. Its compounder is initialized from this probe, and its
        /// packager gets lineCount with 0 as the second argument. The BM line is set to 128 / 2 =
        /// 64.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USEnhanceDriver driver = new USEnhanceDriver();
            USCompounder compounder = new USCompounder();
            compounder.InitWithProbe(this);
            driver.theCompounder = compounder;
            USPackager packageIndicator = new USPackager(imagingParameter.lineCount, 0);
            driver.thePackager = packageIndicator;
            driver.theProbe = (this);
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }
    }
}
