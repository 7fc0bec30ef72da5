/*
 * An older color probe variant that keeps BC and BD defaults in protected fields, reads them from
 * the USPreferences singleton in its ssid constructor, and saves them back through its Set
 * methods. Keys are probeType plus a fixed suffix, so each probe type has its own stored defaults.
 * Each setter sends an examination notification only on change but always rewrites the preference.
 * colorParameter holds the probe's color capabilities, and MakeDriver builds a USColorDriver with
 * a packager and the BM line set to the middle scan line.
 */
using ZalteTro.Util;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Unlike USColorExProbe, these members are not virtual, and the defaults are loaded in the
    /// constructor rather than in loadDefaultParams.
    /// </summary>
    public class USColorProbe : USEnhanceProbe
    {
        /// <summary>
        /// Each field equals the preference under its matching Key method after construction or
        /// after the matching Set call.
        /// </summary>
        protected int BCDefaultStartPoint;
        protected int BCDefaultVolume;
        protected int BCDefaultLineStart;
        protected int BCDefaultLineEnd;
        protected int BCDefaultFocusPos;
        protected int BCDefaultGain;
        protected int BCDefaultSteer;
        protected int BDDefaultStartPoint;
        protected int BDDefaultVolume;
        protected int BDDefaultLinePos;
        protected int BDDefaultSteer;
        protected int BDDefaultGain;
        protected int BDDefaultAngle;
        protected int BDDefaultFocusPos;
        protected int BDDefaultDynamicRange;

        //! super bari || AC : colorParameter { bc } 或  PW : colorParameter { bd }
        public IMAGING_COLOR_PARAMETER colorParameter = new IMAGING_COLOR_PARAMETER();

        /// <summary>
        /// Skips the preference reads, so every default stays 0 unless a subclass assigns it.
        /// </summary>
        protected USColorProbe() : base()
        {

        }
        /// <summary>
        /// Reads each default once. The second argument is used only when nothing is stored, for
        /// example BC gain 160 and BD gain 140. Later changes reach the fields only through the Set
        /// methods.
        /// </summary>
        public USColorProbe(string ssid) : base(ssid)
        {
            USPreferences inst = USPreferences.GetInstance();

            BCDefaultStartPoint = inst.GetInt(KeyBCStartPoint(), 50);
            BCDefaultVolume = inst.GetInt(KeyBCVolume(), 100);
            BCDefaultLineStart = inst.GetInt(KeyBCLineStart(), 48);
            BCDefaultLineEnd = inst.GetInt(KeyBCLineEnd(), 80);
            BCDefaultFocusPos = inst.GetInt(KeyBCFocusPos(), 0);
            BCDefaultGain = inst.GetInt(KeyBCGain(), 160);
            BCDefaultSteer = inst.GetInt(KeyBCSteer(), 0);

            /////////////////
            //  BD default
            /////////////////
            BDDefaultStartPoint = inst.GetInt(KeyBDStartPoint(), 50);
            BDDefaultVolume = inst.GetInt(KeyBDVolume(), 64);
            BDDefaultLinePos = inst.GetInt(KeyBDLinePos(), 64);
            BDDefaultSteer = inst.GetInt(KeyBDSteer(), 0);
            BDDefaultGain = inst.GetInt(KeyBDGain(), 140);
            BDDefaultAngle = inst.GetInt(KeyBDAngle(), 0);
            BDDefaultFocusPos = inst.GetInt(KeyBDFocusPos(), 0);
            BDDefaultDynamicRange = inst.GetInt(KeyBDDynamicRange(), 60);
        }

        /////////////////
        //  BC params
        /////////////////
        protected string KeyBCStartPoint()
        {
            // These suffixes match the BC keys of USColorExProbe except for steer, so for one
            // probeType both classes read and write the same start point, volume, line, focus and
            // gain entries.
            return probeType + "_COLOR_BC_START_POINT";
        }
        protected string KeyBCVolume()
        {
            return probeType + "_COLOR_BC_VOLUME";
        }
        protected string KeyBCLineStart()
        {
            return probeType + "_COLOR_BC_LINE_START";
        }
        protected string KeyBCLineEnd()
        {
            return probeType + "_COLOR_BC_LINE_END";
        }
        protected string KeyBCFocusPos()
        {
            return probeType + "_COLOR_BC_FOCUS_POS";
        }
        protected string KeyBCGain()
        {
            return probeType + "_COLOR_BC_GAIN";
        }
        protected string KeyBCSteer()
        {
            // Uses _COLOR_BC_STEER, whereas USColorExProbe uses _COLOR_BC_STEER_INDEX, so these
            // steer values are stored apart.
            return probeType + "_COLOR_BC_STEER";
        }
        /// <summary>
        /// The getters return cached fields and never reread preferences.
        /// </summary>
        public int GetBCDefaultStartPoint()
        {
            return BCDefaultStartPoint;
        }
        public int GetBCDefaultVolume()
        {
            return BCDefaultVolume;
        }
        public int GetBCDefaultLineStart()
        {
            return BCDefaultLineStart;
        }
        public int GetBCDefaultLineEnd()
        {
            return BCDefaultLineEnd;
        }
        public int GetBCDefaultFocusPos()
        {
            return BCDefaultFocusPos;
        }
        public int GetBCDefaultGain()
        {
            return BCDefaultGain;
        }
       
        public int GetBCDefaultSteer()
        {
            return BCDefaultSteer;
        }
        /// <summary>
        /// Notifies only on change, then stores the argument unconditionally. With 50 cached,
        /// setting 50 sends nothing but still rewrites 50.
        /// </summary>
        public void SetBCDefaultStartPoint(int startPoint)
        {
            if (BCDefaultStartPoint != startPoint)
            {
                InvokeExamiantionDelegate("COLOR_BC_START_POINT", startPoint.ToString());
            }
            BCDefaultStartPoint = startPoint;
            USPreferences.GetInstance().PutInt(KeyBCStartPoint(), startPoint);
        }
        public void SetBCDefaultVolume(int volume)
        {
            if (BCDefaultVolume != volume)
            {
                InvokeExamiantionDelegate("COLOR_BC_VOLUME", volume.ToString());
            }
            BCDefaultVolume = volume;
            USPreferences.GetInstance().PutInt(KeyBCVolume(), volume);
        }
        public void SetBCDefaultLineStart(int lineStart)
        {
            if (BCDefaultLineStart != lineStart)
            {
                InvokeExamiantionDelegate("COLOR_BC_LINE_START", lineStart.ToString());
            }

            BCDefaultLineStart = lineStart;
            USPreferences.GetInstance().PutInt(KeyBCLineStart(), lineStart);
        }
        public void SetBCDefaultLineEnd(int lineEnd)
        {
            if (BCDefaultLineEnd != lineEnd)
            {
                InvokeExamiantionDelegate("COLOR_BC_LINE_END", lineEnd.ToString());
            }
            BCDefaultLineEnd = lineEnd;
            USPreferences.GetInstance().PutInt(KeyBCLineEnd(), lineEnd);
        }
        public void SetBCDefaultFocusPos(int focusPos)
        {
            if (BCDefaultFocusPos != focusPos)
            {
                InvokeExamiantionDelegate("COLOR_BC_FOCUS_POS", focusPos.ToString());
            }
            BCDefaultFocusPos = focusPos;
            USPreferences.GetInstance().PutInt(KeyBCFocusPos(), focusPos);
        }
        public void SetBCDefaultGain(int gain)
        {
            if (BCDefaultGain != gain)
            {
                InvokeExamiantionDelegate("COLOR_BC_GAIN", gain.ToString());
            }

            BCDefaultGain = gain;
            USPreferences.GetInstance().PutInt(KeyBCGain(), gain);
        }
        public void SetBCDefaultSteer(int steer)
        {
            if (BCDefaultSteer != steer)
            {
                InvokeExamiantionDelegate("COLOR_BC_STEER", steer.ToString());
            }

            BCDefaultSteer = steer;
            USPreferences.GetInstance().PutInt(KeyBCSteer(), steer);
        }

        /////////////////
        //  BD params
        /////////////////
        protected string KeyBDStartPoint()
        {
            return probeType + "_COLOR_BD_START_POINT";
        }
        protected string KeyBDVolume()
        {
            // This key differs from the _COLOR_BD_VOLUME_INDEX key of USColorExProbe, so the two
            // classes keep separate BD volume entries.
            return probeType + "_COLOR_BD_VOLUME";
        }
        protected string KeyBDLinePos()
        {
            return probeType + "_COLOR_BD_LINE_POS";
        }
        protected string KeyBDSteer()
        {
            // The BD steer key likewise lacks the _INDEX suffix used by USColorExProbe.
            return probeType + "_COLOR_BD_STEER";
        }
        protected string KeyBDGain()
        {
            return probeType + "_COLOR_BD_GAIN";
        }
        protected string KeyBDAngle()
        {
            return probeType + "_COLOR_BD_ANGLE";
        }
        protected string KeyBDFocusPos()
        {
            return probeType + "_COLOR_BD_FOCUS_POS";
        }
        protected string KeyBDDynamicRange()
        {
            return probeType + "_COLOR_BD_DYNAMIC_RANGE";
        }
        public int GetBDDefaultStartPoint()
        {
            return BDDefaultStartPoint;
        }
        public int GetBDDefaultVolume()
        {
            return BDDefaultVolume;
        }
        public int GetBDDefaultLinePos()
        {
            return BDDefaultLinePos;
        }
        public int GetBDDefaultAngle()
        {
            return BDDefaultAngle;
        }
        public int GetBDDefaultDynamicRange()
        {
            return BDDefaultDynamicRange;
        }
        public int GetBDDefaultFocusPos()
        {
            return BDDefaultFocusPos;
        }
        public int GetBDDefaultGain()
        {
            return BDDefaultGain;
        }
        public int GetBDDefaultSteer()
        {
            return BDDefaultSteer;
        }
        /// <summary>
        /// The BD setters follow the BC pattern: notify on change, always save.
        /// </summary>
        public void SetBDDefaultStartPoint(int startPoint)
        {
            if (BDDefaultStartPoint != startPoint)
            {
                InvokeExamiantionDelegate("COLOR_BD_START_POINT", startPoint.ToString());
            }
            BDDefaultStartPoint = startPoint;
            USPreferences.GetInstance().PutInt(KeyBDStartPoint(), startPoint);
        }
        public void SetBDDefaultVolume(int volume)
        {
            if (BDDefaultVolume != volume)
            {
                InvokeExamiantionDelegate("COLOR_BD_VOLUME", volume.ToString());
            }
            BDDefaultVolume = volume;
            USPreferences.GetInstance().PutInt(KeyBDVolume(), volume);
        }
        public void SetBDDefaultAngle(int angle)
        {
            if (BDDefaultAngle != angle)
            {
                InvokeExamiantionDelegate("COLOR_BD_ANGLE", angle.ToString());
            }
            BDDefaultAngle = angle;
            USPreferences.GetInstance().PutInt(KeyBDAngle(), angle);
        }
        public void SetBDDefaultDynamicRange(int dr)
        {
            if (BDDefaultDynamicRange != dr)
            {
                InvokeExamiantionDelegate("COLOR_BD_DYNAMIC_RANGE", dr.ToString());
            }
            BDDefaultDynamicRange = dr;
            USPreferences.GetInstance().PutInt(KeyBDDynamicRange(), dr);
        }
        public void SetBDDefaultFocusPos(int fp)
        {
            if (BDDefaultFocusPos != fp)
            {
                InvokeExamiantionDelegate("COLOR_BD_FOCUS_POS", fp.ToString());
            }
            BDDefaultFocusPos = fp;
            USPreferences.GetInstance().PutInt(KeyBDFocusPos(), fp);
        }
        public void SetBDDefaultGain(int gain)
        {
            if (BDDefaultGain != gain)
            {
                InvokeExamiantionDelegate("COLOR_BD_GAIN", gain.ToString());
            }
            BDDefaultGain = gain;
            USPreferences.GetInstance().PutInt(KeyBDGain(), gain);
        }
        public void SetBDDefaultLinePos(int linePos)
        {
            if (BDDefaultLinePos != linePos)
            {
                InvokeExamiantionDelegate("COLOR_BD_LINE_POS", linePos.ToString());
            }
            BDDefaultLinePos = linePos;
            USPreferences.GetInstance().PutInt(KeyBDLinePos(), linePos);
        }
        public void SetBDDefaultSteer(int steer)
        {
            if (BDDefaultSteer != steer)
            {
                InvokeExamiantionDelegate("COLOR_BD_STEER", steer.ToString());
            }
            BDDefaultSteer = steer;
            USPreferences.GetInstance().PutInt(KeyBDSteer(), steer);
        }

        ////////////////////////////////////////

        public float[] ColorFocusList(int focusPos)
        {
            // Wraps one focus entry in a new single-element array. focusPos is not clamped, so it
            // must lie in 0 to 15 or the array access throws.
            return new float[] { colorParameter.focusPos[focusPos] };
        }

        /// <summary>
        /// Overrides the base to report color capability unconditionally.
        /// </summary>
        public override bool IsColorProbe()
        {
            //! M7/R7 是 isColorProbe 的 true, AI 16 isColorProbe 是 true, 不确定
            return true;
        }

        /// <summary>
        /// Builds a USColorDriver with a packager sized by lineCount and the fixed 32, links it to
        /// this probe and starts the BM line at the middle, so lineCount 128 gives 64. No
        /// compounder, reverter or enhance mode is set here.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USColorDriver thisDriver = new USColorDriver();
            USPackager p = new USPackager(imagingParameter.lineCount, 32);
            thisDriver.thePackager = p;
            thisDriver.theProbe = this;
            thisDriver.SetBMLine(imagingParameter.lineCount / 2);
            return thisDriver;
        }
        ////////////////////////
        //
        // extended colorParameter
        //
        ////////////////////////
        public class IMAGING_COLOR_PARAMETER
        {
            public int focusCount;              /// < number of focus override 'imagingParameter.focusCount'.
            public float[] focusPos = new float[16];             /// < in [-0.5, 0.5]
            public int audioSampleRate;         /// < Hz.
            public int pwVolumeStep;            /// < Linear scale step (normalized)
            public int[] pwVolumeSampleCnt = new int[16];      /// < against pwVolumeStep (normalized)
            public float f0;
            public bool bcHarmonicAvailable;
            public bool bdHarmonicAvailable;
            /// <summary>
            /// A fixed table of 4 entries, unlike the 16-entry PRF tables of USColorExProbe.
            /// </summary>
            public int[] PRF = new int[4];
        }

    }
}
