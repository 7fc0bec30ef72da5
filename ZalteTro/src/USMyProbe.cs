/*
 * Defines probe models that differ only in their fixed settings and a few hooks, and each
 * constructor follows the same order: MakeProbeSN, then the imagingParameter fields, then
 * enhanceParameter and colorParameter where the base class has them, and finally
 * MakeExaminationSettings with a text table of per-exam presets. The four-slot arrays
 * (usingSample, namicDepth, abstractRate and the first index of the focus tables) are always
 * filled at indices 0 to 3. Some models override MakeDriver to build and wire a driver, packager
 * and compounder to this probe. Two override RecoverDefect to overwrite fixed lines of a raw frame
 * in place with copies of neighbouring lines.
 */
using System;
using static ZalteTro.ZalteTro.USProbe;

namespace ZalteTro.ZalteTro
{
    #region (SC2C)
    /// <summary>
    /// Sector (non-linear) probe with enhancement settings: two focus points per slot and a 3.2 / 5
    /// fundamental and harmonic frequency pair; its driver turns on flip-over in the packager.
    /// </summary>
    public class USProbeSC2S : USEnhanceProbe
    {
        /// <summary>
        /// A subclass that chains to this constructor gets none of the settings made in the ssid
        /// constructor below, so it must fill imagingParameter and enhanceParameter itself.
        /// </summary>
        protected USProbeSC2S()
        { }
        /// <summary>
        /// Sets every field before MakeExaminationSettings runs, so the presets are applied to a
        /// fully configured probe.
        /// </summary>
        public USProbeSC2S(string ssid) : base(ssid)
        {
            // SL1, SL1S, SL2C, SL2H, SL2S and SL2T all pass "WLP" here, so this argument alone
            // does not tell those models apart.
            MakeProbeSN("WCP");

            /*以下为移植SpiController中的SonoConfig Init代码*/
            imagingParameter.deadRegion = 20;
            // Unlike the linear models, which derive sectorAngle from LINEAR_PROBE_SECTOR_ANGLE,
            // this probe sets a fixed value, with linearWidth 0 and isLinear false.
            imagingParameter.sectorAngle = 1.743583870666533f;
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0f;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            // sampleCount is read at this point, so it must be assigned above these four lines; a
            // later change to sampleCount does not carry over into usingSample.
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            // The four depths grow with the index (90, 130, 160, 200); keep any change in step
            // with abstractRate and the focus rows, which are also filled at indices 0 to 3.
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 130;
            imagingParameter.namicDepth[2] = 160;
            imagingParameter.namicDepth[3] = 200;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 11;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 25;

            // focusCount matches the number of columns filled in each row of focusPos: two columns
            // per row here, for rows 0 to 3.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 20;
            enhanceParameter.focusPos[0, 1] = 50;
            enhanceParameter.focusPos[1, 0] = 30;
            enhanceParameter.focusPos[1, 1] = 70;
            enhanceParameter.focusPos[2, 0] = 30;
            enhanceParameter.focusPos[2, 1] = 80;
            enhanceParameter.focusPos[3, 0] = 30;
            enhanceParameter.focusPos[3, 1] = 100;
            // The harmonic table repeats the fundamental positions value for value; only the
            // frequency pair below differs between the two modes.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 20;
            enhanceParameter.harmonicFocusPos[0, 1] = 50;
            enhanceParameter.harmonicFocusPos[1, 0] = 30;
            enhanceParameter.harmonicFocusPos[1, 1] = 70;
            enhanceParameter.harmonicFocusPos[2, 0] = 30;
            enhanceParameter.harmonicFocusPos[2, 1] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 30;
            enhanceParameter.harmonicFocusPos[3, 1] = 100;
            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 5;

            /*以下为移植SpiController中的预设值Init代码*/
            string dictText =
                   "{" +
                   "'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3}," +
                   "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                   "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
                   "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                   "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
                   "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                   "}";
            // Each exam name maps to gain, harmonic on/off, dr, enhLevel and focuspos. The text
            // uses single quotes, which strict JSON does not allow, so keep new entries quoted the
            // same way as the others. Among the sector presets, only cardiac and urology turn
            // harmonic on.
            MakeExaminationSettings(dictText);

        }
        /// <summary>
        /// 创建驱动
        /// </summary>
        /// <returns></returns>
        public override USDriver MakeDriver()
        {
            // The base driver must already have a packager, because it is dereferenced straight
            // away.
            USDriver theDriver = base.MakeDriver();
             
            // enable the flip over
            theDriver.thePackager.EnableFlipOver(true);

            return theDriver;
        }

    }

    #endregion

    #region (SF1B)
    /// <summary>
    /// Linear probe built on USGeneralProbe: it sets only imaging geometry, with no enhancement
    /// tables and no exam presets.
    /// </summary>
    public class USProbeSF1B : USGeneralProbe
    {
        public USProbeSF1B(string ssid) : base(ssid)
        {

            MakeProbeSN("WFP");

            // LINEAR_PROBE_DEAD_REGION and LINEAR_PROBE_SECTOR_ANGLE come from USProbe through the
            // using static import. The angle is computed from the same 38.4 that is assigned to
            // linearWidth just below, so change the two together.
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 45;
            imagingParameter.namicDepth[1] = 80;
            imagingParameter.namicDepth[2] = 100;
            imagingParameter.namicDepth[3] = 120;
            // Uses the plain MapTable(1.1f) gray map, where the enhancement and colour models use
            // MapTableEx(5).
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1.1f);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 6;
            imagingParameter.abstractRate[1] = 10;
            imagingParameter.abstractRate[2] = 13;
            imagingParameter.abstractRate[3] = 15;
        }

    }
    #endregion

    #region (SL1)
    /// <summary>
    /// Linear probe on USOldProbe: 128 lines, 38.4 width and 40 to 100 depths, with exam presets
    /// that carry only gain and zoom.
    /// </summary>
    public class USProbeSL1 : USOldProbe
    {
        public USProbeSL1(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 40;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;

            // The gray map argument here is 1f, slightly lower than the 1.1f used by SF1B.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1f);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 5;
            imagingParameter.abstractRate[1] = 8;
            imagingParameter.abstractRate[2] = 10;
            imagingParameter.abstractRate[3] = 13;
            string dictText =
                "{" +
                "'thyroid':{'gain':80,'zoom':3}," +
                "'smallparts':{'gain':60,'zoom':2}," +
                "'pediatrics':{'gain':60,'zoom':2}," +
                "'vascular':{'gain':60,'zoom':2}," +
                "'carotid':{'gain':60,'zoom':2}," +
                "'breast':{'gain':60,'zoom':2}," +
                "'msk':{'gain':40,'zoom':1}" +
                "}";
            // Unlike the other preset tables, these entries hold only 'gain' and 'zoom', with no
            // harmonic, dr, enhLevel or focuspos keys. thyroid is the only exam with gain 80 and
            // zoom 3.
            MakeExaminationSettings(dictText);
        }
    }
    #endregion

    #region (SL1S)
    /// <summary>
    /// Linear enhancement probe with a narrower 33.6 aperture but 160 lines, more lines than the
    /// 128-line linear models. Its driver enables flip-over, as SC2S does.
    /// </summary>
    public class USProbeSL1S : USEnhanceProbe
    {
        protected USProbeSL1S()
        { }
        public USProbeSL1S(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            // The sector angle is derived from 33.6, which must match linearWidth on the next
            // line.
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(33.6F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 33.6f;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 40;
            imagingParameter.namicDepth[1] = 60;
            imagingParameter.namicDepth[2] = 80;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 5;
            imagingParameter.abstractRate[1] = 8;
            imagingParameter.abstractRate[2] = 10;
            imagingParameter.abstractRate[3] = 13;

            // Three focus columns per row, matching focusCount 3. Harmonic mode uses only the
            // first two columns of its own table, because harmonicFocusCount is 2.
            enhanceParameter.focusCount = 3;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[0, 2] = 25;
            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[1, 2] = 30;
            enhanceParameter.focusPos[2, 0] = 10;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[2, 2] = 35;
            enhanceParameter.focusPos[3, 0] = 10;
            enhanceParameter.focusPos[3, 1] = 25;
            enhanceParameter.focusPos[3, 2] = 40;
            // Rows 2 and 3 of the harmonic table start deeper (15) than the fundamental rows (10),
            // so the two tables are not interchangeable.
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 6;
            enhanceParameter.harmonicFocusPos[0, 1] = 15;
            enhanceParameter.harmonicFocusPos[1, 0] = 10;
            enhanceParameter.harmonicFocusPos[1, 1] = 20;
            enhanceParameter.harmonicFocusPos[2, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 1] = 25;
            enhanceParameter.harmonicFocusPos[3, 0] = 15;
            enhanceParameter.harmonicFocusPos[3, 1] = 30;
            // The 7.5 / 10 frequency pair is shared by every linear enhancement and colour model
            // in this file.
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10;

            // msk is the only exam here with harmonic off and dr 80; all the others use harmonic
            // with dr 70.
            string dictText =
                "{" +
                "'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";
            MakeExaminationSettings(dictText);
        }
        /// <summary>
        /// 创建驱动
        /// </summary>
        /// <returns></returns>
        public override USDriver MakeDriver()
        {
            // Same driver set-up as SC2S: build through the base class, then switch on flip-over
            // on the packager it created.
            USDriver theDriver = base.MakeDriver();

            // enable the flip over
            theDriver.thePackager.EnableFlipOver(true);

            return theDriver;
        }

    }
    #endregion

    #region (SL2C)
    /// <summary>
    /// Colour-capable linear probe. Besides the B-mode tables it fills colorParameter, restores
    /// stored BC/BD line positions, and builds its own colour driver with a BCParser. Its
    /// RecoverDefect patches the first line of every frame.
    /// </summary>
    public class USProbeSL2C : USColorProbe
    {
        protected USProbeSL2C()
        { }
        public USProbeSL2C(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 55;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 8;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 10;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 10;
            enhanceParameter.focusPos[3, 1] = 30;
            // With harmonicFocusCount 1, only column 0 of each harmonic row is set; column 1 keeps
            // whatever the base class left there.
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 8;
            enhanceParameter.harmonicFocusPos[1, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 25;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10;

            //初始化color传递变量(替代bcParser)
            colorParameter.focusCount = 4;
            // Four colour focus depths, one per slot, matching focusCount 4.
            colorParameter.focusPos[0] = 8;
            colorParameter.focusPos[1] = 15;
            colorParameter.focusPos[2] = 20;
            colorParameter.focusPos[3] = 25;
            // All four PRF slots equal the audio sample rate, 4000, so changing colour depth does
            // not change PRF.
            colorParameter.audioSampleRate=4000;
            colorParameter.PRF[0]  = 4000;
            colorParameter.PRF[1] = 4000;
            colorParameter.PRF[2] = 4000;
            colorParameter.PRF[3] = 4000;
            colorParameter.f0 = 6.25f;

            //以上为移植代码, 以下为适配代码
       
            var theDefaultPreferences = USPreferences.GetInstance();
            BCDefaultLineStart = theDefaultPreferences.GetInt(KeyBCLineStart(), imagingParameter.lineCount / 2 - 16);
            BCDefaultLineEnd = theDefaultPreferences.GetInt(KeyBCLineEnd(), imagingParameter.lineCount / 2 + 16);
            BDDefaultLinePos = theDefaultPreferences.GetInt(KeyBDLinePos(), imagingParameter.lineCount / 2);

            /*以下为移植SpiController中的预设值Init代码*/
            string dictText =
                "{" +
                "'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";
            MakeExaminationSettings(dictText);
        }
        /// <summary>
        /// Builds the driver itself instead of calling base.MakeDriver, so only the wiring done
        /// here applies, and flip-over is not enabled.
        /// </summary>
        public override USDriver MakeDriver()
        {
            var theDriver = new USColorDriver();

            var bcParser = new BCParser();

            theDriver.SetBCParser(bcParser);

            // The packager gets the probe's line count and 32. SL2T passes 0 in the same position.
            var thePackager = new USPackager(imagingParameter.lineCount,32);
            theDriver.thePackager = thePackager;

 
            // Links the driver back to this probe so the driver can query the probe's settings.
            theDriver.theProbe = this;

            // The B/M line starts at the centre: 128 / 2 = 64.
            theDriver.SetBMLine( imagingParameter.lineCount/2);

            return theDriver;
        }

        /// <summary>
        /// 是否为线阵探头
        /// </summary>
        /// <returns></returns>
        public override bool IsLinearProbe()
        {
            return true;
        }
        /// <summary>
        /// 修正探头数据存在的坏线和坏点
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public override byte[] RecoverDefect(byte[] rawData)
        {
            // Assumes rawData is line-major, with sampleCount bytes per line. lineCount is fetched
            // but not used in the loop.
            int lineCount = LineCount();

            int sampleCount = SampleCount();
            for (int sample = 0; sample < sampleCount; ++sample)
            {
                rawData[sample] = rawData[sample + sampleCount];
            }
            return rawData;
        }
    }
    #endregion
    
    #region (SL2H)
    /// <summary>
    /// High-frequency colour probe on USColorExProbe. It fills separate BC and BD parameter sets,
    /// enables compound imaging, and supplies its own compounder and BC processor settings. It
    /// reports both linear and 5G.
    /// </summary>
    public class USProbeSL2H : USColorExProbe
    {
        protected USProbeSL2H()
        { }
        public USProbeSL2H(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // Uses 502 of the 512 samples in every slot, rather than copying sampleCount.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 40;
            imagingParameter.namicDepth[2] = 60;
            imagingParameter.namicDepth[3] = 100;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 5;
            imagingParameter.abstractRate[2] = 8;
            imagingParameter.abstractRate[3] = 13;

            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 4;
            enhanceParameter.focusPos[0, 1] = 12;
            enhanceParameter.focusPos[1, 0] = 6;
            enhanceParameter.focusPos[1, 1] = 15;
            enhanceParameter.focusPos[2, 0] = 12;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 15;
            enhanceParameter.focusPos[3, 1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 12;
            enhanceParameter.harmonicFocusPos[1, 0] = 6;
            enhanceParameter.harmonicFocusPos[1, 1] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 12;
            enhanceParameter.harmonicFocusPos[2, 1] = 25;
            enhanceParameter.harmonicFocusPos[3, 0] = 15;
            enhanceParameter.harmonicFocusPos[3, 1] = 30;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10;

            //BC和BD的Params由原C代码中的limitData改造而来
            //参数来源改为统一到C#的Params类中
                    
            //初始化bc参数
            colorParameter.bcFocusLevel = 4;
            // bcFocusLevel 4 matches the four bcFocusPos entries. The same pattern holds for each
            // level/array pair below: PRF 4, steer 5, and for BD, PRF 3 and volume 3.
            colorParameter.bcFocusPos[0] = 6;
            colorParameter.bcFocusPos[1] = 12;
            colorParameter.bcFocusPos[2] = 20;
            colorParameter.bcFocusPos[3] = 30;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // Half the sample count: 512 / 2 = 256, so the BC volume ranges from 16 to 256.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;
            colorParameter.bcPRFLevel = 4;
            // PRF doubles at each level, from 1000 to 8000. BD below uses only the first three of
            // these values.
            colorParameter.bcPRF[0] = 1000; colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 4000; colorParameter.bcPRF[3] = 8000;
            colorParameter.bcF0 = 6.25f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 5;
            // Steer angles run 0, then +7, +12, then the mirrored -7, -12. Slot 0 is the unsteered
            // angle.
            colorParameter.bcSteerAngle[0] = 00;
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;

            //初始化bd参数
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 6;
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 30;
            colorParameter.bdPRFLevel = 3;
            colorParameter.bdPRF[0] = 1000;
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 4000;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 6.25f;
            colorParameter.bdSteerLevel = 5;
            colorParameter.bdSteerAngle[0] = 00;
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;
            colorParameter.bdVolumeLevel = 3;
            // BD volume halves at each level: 255, 128, 64.
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;
 
            /*以下为移植SpiController中的预设值Init代码*/
            string dictText =
                "{" +
                "'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";
            MakeExaminationSettings(dictText);

            // Called last so the stored line positions are computed with lineCount already set to
            // 128.
            loadDefaultParams();
        }
        /// <summary>
        /// Sets the BD dynamic range default and compound on before reading line positions. With
        /// lineCount 128, the fallbacks are BC 34 to 94 and BD 64, a wider default window than
        /// SL2C's ±16.
        /// </summary>
        public override void loadDefaultParams()
        {
            // Base defaults run first, so the values set after this call take precedence over
            // them.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);

            var theDefaultPreferences = USPreferences.GetInstance();
            bcDefaultLineStart = theDefaultPreferences.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = theDefaultPreferences.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = theDefaultPreferences.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        
        /// <summary>
        /// Adjusts the processor the base class builds: double-line off, double-sample on and
        /// median smoothing level 2.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor procor = base.MakeBCProcor();

            //LC探头的默认音频算法和参数
            procor.setEnableDoubleLine(false);
            procor.setEnableDoubleSample(true);
            procor.setMedianSmoothLevel(2);
            return procor;
        }
        /// <summary>
        /// 创建合成器
        /// </summary>
        /// <returns></returns>
        public override USCompounder MakeCompounder()
        {
            // Asks the probe for one sample scale per slot, 0 to 3, the same four slots used by
            // the imaging arrays.
            float[] sampleScales = new float[4];
            for (int i = 0; i < 4; ++i)
            {
                float rate = SampleScale(i);
                sampleScales[i] = rate;
            }
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            float pitch = 0.3f;
            // 7 degrees in radians, about 0.1222. The 180.0 literal keeps the division in floating
            // point; 7 / 180 in integers would give 0.
            float angle = (float)(7 / 180.0 * Math.PI);

            USCompounder compounder = new USCompounder();
            // Pitch 0.3 and this 7-degree angle are the same values SL2T returns from GetPitch and
            // GetCompoundAngle.
            compounder.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScales);
            return compounder;
        }
        /// <summary>
        /// 是否为线阵探头
        /// </summary>
        /// <returns></returns>
        public override bool IsLinearProbe()
        {
            // Constant answer, consistent with isLinear = true set in the constructor.
            return true;
        }
        /// <summary>
        /// 是否为高频线阵探头
        /// </summary>
        /// <returns></returns>
        public override bool Is5GProbe()
        {
            // Constant true; SL2T also returns true.
            return true;
        }

    }
    #endregion

    #region (SL2S)
    /// <summary>
    /// Linear enhancement probe with the same geometry and tables as SL2C's B-mode part, but no
    /// colour settings. Its RecoverDefect patches both the first line and the last three lines of
    /// each frame.
    /// </summary>
    public class USProbeSL2S : USEnhanceProbe
    {
        protected USProbeSL2S()
        { }
        public USProbeSL2S(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = imagingParameter.sampleCount;
            imagingParameter.usingSample[1] = imagingParameter.sampleCount;
            imagingParameter.usingSample[2] = imagingParameter.sampleCount;
            imagingParameter.usingSample[3] = imagingParameter.sampleCount;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 55;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 8;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 10;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 10;
            enhanceParameter.focusPos[3, 1] = 30;
            // Only column 0 of each harmonic row is filled, matching harmonicFocusCount 1.
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 8;
            enhanceParameter.harmonicFocusPos[1, 0] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 25;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10;

            /*以下为移植SpiController中的预设值Init代码*/
            string dictText =
                "{" +
                "'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";
            MakeExaminationSettings(dictText);

        }
        /// <summary>
        /// 修正探头数据存在的坏线和坏点
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public override byte[] RecoverDefect(byte[] rawData)
        {
            //人工纠正 SL2S 坏线  SL2S 探头的1号晶体存在问题，直接复制数据
            int lineCount = LineCount();

            int sampleCount = SampleCount();
            for (int sample = 0; sample < sampleCount; ++sample)
            {
                rawData[sample] = rawData[sample + sampleCount];
                // Line lineCount-4 (124 of 128, starting at byte 63488) is copied into each of the
                // last three lines, 125 to 127. The source line itself is left unchanged.
                rawData[(lineCount - 1) * sampleCount + sample] =
                rawData[(lineCount - 4) * sampleCount + sample];
                rawData[(lineCount - 2) * sampleCount + sample] =
                rawData[(lineCount - 4) * sampleCount + sample];
                rawData[(lineCount - 3) * sampleCount + sample] =
                rawData[(lineCount - 4) * sampleCount + sample];
            }
            return rawData;
        }
    }
    #endregion

    #region (SL2T)
    /// <summary>
    /// Linear enhancement probe with compound imaging on. It supplies the pitch, compound angle and
    /// biopsy enhance angles that its compounder is given through InitWithProbe.
    /// </summary>
    public class USProbeSL2T : USEnhanceProbe
    {
        protected USProbeSL2T()
        { }
        public USProbeSL2T(string ssid) : base(ssid)
        {
            MakeProbeSN("WLP");

            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = USProbe.LINEAR_PROBE_SECTOR_ANGLE(38.4F);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 38.4f;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // As in SL2H, 502 of the 512 samples are used in every slot.
            imagingParameter.usingSample[0] = 502;
            imagingParameter.usingSample[1] = 502;
            imagingParameter.usingSample[2] = 502;
            imagingParameter.usingSample[3] = 502;
            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 55;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 50e6f;
            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 8;
            enhanceParameter.focusPos[0, 1] = 15;
            enhanceParameter.focusPos[1, 0] = 10;
            enhanceParameter.focusPos[1, 1] = 20;
            enhanceParameter.focusPos[2, 0] = 10;
            enhanceParameter.focusPos[2, 1] = 25;
            enhanceParameter.focusPos[3, 0] = 10;
            enhanceParameter.focusPos[3, 1] = 30;
            enhanceParameter.harmonicFocusCount = 2;
            // Two harmonic focus columns, with row 0 starting shallower (4) than the fundamental
            // table (8).
            enhanceParameter.harmonicFocusPos[0, 0] = 4;
            enhanceParameter.harmonicFocusPos[0, 1] = 10;
            enhanceParameter.harmonicFocusPos[1, 0] = 8;
            enhanceParameter.harmonicFocusPos[1, 1] = 15;
            enhanceParameter.harmonicFocusPos[2, 0] = 10;
            enhanceParameter.harmonicFocusPos[2, 1] = 20;
            enhanceParameter.harmonicFocusPos[3, 0] = 10;
            enhanceParameter.harmonicFocusPos[3, 1] = 25;
            enhanceParameter.frequency = 7.5f;
            enhanceParameter.harmonicFrequency = 10;

            // Turns compound on as a default, before the presets are applied.
            SetDefaultCompound(true);

            /*以下为移植SpiController中的预设值Init代码*/
            string dictText =
                "{" +
                "'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3}," +
                "'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2}," +
                "'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}" +
                "}";
            MakeExaminationSettings(dictText);
        }
        /*以下为移植代码*/
        public bool biopsyEnhancable()
        {
            // Constant true, so GetPitch and GetCompoundAngle below always take their first
            // branch.
            return true;
        }

        public override bool Is5GProbe()
        {
            return true;
        }
        /// <summary>
        /// Returns 0.3 while biopsyEnhancable is true; 0.244 applies only when it returns false.
        /// </summary>
        public override float GetPitch()
        {
            return biopsyEnhancable() ? 0.3F : 0.244F;
        }
        public override float GetCompoundAngle()
        {
            // 7 degrees, about 0.1222 rad, while biopsyEnhancable is true; otherwise 0.
            return biopsyEnhancable() ? (float)(7 / 180.0 * Math.PI) : 0;
        }
        /// <summary>
        /// Maps an index from 0 to 7 to an angle. For example, index 3 gives 20. Any index outside
        /// 0 to 7 returns 0, which is also the value at index 0.
        /// </summary>
        public override float GetBiopsyEnhanceAngle(int index)
        {
            int[] angles = { 0, 8, 16, 20, 24, 28, 32, 36 };
            // The bound 8 must match the length of the table above if the table changes.
            if (index >= 0 && index < 8)
            {
                return angles[index];
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Builds an enhancement driver directly instead of calling base.MakeDriver.
        /// </summary>
        public override USDriver MakeDriver()
        {
            var theDriver = new USEnhanceDriver();
            var theCompounder = new USCompounder();
            // The compounder reads its settings from this probe, so GetPitch and GetCompoundAngle
            // decide its geometry.
            theCompounder.InitWithProbe(this);//传递转角值进去
            theDriver.theCompounder = theCompounder;

            // The packager takes the line count and 0 here, unlike SL2C's 32.
            var thePackager = new USPackager(imagingParameter.lineCount, 0);
            theDriver.thePackager = thePackager;

            theDriver.theProbe = this;

            // The B/M line starts at the centre line, 64 of 128.
            theDriver.SetBMLine(imagingParameter.lineCount / 2);

            return theDriver;
        }
    }
    #endregion


}
