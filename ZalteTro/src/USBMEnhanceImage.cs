/*
 * An image that records harmonic, dynamic range, focus position and enhance level, and asks
 * probeCap, cast to USEnhanceProbe, for its focus list.
 */
namespace ZalteTro.ZalteTro
{
	public class USBMEnhanceImage : USBMImage
	{
		public bool harmonic;
		public int dynamicRange;
		public int focusPos;

		public int enhanceLevel;

		public float[] FocusList()
		{
			return ((USEnhanceProbe)probeCap).FocusList (harmonic, focusPos);
		}

		public override bool IsEnhanceImage() {
			return true;
		}
	}
}
