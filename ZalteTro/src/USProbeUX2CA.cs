/*
 * Uses the same dual-transducer structure as UX1CA, but with USProbeUX2CAA and USProbeUX2CAB
 * sub-probes. Their SSIDs get an A or a B inserted before the first space. duplicate copies only
 * the transducer index.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeUX2CA : USDTColorExProbe
    {
        protected USProbeUX2CA() { }


        public USProbeUX2CA(string ssid) : base(ssid)
        {
             MakeProbeSN("UXC");
			
            // Find file prefix
            int index = probeSSID.IndexOf(" ");
            // When probeSSID equals ssid, "P 7" gives index 1, so prefixA is "PA 7" and prefixB is
            // "PB 7". An SSID without a space makes Substring throw.
            string prefixA = ssid.Substring(0, index) + "A" + ssid.Substring(index);
            string prefixB = ssid.Substring(0, index) + "B" + ssid.Substring(index);

            probeA = new USProbeUX2CAA(prefixA);
            probeB = new USProbeUX2CAB(prefixB);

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

            // Because the parts come from the current transducer's driver, a driver made after
            // switchTransducer reflects the other transducer.
            USColorExDriver refDriver = (USColorExDriver)currentProbe.MakeDriver();
            driver.thePackager = refDriver.thePackager;
            driver.theReverter = refDriver.theReverter;
            driver.theCompounder = refDriver.theCompounder;
            driver.theBCProcor = refDriver.theBCProcor;
            driver.setEnhanceMode(refDriver.getEnhanceMode());
            driver.theProbe = this;
            driver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);

            return driver;
        }

        public override USColorExProbe duplicate()
        {
            USProbeUX2CA probe = new USProbeUX2CA(probeSSID);

            if (probe != null)
            {
                probe.transducerIndex = transducerIndex;
                // Switching after setting the index leaves the copy on the original's transducer.
                probe.switchTransducer(transducerIndex);
            }

            return probe;
        }

    }
}
