/*
 * Configures a 128-line, 512-sample linear probe, 25.6 wide, derived from USEnhanceProbe. It fills
 * only the imaging and enhance tables plus the presets, with no colorParameter values. Its one
 * data override, RecoverDefect, rewrites raw data in place by copying neighboring 512-byte rows
 * over the first two and last two rows.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USProbeSL3S : USEnhanceProbe
    {
        /// <summary>
        /// Runs only the base constructor.
        /// </summary>
        protected USProbeSL3S() : base()
        {
        }

        public USProbeSL3S(String ssid) : base(ssid)
        {
            MakeProbeSN("WHP");
            imagingParameter.deadRegion = LINEAR_PROBE_DEAD_REGION;
            imagingParameter.sectorAngle = LINEAR_PROBE_SECTOR_ANGLE(25.6f);
            imagingParameter.isLinear = true;
            imagingParameter.linearWidth = 25.6f;

            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;

            // All 512 samples are used, where the sibling probes use 502.
            imagingParameter.usingSample[0] = 512;
            imagingParameter.usingSample[1] = 512;
            imagingParameter.usingSample[2] = 512;
            imagingParameter.usingSample[3] = 512;

            imagingParameter.namicDepth[0] = 20;
            imagingParameter.namicDepth[1] = 30;
            imagingParameter.namicDepth[2] = 40;
            imagingParameter.namicDepth[3] = 55;

            // Gray map 5 from the shared GrayMapTable instance.
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTableEx(5);
            imagingParameter.originSampleRate = 5e7f;

            imagingParameter.abstractRate[0] = 3;
            imagingParameter.abstractRate[1] = 4;
            imagingParameter.abstractRate[2] = 5;
            imagingParameter.abstractRate[3] = 7;

            enhanceParameter.focusCount = 2;
            enhanceParameter.focusPos[0, 0] = 6;
            enhanceParameter.focusPos[0, 1] = 12;

            enhanceParameter.focusPos[1, 0] = 9;
            enhanceParameter.focusPos[1, 1] = 15;

            enhanceParameter.focusPos[2, 0] = 9;
            enhanceParameter.focusPos[2, 1] = 20;

            enhanceParameter.focusPos[3, 0] = 9;
            enhanceParameter.focusPos[3, 1] = 25;


            // A single harmonic focus, so each row fills only column 0: 6, 9, 12, 15.
            enhanceParameter.harmonicFocusCount = 1;
            enhanceParameter.harmonicFocusPos[0, 0] = 6;

            enhanceParameter.harmonicFocusPos[1, 0] = 9;

            enhanceParameter.harmonicFocusPos[2, 0] = 12;

            enhanceParameter.harmonicFocusPos[3, 0] = 15;

            enhanceParameter.frequency = 10;
            enhanceParameter.harmonicFrequency = 14;

            string examinationSettingsStr =
                "{'thyroid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'smallparts':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'pediatrics':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'vascular':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'carotid':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':3},'breast':{'gain':80,'harmonic':true,'dr':70,'enhLevel':2,'focuspos':2},'msk':{'gain':80,'harmonic':false,'dr':80,'enhLevel':2,'focuspos':2}}";

            MakeExaminationSettings(examinationSettingsStr);
        }

        /// <summary>
        /// Treats rawData as rows of 512 bytes. Rows 0 and 1 become copies of row 2, and the last
        /// two rows become copies of the third-to-last row. The same array is returned after the
        /// in-place change. Example: 65536 bytes give 128 rows, so rows 126 and 127 become copies
        /// of row 125.
        /// </summary>
        public override byte[] RecoverDefect(byte[] rawData)
        {
            // frameLen counts whole rows; tail bytes beyond frameLen × 512 are not touched. Input
            // shorter than 1536 bytes throws IndexOutOfRangeException, and null throws
            // NullReferenceException here.
            int frameLen = rawData.Length / 512;
            for (int i = 0; i < 512; i++)
            {
                rawData[i] = rawData[i + 1024];
                rawData[i + 512] = rawData[i + 1024];

                rawData[(frameLen - 1) * 512 + i] = rawData[(frameLen - 3) * 512 + i];
                rawData[(frameLen - 2) * 512 + i] = rawData[(frameLen - 3) * 512 + i];
            }

            return rawData;
        }
    }
}
