/*
 * Builds a composite probe from USProbeSX4CA and USProbeSX4CB. Their ids are made by inserting "A"
 * or "B" at the first space found in probeSSID, and once both exist it switches to transducer 0.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSX4C : USDTColorExProbe
{
        protected USProbeSX4C() { }

        public USProbeSX4C(String ssid) : base(ssid)
    {
            MakeProbeSN("WXP");
            int ind = probeSSID.IndexOf(" ");
            String ssidA = ssid.Substring(0, ind) + "A" + ssid.Substring(ind);
            String ssidB = ssid.Substring(0, ind) + "B" + ssid.Substring(ind);

            probeA = new USProbeSX4CA(ssidA);
            probeB = new USProbeSX4CB(ssidB);
            switchTransducer(0);
    }

        public override Boolean Is5GProbe()
    {
            return true;
    }
}
}
