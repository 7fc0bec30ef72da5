/*
 * Sets up a linear-array probe by filling the inherited imagingParameter and enhanceParameter
 * objects. The public constructor registers the serial prefix, then sets the geometry, the
 * four-segment depth and sampling tables, the gray map and the focus tables in turn. Nothing else
 * is overridden, so the driver and the other factory objects come from the base class.
 */
namespace ZalteTro.ZalteTro
{
    //线阵探头实现
    public class USProbeSL3V : USScreenProbe
    {
        /// <summary>
        /// Sets no parameters, so an instance built through it keeps whatever defaults the base
        /// class gives.
        /// </summary>
        protected USProbeSL3V()
        {

        }
        public USProbeSL3V(string ssid) : base(ssid)
        {
            MakeProbeSN("WHP");
            //通用成像配置
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // Gets the same 25.6 as linearWidth below, so a change of width must be made in both
            // places.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 20;  // 不同深度采样时间分段L1:<20mm,L2:20-30mm,L3:30-40mm,L4:40-55
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 55;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50.0E6f;  // 采样率
            imagingParameter.abstractRate[0] = 3;    // 不同深度的抽取倍率
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;
            //增强成像配置
            enhanceParameter.focusCount = 2;
            // Only columns 0 and 1 of each of the four focusPos rows are filled, which matches
            // focusCount 2.
            enhanceParameter.focusPos[0, 0] = 6.0f;
            enhanceParameter.focusPos[0, 1] = 12.0f;
            enhanceParameter.focusPos[1, 0] = 9.0f;
            enhanceParameter.focusPos[1, 1] = 15.0f;
            enhanceParameter.focusPos[2, 0] = 9.0f;
            enhanceParameter.focusPos[2, 1] = 20.0f;
            enhanceParameter.focusPos[3, 0] = 9.0f;
            enhanceParameter.focusPos[3, 1] = 25.0f;
            enhanceParameter.harmonicFocusCount = 1;
            // With harmonicFocusCount 1, only column 0 of each harmonicFocusPos row is set.
            enhanceParameter.harmonicFocusPos[0, 0] = 6.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 9.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 12.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 15.0f;
            enhanceParameter.frequency = 8;
            enhanceParameter.harmonicFrequency = 12.0f;
        }
    }
}
