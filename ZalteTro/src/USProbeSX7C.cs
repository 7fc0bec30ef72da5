/*
 * Builds a dual probe by inserting A or B before the first space of the SSID, so "SX-7C 1" yields
 * "SX-7CA 1" and "SX-7CB 1". It creates an SX7CA and an SX2CSB from these names, then selects
 * transducer 0.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX7C : USDTColorExProbe
    {
        protected USProbeSX7C()
        {
        }

        public USProbeSX7C(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP");
            var index = probeSSID.IndexOf(" ");
            var ssidA = ssid.Substring(0, index) + "A" + ssid.Substring(index);
            var ssidB = ssid.Substring(0, index) + "B" + ssid.Substring(index);
            probeA = new USProbeSX7CA(ssidA);
            probeB = new USProbeSX2CSB(ssidB);
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
    }
}
