/*
 * Probe that creates a USScreenDriver, giving it a USPackager sized by imagingParameter.lineCount
 * and a reference back to itself, and passing lineCount / 2 to SetBMLine (128 lines gives 64).
 */
using System;

namespace ZalteTro.ZalteTro
{
	public class USScreenProbe : USEnhanceProbe
	{
		protected USScreenProbe() : base()
		{
		}

		public USScreenProbe(String ssid) : base(ssid)
		{
		}

		#region USDevice

		public override USDriver MakeDriver()
		{
			USScreenDriver d = new USScreenDriver ();
			USPackager pk = new USPackager (imagingParameter.lineCount, 0);
			d.thePackager = pk;
			d.theProbe = this;
			d.SetBMLine (imagingParameter.lineCount / 2);
			return d;
		}

		#endregion
	}
}
