/*
 * Builds a composite probe from USProbeSX5CA and USProbeSX5CB. Their ids get "A" or "B" inserted
 * at probeSSID's first space, and once both exist it switches to transducer 0.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSX5C : USDTColorExProbe
{
        protected USProbeSX5C() { }
        public USProbeSX5C(String ssid) : base(ssid)
    {
            MakeProbeSN("WXP");
            int ind = probeSSID.IndexOf(" ");
            String ssidA = ssid.Substring(0, ind) + "A" + ssid.Substring(ind);
            String ssidB = ssid.Substring(0, ind) + "B" + ssid.Substring(ind);

            probeA = new USProbeSX5CA(ssidA);
            probeB = new USProbeSX5CB(ssidB);
            switchTransducer(0);

    }

        public override Boolean Is5GProbe()
    {
            return true;
    }
    }
}
