/*
 * Describes one convex transducer with a switchable PA mode and keeps its imaging, enhancement and
 * color/Doppler parameter sets in step with that mode. The constructor writes the non-PA set,
 * registers per-exam presets and applies defaults. setIsPAEnabled later overwrites the same fields
 * with one of two hard-coded sets and reruns loadDefaultParams. MakeBCProcor, MakeCompounder,
 * defaultImageEnhaneMode and needCorrectFlipOver test isPAEnabled each time they run, so anything
 * they build follows the mode current at the call. duplicate builds a fresh instance and replays
 * the mode through setIsPAEnabled.
 */
using System;

namespace ZalteTro.ZalteTro
{
  public class USProbeSX1CTA : USPAColorExProbe
  {
    protected USProbeSX1CTA () : base ()
    {
    }

    /// <summary>
    /// Builds the probe in non-PA mode. The values written here match the ones the non-PA branch of
    /// setIsPAEnabled writes, so a change to one set must be copied to the other, or switching PA
    /// off would not restore the starting state.
    /// </summary>
    public USProbeSX1CTA(string ssid) : base(ssid)
    {
      MakeProbeSN("WAP");

      imagingParameter.deadRegion = 60;
      // 60 degrees in radians, about 1.047. MakeCompounder uses the same 60 degree angle and a
      // radius of 60 that equals this deadRegion, but as its own literals.
      imagingParameter.sectorAngle = (float)(60 * Math.PI / 180);
      imagingParameter.isLinear = false;
      imagingParameter.lineCount = 128;
      imagingParameter.sampleCount = 512;
      imagingParameter.usingSample[0] = 512;
      imagingParameter.usingSample[1] = 512;
      imagingParameter.usingSample[2] = 512;
      imagingParameter.usingSample[3] = 512;
      // The per-level arrays are indexed 0 to 3. Entries at the same index are written together,
      // for example index 2 gives namicDepth 220, abstractRate 22 and focusPos 80.
      imagingParameter.namicDepth[0] = 90;
      imagingParameter.namicDepth[1] = 160;
      imagingParameter.namicDepth[2] = 220;
      imagingParameter.namicDepth[3] = 305;
      imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
      imagingParameter.originSampleRate = 40000000;
      imagingParameter.abstractRate[0] = 9;
      imagingParameter.abstractRate[1] = 16;
      imagingParameter.abstractRate[2] = 22;
      imagingParameter.abstractRate[3] = 31;

      /***********************************************
       * 增强/谐波增强参数
      ***********************************************/
      enhanceParameter.version = 1;
      enhanceParameter.focusCount = 1;
      // focusPos is indexed [depth level, focus number]. With focusCount 1, only column 0 is
      // filled here, giving one focus per level.
      enhanceParameter.focusPos[0, 0] = 40;
      enhanceParameter.focusPos[1, 0] = 60;
      enhanceParameter.focusPos[2, 0] = 80;
      enhanceParameter.focusPos[3, 0] = 100;
      enhanceParameter.harmonicFocusCount = 1;
      enhanceParameter.harmonicFocusPos[0, 0] = 40;
      enhanceParameter.harmonicFocusPos[1, 0] = 60;
      enhanceParameter.harmonicFocusPos[2, 0] = 80;
      enhanceParameter.harmonicFocusPos[3, 0] = 100;
      // Three compound angles, 0 and ±7, the same 7 degrees that MakeCompounder passes as
      // steerAngle.
      enhanceParameter.compoundLevel = 3;
      enhanceParameter.compoundSteer[0] = 0;
      enhanceParameter.compoundSteer[1] = -7;
      enhanceParameter.compoundSteer[2] = 7;
      enhanceParameter.frequency = 3.2f;
      enhanceParameter.harmonicFrequency = 5f;

      colorParameter.version = 1;
      colorParameter.bcFocusLevel = 4;
      colorParameter.bcFocusPos[0] = 40;
      colorParameter.bcFocusPos[1] = 60;
      colorParameter.bcFocusPos[2] = 80;
      colorParameter.bcFocusPos[3] = 100;
      colorParameter.bcDeadRegion = 20;
      colorParameter.bcMinVolume = 16;
      // Derived from sampleCount, so it must stay after sampleCount is set: 512 * 2 / 5 = 1024 /
      // 5, which integer division truncates to 204.
      colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
      colorParameter.bcMinLineCount = 16;
      colorParameter.bcMaxLineCount = 64;
      colorParameter.bcPRFLevel = 4;
      // PRF steps for the four bcPRFLevel entries run 1250 to 2500. PA mode replaces each entry
      // with double its value.
      colorParameter.bcPRF[0] = 1250;
      colorParameter.bcPRF[1] = 1600;
      colorParameter.bcPRF[2] = 2000;
      colorParameter.bcPRF[3] = 2500;
      colorParameter.bcF0 = 2.5f;
      colorParameter.bcWFLevel = 16;
      colorParameter.bcSteerLevel = 1;
      colorParameter.bcSteerAngle[0] = 0;
      colorParameter.bcHarmonicAvailable = false;

      // The bd block repeats the bc focus and PRF tables. bdVolume has three entries, one for each
      // of the bdVolumeLevel 3 steps.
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
      colorParameter.bdF0 = 2.5f;
      colorParameter.bdSteerLevel = 1;
      colorParameter.bdSteerAngle[0] = 0;
      colorParameter.bdVolumeLevel = 3;
      colorParameter.bdVolume[0] = 255;
      colorParameter.bdVolume[1] = 128;
      colorParameter.bdVolume[2] = 64;
      colorParameter.bdHarmonicAvailable = false;

      // 提供默认的检查类型参数
      string json = "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3,'PRF':0,'WF':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'obstetric':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':3,'WF':10},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3}}";
      // Presets are registered before loadDefaultParams runs. Each of the six exam entries sets
      // gain, harmonic, dr, enhLevel, focuspos, PRF and WF. Only cardiac differs in PRF (3) and WF
      // (10).
      MakeExaminationSettings(json);
      loadDefaultParams();
    }

