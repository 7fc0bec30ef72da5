/*
 * Builds SX2CA and SX2CB children from SSIDs with A or B inserted before the first space, then
 * selects transducer 0. Unlike SX1T, it keeps the inherited color flags.
 */
using System;

namespace ZalteTro.ZalteTro
{
  public class USProbeSX2C : USDTColorExProbe
  {
    protected USProbeSX2C () : base()
    {
    }

    public USProbeSX2C(string ssid) : base(ssid)
    {
      MakeProbeSN("WXP");

      int _idx = probeSSID.IndexOf(" ");
      string SSIDa = ssid.Substring(0, _idx) + 'A' + ssid.Substring(_idx);
      string SSIDb = ssid.Substring(0, _idx) + 'B' + ssid.Substring(_idx);

      probeA = new USProbeSX2CA(SSIDa);
      probeB = new USProbeSX2CB(SSIDb);
      switchTransducer(0);
    }

    public override bool Is5GProbe()
    {
      return true;
    }
  }
}
