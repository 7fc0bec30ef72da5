/*
 * A dual-transducer probe that builds A and B sub-probes from its SSID, starts on transducer A,
 * and reuses the base driver with its own Wi-Fi host.
 */
namespace ZalteTro.ZalteTro
{
	public class USProbeSX1CSS : USDTColorExProbe
	{
		protected USProbeSX1CSS() { ;}

		public USProbeSX1CSS(string ssid): base(ssid)
		{
			MakeProbeSN("WXP");
			// A or B goes in before the space found in probeSSID, so an SSID "X 1" gives "XA 1".
			int pos = probeSSID.IndexOf(" ");
			string ssidA = ssid.Substring(0,pos)+"A"+ssid.Substring(pos);
			string ssidB = ssid.Substring(0,pos)+"B"+ssid.Substring(pos);
			probeA = new USProbeSX1CSSA(ssidA);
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

		public override USDriver MakeDriver()
		{
			// The cast requires the base driver to be a USDTColorExDriver.
			USDTColorExDriver driver=(USDTColorExDriver)base.MakeDriver();
			((NTDriverWiFiCore)driver.theDriverCore).setHost("203.0.113.2");
			return driver;
		}
	}
}