    /// <summary>
    /// Copies through the ssid constructor, which starts in non-PA mode, then passes this probe's
    /// PA flag to setIsPAEnabled so the parameter sets are rewritten for that mode. Other state
    /// changed on this instance after construction is not carried over.
    /// </summary>
    public override USColorExProbe duplicate()
    {
      USProbeSX1CTA p = new USProbeSX1CTA(this.probeSSID);
      if (p != null)
      {
        p.setIsPAEnabled(this.isPAEnabled);
      }
      return p;
    }

    /// <summary>
    /// In PA mode it writes the PA geometry into the result: dead region 0, an 80 degree sector,
    /// depths 90/120/140/160 and rates 9/12/14/16. These are the same values setIsPAEnabled(true)
    /// stores. Otherwise it returns imagingParameter as stored.
    /// </summary>
    public override USProbe.IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
    {
      USProbe.IMAGING_PARAMETER param = this.imagingParameter;

      if (this.isPAEnabled)
      {
        param.deadRegion = 0f;
        param.sectorAngle = (float)(80 * Math.PI / 180);

        param.isLinear = false;
        param.lineCount = 128;
        param.sampleCount = 512;
        param.usingSample[0] = 512;
        param.usingSample[1] = 512;
        param.usingSample[2] = 512;
        param.usingSample[3] = 512;
        param.namicDepth[0] = 90;
        param.namicDepth[1] = 120;
        param.namicDepth[2] = 140;
        param.namicDepth[3] = 160;

        param.originSampleRate = 40000000;
        param.abstractRate[0] = 9;
        param.abstractRate[1] = 12;
        param.abstractRate[2] = 14;
        param.abstractRate[3] = 16;
      }
      return param;
    }

    public override void loadDefaultParams()
    {
      // Base defaults run first. The two calls after it run last, so a Bd dynamic range of 40 and
      // compounding off are the values left in place.
      base.loadDefaultParams();
      this.SetBdDefaultDynamicRange(40);
      this.SetDefaultCompound(false);
    }

    public override bool Is5GProbe()
    {
      return true;
    }

    /// <summary>
    /// Starts from the base processor. Both modes use median level 2. PA mode raises the divider to
    /// 3 and adds mean smoothing level 1 and the dark-pass filter with 24. Non-PA mode sets only
    /// divider 2.
    /// </summary>
    internal override BCProcor MakeBCProcor()
    {
      BCProcor bcProcor = base.MakeBCProcor ();
      if (isPAEnabled)
      {
        bcProcor.setMedianSmoothLevel (2);
        bcProcor.setSmoothDivider(3);
        bcProcor.setMeanSmoothLevel(1);
        bcProcor.EnableDarkPassFilter(true, 24);
      }
      else
      {
        bcProcor.setMedianSmoothLevel(2);
        bcProcor.setSmoothDivider(2);
      }

      return bcProcor;
    }

    /// <summary>
    /// Returns 0 in PA mode and 1 otherwise.
    /// </summary>
    public override int defaultImageEnhaneMode()
    {
      if (isPAEnabled)
        return 0;

      return 0x1;
    }

    /// <summary>
    /// Returns null instead of a base reverter in both modes, unlike SX1TA and SX2CA, which
    /// configure one.
    /// </summary>
    internal override USReverter MakeReverter()
    {
      return null;
    }

