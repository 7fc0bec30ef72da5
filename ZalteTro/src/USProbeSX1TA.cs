/*
 * Convex child transducer of the SX1T composite. The constructor fills 160-line sector imaging
 * parameters and single-focus enhancement settings, and registers exam presets. The overrides
 * enable double line and double sample processing, and they build a reverter whose color lines
 * hold half the B-scan samples. It reports itself as neither a color nor a color-ex probe.
 */
using System;

namespace ZalteTro.ZalteTro
{
  public class USProbeSX1TA : USColorExProbe
  {
    protected USProbeSX1TA () : base ()
    {
    }

    public USProbeSX1TA(string ssid) : base(ssid)
    {
      MakeProbeSN("WSP");

      imagingParameter.deadRegion = 60;
      imagingParameter.sectorAngle = (float)(60 * Math.PI / 180);
      imagingParameter.isLinear = false;
      // MakePackager reads this line count, so the packager is sized to 160 lines.
      imagingParameter.lineCount = 160;
      imagingParameter.sampleCount = 512;
      imagingParameter.usingSample[0] = 512;
      imagingParameter.usingSample[1] = 512;
      imagingParameter.usingSample[2] = 512;
      imagingParameter.usingSample[3] = 512;
      imagingParameter.namicDepth[0] = 90;
      imagingParameter.namicDepth[1] = 160;
      imagingParameter.namicDepth[2] = 230;
      imagingParameter.namicDepth[3] = 305;
      imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
      imagingParameter.originSampleRate = 40000000;
      imagingParameter.abstractRate[0] = 9;
      imagingParameter.abstractRate[1] = 16;
      imagingParameter.abstractRate[2] = 24;
      imagingParameter.abstractRate[3] = 31;

      /***********************************************
       * 增强/谐波增强参数
      ***********************************************/
      enhanceParameter.focusCount = 1;
      // focusPos[level, 0] holds one focus per depth level, from 40 to 100.
      enhanceParameter.focusPos[0, 0] = 40;
      enhanceParameter.focusPos[1, 0] = 60;
      enhanceParameter.focusPos[2, 0] = 80;
      enhanceParameter.focusPos[3, 0] = 100;
      enhanceParameter.harmonicFocusCount = 1;
      enhanceParameter.harmonicFocusPos[0, 0] = 40;
      enhanceParameter.harmonicFocusPos[1, 0] = 60;
      enhanceParameter.harmonicFocusPos[2, 0] = 80;
      enhanceParameter.harmonicFocusPos[3, 0] = 100;
      enhanceParameter.frequency = 3.2f;
      enhanceParameter.harmonicFrequency = 5f;

      // 提供默认的检查类型参数
      string json = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
      // These presets carry no PRF or WF keys, unlike the SX1CTA set. Harmonic is on only for
      // cardiac and urology.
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

    internal override BCProcor MakeBCProcor()
    {
      BCProcor bcProcor = base.MakeBCProcor ();
      // Double line and double sample are switched on together on the base processor.
      bcProcor.setEnableDoubleLine (true);
      bcProcor.setEnableDoubleSample (true);
      return bcProcor;
    }

    internal override USReverter MakeReverter()
    {
      USReverter reverter = base.MakeReverter ();
      // B-scan revert uses all 512 samples per line and color uses 512 / 2 = 256, with
      // colorDoubled set.
      reverter.bscanSamplePerLine = imagingParameter.sampleCount;
      reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
      reverter.enableBScanRevert = true;
      reverter.enableColorRevert = true;
      reverter.colorDoubled = true;

      return reverter;
    }

    public override USPackager MakePackager()
    {
      return new USPackager(imagingParameter.lineCount, 0);
    }
  }
}
