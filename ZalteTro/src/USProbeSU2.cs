/*
 * Configures a linear probe on the enhance path. The constructor sets the imaging geometry, two
 * transmit focal positions per row and one harmonic focal position per row. MakeDriver pairs a
 * USEnhanceDriver with a packager and points the driver back at this probe.
 */
using System;
using ZalteTro.ZalteTro.PICK;

namespace ZalteTro.ZalteTro 
{
	public class USProbeSU2:USEnhanceProbe 
	{

		public USProbeSU2(String ssid):base(ssid)
		{
			MakeProbeSN("WUP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(180);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 180;
            imagingParameter.lineCount = 256;
            imagingParameter.sampleCount = 256;
            imagingParameter.usingSample[0] = 256;
            imagingParameter.usingSample[1] = 256;
            imagingParameter.usingSample[2] = 256;
            imagingParameter.usingSample[3] = 256;
            imagingParameter.namicDepth[0] = 80;
            imagingParameter.namicDepth[1] = 120;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            imagingParameter.originSampleRate = 4e7f;
            imagingParameter.abstractRate[0] = 16;
            imagingParameter.abstractRate[1] = 24;
            imagingParameter.abstractRate[2] = 32;
            imagingParameter.abstractRate[3] = 40;

			//增强
			enhanceParameter.focusCount = 2;
			// With focusCount at 2, each row of focusPos fills both columns 0 and 1, over the same
			// index range 0 to 3 as the depth and sample arrays above. In every row the second
			// position is the deeper one; row 3, for example, is 40 then 100.
			enhanceParameter.focusPos[0, 0] = 30;
			enhanceParameter.focusPos[0, 1] = 40;
			enhanceParameter.focusPos[1, 0] = 40;
			enhanceParameter.focusPos[1, 1] = 60;
			enhanceParameter.focusPos[2, 0] = 40;
			enhanceParameter.focusPos[2, 1] = 70;
			enhanceParameter.focusPos[3, 0] = 40;
			enhanceParameter.focusPos[3, 1] = 100;
			
			// Harmonic imaging keeps a single focus per row, so only column 0 of harmonicFocusPos
			// is written.
			enhanceParameter.harmonicFocusCount = 1;
			enhanceParameter.harmonicFocusPos[0, 0] = 40;
			enhanceParameter.harmonicFocusPos[1, 0] = 60;
			enhanceParameter.harmonicFocusPos[2, 0] = 80;
			enhanceParameter.harmonicFocusPos[3, 0] = 100;

			enhanceParameter.frequency = 3.5F;

			enhanceParameter.harmonicFrequency = 5.0F;
		}

		public override  USDriver MakeDriver() {
			USEnhanceDriver driver=new USEnhanceDriver();
			USPackager packager=new USPackager(128,0);
			driver.thePackager=packager;
			driver.theProbe=this;
			return driver ;
		}
	}
}
