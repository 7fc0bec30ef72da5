using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS5CS : USPAColorExProbe
    {
        protected USProbeSS5CS()
        {
        }

        public USProbeSS5CS(String ssid) : base(ssid)
        {
            MakeProbeSN("WAP");
            //-----bm---begin----
            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = (float)(60.0 / 180 * Math.PI);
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
            imagingParameter.originSampleRate = 40e6f;
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

            enhanceParameter.version = 1;

            //gel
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

            //compound
            enhanceParameter.compoundLevel = 3;
            enhanceParameter.compoundSteer[0] = 0;
            enhanceParameter.compoundSteer[1] = -7;
            enhanceParameter.compoundSteer[2] = 7;

            enhanceParameter.frequency = 3.2F;

            enhanceParameter.harmonicFrequency = 5.0F;
            //-----bm---end----


            //cf---begin
            colorParameter.version = 1;

            colorParameter.bcFocusLevel = 4; 
            
            //#默认值#逐行发射聚焦点：
            colorParameter.bcFocusPos[0] = 40; 
            colorParameter.bcFocusPos[1] = 60; 
            colorParameter.bcFocusPos[2] = 80; 
            colorParameter.bcFocusPos[3] = 100; 
            
            colorParameter.bcDeadRegion = 20;
            //#加滤波以后从信号开始的延时, 注意须为 1/Fs 的整数倍
            
            colorParameter.bcMinVolume = 16;
            //#从起点开始的最短采样点数采用 1/Fs 为单位计算  2^n+2,8~512
            
            colorParameter.bcMaxVolume = (int)(imagingParameter.sampleCount * 2.0 / 5.0);
            /*#从空白区开始的最长采样点数采用 1/Fs 为单位计算
            #bmax_Npoints - bmin_Npoints + 8xn*/
            
            colorParameter.bcMinLineCount = 16;
            //#线密度参数,2~64
            colorParameter.bcMaxLineCount = 64;
            //#线密度参数,2~64
            
            colorParameter.bcPRFLevel = 4;
            //#默认值#PRF等级：0-1级；1-2级；2-3级；3-4级(默认)
            
            //#默认值#多周期发射的发射频率：
            colorParameter.bcPRF[0] = 1250;
            colorParameter.bcPRF[1] = 1600;
            colorParameter.bcPRF[2] = 2000;
            colorParameter.bcPRF[3] = 2500;
            
            colorParameter.bcF0 = 2.5f;
            //#发射频率 1.5-15MHZ
            
            colorParameter.bcWFLevel = 16; 
            
            colorParameter.bcSteerLevel = 1; 
            //#扫描线偏移级数 1-5
            
            //#扫描线偏移角度 -10 ~ 10° [-0.174533 , 0.174533]
            colorParameter.bcSteerAngle[0] = 0; 
            //cf---end
            //bd---begin
            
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
            //#发射频率 1.5-15MHZ
            
            colorParameter.bdSteerLevel = 1; 
            //#扫描线偏移级数 1-5
            
            //#扫描线偏移角度 -10 ~ 10° [-0.174533 , 0.174533]
            colorParameter.bdSteerAngle[0] = 0; 
            
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 0xff; 
            colorParameter.bdVolume[1] = 0x80; 
            colorParameter.bdVolume[2] = 0x40;
            
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdHarmonicAvailable = false;

            loadDefaultParams();
        }

        public override USColorExProbe duplicate()
        {
            USProbeSS5CS probe = new USProbeSS5CS(probeSSID);
            if (probe != null)
            {
                probe.setIsPAEnabled(isPAEnabled);
            }
            return probe;
        }


        public override IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            IMAGING_PARAMETER pm = imagingParameter;
            if (isPAEnabled)
            {
                pm.deadRegion = 0;
                pm.sectorAngle = (float)(80.0 / 180 * Math.PI);
                pm.isLinear = false;
                pm.lineCount = 128;
                pm.sampleCount = 512;
                pm.usingSample[0] = 512;
                pm.usingSample[1] = 512;
                pm.usingSample[2] = 512;
                pm.usingSample[3] = 512;
                pm.namicDepth[0] = 90;
                pm.namicDepth[1] = 120;
                pm.namicDepth[2] = 140;
                pm.namicDepth[3] = 160;
                pm.originSampleRate = 40e6f;
                pm.abstractRate[0] = 9;
                pm.abstractRate[1] = 12;
                pm.abstractRate[2] = 14;
                pm.abstractRate[3] = 16;
            }
            return pm;
        }

        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);
        }

        public override bool Is5GProbe()
        {
            return true;
        }

        public override bool IsTi5GProbe()
        {
            return true;
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor bcProcor = base.MakeBCProcor();
            if (isPAEnabled)
            {
                bcProcor.setMedianSmoothLevel(2);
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


        public override int defaultImageEnhaneMode()
        {
            if (isPAEnabled)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }


        internal override USReverter MakeReverter()
        {
            return null;
        }

        public override USCompounder MakeCompounder()
        {
            if (isPAEnabled)
            {
                return null;
            }
            float[] useSampleRate = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float scale = SampleScale(i);
                useSampleRate[i] = scale;
            }
            int lineCount = LineCount();
            int sampleCount = SampleCount();
            double nearRadius = 60.0;
            double ang0 = 60.0 / 180 * Math.PI;
            double angStep = 7.0 / 180 * Math.PI;
            USCompounder mCompounder = new USCompounder();
            mCompounder.initWithLine(lineCount, sampleCount,
                    nearRadius, ang0, angStep, useSampleRate);
            return mCompounder;
        }

        public override bool buildInPAFunction()
        {
            return true;
        }

        public override void setIsPAEnabled(bool isPAEnabled)
        {
            base.setIsPAEnabled(isPAEnabled);
            if (!isPAEnabled)
            {
                imagingParameter.deadRegion = 60;
                imagingParameter.sectorAngle = (float)(60.0 / 180 * Math.PI);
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
                imagingParameter.originSampleRate = 40e6f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 16;
                imagingParameter.abstractRate[2] = 22;
                imagingParameter.abstractRate[3] = 31;

                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

                enhanceParameter.version = 1;

                //gel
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

                //compound
                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;

                //filter
                enhanceParameter.frequency = 3.2F;

                enhanceParameter.harmonicFrequency = 5.0F;

                //color
                colorParameter.version = 1;

                colorParameter.bcFocusLevel = 4;

                //#默认值#逐行发射聚焦点：
                colorParameter.bcFocusPos[0] = 40;
                colorParameter.bcFocusPos[1] = 60;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 100;

                colorParameter.bcDeadRegion = 20;
                //#加滤波以后从信号开始的延时, 注意须为 1/Fs 的整数倍

                colorParameter.bcMinVolume = 16;
                //#从起点开始的最短采样点数采用 1/Fs 为单位计算  2^n+2,8~512

                colorParameter.bcMaxVolume = (int)(imagingParameter.sampleCount * 2.0 / 5.0);
                /*#从空白区开始的最长采样点数采用 1/Fs 为单位计算
                #bmax_Npoints - bmin_Npoints + 8xn*/

                colorParameter.bcMinLineCount = 16;
                //#线密度参数,2~64
                colorParameter.bcMaxLineCount = 64;
                //#线密度参数,2~64

                colorParameter.bcPRFLevel = 4;
                //#默认值#PRF等级：0-1级；1-2级；2-3级；3-4级(默认)

                //#默认值#多周期发射的发射频率：
                colorParameter.bcPRF[0] = 1250;
                colorParameter.bcPRF[1] = 1600;
                colorParameter.bcPRF[2] = 2000;
                colorParameter.bcPRF[3] = 2500;

                colorParameter.bcF0 = 2.5f;
                //#发射频率 1.5-15MHZ

                colorParameter.bcWFLevel = 16;

                colorParameter.bcSteerLevel = 1;
                //#扫描线偏移级数 1-5

                //#扫描线偏移角度 -10 ~ 10° [-0.174533 , 0.174533]
                colorParameter.bcSteerAngle[0] = 0;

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
                //#发射频率 1.5-15MHZ

                colorParameter.bdSteerLevel = 1;
                //#扫描线偏移级数 1-5

                //#扫描线偏移角度 -10 ~ 10° [-0.174533 , 0.174533]
                colorParameter.bdSteerAngle[0] = 0;

                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 0xff;
                colorParameter.bdVolume[1] = 0x80;
                colorParameter.bdVolume[2] = 0x40;

                colorParameter.bcHarmonicAvailable = false;
                colorParameter.bdHarmonicAvailable = false;
            }
            else
            {
                imagingParameter.deadRegion = 0;
                imagingParameter.sectorAngle = (float)(80.0 / 180 * Math.PI);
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
                imagingParameter.originSampleRate = 40e6f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 12;
                imagingParameter.abstractRate[2] = 14;
                imagingParameter.abstractRate[3] = 16;

                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);

                enhanceParameter.version = 1;

                //gel
                enhanceParameter.focusCount = 1;
                enhanceParameter.focusPos[0, 0] = 50;
                enhanceParameter.focusPos[1, 0] = 50;
                enhanceParameter.focusPos[2, 0] = 80;
                enhanceParameter.focusPos[3, 0] = 80;

                enhanceParameter.harmonicFocusCount = 1;
                enhanceParameter.harmonicFocusPos[0, 0] = 50;
                enhanceParameter.harmonicFocusPos[1, 0] = 50;
                enhanceParameter.harmonicFocusPos[2, 0] = 80;
                enhanceParameter.harmonicFocusPos[3, 0] = 80;

                //compound
                enhanceParameter.compoundLevel = 3;
                enhanceParameter.compoundSteer[0] = 0;
                enhanceParameter.compoundSteer[1] = -7;
                enhanceParameter.compoundSteer[2] = 7;

                //filter
                enhanceParameter.frequency = 3.2F;

                enhanceParameter.harmonicFrequency = 5.0F;

                //color
                colorParameter.version = 1;

                colorParameter.bcFocusLevel = 4;

                //#默认值#逐行发射聚焦点：
                colorParameter.bcFocusPos[0] = 50;
                colorParameter.bcFocusPos[1] = 50;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 80;

                colorParameter.bcDeadRegion = 20;
                //#加滤波以后从信号开始的延时, 注意须为 1/Fs 的整数倍

                colorParameter.bcMinVolume = 16;
                //#从起点开始的最短采样点数采用 1/Fs 为单位计算  2^n+2,8~512

                colorParameter.bcMaxVolume = (int)(imagingParameter.sampleCount * 2.0 / 5.0);
                /*#从空白区开始的最长采样点数采用 1/Fs 为单位计算
                #bmax_Npoints - bmin_Npoints + 8xn*/

                colorParameter.bcMinLineCount = 16;
                //#线密度参数,2~64
                colorParameter.bcMaxLineCount = 64;
                //#线密度参数,2~64

                colorParameter.bcPRFLevel = 4;
                //#默认值#PRF等级：0-1级；1-2级；2-3级；3-4级(默认)

                //#默认值#多周期发射的发射频率：
                colorParameter.bcPRF[0] = 2500;
                colorParameter.bcPRF[1] = 3200;
                colorParameter.bcPRF[2] = 4000;
                colorParameter.bcPRF[3] = 5000;

                colorParameter.bcF0 = 2.5f;
                //#发射频率 1.5-15MHZ

                colorParameter.bcWFLevel = 16;

                colorParameter.bcSteerLevel = 1;
                //#扫描线偏移级数 1-5

                //#扫描线偏移角度 -10 ~ 10° [-0.174533 , 0.174533]
                colorParameter.bcSteerAngle[0] = 0;

                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 50;
                colorParameter.bdFocusPos[1] = 50;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 80;

                colorParameter.bdPRFLevel = 4;
                colorParameter.bdPRF[0] = 2000;
                colorParameter.bdPRF[1] = 2500;
                colorParameter.bdPRF[2] = 3200;
                colorParameter.bdPRF[3] = 4000;


                colorParameter.bdWaveDiv = 8;

                colorParameter.bdF0 = 2.5f;
                //#发射频率 1.5-15MHZ

                colorParameter.bdSteerLevel = 1;
                //#扫描线偏移级数 1-5

                //#扫描线偏移角度 -10 ~ 10° [-0.174533 , 0.174533]
                colorParameter.bdSteerAngle[0] = 0;

                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 0xff;
                colorParameter.bdVolume[1] = 0x80;
                colorParameter.bdVolume[2] = 0x40;

                colorParameter.bcHarmonicAvailable = false;
                colorParameter.bdHarmonicAvailable = false;

            }
        }



        public override USDriver MakeDriver()
        {
            USDriver driver = base.MakeDriver();
            USPAColorExDriver colorDriver;
            if ((colorDriver = driver as USPAColorExDriver) != null)
            {
                NTDriverWiFiCore ntPlatform;
                if ((ntPlatform = colorDriver.theDriverCore as NTDriverWiFiCore) != null)
                {
                    ntPlatform.setHost("203.0.113.1");
                }
            }

            return driver;
        }


        public override USPackager MakePackager()
        {
            return new USNTPackage(imagingParameter.lineCount, 32);
        }
    }
}
