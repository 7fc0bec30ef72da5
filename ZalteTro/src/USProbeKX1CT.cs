/*
 * Wraps two sub-probes, created in the constructor as probeA and probeB, behind one probe that
 * switches between them by transducer index. The driver it makes reuses the packager, reverter,
 * compounder and BC processor from the driver of whichever sub-probe is current. duplicate
 * rebuilds the pair from the same SSID, copies the selected transducer and the PA setting, and
 * then reselects the transducer.
 */
using System;
using ZalteTro.Cal;
using ZalteTro.Util;
using Newtonsoft.Json;

namespace ZalteTro.ZalteTro
{
    public class USProbeKX1CT : USDTColorExProbe
    {
        protected USProbeKX1CT() {
            
        }
        public USProbeKX1CT(string ssid) : base(ssid) {

            MakeProbeSN("KXA");
           

            // The Substring calls need a space in the id; with none, IndexOf returns -1 and
            // Substring throws ArgumentOutOfRangeException.
            int space = probeSSID.IndexOf(" ");
            String ssidA = ssid.Substring(0, space) + ssid.Substring(space);
            String ssidB = ssid.Substring(0, space) + ssid.Substring(space);
            probeA = new USProbeSX8CTA(ssidA);
            probeB = new USProbeKX1CTB(ssidB);
            switchTransducer(0);
            MakeExaminationSettings("");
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
            USDTPAColorExDriver driver = new  USDTPAColorExDriver();
            // The parts come from the current sub-probe's driver, so the result depends on which
            // transducer is selected when this runs.
            USColorExDriver drivera = (USColorExDriver)this.currentProbe.MakeDriver();
            driver.thePackager = drivera.thePackager;
            driver.theReverter = drivera.theReverter;
            driver.theCompounder = drivera.theCompounder;
            driver.theBCProcor = drivera.theBCProcor;
            driver.setEnhanceMode(drivera.getEnhanceMode());
            driver.theProbe = this;
            // The B-mode line is the centre line of the current sub-probe, 128 / 2 = 64 for a
            // 128-line transducer.
            driver.SetBMLine(this.currentProbe.imagingParameter.lineCount / 2);
            return driver;
        }

        public override USColorExProbe duplicate()
        {
            USProbeKX1CT di = new USProbeKX1CT(probeSSID);
            if (di != null)
            {
                di.transducerIndex = transducerIndex;
                USProbeSX8CTA apb = (USProbeSX8CTA)di.probeA;
                USProbeSX8CTA apa = (USProbeSX8CTA)probeA;
                // The PA state is copied before MakePackager and switchTransducer run, so both of
                // them see it.
                apb.setIsPAEnabled(apa.isPAEnabled);
                apb.MakePackager();
                di.switchTransducer(transducerIndex);
            }
            return di;
        }

        public override int GetDefaultVGain(int index)
        {
            // Indices 0 to 7 read the table; any other index, including a negative one, returns
            // 0x80, which is 128.
            if (index >= 0 && index < 8)
            {
                return defaultVGain[index];
            }
            else
            {
                return 0x80;
            }
        }
    }
}
