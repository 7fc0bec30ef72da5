using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZalteTro.Enums;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Base of every probe model. The WiFi network name is "MODEL serial"; the model names the
    /// probe type, which prefixes every stored default of the probe.
    /// </summary>
    public class USProbe
    {
        // Index of the four depth (zoom) levels in the per-level tables.
        public const int OPERATE_MODE_STANDARD = 0;
        public const int OPERATE_MODE_FINE = 1;
        public const int OPERATE_MODE_HW = 2;
        public const int OPERATE_MODE_FHW = 3;

        // 40 * ORIGIN_RATE_TO_M is 40 MHz.
        public const float ORIGIN_RATE_TO_M = 1e6f;

        /// <summary>
        /// A linear array is drawn as a sector of this radius (mm), so that its lines are nearly
        /// parallel; LINEAR_PROBE_SECTOR_ANGLE gives the matching angle for an array width.
        /// </summary>
        public const float LINEAR_PROBE_DEAD_REGION = 10000f;

        public const int TRANSDUCER_SELECTION_A = 0;
        public const int TRANSDUCER_SELECTION_B = 1;

        // Speed of sound over two, for the depth of one sample (m/s).
        private const float HALF_SOUND_SPEED = 770f;

        /// <summary>
        /// Geometry and sampling of the image. Per-level arrays are indexed by zoom (0..3).
        /// </summary>
        public struct IMAGING_PARAMETER
        {
            public float deadRegion;        // radius of the probe face (mm), 0 for a phased array
            public float sectorAngle;       // angle covered by the lines (radians)
            public bool isLinear;
            public float linearWidth;       // width of a linear array (mm)
            public int lineCount;
            public int sampleCount;
            public int[] usingSample;
            public int[] namicDepth;        // displayed depth per zoom (mm)
            public int[] mapTable;          // grey map, 256 entries
            public float originSampleRate;  // ADC rate (Hz)
            public int[] abstractRate;      // ADC samples per image sample, per zoom

            public IMAGING_PARAMETER()
            {
                deadRegion = 0;
                sectorAngle = 0;
                isLinear = false;
                linearWidth = 0;
                lineCount = 0;
                sampleCount = 0;
                usingSample = new int[4];
                namicDepth = new int[4];
                mapTable = null;
                originSampleRate = 0;
                abstractRate = new int[4];
            }

            /// <summary>
            /// Image samples per second at this zoom, e.g. 40 MHz / 16 gives 2.5 MHz.
            /// </summary>
            public float sampleRate(int zoom)
            {
                int rate = abstractRate[zoom];
                return rate > 0 ? originSampleRate / rate : originSampleRate;
            }
        }

        /// <summary>
        /// Acoustic output indices shown beside the image.
        /// </summary>
        public class USParam
        {
            public float MI;
            public float TIS;
            public float deadRegion;
        }

        public IMAGING_PARAMETER imagingParameter = new IMAGING_PARAMETER();
        public string probeSSID = "";
        public string probeType = "";
        public string probeSN = "";
        public JObject defaultExamination = null;
        public List<USExamination> supportedExaminations = new List<USExamination>();

        protected USProbe()
        {
        }

        /// <summary>
        /// The model is the network name up to its first space, e.g. "SX-1C" for "SX-1C 1234".
        /// </summary>
        public USProbe(string ssid)
        {
            probeSSID = ssid;
            int space = ssid.IndexOf(' ');
            probeType = space < 0 ? ssid : ssid.Substring(0, space);
        }

        public static float LINEAR_PROBE_SECTOR_ANGLE(float width)
        {
            return width / LINEAR_PROBE_DEAD_REGION;
        }

        public static float DEG2RAD(float degree)
        {
            return (float)(degree * Math.PI / 180);
        }

        public static double DegToRad(double degree)
        {
            return degree * Math.PI / 180;
        }

        /// <summary>
        /// The serial number is the prefix followed by the serial part of the network name, e.g.
        /// "WXP1234" for "SX-1C 1234".
        /// </summary>
        protected void MakeProbeSN(string prefix)
        {
            int space = probeSSID.IndexOf(' ');
            probeSN = prefix + (space < 0 ? "" : probeSSID.Substring(space + 1).Trim());
        }

        /// <summary>
        /// Reads the presets, a JSON object (single quotes allowed) of examination name to
        /// settings, into supportedExaminations.
        /// </summary>
        protected void MakeExaminationSettings(string json)
        {
            defaultExamination = JObject.Parse(json);
            supportedExaminations = new List<USExamination>();
            foreach (JProperty exam in defaultExamination.Properties())
            {
                supportedExaminations.Add(new USExamination(exam.Name, exam.Value as JObject));
            }
        }

        /// <summary>
        /// Reports a changed default to the delegate that the program set on USManager.
        /// </summary>
        public void InvokeExamiantionDelegate(string key, string value)
        {
            USManager.GetInstance().InvokeSaveDriverParameters(key, value);
        }

        public int LineCount()
        {
            return imagingParameter.lineCount;
        }

        public int SampleCount()
        {
            return imagingParameter.sampleCount;
        }

        /// <summary>
        /// Depth of one sample in mm at this zoom, e.g. 160 mm over 512 samples gives 0.3125.
        /// </summary>
        public float SampleScale(int zoom)
        {
            IMAGING_PARAMETER param = getImagingParameterWithZoom(zoom);
            if (param.usingSample[zoom] > 0 && param.namicDepth[zoom] > 0)
            {
                return (float)param.namicDepth[zoom] / param.usingSample[zoom];
            }
            return HALF_SOUND_SPEED * 1000 / param.sampleRate(zoom);
        }

        public virtual bool Is5GProbe()
        {
            return false;
        }

        /// <summary>
        /// Ti5G probes speak the NT protocol through NTDriverWiFiCore.
        /// </summary>
        public virtual bool IsTi5GProbe()
        {
            return false;
        }

        /// <summary>
        /// A plain B-mode driver that unpacks the probe's lines as they come.
        /// </summary>
        public virtual USDriver MakeDriver()
        {
            USGeneralDriver driver = new USGeneralDriver();
            driver.thePackager = new USPackager(imagingParameter.lineCount, 0);
            driver.theProbe = this;
            return driver;
        }

        public virtual void loadDefaultParams()
        {
        }

        public virtual bool IsLinearProbe()
        {
            return imagingParameter.isLinear;
        }

        public virtual bool IsColorProbe()
        {
            return false;
        }

        public virtual bool IsColorExProbe()
        {
            return false;
        }

        public virtual bool IsKeyProbe()
        {
            return false;
        }

        public virtual bool IsEnhanceProbe()
        {
            return false;
        }

        /// <summary>
        /// The head in use; a probe with two heads returns the selected one.
        /// </summary>
        public virtual USProbe GetCurrentProbe()
        {
            return this;
        }

        public virtual byte[] RecoverDefect(byte[] rawData)
        {
            return rawData;
        }

        public virtual bool buildInPAFunction()
        {
            return false;
        }

        public virtual IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            return imagingParameter;
        }

        public virtual string TransducerMark()
        {
            return probeType;
        }

        protected virtual string keyExamination()
        {
            return "EXAMINATION";
        }

        private string KeyExamination(string transMark)
        {
            return keyExamination() + "_" + (transMark ?? TransducerMark());
        }

        /// <summary>
        /// The stored examination of this head, or the first preset when none is stored.
        /// </summary>
        public virtual string DefaultExamination(string transMark)
        {
            string first = supportedExaminations.Count > 0 ? supportedExaminations[0].examinationName : "";
            return USPreferences.GetInstance().GetString(KeyExamination(transMark), first);
        }

        public virtual void SetDefaultExamination(string exam, string transMark)
        {
            USPreferences.GetInstance().PutString(KeyExamination(transMark), exam);
        }

        protected string KeyGain()
        {
            return probeType + "_GAIN";
        }

        protected string KeyZoom()
        {
            return probeType + "_ZOOM";
        }

        public virtual int GetDefaultGain()
        {
            return USPreferences.GetInstance().GetInt(KeyGain(), 80);
        }

        public virtual void SetDefaultGain(int gain)
        {
            if (GetDefaultGain() != gain)
            {
                InvokeExamiantionDelegate("gain", gain.ToString());
            }
            USPreferences.GetInstance().PutInt(KeyGain(), gain);
        }

        public virtual int GetDefaultZoom()
        {
            return USPreferences.GetInstance().GetInt(KeyZoom(), 1);
        }

        public virtual void SetDefaultZoom(int zoom)
        {
            if (GetDefaultZoom() != zoom)
            {
                InvokeExamiantionDelegate("zoom", zoom.ToString());
            }
            USPreferences.GetInstance().PutInt(KeyZoom(), zoom);
        }

        /// <summary>
        /// Mechanical index and soft-tissue thermal index for the mode. MI is the derated peak
        /// pressure (MPa) over the root of the transmit frequency (MHz); TIS is the power (mW)
        /// times the frequency over 210. Harmonic imaging transmits at the fundamental.
        /// </summary>
        public virtual USParam getUSParam(ProbeMode mode, bool harmonic)
        {
            float frequency = 3.5f;
            if (GetCurrentProbe() is USEnhanceProbe enhance && enhance.enhanceParameter.frequency > 0)
            {
                frequency = enhance.enhanceParameter.frequency;
            }
            float pressure = 0.9f, power = 8f;
            switch (mode)
            {
                case ProbeMode.MODE_COLOR:
                case ProbeMode.MODE_PDI:
                    pressure = 0.8f; power = 25f;
                    break;
                case ProbeMode.MODE_PW:
                case ProbeMode.MODE_CD:
                    pressure = 0.7f; power = 40f;
                    break;
            }
            return new USParam
            {
                MI = (float)Math.Round(pressure / Math.Sqrt(frequency), 1),
                TIS = (float)Math.Round(power * frequency / 210, 1),
                deadRegion = getImagingParameterWithZoom(0).deadRegion
            };
        }
    }
}
