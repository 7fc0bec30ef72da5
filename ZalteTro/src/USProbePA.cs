/*
 * USProbeUX8PAA configures one probe whose imaging, enhancement and colour tables switch between
 * two sets on a PA flag. setIsPAEnabled rewrites every table and reloads defaults.
 * getImagingParameterWithZoom hands out the PA imaging values while the flag is on. MakeBCProcor,
 * defaultImageEnhaneMode and needCorrectFlipOver read the flag whenever they are called. The probe
 * supplies no reverter or compounder. USProbeUX8PA wraps two sub-probes built from its ssid with A
 * and B inserted, starts on transducer 0 and assembles its driver from the current sub-probe's
 * driver parts. Each duplicate rebuilds from the ssid and carries the PA flag across.
 */
using System;

using OpenCLNet;


namespace ZalteTro.ZalteTro
{
    public class USProbeUX8PAA : USPAColorExProbe
    {
        /// <summary>
        /// The parameterless constructor writes none of the tables.
        /// </summary>
        protected USProbeUX8PAA() { }
        public USProbeUX8PAA(string ssid) : base(ssid)
        {
            MakeProbeSN("WAP");

            imagingParameter.deadRegion = 0;
            // This literal is repeated in getImagingParameterWithZoom and in both setIsPAEnabled
            // branches; the four copies are independent literals.
            imagingParameter.sectorAngle = (float)(1.3962634015954636);
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // This probe uses all 512 samples, with no dead region, unlike the 502 used by the 2D
            // probes.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            imagingParameter.namicDepth[0] = 90;
            imagingParameter.namicDepth[1] = 160;
            imagingParameter.namicDepth[2] = 200;
            imagingParameter.namicDepth[3] = 240;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40.0e6f;
            // The ten-to-one depth-to-rate ratio holds here too, from 90 and 9 to 240 and 24.
            imagingParameter.abstractRate[0] = 9;
            imagingParameter.abstractRate[1] = 16;
            imagingParameter.abstractRate[2] = 20;
            imagingParameter.abstractRate[3] = 24;

            enhanceParameter.version = 1;
            // With focusCount 1, only column 0 of each row is written.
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

            // A single unsteered compound entry matches MakeCompounder returning null for this
            // probe.
            enhanceParameter.compoundLevel = 1;
            enhanceParameter.compoundSteer[0] = 0;

            enhanceParameter.frequency = 2.2f;
            enhanceParameter.harmonicFrequency = 3.6f;

            colorParameter.version = 1;
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 40;
            colorParameter.bcFocusPos[1] = 60;
            colorParameter.bcFocusPos[2] = 80;
            colorParameter.bcFocusPos[3] = 100;
            colorParameter.bcDeadRegion = 20;
            colorParameter.bcMinVolume = 16;
            // 512 * 2 = 1024, and 1024 / 5 truncates to 204.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
            colorParameter.bcMinLineCount = 16;
            // The constructor sets 64, but both setIsPAEnabled branches set 48, so the value
            // depends on whether that method has run.
            colorParameter.bcMaxLineCount = 64;
            colorParameter.bcPRFLevel = 4;
            // These are the non-PA colour PRFs; the PA branch of setIsPAEnabled doubles each one,
            // from 2000 to 4000.
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;

            colorParameter.bcF0 = 2.5f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = true;

            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 40;
            colorParameter.bdFocusPos[1] = 60;
            colorParameter.bdFocusPos[2] = 80;
            colorParameter.bdFocusPos[3] = 100;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 2000;
            colorParameter.bdPRF[1] = 2500;
            colorParameter.bdPRF[2] = 3200;
            colorParameter.bdPRF[3] = 4000;
            colorParameter.bdF0 = 2.5f;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = true;

            // There are six presets, with harmonic written as true or false and extra PRF and WF
            // values. Only cardiac differs in those, with PRF 3 and WF 10.
            string tjson = @"{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3,'PRF':0,'WF':3},'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'obstetric':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':3,'WF':10},'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3},'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2,'PRF':0,'WF':3}}";
            // The prefix includes the trailing space, so only an ssid starting with exactly those
            // characters and a space gets these presets; any other ssid has no preset string
            // applied here.
            if (ssid.StartsWith("SX-8CTA "))
            {
                // since 20231222 SX-8CTA 200E支持预设，没有通过SX-8CTAE超声型号设置预设界面
                MakeExaminationSettings (tjson);
            }

            // This runs after all tables are written so the defaults see the final values.
            loadDefaultParams();
        }

