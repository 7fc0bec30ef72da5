/*
 * Pairs a USProbeSX3CA A side with a USProbeSX3CB B side, naming each by inserting A or B before
 * the first space of the identifier, then selects transducer 0.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX3C : USDTColorExProbe
    {
        protected USProbeSX3C() { }

        public USProbeSX3C(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP"); // 探头类型

            int firstSpacePos = probeSSID.IndexOf(" ");
            string probeAssid = ssid.Substring(0, firstSpacePos) + "A" + ssid.Substring(firstSpacePos);
            string probeBssid = ssid.Substring(0, firstSpacePos) + "B" + ssid.Substring(firstSpacePos);

            probeA = new USProbeSX3CA(probeAssid);
            probeB = new USProbeSX3CB(probeBssid);
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
    }
}
