/*
 * Builds a dual probe with an SX8CTA transducer and an SX1CB transducer, and reports built-in PA
 * support. MakeDriver wraps the current transducer's driver parts in a PA-capable driver that
 * points back at this composite. duplicate rebuilds the probe and carries over the selected
 * transducer and probe A's PA flag.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX8CT : USDTColorExProbe
    {
        protected USProbeSX8CT()
        {
        }

        public USProbeSX8CT(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP");
            var index = probeSSID.IndexOf(" ");
            var ssidA = ssid.Substring(0, index) + "A" + ssid.Substring(index); // SX-8CTA
            // Drops the three characters before the space and appends 1CB, so the text before the
            // space needs at least three characters.
            var ssidB = ssid.Substring(0, index - 3) + "1CB" + ssid.Substring(index); // SX-1CB
            probeA = new USProbeSX8CTA(ssidA);
            probeB = new USProbeSX1CB(ssidB);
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
            var dtPADriver = new USDTPAColorExDriver();
            // The cast requires the current transducer's driver to be a USColorExDriver; if it is
            // not, the cast throws.
            var driver = (USColorExDriver)currentProbe.MakeDriver();
            dtPADriver.thePackager = driver.thePackager;
            dtPADriver.theReverter = driver.theReverter;
            dtPADriver.theCompounder = driver.theCompounder;
            dtPADriver.theBCProcor = driver.theBCProcor;
            dtPADriver.setEnhanceMode(driver.getEnhanceMode());
            dtPADriver.theProbe = this;
            dtPADriver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);
            return dtPADriver;
        }

        public override USColorExProbe duplicate()
        {
            var ret = new USProbeSX8CT(probeSSID);
            if (ret != null)
            {
                ret.transducerIndex = transducerIndex;
                var newProbe = (USProbeSX8CTA)ret.probeA;
                var p = (USProbeSX8CTA)probeA;
                newProbe.setIsPAEnabled(p.isPAEnabled);
                ret.switchTransducer(transducerIndex);
            }
            return ret;
        }
    }
}
