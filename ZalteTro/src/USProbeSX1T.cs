/*
 * Wraps two child transducers, SX1TA and SX1TB, built from derived SSIDs, and selects transducer 0
 * once both exist.
 */
using System;

namespace ZalteTro.ZalteTro
{
  public class USProbeSX1T : USDTColorExProbe
  {
    protected USProbeSX1T () : base ()
    {
    }

    public USProbeSX1T(string ssid) : base(ssid)
    {
      MakeProbeSN("WXP");

      // Inserts A or B before the first space; when probeSSID equals ssid, "X1 07" becomes "X1A
      // 07" and "X1B 07". If probeSSID has no space, IndexOf returns -1 and Substring throws.
      int _idx = probeSSID.IndexOf(" ");
      string SSIDa = ssid.Substring(0, _idx) + 'A' + ssid.Substring(_idx);
      string SSIDb = ssid.Substring(0, _idx) + 'B' + ssid.Substring(_idx);

      probeA = new USProbeSX1TA(SSIDa);
      probeB = new USProbeSX1TB(SSIDb);
      switchTransducer(0);
    }

    public override bool Is5GProbe()
    {
      return true;
    }

    public override bool IsColorExProbe()
    {
      return false;
    }

    public override bool IsColorProbe()
    {
      return false;
    }
  }
}
