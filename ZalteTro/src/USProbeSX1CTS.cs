/*
 * A dual-transducer probe pairing an SX1CTSA sub-probe with the SX1CSSB sub-probe and reporting a
 * built-in PA function. MakeDriver builds a PA color driver on a Wi-Fi core, then takes the
 * packager, reverter, compounder, BC processor and enhance mode from a driver made by the current
 * sub-probe.
 */
namespace ZalteTro.ZalteTro
{
	public class USProbeSX1CTS : USDTColorExProbe
	{
		protected USProbeSX1CTS() { ;}

		public USProbeSX1CTS(string ssid): base(ssid)
		{
			MakeProbeSN("WXP");
			int pos = probeSSID.IndexOf(" ");
			string ssidA = ssid.Substring(0,pos)+"A"+ssid.Substring(pos);
			string ssidB = ssid.Substring(0,pos)+"B"+ssid.Substring(pos);
			probeA = new USProbeSX1CTSA(ssidA);
			probeB = new USProbeSX1CSSB(ssidB);
			switchTransducer(RE5_TRANSDUCER.RE5_TRANSDUCER_A);
		}

		public override bool Is5GProbe()
		{
			return true;
		}

		public override bool IsTi5GProbe()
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

            // This class returns true from IsTi5GProbe, so the core is attached unless a subclass
            // overrides it.
            if (this.IsTi5GProbe())
            {
                NTDriverWiFiCore _core = new NTDriverWiFiCore(driver);
                NTPackager packager = new NTPackager();
                _core.setHost("203.0.113.2");
                _core.setPackager(packager);
                driver.setDriverCore(_core);
            }
            // The sub-probe's driver serves only as a source of components; the cast needs it to
            // be a USColorExDriver.
            USColorExDriver dopplerDriver =(USColorExDriver) this.currentProbe.MakeDriver();
            driver.thePackager = dopplerDriver.thePackager;
            driver.theReverter = dopplerDriver.theReverter;
            driver.theCompounder = dopplerDriver.theCompounder;
            driver.theBCProcor = dopplerDriver.theBCProcor;
            driver.setEnhanceMode(dopplerDriver.getEnhanceMode());
            driver.theProbe = this;
            driver.SetBMLine(this.currentProbe.imagingParameter.lineCount / 2);
            return driver;
        }

    }
}
