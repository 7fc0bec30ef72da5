/*
 * Sets up a sector probe model on the general probe base. The constructor sets only the imaging
 * record and the exam presets: there are no enhancement or colour parameters and no
 * loadDefaultParams call. MakeDriver builds its own USRFIDDriver rather than starting from
 * base.MakeDriver(), then gives it a packager, this probe and a centred B/M line.
 */
using Oraycn.MPlayer;
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeHD1A : USGeneralProbe
    {
        /// <summary>
        /// Sets nothing; only for subclasses, which must fill the imaging record themselves.
        /// </summary>
        protected USProbeHD1A() { }

        public USProbeHD1A(string ssid): base(ssid)
        {
            MakeProbeSN("WMP");

            //成像参数
            imagingParameter.deadRegion = 16.0f;                                           // 盲区 
            // 80 degrees in radians, about 1.396, over 128 lines.
            imagingParameter.sectorAngle = 80.0f * (float)Math.PI / 180.0f;                // 扇角 
            imagingParameter.isLinear = false;                                             // 是否线阵探头 
            imagingParameter.linearWidth = 0;                                              // 线阵探头采样宽度 单位：mm 
            imagingParameter.lineCount = 128;                                              // 成像条列数 
            imagingParameter.sampleCount = 512;                                            // 每条成像条采样数 
            // Samples used grow with pixel length: 280, 392, 450, then the full 512.
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthSmall)] = 280;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthMiddle)] = 392;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthLarge)] = 450;
            imagingParameter.usingSample[(int)(USPixelsLength.USPixelsLengthHuge)] = 512;
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelShallow)] = 100;     // 动态显示深度(浅) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelMiddle)] = 140;     // 动态显示深度(中) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelDeep)] = 160;       // 动态显示深度(深) 
            imagingParameter.namicDepth[(int)(USDepthLevel.USDepthLevelVeryDeep)] = 180;   // 动态显示深度(极深) 
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableS(-0.026, 1.0, 70.0 / 255.0, 1.05);      // 灰阶映射表 
            // 26.666666666 million divided by 12, about 2.22 million samples per second; every
            // decimation factor below is 1.
            imagingParameter.originSampleRate = 26.666666666f * 1000 * 1000 / 12;                // 探头采样率，单位采样/秒 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthSmall] = 1;    // 采样率抽取倍数(小) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthMiddle] = 1;   // 采样率抽取倍数(中) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthLarge] = 1;    // 采样率抽取倍数(大) 
            imagingParameter.abstractRate[(int)USPixelsLength.USPixelsLengthHuge] = 1;     // 采样率抽取倍数(巨) 
            // These presets carry only gain and zoom: abdomen 80 and 3, kidney 40 and 1, and the
            // other four 60 and 2.
            string settings = "{'abdomen':{'gain':"+80+",'zoom':"+3+"},'gynecology':{'gain':"+60+",'zoom':"+2+"},'obstetric':{'gain':"+60+",'zoom':"+2+"},'cardiac':{'gain':"+60+",'zoom':"+2+"},'urology':{'gain':"+60+",'zoom':"+2+"},'kidney':{'gain':"+40+",'zoom':"+1+"}}";
            MakeExaminationSettings(settings);
        }

        public override USDriver MakeDriver()
        {
            USRFIDDriver driver = new USRFIDDriver();
            // Motor LE is disabled on the new driver before the packager and the probe are
            // attached.
            driver.EnableMotorLE(false);
            // Sized to the 128 imaging lines, with 0 as the second argument.
            USPackager packager = new USPackager(imagingParameter.lineCount, 0);
            driver.thePackager = packager;
            driver.theProbe = this;
            // The B/M line starts at the centre, 128 / 2 = 64.
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }
    }
}
