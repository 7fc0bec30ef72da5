/*
 * Linear child transducer of the SX1T composite. The constructor sets a 38.4-wide linear geometry
 * with shallow depths, two foci per depth level, three color steer angles with compounding on by
 * default, and exam presets. MakeCompounder builds a linear compounder from the current line and
 * sample counts. compoundCodeToIndex extracts a steer index from bits 4 to 6 of a code byte.
 */
using System;

namespace ZalteTro.ZalteTro
{
  public class USProbeSX1TB : USColorExProbe
  {
    protected USProbeSX1TB () : base ()
    {
    }

    public USProbeSX1TB(string ssid) : base(ssid)
    {
      MakeProbeSN("WLP");

      imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
      // The sector angle is derived from the same 38.4 width that is stored in linearWidth, so the
      // two must change together.
      imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);
      imagingParameter.isLinear = true;
      imagingParameter.linearWidth = 38.4f;
      imagingParameter.lineCount = 128;
      imagingParameter.sampleCount = 512;
      imagingParameter.usingSample[0] = 512;
      imagingParameter.usingSample[1] = 512;
      imagingParameter.usingSample[2] = 512;
      imagingParameter.usingSample[3] = 512;
      // Depths 20 to 60 with abstractRate 2 to 6, far shallower than the convex probes' 90 to 305.
      imagingParameter.namicDepth[0] = 20;
      imagingParameter.namicDepth[1] = 30;
      imagingParameter.namicDepth[2] = 40;
      imagingParameter.namicDepth[3] = 60;
      imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
      imagingParameter.originSampleRate = 40000000;
      imagingParameter.abstractRate[0] = 2;
      imagingParameter.abstractRate[1] = 3;
      imagingParameter.abstractRate[2] = 4;
      imagingParameter.abstractRate[3] = 6;

      /***********************************************
       * 增强/谐波增强参数
      ***********************************************/
      enhanceParameter.focusCount = 2;
      // focusCount 2 fills both columns of focusPos[level, n]; for example, level 3 focuses at 10
      // and 30. The harmonic table uses its own pairs, such as 8 and 25 for level 3.
      enhanceParameter.focusPos[0, 0] = 8;
      enhanceParameter.focusPos[0, 1] = 15;
      enhanceParameter.focusPos[1, 0] = 10;
      enhanceParameter.focusPos[1, 1] = 20;
      enhanceParameter.focusPos[2, 0] = 10;
      enhanceParameter.focusPos[2, 1] = 25;
      enhanceParameter.focusPos[3, 0] = 10;
      enhanceParameter.focusPos[3, 1] = 30;
      enhanceParameter.harmonicFocusCount = 2;
      enhanceParameter.harmonicFocusPos[0, 0] = 4;
      enhanceParameter.harmonicFocusPos[0, 1] = 10;
      enhanceParameter.harmonicFocusPos[1, 0] = 8;
      enhanceParameter.harmonicFocusPos[1, 1] = 15;
      enhanceParameter.harmonicFocusPos[2, 0] = 8;
      enhanceParameter.harmonicFocusPos[2, 1] = 20;
      enhanceParameter.harmonicFocusPos[3, 0] = 8;
      enhanceParameter.harmonicFocusPos[3, 1] = 25;
      enhanceParameter.frequency = 7.5f;
      enhanceParameter.harmonicFrequency = 10f;

      // Three color steer angles, 0 and ±7, the same 7 degrees MakeCompounder uses.
      // SetDefaultCompound(true) turns compounding on by default, where the convex probes here
      // pass false.
      colorParameter.bcSteerLevel = 3;
      colorParameter.bcSteerAngle[0] = 0;
      colorParameter.bcSteerAngle[1] = -7;
      colorParameter.bcSteerAngle[2] = 7;
      SetDefaultCompound(true);

      // 提供默认的检查类型参数
      string json = "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
      // Seven presets. All use harmonic on with dr 70 except msk, which has harmonic off and dr
      // 80.
      MakeExaminationSettings(json);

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

    /// <summary>
    /// Unlike the sector compounders, this one takes no radius or sector angle. It uses
    /// InitWithParams with deltaW 0.3, a 7 degree steer (about 0.122 rad), and SampleScale for each
    /// of the four depth levels.
    /// </summary>
    public override USCompounder MakeCompounder()
    {
      float[] scales = new float[4];
      for (int i = 0; i < 4; i++)
      {
        float scale = this.SampleScale(i);
        scales[i] = scale;
      }

      int lineCount = this.LineCount();
      int sampleCount = this.SampleCount();
      float deltaW = 0.3f;
      float steerAngle = (float)(7 * Math.PI / 180);
      USCompounder compounder = new USCompounder();
      compounder.InitWithParams(lineCount, sampleCount, deltaW, steerAngle, scales);

      return compounder;
    }

    public override USPackager MakePackager()
    {
      return new USPackager(imagingParameter.lineCount, 0);
    }

    /// <summary>
    /// Masks bits 4 to 6 and shifts them down, giving 0 to 7; for example, 0x25 masks to 0x20 and
    /// shifts to 2. The top bit and the low four bits are ignored.
    /// </summary>
    public override int compoundCodeToIndex(byte cmpdAngleCode)
    {
      return (cmpdAngleCode & 0x70) >> 4;
    }
  }
}
