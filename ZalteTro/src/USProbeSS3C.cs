/*
 * Configures a 160-line sector probe with serial prefix "WAP" on USColorProbe. The constructor
 * sets imaging, gray-enhancement and Doppler tables, reads colour-box and PW line defaults from
 * USPreferences, fixes the PW dynamic range at 60 and registers presets. Unlike the USColorExProbe
 * classes, these preference lookups run in the constructor rather than in loadDefaultParams.
 * MakeDriver builds a USColorDriver by hand, wiring a BCParser, a flip-over packager, the probe
 * itself and a centred BM line.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSS3C : USColorProbe
    {
        protected USProbeSS3C() { }
        public USProbeSS3C(String ssid) : base(ssid)
        {
            // SN编码定义
            MakeProbeSN("WAP");

            // 绑定共有成像参数
            imagingParameter.deadRegion = 60;
            imagingParameter.sectorAngle = (float)(60 / 180f * System.Math.PI);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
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
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 30;
            enhanceParameter.focusPos[0, 1] = 60;
            enhanceParameter.focusPos[1, 0] = 40;
            enhanceParameter.focusPos[1, 1] = 80;
            enhanceParameter.focusPos[2, 0] = 40;
            enhanceParameter.focusPos[2, 1] = 100;
            enhanceParameter.focusPos[3, 0] = 40;
            enhanceParameter.focusPos[3, 1] = 120;
            // harmonicFocusCount 1 means only column 0 of each row is written.
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 40;
            enhanceParameter.harmonicFocusPos[1, 0] = 60;
            enhanceParameter.harmonicFocusPos[2, 0] = 80;
            enhanceParameter.harmonicFocusPos[3, 0] = 120;
            enhanceParameter.frequency = (float)3.2;
            enhanceParameter.harmonicFrequency = (float)5.0;

            // 绑定彩色成像能力
            // 多普勒定位
            colorParameter.focusCount = 4;
            // This probe uses the USColorProbe field set (focusCount, PRF, f0) rather than the
            // bc/bd fields of the USColorExProbe probes. Four focus entries and four PRF entries
            // are written.
            colorParameter.focusPos[0] = 40;
            colorParameter.focusPos[1] = 60;
            colorParameter.focusPos[2] = 80;
            colorParameter.focusPos[3] = 120;
            // 采样频率
            colorParameter.audioSampleRate = 2000;
            colorParameter.PRF[0] = 2000;
            colorParameter.PRF[1] = 2000;
            colorParameter.PRF[2] = 1600;
            colorParameter.PRF[3] = 1600;
            // 发射频率
            colorParameter.f0 = (float)2.5;

            // 代理类下的参数
            USPreferences prefer = USPreferences.GetInstance();
            BCDefaultLineStart = prefer.GetInt(KeyBCLineStart(), imagingParameter.lineCount / 2 - 16);
            BCDefaultLineEnd = prefer.GetInt(KeyBCLineEnd(), imagingParameter.lineCount / 2 + 16);
            BDDefaultLinePos = prefer.GetInt(KeyBDLinePos(), imagingParameter.lineCount / 2);

            // Fixed at 60, whereas the USColorExProbe probes set 40 in loadDefaultParams.
            SetBDDefaultDynamicRange(60);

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
        }

        public override USDriver MakeDriver()
        {
            // A new driver is built instead of calling base.MakeDriver, so every part it needs is
            // set here: parser, packager, probe reference and BM line.
            USColorDriver driver = new USColorDriver();
            driver.EnableFlipOver(true);
            BCParser parser = new BCParser();
            driver.SetBCParser(parser);

            // Flip-over is enabled on both the driver and its packager. The packager is sized by
            // lineCount, 160, with 32 as its second argument.
            USPackager packager = new USPackager(imagingParameter.lineCount, 32);
            packager.EnableFlipOver(true);
            driver.thePackager = packager;

            driver.theProbe = this;
            // Starts the BM line at the middle line: 160 / 2 = 80.
            driver.SetBMLine(imagingParameter.lineCount / 2);

            return driver;
        }
    }
}
