/*
 * Builds a dual-transducer probe from two sub-probes, USProbeSX8CTA and USProbeKX1CTB, and starts
 * on transducer 0. MakeDriver assembles a USDTPAColorExDriver from parts of whichever transducer
 * is current. duplicate rebuilds the probe from its SSID and copies the transducer index and the A
 * probe's PA-enabled flag.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeUX1CA : USDTColorExProbe
    {
        protected USProbeUX1CA() { }

        public USProbeUX1CA(string ssid) : base(ssid)
        {
             MakeProbeSN("UXC");

            // Find file prefix
            int index = probeSSID.IndexOf(" ");
            // The index is found in probeSSID but used to cut ssid. With no space, IndexOf returns
            // -1 and Substring(0, -1) throws ArgumentOutOfRangeException.
            string prefixA = ssid.Substring(0, index) + ssid.Substring(index);
            string prefixB = ssid.Substring(0, index) + ssid.Substring(index);

            probeA = new USProbeSX8CTA(prefixA);
            probeB = new USProbeKX1CTB(prefixB);

            switchTransducer(0);
        }

        public override bool Is5GProbe() { return true; }

        public override bool buildInPAFunction()
        {
            return true;
        }

        public override USDriver MakeDriver()
        {
            USDTPAColorExDriver driver = new USDTPAColorExDriver();

            // The parts come from the transducer that is current at call time. The cast throws
            // InvalidCastException if its driver is not a USColorExDriver.
            USColorExDriver refDriver = (USColorExDriver)currentProbe.MakeDriver();
            driver.thePackager = refDriver.thePackager;
            driver.theReverter = refDriver.theReverter;
            driver.theCompounder = refDriver.theCompounder;
            driver.theBCProcor = refDriver.theBCProcor;
            driver.setEnhanceMode(refDriver.getEnhanceMode());
            driver.theProbe = this;
            // Selects the current transducer's middle line: 256 lines would give 128.
            driver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);

            return driver;
        }

        public override USColorExProbe duplicate()
        {
            USProbeUX1CA probe = new USProbeUX1CA(probeSSID);

            if (probe != null)
            {
                probe.transducerIndex = transducerIndex;
                ((USProbeSX8CTA)probe.probeA).setIsPAEnabled(((USProbeSX8CTA)probeA).isPAEnabled);
                ((USProbeSX8CTA)probe.probeA).MakePackager();
                // Runs after the index and the PA flag are copied, so the copy ends on the same
                // transducer as the original.
                probe.switchTransducer(transducerIndex);
            }

            return probe;
        }
    }
}