        // 重写
        public override USColorExProbe duplicate()
        {
            // 复制一个同样型号
            USProbeUX8PAA newProbe = new USProbeUX8PAA(probeSSID);
            if (newProbe != null)
            {
                // Setting the flag through setIsPAEnabled, not just copying it, makes the new
                // probe rewrite its tables for that mode, instead of keeping the constructor's
                // non-PA values.
                newProbe.setIsPAEnabled(isPAEnabled);
            }

            return newProbe;
        }

        /// <summary>
        /// While the PA flag is off, imagingParameter comes back as stored. While it is on, ip gets
        /// the PA depths and rates, such as depth 130 with rate 13 at index 1, the same values
        /// setIsPAEnabled(true) stores.
        /// </summary>
        public override IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            IMAGING_PARAMETER ip = imagingParameter;
            // PA 动态形态下调整成像参数
            if (isPAEnabled)
            {
                ip.deadRegion = 0;
                ip.sectorAngle = (float)(1.3962634015954636);
                ip.isLinear = false;
                ip.lineCount = 128;
                ip.sampleCount = 512;
                ip.usingSample[0] = 512;
                ip.usingSample[1] = 512;
                ip.usingSample[2] = 512;
                ip.usingSample[3] = 512;
                ip.namicDepth[0] = 90;
                ip.namicDepth[1] = 130;
                ip.namicDepth[2] = 160;
                ip.namicDepth[3] = 190;
                ip.originSampleRate = 40.0e6f;
                ip.abstractRate[0] = 9;
                ip.abstractRate[1] = 13;
                ip.abstractRate[2] = 16;
                ip.abstractRate[3] = 19;
            }

            return ip;
        }

        /// <summary>
        /// Unlike the 2D probes, this override sets no colour line defaults from preferences. It
        /// only sets a Doppler dynamic range of 40 and turns compounding off.
        /// </summary>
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

        /// <summary>
        /// The flag is read at call time, so the settings reflect the mode at the moment the
        /// processor is made. PA mode adds mean smoothing and a dark pass filter at 48. Otherwise
        /// only median level and divider are set, and the other settings stay as base.MakeBCProcor
        /// left them.
        /// </summary>
        internal override BCProcor MakeBCProcor()
        {
            BCProcor bc = base.MakeBCProcor();
            if (isPAEnabled)
            {
                bc.setMedianSmoothLevel(2);
                bc.setSmoothDivider(3);
                bc.setMeanSmoothLevel(1);
                bc.EnableDarkPassFilter(true, 48);
            }
            else
            {
                bc.setMedianSmoothLevel(2);
                bc.setSmoothDivider(2);
            }
            return bc;
        }
        public override int defaultImageEnhaneMode()
        {
            // Returns enhance mode 0 in PA mode and 1 otherwise.
            return isPAEnabled ? 0 : 1;
        }

        internal override USReverter MakeReverter()
        {
            // This probe has no reverter; code using its driver parts receives null here.
            USReverter reverter = null;
            return reverter;
        }

        public override bool needCorrectFlipOver()
        {
            // Reports that a flip-over correction is needed only while the PA flag is on.
            return isPAEnabled ? true : false;
        }

        public override USCompounder MakeCompounder()
        {
            // A null compounder matches the single unsteered compound entry set in the
            // constructor.
            USCompounder compounder = null;

            return compounder;
        }

