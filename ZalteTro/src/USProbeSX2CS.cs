/*
 * Pairs two transducers under one probe: it derives A and B identifiers from the ssid, builds a
 * USProbeSX2CSA and a USProbeSX2CSB, and selects transducer 0 once both exist.
 */
namespace ZalteTro.ZalteTro
{
    public class USProbeSX2CS : USDTColorExProbe
    {
        protected USProbeSX2CS() { }

        public USProbeSX2CS(string ssid) : base(ssid)
        {
            MakeProbeSN("WXP"); // 探头类型

            // Inserts A or B before the first space, so "abc 123" becomes "abcA 123" and "abcB
            // 123". If there is no space, IndexOf returns -1 and Substring throws.
            int firstSpacePos = probeSSID.IndexOf(" ");
            string probeAssid = ssid.Substring(0, firstSpacePos) + "A" + ssid.Substring(firstSpacePos);
            string probeBssid = ssid.Substring(0, firstSpacePos) + "B" + ssid.Substring(firstSpacePos);

            probeA = new USProbeSX2CSA(probeAssid);
            probeB = new USProbeSX2CSB(probeBssid);
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
    }
}
