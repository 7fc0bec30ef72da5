/*
 * Configures a 160-line sector probe with serial prefix "WAP" on USColorExProbe. The constructor
 * fills imaging, single-focus enhancement and colour/PW tables, registers six presets, then calls
 * loadDefaultParams. The other overrides turn compounding off, set the PW dynamic range to 40 and
 * report Is5GProbe as true. They also enable double-line and double-sample in the BC processor,
 * give the reverter colour lines of half the B-scan length with colorDoubled on, and return
 * image-enhance mode 1.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS3H : USColorExProbe
    {
        protected USProbeSS3H() { }

        public USProbeSS3H(String ssid) : base(ssid)
        {
            // SN编码定义
            MakeProbeSN("WAP");

            // 绑定共有成像参数
            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = (float)(60 / 180f * System.Math.PI);
            imagingParameter.isLinear = false;
            // linearWidth is not assigned here, unlike the other sector probes, which set it to 0,
            // so its value comes from the base class or the field default.
            imagingParameter.lineCount = 160;            // 线数
            imagingParameter.sampleCount = 512;          // 采样数
            imagingParameter.usingSample[0] = 512;       // 动态深度的采样数
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;

            // 绑定与灰度成像相伴的增强能力
            // 成像动态深度
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 220;
            imagingParameter.namicDepth[3] = 305;               // 动态深度，暂时未用到
            // 映射表
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5); //设置映射灰度图片映射表
            // 抽取数
            imagingParameter.abstractRate[0] = 9;   //抽取数
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 22;
            imagingParameter.abstractRate[3] = 31;
            // 采样率
            imagingParameter.originSampleRate = (float)(40 * 1e6);

            // 绑定灰度增强能力
            // 成像增强焦点位置1.6.12.cm
            enhanceParameter.focusCount = 1;
            // focusCount and harmonicFocusCount are both 1, so only column 0 of each row is
            // written. Both tables hold 40, 60, 80, 100.
            enhanceParameter.focusPos[0, 0] = 40;
            enhanceParameter.focusPos[1, 0] = 60;
            enhanceParameter.focusPos[2, 0] = 80;
            enhanceParameter.focusPos[3, 0] = 100;
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 100;
            enhanceParameter.frequency = (float)(3.2);
            enhanceParameter.harmonicFrequency = (float)(5.0);

            // 绑定彩色成像能力
            // 多普勒定位
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // 512 / 3 is about 170, a smaller colour gate limit than the 256 in USProbeSL5H.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            // Only one steer level is offered, at angle 0. Colour harmonic is unavailable, unlike
            // USProbeSL5H.
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 40;
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;
            // Four PW PRF entries match bdPRFLevel 4, rising from 1250 to 2500.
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

            // JSON格式的超声检查项目设置
            String item = "{"
                + "'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3},"
                + "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2},"
                + "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            // 设定超声项目缺省值
            MakeExaminationSettings(item);

            // 加载默认系统参数
            loadDefaultParams();
        }

        /// <summary>
        /// The constructor calls this last because the line defaults read lineCount. The base
        /// defaults load first, and then PW range 40 and compound off replace them. For 160 lines,
        /// the colour-box fallbacks are 50 to 110, with the PW line at 80.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);

            // 代理类下的参数
            USPreferences prefer = USPreferences.GetInstance();

            bcDefaultLineStart = prefer.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = prefer.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = prefer.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
        }

        public override bool Is5GProbe()
        {
            return true;		// 系统默认处于5G探头的行为
        }

        internal override BCProcor MakeBCProcor()
        {
            BCProcor processor = base.MakeBCProcor();
            // Both doubling flags are on here, whereas USProbeSL5H enables only double-sample. The
            // median smoothing level is left as the base sets it.
            processor.setEnableDoubleLine(true);
            processor.setEnableDoubleSample(true);
            return processor;
        }

        internal override USReverter MakeReverter()
        {
            USReverter reverter = base.MakeReverter();
            // B-scan lines keep all 512 samples while colour lines are set to 256. Both reverts
            // and colorDoubled are switched on.
            reverter.bscanSamplePerLine = imagingParameter.sampleCount;
            reverter.colorSamplePerLine = imagingParameter.sampleCount / 2;
            reverter.enableBScanRevert = true;
            reverter.enableColorRevert = true;
            reverter.colorDoubled = true;
            return reverter;
        }
        /// <summary>
        /// Overrides the base with a fixed mode of 1.
        /// </summary>
        public override int defaultImageEnhaneMode()
        {
            return 1;
        }
    }
}
