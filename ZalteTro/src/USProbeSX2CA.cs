/*
 * Convex sector transducer, child of the SX2C composite. Its constructor writes imaging,
 * enhancement and color/Doppler parameters, registers exam presets and then runs
 * loadDefaultParams. That override adds a fixed Bd dynamic range and compounding off to the base
 * defaults. It also reads color box and Doppler line positions from preferences, falling back to
 * values centred on the line count. The processor and reverter overrides match SX1TA: double line
 * and double sample, and color lines at half the B-scan samples.
 */
using System;

namespace ZalteTro.ZalteTro
{
  /**
   * SmartUS X2
   */
  public class USProbeSX2CA : USColorExProbe
  {
    protected USProbeSX2CA () : base()
    {
    }

    public USProbeSX2CA(string ssid) : base(ssid)
    {
      MakeProbeSN("WAP");

      imagingParameter.deadRegion = 60;
      imagingParameter.sectorAngle = (float)(60 * Math.PI / 180);
      imagingParameter.isLinear = false;
      imagingParameter.lineCount = 160;
      imagingParameter.sampleCount = 512;
      imagingParameter.usingSample[0] = 512;
      imagingParameter.usingSample[1] = 512;
      imagingParameter.usingSample[2] = 512;
      imagingParameter.usingSample[3] = 512;
      imagingParameter.namicDepth[0] = 90;
      imagingParameter.namicDepth[1] = 160;
      imagingParameter.namicDepth[2] = 220;
      imagingParameter.namicDepth[3] = 305;
      // Gray map index 5, where the SX1 probes use 4.
      imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
      imagingParameter.originSampleRate = 40000000;
      imagingParameter.abstractRate[0] = 9;
      imagingParameter.abstractRate[1] = 16;
      imagingParameter.abstractRate[2] = 22;
      imagingParameter.abstractRate[3] = 31;

      /***********************************************
       * 增强/谐波增强参数
      ***********************************************/
      enhanceParameter.focusCount = 1;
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

      colorParameter.bcFocusLevel = 4;
      colorParameter.bcFocusPos[0] = 40;
      colorParameter.bcFocusPos[1] = 60;
      colorParameter.bcFocusPos[2] = 80;
      colorParameter.bcFocusPos[3] = 100;
      // A smaller color dead region of 10. The max volume below reads sampleCount, so it must
      // follow that assignment: 512 / 3 truncates to 170. bcMinLineCount and bcMaxLineCount are
      // not written here.
      colorParameter.bcDeadRegion = 10;
      colorParameter.bcMinVolume = 16;
      colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
      colorParameter.bcPRFLevel = 4;
      // The bc PRF table runs 1000 to 2000, one step below the bd table's 1250 to 2500.
      colorParameter.bcPRF[0] = 1000;
      colorParameter.bcPRF[1] = 1250;
      colorParameter.bcPRF[2] = 1600;
      colorParameter.bcPRF[3] = 2000;
      // 10 / 3 in float arithmetic, about 3.333. bdF0 uses the same value.
      colorParameter.bcF0 = 10f / 3f;
      colorParameter.bcWFLevel = 16;
      colorParameter.bcSteerLevel = 1;
      colorParameter.bcSteerAngle[0] = 0;
      colorParameter.bcHarmonicAvailable = false;

      colorParameter.bdFocusLevel = 4;
      colorParameter.bdFocusPos[0] = 40;
      colorParameter.bdFocusPos[1] = 60;
      colorParameter.bdFocusPos[2] = 80;
      colorParameter.bdFocusPos[3] = 100;
      colorParameter.bdPRFLevel = 4;
      colorParameter.bdPRF[0] = 1250;
      colorParameter.bdPRF[1] = 1600;
      colorParameter.bdPRF[2] = 2000;
      colorParameter.bdPRF[3] = 2500;
      colorParameter.bdWaveDiv = 8;
      colorParameter.bdF0 = 10f / 3f;
      colorParameter.bdSteerLevel = 1;
      colorParameter.bdSteerAngle[0] = 0;
      colorParameter.bdVolumeLevel = 3;
      colorParameter.bdVolume[0] = 255;
      colorParameter.bdVolume[1] = 128;
      colorParameter.bdVolume[2] = 64;
      colorParameter.bdHarmonicAvailable = false;

      // 提供默认的检查类型参数
      string json = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
      // lineCount is already 160 when loadDefaultParams runs, so the preference fallbacks computed
      // there are based on it.
      MakeExaminationSettings(json);
      loadDefaultParams();
    }

    /// <summary>
    /// Runs the base defaults first, then sets the Bd dynamic range to 40 and compounding off.
    /// Last, it loads the saved color line start and end and the Doppler line position.
    /// </summary>
    public override void loadDefaultParams()
    {
      base.loadDefaultParams();
      this.SetBdDefaultDynamicRange(40);
      this.SetDefaultCompound(false);

      USPreferences preferences = USPreferences.GetInstance ();
      // With 160 lines the fallbacks are 80 - 30 = 50, 80 + 30 = 110, and 80 for the Doppler line.
      // A value saved under the probe's key replaces each one.
      this.bcDefaultLineStart = preferences.GetInt (this.keyBCLineStart(), this.imagingParameter.lineCount / 2 - 30);
      this.bcDefaultLineEnd = preferences.GetInt (this.keyBCLineEnd(), this.imagingParameter.lineCount / 2 + 30);
      this.bdDefaultLinePos = preferences.GetInt (this.keyBDLinePos(), this.imagingParameter.lineCount / 2);
    }

    public override bool Is5GProbe()
    {
      return true;
    }

    internal override BCProcor MakeBCProcor()
    {
      BCProcor bcProcor = base.MakeBCProcor ();
      bcProcor.setEnableDoubleLine (true);
      bcProcor.setEnableDoubleSample (true);
      return bcProcor;
    }

    internal override USReverter MakeReverter()
    {
      USReverter reverter = base.MakeReverter ();
      reverter.bscanSamplePerLine = imagingParameter.sampleCount;
      // Color lines hold 512 / 2 = 256 samples and colorDoubled is set, alongside the double
      // sample processing enabled in MakeBCProcor.
      reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
      reverter.enableBScanRevert = true;
      reverter.enableColorRevert = true;
      reverter.colorDoubled = true;

      return reverter;
    }

    /// <summary>
    /// Returns 1 in every case, whereas SX1CTA returns 0 in PA mode.
    /// </summary>
    public override int defaultImageEnhaneMode()
    {
      return 1;
    }
  }
}