        public override bool buildInPAFunction()
        {
            return true;
        }
        /// <summary>
        /// Both branches write complete tables and then reload defaults. Enhancement, Doppler and
        /// colour focus tables are identical in both; the differences are namicDepth, abstractRate
        /// and bcPRF. Inside this method, isPAEnabled names the parameter, which hides the
        /// inherited member of the same name.
        /// </summary>
        public override void setIsPAEnabled(bool isPAEnabled)
        {
            base.setIsPAEnabled(isPAEnabled);

            // 动态切换探头参数
            if (isPAEnabled)
            {
                // 基本成像参数：角度，采样数，线数，采样频率，震荡频率
                imagingParameter.deadRegion = 0;
                imagingParameter.sectorAngle = (float)(1.3962634015954636);
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 128;
                imagingParameter.sampleCount = 512;
                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;
                // PA depths are 90, 130, 160, 190 with rates 9, 13, 16, 19, against 90, 160, 200,
                // 240 with rates 9, 16, 20, 24 in the other branch.
                imagingParameter.namicDepth[0] = 90;
                imagingParameter.namicDepth[1] = 130;
                imagingParameter.namicDepth[2] = 160;
                imagingParameter.namicDepth[3] = 190;
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
                imagingParameter.originSampleRate = 40.0e6f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 13;
                imagingParameter.abstractRate[2] = 16;
                imagingParameter.abstractRate[3] = 19;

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

                enhanceParameter.compoundLevel = 1;
                enhanceParameter.compoundSteer[0] = 0;

                enhanceParameter.frequency = 2.2f;
                enhanceParameter.harmonicFrequency = 3.6f;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 40;
                colorParameter.bcFocusPos[1] = 60;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 100;
                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                // As in the constructor, 1024 / 5 gives 204.
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                // Both branches set 48 here, not the constructor's 64.
                colorParameter.bcMaxLineCount = 48;
                colorParameter.bcPRFLevel = 4;
                // Each PA colour PRF is double its non-PA counterpart: 2000 against 1000, up to
                // 4000 against 2000.
                colorParameter.bcPRF[0] = 2000;
                colorParameter.bcPRF[1] = 2500;
                colorParameter.bcPRF[2] = 3200;
                colorParameter.bcPRF[3] = 4000;

                colorParameter.bcF0 = 2.5f;
                colorParameter.bcWFLevel = 16;
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcHarmonicAvailable = true;

                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 40;
                colorParameter.bdFocusPos[1] = 60;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 100;
                colorParameter.bdPRFLevel = 4;
                colorParameter.bdPRF[0] = 2000;
                colorParameter.bdPRF[1] = 2500;
                colorParameter.bdPRF[2] = 3200;
                colorParameter.bdPRF[3] = 4000;
                colorParameter.bdF0 = 2.5f;
                colorParameter.bdWaveDiv = 8;
                colorParameter.bdSteerLevel = 1;
                colorParameter.bdSteerAngle[0] = 0;
                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 255;
                colorParameter.bdVolume[1] = 128;
                colorParameter.bdVolume[2] = 64;
                colorParameter.bdHarmonicAvailable = true;
                // This runs after the tables are rewritten so defaults derive from the PA values.
                loadDefaultParams();
            }
            else
            {
                // This branch restores the constructor's values, except that bcMaxLineCount
                // becomes 48.
                imagingParameter.deadRegion = 0;
                imagingParameter.sectorAngle = (float)(1.3962634015954636);
                imagingParameter.isLinear = false;
                imagingParameter.lineCount = 128;
                imagingParameter.sampleCount = 512;
                imagingParameter.usingSample[0] = 512;
                imagingParameter.usingSample[1] = 512;
                imagingParameter.usingSample[2] = 512;
                imagingParameter.usingSample[3] = 512;
                imagingParameter.namicDepth[0] = 90;
                imagingParameter.namicDepth[1] = 160;
                imagingParameter.namicDepth[2] = 200;
                imagingParameter.namicDepth[3] = 240;
                imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
                imagingParameter.originSampleRate = 40.0e6f;
                imagingParameter.abstractRate[0] = 9;
                imagingParameter.abstractRate[1] = 16;
                imagingParameter.abstractRate[2] = 20;
                imagingParameter.abstractRate[3] = 24;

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

                enhanceParameter.compoundLevel = 1;
                enhanceParameter.compoundSteer[0] = 0;

                enhanceParameter.frequency = 2.2f;
                enhanceParameter.harmonicFrequency = 3.6f;

                colorParameter.version = 1;
                colorParameter.bcFocusLevel = 4;
                colorParameter.bcFocusPos[0] = 40;
                colorParameter.bcFocusPos[1] = 60;
                colorParameter.bcFocusPos[2] = 80;
                colorParameter.bcFocusPos[3] = 100;
                colorParameter.bcDeadRegion = 20;
                colorParameter.bcMinVolume = 16;
                colorParameter.bcMaxVolume = imagingParameter.sampleCount * 2 / 5;
                colorParameter.bcMinLineCount = 16;
                // The same 48 as the PA branch, lower than the constructor's 64.
                colorParameter.bcMaxLineCount = 48;
                colorParameter.bcPRFLevel = 4;
                colorParameter.bcPRF[0] = 1000;
                colorParameter.bcPRF[1] = 1250;
                colorParameter.bcPRF[2] = 1600;
                colorParameter.bcPRF[3] = 2000;
                colorParameter.bcF0 = 2.5f;
                colorParameter.bcWFLevel = 16;
                colorParameter.bcSteerLevel = 1;
                colorParameter.bcSteerAngle[0] = 0;
                colorParameter.bcHarmonicAvailable = true;

                colorParameter.bdFocusLevel = 4;
                colorParameter.bdFocusPos[0] = 40;
                colorParameter.bdFocusPos[1] = 60;
                colorParameter.bdFocusPos[2] = 80;
                colorParameter.bdFocusPos[3] = 100;
                colorParameter.bdPRFLevel = 4;
                colorParameter.bdPRF[0] = 2000;
                colorParameter.bdPRF[1] = 2500;
                colorParameter.bdPRF[2] = 3200;
                colorParameter.bdPRF[3] = 4000;
                colorParameter.bdF0 = 2.5f;
                colorParameter.bdWaveDiv = 8;
                colorParameter.bdSteerLevel = 1;
                colorParameter.bdSteerAngle[0] = 0;
                colorParameter.bdVolumeLevel = 3;
                colorParameter.bdVolume[0] = 255;
                colorParameter.bdVolume[1] = 128;
                colorParameter.bdVolume[2] = 64;
                colorParameter.bdHarmonicAvailable = true;
                // Defaults reload after the non-PA tables are restored.
                loadDefaultParams();
            }
        }
    }

    public class USProbeUX8PA : USDTColorExProbe
    {
        public USProbeUX8PA(string ssid) : base(ssid)
        {
            MakeProbeSN("UXC");

            // 重设具体探头实例
            int offset = probeSSID.IndexOf(" ");
            // The offset is the first space found in probeSSID, and it is applied to ssid. For
            // example, "ABC 12" gives "ABCA 12" and "ABCB 12". With no space, the offset is -1 and
            // Substring throws ArgumentOutOfRangeException.
            string aSSID = ssid.Substring(0, offset) + "A" + ssid.Substring(offset);
            string bSSID = ssid.Substring(0, offset) + "B" + ssid.Substring(offset);

            // probeA is always built as USProbeUX8PAA here, which the casts in duplicate rely on.
            probeA = new USProbeUX8PAA(aSSID);
            probeB = new USProbeUX8CAB(bSSID);

            // This is called last so both sub-probes are already assigned when transducer 0 is
            // selected.
            switchTransducer(0);
        }

        public override bool Is5GProbe()
        {
            return true;
        }
        public override bool buildInPAFunction()
        {
            return true;
        }

        // 重载设置Driver的方法
        public override USDriver MakeDriver()
        {
            // The parts are copied from the current sub-probe's driver at call time, so a driver
            // built before switchTransducer keeps the earlier sub-probe's parts. theProbe points
            // at this wrapper, not at the sub-probe.
            USDTPAColorExDriver driver = new USDTPAColorExDriver();
            // The cast needs the current sub-probe's MakeDriver to return a USColorExDriver, or it
            // throws InvalidCastException.
            USColorExDriver cdriver = (USColorExDriver)currentProbe.MakeDriver();

            driver.thePackager = cdriver.thePackager;
            driver.theReverter = cdriver.theReverter;
            driver.theCompounder = cdriver.theCompounder;
            driver.theBCProcor = cdriver.theBCProcor;
            driver.setEnhanceMode(cdriver.getEnhanceMode());
            driver.theProbe = this;

            return driver;
        }

        // 重写
        public override USColorExProbe duplicate()
        {
            // 复制一个同样型号
            USProbeUX8PA newProbe = new USProbeUX8PA(probeSSID);
            if (newProbe != null)
            {
                // The index is copied first, then probeA's PA flag is applied, and only then does
                // switchTransducer run, so the switch sees the sub-probe already in the copied
                // mode.
                newProbe.transducerIndex = transducerIndex;

                // These casts hold because the constructor always assigns a USProbeUX8PAA to
                // probeA.
                USProbeUX8PAA newProbeA = (USProbeUX8PAA)newProbe.probeA;
                USProbeUX8PAA probeA_ = (USProbeUX8PAA)probeA;
                newProbeA.setIsPAEnabled(probeA_.isPAEnabled);

                // 调整当前探头
                newProbe.switchTransducer(transducerIndex);
            }

            return newProbe;
        }
    }
}
