/*
 * Holds two probe classes with identical imaging tables, one built on USOldProbe and one on
 * USGeneralProbe. Each public constructor passes the ssid to its base, sets the serial prefix and
 * fills imagingParameter per OPERATE_MODE_* index. Only USProbeSV1 also registers per-exam
 * defaults, and those defaults carry just gain and zoom. The protected parameterless constructors
 * assign nothing, leaving the tables to a subclass.
 */
using System;
using CUDA;

namespace ZalteTro.ZalteTro
{
    //SP5 Generic
    public class USProbeSV1 : USOldProbe
    {
        /// <summary>
        /// Assigns no parameters; a subclass must fill the tables itself.
        /// </summary>
        protected USProbeSV1()
        {

        }

        public USProbeSV1(string ssid) : base(ssid)
        {
            MakeProbeSN("WMP");

            imagingParameter.deadRegion = 16;
            // 80 degrees converted to radians, about 1.396. This is a sector geometry, so
            // linearWidth is 0 and isLinear is false.
            imagingParameter.sectorAngle = 80 * ((float)Math.PI / 180);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            // usingSample grows with the mode, from 280 up to the full 512 of sampleCount, while
            // abstractRate stays 1 in every mode.
            imagingParameter.usingSample[OPERATE_MODE_STANDARD] = 280;
            imagingParameter.usingSample[OPERATE_MODE_FINE] = 392;
            imagingParameter.usingSample[OPERATE_MODE_HW] = 450;
            imagingParameter.usingSample[OPERATE_MODE_FHW] = 512;
            imagingParameter.namicDepth[OPERATE_MODE_STANDARD] = 100;
            imagingParameter.namicDepth[OPERATE_MODE_FINE] = 140;
            imagingParameter.namicDepth[OPERATE_MODE_HW] = 160;
            imagingParameter.namicDepth[OPERATE_MODE_FHW] = 180;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            // A much lower origin rate than the 40 MHz linear probes, with no per-mode abstraction
            // on top of it.
            imagingParameter.originSampleRate = 2.222222f * ORIGIN_RATE_TO_M; // 2.22MHz or 1500M/sec
            imagingParameter.abstractRate[OPERATE_MODE_STANDARD] = 1;
            imagingParameter.abstractRate[OPERATE_MODE_FINE] = 1;
            imagingParameter.abstractRate[OPERATE_MODE_HW] = 1;
            imagingParameter.abstractRate[OPERATE_MODE_FHW] = 1;

            // Exam entries hold only gain and zoom; abdomen starts highest at gain 80 and zoom 3,
            // and kidney lowest at gain 40 and zoom 1.
            string defaultExaminationSettings = "" +
                @"{'abdomen':{'gain':80,'zoom':3}," +
                @"'gynecology':{'gain':60,'zoom':2}," +
                @"'obstetric':{'gain':60,'zoom':2}," +
                @"'cardiac':{'gain':60,'zoom':2}," +
                @"'urology':{'gain':60,'zoom':2}," +
                @"'kidney':{'gain':40,'zoom':1}" + 
            "}";

            MakeExaminationSettings(defaultExaminationSettings);
        }
    }

    //SP5.SA Generic
    public class USProbeSV1SA : USGeneralProbe
    {
        /// <summary>
        /// Assigns no parameters; a subclass must fill the tables itself.
        /// </summary>
        protected USProbeSV1SA()
        {

        }

        /// <summary>
        /// Same serial prefix and imaging values as USProbeSV1, but it uses USGeneralProbe as its
        /// base and registers no examination settings.
        /// </summary>
        public USProbeSV1SA(string ssid) : base(ssid)
        {
            MakeProbeSN("WMP");

            imagingParameter.deadRegion = 16;
            imagingParameter.sectorAngle = 80 * ((float)Math.PI / 180);
            imagingParameter.isLinear = false;
            imagingParameter.linearWidth = 0;
            imagingParameter.lineCount = 128;
            imagingParameter.sampleCount = 512;
            imagingParameter.usingSample[OPERATE_MODE_STANDARD] = 280;
            imagingParameter.usingSample[OPERATE_MODE_FINE] = 392;
            imagingParameter.usingSample[OPERATE_MODE_HW] = 450;
            imagingParameter.usingSample[OPERATE_MODE_FHW] = 512;
            imagingParameter.namicDepth[OPERATE_MODE_STANDARD] = 100;
            imagingParameter.namicDepth[OPERATE_MODE_FINE] = 140;
            imagingParameter.namicDepth[OPERATE_MODE_HW] = 160;
            imagingParameter.namicDepth[OPERATE_MODE_FHW] = 180;
            imagingParameter.mapTable = GrayMapTable.GetInstance().MapTable(1);
            imagingParameter.originSampleRate = 2.222222f * ORIGIN_RATE_TO_M; // 2.22MHz or 1500M/sec
            imagingParameter.abstractRate[OPERATE_MODE_STANDARD] = 1;
            imagingParameter.abstractRate[OPERATE_MODE_FINE] = 1;
            imagingParameter.abstractRate[OPERATE_MODE_HW] = 1;
            imagingParameter.abstractRate[OPERATE_MODE_FHW] = 1;
        }
    }
}
