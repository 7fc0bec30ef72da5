/*
 * A dual-transducer probe whose constructor builds SX1XA and SX1XB sub-probes, naming each by
 * inserting A or B before the first space of the SSID, and starts on transducer A.
 */
namespace ZalteTro.ZalteTro
{
	public class USProbeSX1X : USDTColorExProbe
	{
		protected USProbeSX1X() { ;}

		public USProbeSX1X(string ssid): base(ssid)
		{
			MakeProbeSN("WXP");
			int pos = probeSSID.IndexOf(" ");
			string ssidA = ssid.Substring(0, pos) + "A" + ssid.Substring(pos);
			string ssidB = ssid.Substring(0, pos) + "B" + ssid.Substring(pos);
			probeA = new USProbeSX1XA(ssidA);
			probeB = new USProbeSX1XB(ssidB);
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
	}
}
