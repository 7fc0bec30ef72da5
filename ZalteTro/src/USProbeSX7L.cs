/*
 * Pairs an SX7CA transducer with an SX4CB one, naming each by inserting A or B into this probe's
 * SSID just before its first space, and then starts on transducer 0. An SSID with no space makes
 * Substring throw.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX7L : USDTColorExProbe
    {
        protected USProbeSX7L()
        {
        }

        public USProbeSX7L(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP");
            var index = probeSSID.IndexOf(" ");
            var ssidA = ssid.Substring(0, index) + "A" + ssid.Substring(index);
            var ssidB = ssid.Substring(0, index) + "B" + ssid.Substring(index);
            probeA = new USProbeSX7CA(ssidA);
            probeB = new USProbeSX4CB(ssidB);
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
    }
}
