/*
 * Sets up one probe variant by filling the inherited imaging, enhance and color parameter objects
 * with fixed values for a 100-degree sector of 160 lines and 512 samples. The constructor fills
 * these fields before it calls MakeExaminationSettings and loadDefaultParams. loadDefaultParams
 * works out its line defaults from imagingParameter.lineCount, so that field must already be set.
 * The loadDefaultParams override lets the base class apply its defaults first and then replaces
 * some of them. MakeBCProcor likewise adjusts the processor the base class builds instead of
 * creating its own.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace ZalteTro.ZalteTro
{

    public class USProbeSX3CB : USColorExProbe
{
        /// <summary>
        /// This parameterless constructor runs none of the setup below, so every parameter stays as
        /// the base class leaves it. Only subclasses can call it.
        /// </summary>
        protected USProbeSX3CB()
        {

        }
        public USProbeSX3CB(String ssid) : base(ssid)
    {
            // USProbeSX4CA and USProbeSX4CSA use the same "WAP" prefix.
            MakeProbeSN("WAP");

            imagingParameter.deadRegion = 20.0f;
            // DegToRad(100) is about 1.745 radians, cast down to float for the field.
            imagingParameter.sectorAngle = (float)(DegToRad(100.0));
            imagingParameter.isLinear = false;
            imagingParameter.lineCount = 160;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;
            // Each namicDepth entry is ten times the abstractRate entry with the same index below:
            // 60/6, 90/9, 120/12 and 160/16.
            imagingParameter.namicDepth[0] = 60;
            imagingParameter.namicDepth[1] = 90;
            imagingParameter.namicDepth[2] = 120;
            imagingParameter.namicDepth[3] = 160;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(4);
            imagingParameter.originSampleRate = 40.0e6f;
            imagingParameter.abstractRate[0] = 6;
            imagingParameter.abstractRate[1] = 9;
            imagingParameter.abstractRate[2] = 12;
            imagingParameter.abstractRate[3] = 16;
            // With focusCount 2, each of the four rows holds two positions, and the second is
            // twice the first (20/40 up to 50/100). The harmonic table below repeats these values
            // exactly.
            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 20f;
            enhanceParameter.focusPos[0, 1] = 40f;
            enhanceParameter.focusPos[1, 0] = 30f;
            enhanceParameter.focusPos[1, 1] = 60f;
            enhanceParameter.focusPos[2, 0] = 40f;
            enhanceParameter.focusPos[2, 1] = 80f;
            enhanceParameter.focusPos[3, 0] = 50f;
            enhanceParameter.focusPos[3, 1] = 100f;
            enhanceParameter.harmonicFocusCount = 2;
            enhanceParameter.harmonicFocusPos[0, 0] = 20f;
            enhanceParameter.harmonicFocusPos[0, 1] = 40f;
            enhanceParameter.harmonicFocusPos[1, 0] = 30f;
            enhanceParameter.harmonicFocusPos[1, 1] = 60f;
            enhanceParameter.harmonicFocusPos[2, 0] = 40f;
            enhanceParameter.harmonicFocusPos[2, 1] = 80f;
            enhanceParameter.harmonicFocusPos[3, 0] = 50f;
            enhanceParameter.harmonicFocusPos[3, 1] = 100f;
            enhanceParameter.frequency = 5.0f;
            enhanceParameter.harmonicFrequency = 7.0f;
            // Each Level field below matches the number of entries filled after it: four focus
            // positions, four PRF values, one steer angle and three volumes.
            colorParameter.bcFocusLevel = 4;
            colorParameter.bcFocusPos[0] = 20f;
            colorParameter.bcFocusPos[1] = 40f;
            colorParameter.bcFocusPos[2] = 60f;
            colorParameter.bcFocusPos[3] = 80f;
            colorParameter.bcDeadRegion = 10;
            colorParameter.bcMinVolume = 16;
            // This is a third of sampleCount, about 170 for 512 samples. It reads the field, so it
            // follows any change to sampleCount made above.
            colorParameter.bcMaxVolume = imagingParameter.sampleCount / 3;
            colorParameter.bcPRFLevel = 4;
            colorParameter.bcPRF[0] = 1000;
            colorParameter.bcPRF[1] = 1250;
            colorParameter.bcPRF[2] = 1600;
            colorParameter.bcPRF[3] = 2000;
            // bcF0 and bdF0 both equal the 5.0 set in enhanceParameter.frequency.
            colorParameter.bcF0 = 5.0f;
            colorParameter.bcWFLevel = 16;
            colorParameter.bcSteerLevel = 1;
            colorParameter.bcSteerAngle[0] = 0;
            colorParameter.bcHarmonicAvailable = false;
            colorParameter.bdFocusLevel = 4;
            colorParameter.bdFocusPos[0] = 20;
            colorParameter.bdFocusPos[1] = 40;
            colorParameter.bdFocusPos[2] = 60;
            colorParameter.bdFocusPos[3] = 80;
            colorParameter.bdPRFLevel = 4;
            colorParameter.bdPRF[0] = 1250;
            colorParameter.bdPRF[1] = 1600;
            colorParameter.bdPRF[2] = 2000;
            colorParameter.bdPRF[3] = 2500;
            colorParameter.bdWaveDiv = 8;
            colorParameter.bdF0 = 5.0f;
            colorParameter.bdSteerLevel = 1;
            colorParameter.bdSteerAngle[0] = 0;
            colorParameter.bdVolumeLevel = 3;
            colorParameter.bdVolume[0] = 255;
            colorParameter.bdVolume[1] = 128;
            colorParameter.bdVolume[2] = 64;
            colorParameter.bdHarmonicAvailable = false;

            // These are exam presets in a single-quoted object keyed by exam name. Only cardiac
            // and urology turn harmonic on, and only abdomen uses focuspos 3.
            String settings =
              "{'abdomen':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':3}," +
              "'gynecology':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'obstetric':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'cardiac':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'urology':{'gain':80,'harmonic':true,'dr':80,'enhLevel':2,'focuspos':2}," +
              "'kidney':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";
            MakeExaminationSettings(settings);
            // This call comes last because it reads imagingParameter.lineCount, which is set to
            // 160 above.
            loadDefaultParams();
    }

        public override void loadDefaultParams()
    {
            // The base defaults are applied first, so the calls below replace them rather than
            // being overwritten.
            base.loadDefaultParams();

            SetBdDefaultDynamicRange(40);
            SetDefaultCompound(false);

            USPreferences pf = USPreferences.GetInstance();
            // The fallbacks passed to GetInt center a window on the middle line. With 160 lines
            // the start is 80 - 30 = 50, the end is 110 and the Doppler line position is 80.
            bcDefaultLineStart = pf.GetInt(keyBCLineStart(), imagingParameter.lineCount / 2 - 30);
            bcDefaultLineEnd = pf.GetInt(keyBCLineEnd(), imagingParameter.lineCount / 2 + 30);
            bdDefaultLinePos = pf.GetInt(keyBDLinePos(), imagingParameter.lineCount / 2);
    }

        public override Boolean Is5GProbe()
    {
            return true;
    }

        internal override BCProcor MakeBCProcor()
    {
            // Starts from the processor the base class builds and switches on double line and
            // double sample.
            BCProcor bcp = base.MakeBCProcor();
            bcp.setEnableDoubleLine(true);
            bcp.setEnableDoubleSample(true);
            return bcp;
    }

    }
}
