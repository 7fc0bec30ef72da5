/*
 * Configures a 128-line linear colour probe. The constructor fills the inherited imagingParameter,
 * enhanceParameter and colorParameter tables with fixed values, registers a preset table per exam,
 * and then calls loadDefaultParams, which overlays saved line positions. The Make* overrides tune
 * the objects built from these tables: MakeBCProcor adjusts the processor returned by the base
 * class, and MakeCompounder builds a compounder from the current line count, sample count and four
 * sample scales. loadDefaultParams and MakeCompounder both read lineCount and sampleCount, so the
 * constructor must set those before either is called.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// UL1CA型线性探头,隶属于彩超探头(USColorExProbe类)
    /// </summary>
    public class USProbeUL1CA : USColorExProbe
    {
        /// <summary>
        /// Only runs the base constructor, so none of the probe tables below are filled and
        /// loadDefaultParams is not called; an instance built this way keeps the base defaults.
        /// </summary>
        protected USProbeUL1CA() : base() { }
        public USProbeUL1CA(String ssid) : base(ssid)
        {
            // This is the only source for lineCount. loadDefaultParams derives its default colour
            // box and Doppler line from that value, so changing it moves those defaults too.
            int numLines = 128;
            MakeProbeSN("ULC");
            //======规格参数
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;                                        //float:[mm]
            // The width passed here is the same 38.4 mm literal as linearWidth below, so the two
            // must be changed together to keep the angle and the scan width consistent.
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(38.4f);     //float:[圆心角：rad];
            imagingParameter.isLinear = true;                                               //bool:线阵标志
            imagingParameter.linearWidth = 38.4f;                                             //float:[mm]:声扫宽度；
            imagingParameter.lineCount = numLines;                                            //int:[条]:扫描线数;
            imagingParameter.sampleCount = 512;                                            //int:[点]:采样点数;
            // Each of the four segments images 502 of the 512 acquired samples.
            imagingParameter.usingSample[0] = 502;                                            //int:[ 0 ]:成像点数:近焦段1;
            imagingParameter.usingSample[1] = 502;                                            //int:[ 1 ]:成像点数:近焦段2;
            imagingParameter.usingSample[2] = 502;                                            //int:[ 2 ]:成像点数:近焦段3;
            imagingParameter.usingSample[3] = 502;                                            //int:[ 3 ]:成像点数:近焦段4;
            imagingParameter.namicDepth[0] = 20;                                             //int[mm]:聚焦分段点1;
            imagingParameter.namicDepth[1] = 40;                                             //int[mm]:聚焦分段点2;
            imagingParameter.namicDepth[2] = 60;                                             //int[mm]:聚焦分段点3;
            imagingParameter.namicDepth[3] = 100;                                            //int[mm]:聚焦分段点4;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);    //float[],float[],float[],float[]:映射表
            imagingParameter.originSampleRate = 40000000;                                     //原始采样频率(单位Hz)
            imagingParameter.abstractRate[0] = 2;                                            //抽样率1
            imagingParameter.abstractRate[1] = 4;                                            //抽样率2
            imagingParameter.abstractRate[2] = 6;                                            //抽样率3
            imagingParameter.abstractRate[3] = 10;                                            //抽样率4

            //=====成像优化参数
            enhanceParameter.focusCount = 2;                                            //int:二维聚焦档数
            // Each of the four focusPos rows holds focusCount (2) depths, so only columns 0 and 1
            // are filled.
            enhanceParameter.focusPos[0, 0] = 6f;
            enhanceParameter.focusPos[0, 1] = 15f;
            enhanceParameter.focusPos[1, 0] = 9f;
            enhanceParameter.focusPos[1, 1] = 20f;
            enhanceParameter.focusPos[2, 0] = 12f;
            enhanceParameter.focusPos[2, 1] = 25f;
            enhanceParameter.focusPos[3, 0] = 15f;
            enhanceParameter.focusPos[3, 1] = 30f;

            enhanceParameter.harmonicFocusCount = 2;                                            //int:谐波聚焦档数
            enhanceParameter.harmonicFocusPos[0, 0] = 4f;
            enhanceParameter.harmonicFocusPos[0, 1] = 9f;
            enhanceParameter.harmonicFocusPos[1, 0] = 9f;
            enhanceParameter.harmonicFocusPos[1, 1] = 15f;
            enhanceParameter.harmonicFocusPos[2, 0] = 9f;
            enhanceParameter.harmonicFocusPos[2, 1] = 20f;
            enhanceParameter.harmonicFocusPos[3, 0] = 12f;
            enhanceParameter.harmonicFocusPos[3, 1] = 25f;

            enhanceParameter.frequency = 7.5f;
            // Evaluates to 10.0.
            enhanceParameter.harmonicFrequency = 4.0f * 2.5f;


            //==========彩色成像参数
            //--BC
            colorParameter.bcFocusLevel = 4;                                    //int:聚焦档数
            colorParameter.bcFocusPos[0] = 6f;                                  //float:聚焦点
            colorParameter.bcFocusPos[1] = 12f;
            colorParameter.bcFocusPos[2] = 20f;
            colorParameter.bcFocusPos[3] = 25f;
            colorParameter.bcDeadRegion = 10;                               //int:发射死区深度
            colorParameter.bcMinVolume = 16;                                 //int:最浅处的采样数
            // Integer half of sampleCount, 512 / 2 = 256. It reflects sampleCount as set above
            // this line, not any later change.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 2;    //int:最深处的采样数
            colorParameter.bcPRFLevel = 4;                                      //int:PRF档数
            colorParameter.bcPRF[0] = 1250;                                     //int:PRF[Hz]
            colorParameter.bcPRF[1] = 2000;
            colorParameter.bcPRF[2] = 3200;
            colorParameter.bcPRF[3] = 4000;
            colorParameter.bcF0 = 6.6666665f;
            colorParameter.bcWFLevel = 16;                                         //int:wallfilter档数 
            colorParameter.bcSteerLevel = 5;                                    //int:偏转档数
            // Five angles in degrees, matching bcSteerLevel 5: zero, two positive values and their
            // negatives.
            colorParameter.bcSteerAngle[0] = 0;                                     //int[度]:偏转角
            colorParameter.bcSteerAngle[1] = 7;
            colorParameter.bcSteerAngle[2] = 12;
            colorParameter.bcSteerAngle[3] = -7;
            colorParameter.bcSteerAngle[4] = -12;
            colorParameter.bcHarmonicAvailable = true;

            //--BD
            colorParameter.bdFocusLevel = 4;                                    //int:聚焦档数
            colorParameter.bdFocusPos[0] = 6;                                     //int[ mm]:聚焦点：
            colorParameter.bdFocusPos[1] = 12;
            colorParameter.bdFocusPos[2] = 20;
            colorParameter.bdFocusPos[3] = 25;
            colorParameter.bdPRFLevel = 4;                                      //int:PRF档数
            colorParameter.bdPRF[0] = 1250;                                     //int:PRF[Hz]
            colorParameter.bdPRF[1] = 2000;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdWaveDiv = 8;                                        //int:显示几条麦频图
            colorParameter.bdF0 = 6.6666665f;
            colorParameter.bdSteerLevel = 5;                                    //int:偏转档数
            colorParameter.bdSteerAngle[0] = 0;                                  //int[度]:偏转角
            colorParameter.bdSteerAngle[1] = 7;
            colorParameter.bdSteerAngle[2] = 12;
            colorParameter.bdSteerAngle[3] = -7;
            colorParameter.bdSteerAngle[4] = -12;

            colorParameter.bdVolumeLevel = 3;                                   //int:volume档数。
            colorParameter.bdVolume[0] = 255;                                   //int]:用于评估频谱的幅度
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;


            //====Preset参数表
            string examSets = "{\'thyroid\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':3},\'smallParts\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':2},\'pediatrics\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':2},\'vascular\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':3},\'carotid\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':3},\'breast\':{\'gain\':80,\'harmonic\':1,\'dr\':70,\'enhLevel\':2,\'focuspos\':2},\'msk\':{\'gain\':80,\'harmonic\':0,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            // The preset table is a single-quoted, JSON-like string keyed by exam name. Every
            // entry sets gain, harmonic, dr, enhLevel and focuspos, and msk is the only entry with
            // harmonic 0 and dr 80.
            MakeExaminationSettings(examSets);
            // Runs last so that the preference lookups in loadDefaultParams see the lineCount set
            // above.
            loadDefaultParams();
        }


        /// <summary>
        /// Loads the base defaults first and then overrides them with a Doppler dynamic range of 40
        /// and compounding on. It then restores the colour box bounds and the Doppler line from
        /// stored preferences, falling back to values centred on the line count.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(true);
            //--已存储的数据
            USPreferences preference = USPreferences.GetInstance();
            bcDefaultLineStart = preference.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = preference.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = preference.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }


        public override Boolean Is5GProbe()
        {
            return true;
        }


        internal override BCProcor MakeBCProcor()
        {
            // Starts from the processor the base class builds and changes only three settings, so
            // every other behaviour stays as the base sets it.
            BCProcor bcProcor = base.MakeBCProcor();
            bcProcor.setEnableDoubleLine(false);
            bcProcor.setEnableDoubleSample(true);
            bcProcor.setMedianSmoothLevel(2);
            return bcProcor;
        }


        /// <summary>
        /// Builds a new compounder on each call from the probe's live line and sample counts, so it
        /// follows any change to those values.
        /// </summary>
        public override USCompounder MakeCompounder()
        {
            //设计采样率和采样长度
            float[] sampleScale = new float[4];
            // Collects SampleScale for indices 0 through 3 into the four-element array that
            // InitWithParams receives.
            for (int i = 0; i < 4; ++i)
            {
                float scale = SampleScale(i);
                sampleScale[i] = scale;
            }


            int lineCount = LineCount();
            int sampleCount = SampleCount();
            // A fixed pitch of 0.3 and a 7-degree angle converted to radians (about 0.122)
            // complete the parameter set.
            float pitch = 0.3f;
            float angle = (float)(Math.PI * 7.0 / 180.0);
            USCompounder compounder = new USCompounder();
            compounder.InitWithParams(lineCount, sampleCount, pitch, angle, sampleScale);
            return compounder;
        }
    }
}