    /// <summary>
    /// True only while PA mode is on.
    /// </summary>
    public override bool needCorrectFlipOver()
    {
      if (isPAEnabled)
        return true;

      return false;
    }

    /// <summary>
    /// Returns null in PA mode, so no compounder exists there. Otherwise it gathers SampleScale for
    /// the four depth levels and initialises a sector compounder with the non-PA geometry.
    /// </summary>
    public override USCompounder MakeCompounder()
    {
      if (isPAEnabled)
        return null;

      float[] scales = new float[4];
      for (int i = 0; i < 4; i++)
      {
        float scale = this.SampleScale(i);
        scales[i] = scale;
      }

      int lineCount = this.LineCount();
      int sampleCount = this.SampleCount();
      // Radius 60 and angle 60 degrees are the non-PA deadRegion and sectorAngle, and 7 degrees
      // (about 0.122 rad) matches compoundSteer ±7. They are literals, so editing the imaging
      // parameters does not change them.
      double radius = 60;
      double angle = 60 * Math.PI / 180;
      double steerAngle = 7 * Math.PI / 180;
      USCompounder compounder = new USCompounder();
      compounder.initWithLine(lineCount, sampleCount, radius, angle, steerAngle, scales);

      return compounder;
    }

    public override bool buildInPAFunction()
    {
      return true;
    }

