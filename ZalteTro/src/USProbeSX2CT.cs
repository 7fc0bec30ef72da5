/*
 * Pairs a USProbeSX1CTA A side with a USProbeSX2CB B side and reports built-in PA support.
 * MakeDriver wraps the selected sub-probe's driver parts in a USDTPAColorExDriver that points back
 * at this composite. duplicate rebuilds the pair, carrying over the active transducer index and
 * the A side's PA flag.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX2CT: USDTColorExProbe
    {
        protected USProbeSX2CT() { }

        public USProbeSX2CT(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP"); // 探头类型

            int firstSpacePos = probeSSID.IndexOf(" ");
            string probeAssid = ssid.Substring(0, firstSpacePos) + "A" + ssid.Substring(firstSpacePos);
            // Unlike the A identifier, B replaces the character just before the space instead of
            // inserting one, so "abc 123" gives "abcA 123" and "abB 123".
            string probeBssid = ssid.Substring(0, firstSpacePos-1) + "B" + ssid.Substring(firstSpacePos);

            probeA = new USProbeSX1CTA(probeAssid);
            probeB = new USProbeSX2CB(probeBssid);
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        public override bool buildInPAFunction()
        {
            return true;
        }

        public override USDriver MakeDriver()
        {
            USDTPAColorExDriver driver = new USDTPAColorExDriver();
            // The parts come from whichever sub-probe is current, and the cast throws
            // InvalidCastException if its driver is not a USColorExDriver. The BM line is the
            // middle line of that sub-probe, which is 64 for the 128-line B side.
            USColorExDriver driverA=(USColorExDriver)currentProbe.MakeDriver();
            driver.thePackager = driverA.thePackager;
            driver.theReverter = driverA.theReverter;
            driver.theCompounder = driverA.theCompounder;
            driver.theBCProcor = driverA.theBCProcor;
            driver.setEnhanceMode(driverA.getEnhanceMode());
            driver.theProbe = this;
            driver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);

            return driver;
        }

        public override USColorExProbe duplicate()
        {
            USProbeSX2CT ptr = new USProbeSX2CT(probeSSID);

            if (ptr != null)
            {
                // The constructor has already selected transducer 0. The PA flag is copied onto
                // the new A side before switchTransducer restores this probe's index.
                ptr.transducerIndex = this.transducerIndex;
                USProbeSX1CTA pa1 = (USProbeSX1CTA)ptr.probeA;
                USProbeSX1CTA pa2 = (USProbeSX1CTA)this.probeA;
                pa1.setIsPAEnabled(pa2.isPAEnabled);

                ptr.switchTransducer(this.transducerIndex);
            }

            return ptr;
        }
    }
}
