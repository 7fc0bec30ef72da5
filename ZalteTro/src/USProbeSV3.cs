/*
 * Configures a non-linear sector probe. The constructor fills the inherited imaging parameters
 * with fixed geometry, sampling and depth values, and MakeDriver wires a general driver to a Wi-Fi
 * core with its packager and host.
 */
using System;

namespace ZalteTro.ZalteTro
{
	public class USProbeSV3 : USGeneralProbe
	{
		protected USProbeSV3() { ;}

		public USProbeSV3(string ssid): base(ssid)
		{
			MakeProbeSN("WMP");

			imagingParameter.deadRegion			= 16;
			// 80 degrees in radians, about 1.396.
			imagingParameter.sectorAngle		= (float)(80 * Math.PI / 180);
			imagingParameter.isLinear			= false;
			imagingParameter.linearWidth		= 0;
			imagingParameter.lineCount			= 128;
			imagingParameter.sampleCount		= 512;
			// usingSample and namicDepth fill the same four slots, so slot 0 pairs 280 of the 512
			// samples with depth 100.
			imagingParameter.usingSample[0]		= 280;
			imagingParameter.usingSample[1]		= 392;
			imagingParameter.usingSample[2]		= 450;
			imagingParameter.usingSample[3]		= 512;
			imagingParameter.namicDepth[0]		= 100;
			imagingParameter.namicDepth[1]		= 140;
			imagingParameter.namicDepth[2]		= 160;
			imagingParameter.namicDepth[3]		= 180;
			imagingParameter.mapTable			= GrayMapTable.GetInstance().MapTableS(-0.026, 1.0, 70.0/255.0, 1.05);
			imagingParameter.originSampleRate	= 2.222222e+06f;
			imagingParameter.abstractRate[0]	= 1;
			imagingParameter.abstractRate[1]	= 1;
			imagingParameter.abstractRate[2]	= 1;
			imagingParameter.abstractRate[3]	= 1;
		}

		public override bool Is5GProbe()
		{
			return true;
		}

		public override bool IsTi5GProbe()
		{
			return true;
		}

		public override USDriver MakeDriver()
		{
			USGeneralDriver driver = new USGeneralDriver();
			driver.theProbe = this;
			NTDriverWiFiCore _core = new NTDriverWiFiCore(driver);
			NTPackager packager = new NTPackager();
			_core.setPackager(packager);
			_core.setHost("203.0.113.1");
			driver.setDriverCore(_core);
			// With 128 lines, this puts the B/M line at 64, the middle line.
			driver.SetBMLine(imagingParameter.lineCount / 2);
			return driver;
		}
	}
}
