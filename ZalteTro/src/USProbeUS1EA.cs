/*
 * Configures a 160-line phased-array colour probe with a 60-degree sector (isLinear false). The
 * constructor fills imagingParameter, enhanceParameter and colorParameter with fixed values,
 * registers exam presets and calls loadDefaultParams. Two-dimensional and harmonic focusing use
 * one position per level, colour steering has a single zero angle, and both colour harmonic flags
 * are off. loadDefaultParams adds Doppler and compound defaults, MakeBCProcor adjusts the base
 * colour processor, and MakePackager sizes a packager from lineCount.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// 相控阵探头，隶属于彩超探头（USColorExProbe类）
    /// </summary>
    public class USProbeUS1EA : USColorExProbe
    {
        /// <summary>
        /// There is no parameterless constructor, so every instance goes through this full setup.
        /// </summary>
        public USProbeUS1EA(String ssid) : base(ssid)
        {
            MakeProbeSN("USC");
            imagingParameter.deadRegion = 60.0f;                                        //float:[mm]
            // Converts 60 degrees to radians, about 1.047.
            imagingParameter.sectorAngle = (float)(Math.PI * 60.0f / 180.0f);                   //float:[rad:弧度]
            imagingParameter.isLinear = false;                                               //bool:线阵标志
            imagingParameter.lineCount = 160;                                            //int:[条]:扫描线数;
            imagingParameter.sampleCount = 512;                                            //int:[点]:采样点数;
            // All 512 samples are imaged in each of the four segments.
            imagingParameter.usingSample[0] = 512;                                            //int:[ 0 ]:成像点数:近焦段1;
            imagingParameter.usingSample[1] = 512;                                            //int:[ 1 ]:成像点数:近焦段2;
            imagingParameter.usingSample[2] = 512;                                            //int:[ 2 ]:成像点数:近焦段3;
            imagingParameter.usingSample[3] = 512;                                            //int:[ 3 ]:成像点数:近焦段4;
            // Four ascending depth breakpoints in mm, from 90 to 240.
            imagingParameter.namicDepth[0] = 90;                                             //int[mm]:聚焦分段点1;
            imagingParameter.namicDepth[1] = 160;                                             //int[mm]:聚焦分段点2;
            imagingParameter.namicDepth[2] = 200;                                             //int[mm]:聚焦分段点3;
            imagingParameter.namicDepth[3] = 240;                                            //int[mm]:聚焦分段点4;  
            imagingParameter.originSampleRate = 40000000;                                     //原始采样频率（单位Hz)
            imagingParameter.abstractRate[0] = 9;                                            //抽样率1
            imagingParameter.abstractRate[1] = 16;                                            //抽样率2
            imagingParameter.abstractRate[2] = 20;                                            //抽样率3
            imagingParameter.abstractRate[3] = 24;                                            //抽样率4
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);    //float[],float[],float[],float[]:映射表

            enhanceParameter.version = 1;                                               //int
            // With focusCount set to 1, only column 0 of each focusPos row is filled, and the same
            // holds for the harmonic table below.
            enhanceParameter.focusCount = 1;                                              //二维聚焦档数
            enhanceParameter.focusPos[0, 0] = 40.0f;
            enhanceParameter.focusPos[1, 0] = 60.0f;
            enhanceParameter.focusPos[2, 0] = 80.0f;
            enhanceParameter.focusPos[3, 0] = 100.0f;

            enhanceParameter.harmonicFocusCount = 1;                                              //谐波聚焦档数
            enhanceParameter.harmonicFocusPos[0, 0] = 40.0f;
            enhanceParameter.harmonicFocusPos[1, 0] = 60.0f;
            enhanceParameter.harmonicFocusPos[2, 0] = 80.0f;
            enhanceParameter.harmonicFocusPos[3, 0] = 100.0f;

            enhanceParameter.frequency = 3.2f;
            enhanceParameter.harmonicFrequency = 4.0f;

            // A single compound level with one zero steer; loadDefaultParams also turns
            // compounding off by default.
            enhanceParameter.compoundLevel = 1;
            enhanceParameter.compoundSteer[0] = 0;

            colorParameter.version = 1;                                             //int
            colorParameter.bcFocusLevel = 4;                                    //int:聚焦档数
            colorParameter.bcFocusPos[0] = 40.0f;                                 //float[mm]:聚焦点
            colorParameter.bcFocusPos[1] = 60.0f;
            colorParameter.bcFocusPos[2] = 80.0f;
            colorParameter.bcFocusPos[3] = 100.0f;
            colorParameter.bcDeadRegion = 10;                               //int:发射死区深度
            colorParameter.bcMinVolume = 16;                                 //int:最浅处的采样数
            // Integer division gives 512 / 3 = 170 samples, using sampleCount as set above.
            colorParameter.bcMaxVolume = (imagingParameter.sampleCount / 3);   //int:最深处的采样数
            // Colour line density is bounded between 16 and 48.
            colorParameter.bcMinLineCount = 16;                                 //int:线密度档数
            colorParameter.bcMaxLineCount = 48;
            colorParameter.bcPRFLevel = 4;                                      //int:PRF档数
            colorParameter.bcPRF[0] = 800;                                     //int:PRF[Hz]
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;                                      //int:wallfilter档数 
            // With one steer level at angle 0, colour Doppler is not steered on this probe;
            // Doppler below is set the same way.
            colorParameter.bcSteerLevel = 1;                                    //int:偏转档数
            colorParameter.bcSteerAngle[0] = 0;                                    //int[度]:偏转角

            colorParameter.bdFocusLevel = 4;                                    //int:聚焦档数
            colorParameter.bdFocusPos[0] = 40;                                    //float[mm]:聚焦点
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;
            colorParameter.bdPRFLevel = 4;                                      //int:PRF档数
            colorParameter.bdPRF[0] = 1250;                                     //int:PRF[Hz]
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;                                        //int:显示几条麦频图
            colorParameter.bdF0 = 2.5f;
            colorParameter.bdSteerLevel = 1;                                    //int:偏转档数
            colorParameter.bdSteerAngle[0] = 0;                                    //int[度]

            colorParameter.bdVolumeLevel = 3;                                   //int
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;

            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdHarmonicAvailable = false;
            //====Prset参数表
            string examSets = "{\'abdomen\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':3},\'gynecology\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'obstetric\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'cardiac\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'urology\':{\'gain\':80,\'harmonic\':true,\'dr\':80,\'enhLevel\':2,\'focuspos\':2},\'kidney\':{\'gain\':80,\'harmonic\':false,\'dr\':80,\'enhLevel\':2,\'focuspos\':2}}";
            MakeExaminationSettings(examSets);
            // Runs last so that the base defaults build on the tables set above.
            loadDefaultParams();
        }


        /// <summary>
        /// Loads the base defaults, then sets the Doppler dynamic range to 40 and turns compounding
        /// off. Unlike the linear probe, it restores no saved line positions.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
        }


        public override Boolean Is5GProbe()
        {
            return true;
        }


        /// <summary>
        /// Takes the processor the base class builds, then sets median smoothing to level 2 and
        /// enables double sampling before returning it.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor bcProcor = base.MakeBCProcor();
            bcProcor.setMedianSmoothLevel(2);
            bcProcor.setEnableDoubleSample(false);
            bcProcor.setEnableDoubleSample(true);
            return bcProcor;
        }


        public override USPackager MakePackager()
        {
            // Builds a new packager on each call, sized from lineCount (160) with a fixed 32.
            return new USPackager(this.imagingParameter.lineCount, 32);
        }
    }
}
