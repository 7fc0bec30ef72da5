/*
 * Builds a dual-transducer probe that wraps an SX5HA as probe A and an SX4CB as probe B, renaming
 * each from this probe's SSID, and then selects transducer 0.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX5H : USDTColorExProbe
    {
        protected USProbeSX5H()
        {
        }

        public USProbeSX5H(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP");
            var index = probeSSID.IndexOf(" ");
            var ssidA = "SX-5HA" + ssid.Substring(index);
            var ssidB = "SX-4CB" + ssid.Substring(index);
            probeA = new USProbeSX5HA(ssidA);
            probeB = new USProbeSX4CB(ssidB);
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
    }
}
