/*
 * Builds a two-head probe like USProbeSX1CS, but with USProbeSX1CTA as the first head and a
 * second-head name that inserts B before the space instead of replacing a character. It also
 * reports a built-in PA function. Its driver and its copies reuse state from the current head.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSX1CT : USDTColorExProbe
    {
        protected USProbeSX1CT()
        {
        }

        public USProbeSX1CT(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP");
            int idx = probeSSID.IndexOf(" ");
            string pSSID = ssid.Substring(0, idx) + "A" + ssid.Substring(idx);
            string lSSID = ssid.Substring(0, idx) + "B" + ssid.Substring(idx);

            probeA = new USProbeSX1CTA(pSSID);
            probeB = new USProbeSX1CB(lSSID);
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

            // The current head's driver must be a USColorExDriver, or the cast throws. Its parts
            // move to the new driver, whose theProbe is set to the composite and whose BM line is
            // the head's middle line, 64 for 128 lines.
            USColorExDriver drv = (USColorExDriver)currentProbe.MakeDriver();

            driver.thePackager = drv.thePackager;
            driver.theReverter = drv.theReverter;
            driver.theCompounder = drv.theCompounder;
            driver.theBCProcor = drv.theBCProcor;
            driver.setEnhanceMode(drv.getEnhanceMode());
            driver.theProbe = this;
            driver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);
            return driver;
        }

        public override USColorExProbe duplicate()
        {
            USProbeSX1CT probe = new USProbeSX1CT(probeSSID);
            if (probe != null)
            {
                // The copy takes the head index and probeA's PA flag before switchTransducer
                // selects that head again.
                probe.transducerIndex = transducerIndex;
                ((USProbeSX1CTA)probe.probeA).setIsPAEnabled(((USProbeSX1CTA)probeA).isPAEnabled);
                probe.switchTransducer(transducerIndex);
            }
            return probe;
        }
    }
}
