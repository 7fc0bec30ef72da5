/*
 * Builds a composite probe from USProbeSX4CSA and USProbeSX4CB. Their ids are formed by inserting
 * "A" or "B" at probeSSID's first space, and once both exist it switches to transducer 0.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSX4CS : USDTColorExProbe
{
        protected USProbeSX4CS() { }
        public USProbeSX4CS(String ssid) : base(ssid)
    {
            MakeProbeSN("WXP");

            int ind = probeSSID.IndexOf(" ");
            String ssidA = ssid.Substring(0, ind) + "A" + ssid.Substring(ind);
            String ssidB = ssid.Substring(0, ind) + "B" + ssid.Substring(ind);

            probeA = new USProbeSX4CSA(ssidA);
            probeB = new USProbeSX4CB(ssidB);
            switchTransducer(0);

    }

        public override Boolean Is5GProbe()
    {
            return true;
    }

    }
}