    /// <summary>
    /// Records the flag through the base class first. It then overwrites imagingParameter,
    /// enhanceParameter and colorParameter with the full set for the requested mode and reruns
    /// loadDefaultParams. The branch tests the argument, so calling twice with the same value
    /// rewrites the same set.
    /// </summary>
    public override void setIsPAEnabled(bool isPAEnabled)
    {
      base.setIsPAEnabled(isPAEnabled);

      if (!isPAEnabled)
      {
        imagingParameter.deadRegion = 60;
        imagingParameter.sectorAngle = (float)(60 * Math.PI / 180);
        imagingParameter.isLinear = false;
        imagingParameter.lineCount = 128;
        imagingParameter.sampleCount = 512;
        imagingParameter.usingSample[0] = 512;
        imagingParameter.usingSample[1] = 512;
        imagingParameter.usingSample[2] = 512;
        imagingParameter.usingSample[3] = 512;
        imagingParameter.namicDepth[0] = 90;
        imagingParameter.namicDepth[1] = 160;
        imagingParameter.namicDepth[2] = 220;
        imagingParameter.namicDepth[3] = 305;
        imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
        imagingParameter.originSampleRate = 40000000;
        imagingParameter.abstractRate[0] = 9;
        imagingParameter.abstractRate[1] = 16;
        imagingParameter.abstractRate[2] = 22;
        imagingParameter.abstractRate[3] = 31;

        /***********************************************
         * 增强/谐波增强参数
        ***********************************************/
        enhanceParameter.version = 1;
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
        enhanceParameter.compoundLevel = 3;
        enhanceParameter.compoundSteer[0] = 0;
        enhanceParameter.compoundSteer[1] = -7;
        enhanceParameter.compoundSteer[2] = 7;
        enhanceParameter.frequency = 3.2f;
        enhanceParameter.harmonicFrequency = 5f;

        colorParameter.version = 1;
        colorParameter.bcFocusLevel = 4;
        colorParameter.bcFocusPos[0] = 40;
        colorParameter.bcFocusPos[1] = 60;
        colorParameter.bcFocusPos[2] = 80;
        colorParameter.bcFocusPos[3] = 100;
        colorParameter.bcDeadRegion = 20;
        colorParameter.bcMinVolume = 16;
        // sampleCount is 512 in both branches, so this stays 204 whichever mode is chosen.
        colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
        colorParameter.bcMinLineCount = 16;
        colorParameter.bcMaxLineCount = 64;
        colorParameter.bcPRFLevel = 4;
        colorParameter.bcPRF[0] = 1250;
        colorParameter.bcPRF[1] = 1600;
        colorParameter.bcPRF[2] = 2000;
        colorParameter.bcPRF[3] = 2500;
        colorParameter.bcF0 = 2.5f;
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
        colorParameter.bdF0 = 2.5f;
        colorParameter.bdSteerLevel = 1;
        colorParameter.bdSteerAngle[0] = 0;
        colorParameter.bdVolumeLevel = 3;
        colorParameter.bdVolume[0] = 255;
        colorParameter.bdVolume[1] = 128;
        colorParameter.bdVolume[2] = 64;
        colorParameter.bdHarmonicAvailable = false;

        // Reruns the defaults step only after every parameter for the mode has been written.
        loadDefaultParams();
      }
      else
      {
        // PA set: no dead region, an 80 degree sector, and shallower depths of 90 to 160 with
        // rates 9 to 16. Line count, sample count, map table and sample rate match non-PA mode.
        imagingParameter.deadRegion = 0;
        imagingParameter.sectorAngle = (float)(80 * Math.PI / 180);
        imagingParameter.isLinear = false;
        imagingParameter.lineCount = 128;
        imagingParameter.sampleCount = 512;
        imagingParameter.usingSample[0] = 512;
        imagingParameter.usingSample[1] = 512;
        imagingParameter.usingSample[2] = 512;
        imagingParameter.usingSample[3] = 512;
        imagingParameter.namicDepth[0] = 90;
        imagingParameter.namicDepth[1] = 120;
        imagingParameter.namicDepth[2] = 140;
        imagingParameter.namicDepth[3] = 160;
        imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
        imagingParameter.originSampleRate = 40000000;
        imagingParameter.abstractRate[0] = 9;
        imagingParameter.abstractRate[1] = 12;
        imagingParameter.abstractRate[2] = 14;
        imagingParameter.abstractRate[3] = 16;

        /***********************************************
         * 增强/谐波增强参数
        ***********************************************/
        enhanceParameter.version = 1;
        enhanceParameter.focusCount = 1;
        // PA focus positions are 50 for levels 0 and 1 and 80 for levels 2 and 3, instead of
        // 40/60/80/100.
        enhanceParameter.focusPos[0, 0] = 50;
        enhanceParameter.focusPos[1, 0] = 50;
        enhanceParameter.focusPos[2, 0] = 80;
        enhanceParameter.focusPos[3, 0] = 80;
        enhanceParameter.harmonicFocusCount = 1;
        enhanceParameter.harmonicFocusPos[0, 0] = 50;
        enhanceParameter.harmonicFocusPos[1, 0] = 50;
        enhanceParameter.harmonicFocusPos[2, 0] = 80;
        enhanceParameter.harmonicFocusPos[3, 0] = 80;
        enhanceParameter.compoundLevel = 3;
        enhanceParameter.compoundSteer[0] = 0;
        enhanceParameter.compoundSteer[1] = -7;
        enhanceParameter.compoundSteer[2] = 7;
        enhanceParameter.frequency = 3.2f;
        enhanceParameter.harmonicFrequency = 5f;

        colorParameter.version = 1;
        colorParameter.bcFocusLevel = 4;
        colorParameter.bcFocusPos[0] = 50;
        colorParameter.bcFocusPos[1] = 50;
        colorParameter.bcFocusPos[2] = 80;
        colorParameter.bcFocusPos[3] = 80;
        colorParameter.bcDeadRegion = 20;
        colorParameter.bcMinVolume = 16;
        colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
        colorParameter.bcMinLineCount = 16;
        colorParameter.bcMaxLineCount = 64;
        colorParameter.bcPRFLevel = 4;
        // Each bc PRF step is double the non-PA value, for example 1250 becomes 2500.
        colorParameter.bcPRF[0] = 2500;
        colorParameter.bcPRF[1] = 3200;
        colorParameter.bcPRF[2] = 4000;
        colorParameter.bcPRF[3] = 5000;
        colorParameter.bcF0 = 2.5f;
        colorParameter.bcWFLevel = 16;
        colorParameter.bcSteerLevel = 1;
        colorParameter.bcSteerAngle[0] = 0;
        colorParameter.bcHarmonicAvailable = false;

        colorParameter.bdFocusLevel = 4;
        colorParameter.bdFocusPos[0] = 50;
        colorParameter.bdFocusPos[1] = 50;
        colorParameter.bdFocusPos[2] = 80;
        colorParameter.bdFocusPos[3] = 80;
        colorParameter.bdPRFLevel = 4;
        // bd PRF steps run 2000 to 4000. Entries 0 and 1 equal the non-PA entries 2 and 3.
        colorParameter.bdPRF[0] = 2000;
        colorParameter.bdPRF[1] = 2500;
        colorParameter.bdPRF[2] = 3200;
        colorParameter.bdPRF[3] = 4000;
        colorParameter.bdWaveDiv = 8;
        colorParameter.bdF0 = 2.5f;
        colorParameter.bdSteerLevel = 1;
        colorParameter.bdSteerAngle[0] = 0;
        colorParameter.bdVolumeLevel = 3;
        colorParameter.bdVolume[0] = 255;
        colorParameter.bdVolume[1] = 128;
        colorParameter.bdVolume[2] = 64;
        colorParameter.bdHarmonicAvailable = false;

        loadDefaultParams();
      }
    }
  }
}
