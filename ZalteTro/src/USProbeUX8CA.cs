/*
 * Combines two sub-probes, A and B, named from this probe's SSID, and images through whichever one
 * is current. MakeDriver moves the current sub-probe's driver parts into a PA color driver that
 * points back at this composite. duplicate rebuilds the composite and carries over the transducer
 * index and A's PA flag.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeUX8CA : USDTColorExProbe
    {
        protected USProbeUX8CA() { }

        public USProbeUX8CA(string ssid)
            : base(ssid)
        {
            MakeProbeSN("UXC");
            // The space position comes from probeSSID but is applied to ssid, so "ABC 01" gives
            // "ABCA 01" and "ABCB 01". With no space, p is -1 and Substring throws.
            int p = probeSSID.IndexOf(" ");
            string ssidA = ssid.Substring(0, p) + "A" + ssid.Substring(p);
            string ssidB = ssid.Substring(0, p) + "B" + ssid.Substring(p);
            probeA = new USProbeUX8CAA(ssidA);
            probeB = new USProbeUX8CAB(ssidB);
            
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
            // The cast requires the current sub-probe's driver to be a USColorExDriver.
            USColorExDriver theDriver = (USColorExDriver)currentProbe.MakeDriver();
            driver.thePackager = theDriver.thePackager;
            driver.theReverter = theDriver.theReverter;
            driver.theCompounder = theDriver.theCompounder;
            driver.theBCProcor = theDriver.theBCProcor;
            driver.setEnhanceMode(theDriver.getEnhanceMode());
            driver.theProbe = this;
            // The M line is set to the middle line, for example 64 when lineCount is 128.
            driver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);

            return driver;
       }

        public override USColorExProbe duplicate()
        {
            USProbeUX8CA probe = new USProbeUX8CA(probeSSID);

            if (probe != null)
            {
                probe.transducerIndex = transducerIndex;

                USProbeUX8CAA a = (USProbeUX8CAA)probe.probeA;
                USProbeUX8CAA theA = (USProbeUX8CAA)probeA;
                a.setIsPAEnabled(theA.isPAEnabled);

                // This second switch is needed because the constructor's switchTransducer(0) ran
                // before the index and A's PA flag were copied.
                probe.switchTransducer(transducerIndex);
            }

            return probe;
        }
    }
}
