/*
 * Holds a probe's focus and compounding tables and its imaging defaults. The defaults are stored
 * in USPreferences under keys prefixed with probeType. loadDefaultParams reads them, with
 * fallbacks where nothing is stored. Each SetDefault setter persists its value; all except VGain
 * also report a change through InvokeExamiantionDelegate. MakeDriver builds a USEnhanceDriver tied
 * to this probe, which then calls these setters whenever the user changes a setting.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Probe whose image the host enhances and whose focus, harmonic, dynamic range, TGC and
    /// compounding are set from the host. Their defaults are stored per probe type.
    /// </summary>
    public class USEnhanceProbe : USProbe
    {
        /// <summary>
        /// Focus tables have one row per focus level (0..3) and one column per focal zone.
        /// </summary>
        public class ENHANCE_PARAMETER
        {
            public int version;
            public int focusCount;
            public int harmonicFocusCount;
            public int compoundLevel;
            public float frequency;             // MHz
            public float harmonicFrequency;     // MHz
            /// <summary>
            /// Only the first focusCount or harmonicFocusCount columns of a row are read by
            /// FocusList.
            /// </summary>
            public float[,] focusPos = new float[4, 8];
            public float[,] harmonicFocusPos = new float[4, 8];
            /// <summary>
            /// Only the first compoundLevel entries, at most 8, are read by GetCompoundAngle.
            /// </summary>
            public int[] compoundSteer = new int[8];    // degrees
        }

        public ENHANCE_PARAMETER enhanceParameter = new ENHANCE_PARAMETER();

        protected int defaultFocusPos;
        protected int defaultEnhanceLevel;
        protected int defaultDynamicRange;
        protected bool defaultHarmonic;
        protected bool defaultCompound;
        protected int[] defaultVGain = new int[8];

        protected USEnhanceProbe()
        {
        }

        public USEnhanceProbe(string ssid) : base(ssid)
        {
        }

        public override bool IsEnhanceProbe()
        {
            return true;
        }

        public override void loadDefaultParams()
        {
            USPreferences pref = USPreferences.GetInstance();
            // The fallbacks are focus level 2, enhance level 0, dynamic range 80, harmonic and
            // compounding off, and 0x80 for each TGC band.
            defaultFocusPos = pref.GetInt(KeyFocusPos(), 2);
            defaultEnhanceLevel = pref.GetInt(KeyEnhanceLevel(), 0);
            defaultDynamicRange = pref.GetInt(KeyDynamicRange(), 80);
            defaultHarmonic = pref.GetBoolean(KeyHarmonic(), false);
            defaultCompound = pref.GetBoolean(KeyCompound(), false);
            for (int i = 0; i < defaultVGain.Length; i++)
            {
                defaultVGain[i] = pref.GetInt(KeyVGain(i), 0x80);
            }
        }

        protected string KeyFocusPos()
        {
            // The probeType prefix keeps each probe type's defaults apart; for example, type "A"
            // gives "A_FOCUS_POS".
            return probeType + "_FOCUS_POS";
        }

        protected string KeyEnhanceLevel()
        {
            return probeType + "_ENHANCE_LEVEL";
        }

        protected string KeyDynamicRange()
        {
            return probeType + "_DYNAMIC_RANGE";
        }

        protected string KeyHarmonic()
        {
            return probeType + "_HARMONIC";
        }

        protected string KeyCompound()
        {
            return probeType + "_COMPOUND";
        }

        protected string KeyVGain(int index)
        {
            return probeType + "_VGAIN_" + index;
        }

        /// <summary>
        /// Focal depths of one focus level, from the harmonic table when harmonic is on.
        /// </summary>
        public float[] FocusList(bool harmonic, int focusPos)
        {
            // For example, harmonic off, focusCount 3 and focusPos 1 give focusPos[1,0..2].
            // focusPos must be 0..3, and the count must not exceed 8.
            int count = harmonic ? enhanceParameter.harmonicFocusCount : enhanceParameter.focusCount;
            float[] list = new float[count];
            for (int i = 0; i < count; i++)
            {
                list[i] = harmonic ? enhanceParameter.harmonicFocusPos[focusPos, i] : enhanceParameter.focusPos[focusPos, i];
            }
            return list;
        }

        public virtual bool DefaultCompound()
        {
            return defaultCompound;
        }

        public virtual void SetDefaultCompound(bool compound)
        {
            // The delegate is called only on a change and before the new value is kept. The
            // preference is written every time.
            if (defaultCompound != compound)
            {
                InvokeExamiantionDelegate("ENH_COMPOUND", compound ? "1" : "0");
            }
            defaultCompound = compound;
            USPreferences.GetInstance().PutBoolean(KeyCompound(), compound);
        }

        public virtual int DefaultDynamicRange()
        {
            return defaultDynamicRange;
        }

        public virtual void SetDefaultDynamicRange(int dr)
        {
            if (defaultDynamicRange != dr)
            {
                // The keys "dr", "focus", "harmonic" and "enhance" are the same keys
                // USEnhanceDriver.ExaminationSetting reads.
                InvokeExamiantionDelegate("dr", dr.ToString());
            }
            defaultDynamicRange = dr;
            USPreferences.GetInstance().PutInt(KeyDynamicRange(), dr);
        }

        public virtual int DefaultFocusPos()
        {
            return defaultFocusPos;
        }

        public virtual void SetDefaultFocusPos(int focusPos)
        {
            if (defaultFocusPos != focusPos)
            {
                InvokeExamiantionDelegate("focus", focusPos.ToString());
            }
            defaultFocusPos = focusPos;
            USPreferences.GetInstance().PutInt(KeyFocusPos(), focusPos);
        }

        public virtual bool DefaultHarmonic()
        {
            return defaultHarmonic;
        }

        public virtual void SetDefaultHarmonic(bool harmonic)
        {
            if (defaultHarmonic != harmonic)
            {
                InvokeExamiantionDelegate("harmonic", harmonic ? "1" : "0");
            }
            defaultHarmonic = harmonic;
            USPreferences.GetInstance().PutBoolean(KeyHarmonic(), harmonic);
        }

        public virtual int GetDefaultEnhanceLevel()
        {
            return defaultEnhanceLevel;
        }

        public virtual void SetDefaultEnhanceLevel(int enhLevel)
        {
            if (defaultEnhanceLevel != enhLevel)
            {
                InvokeExamiantionDelegate("enhance", enhLevel.ToString());
            }
            defaultEnhanceLevel = enhLevel;
            USPreferences.GetInstance().PutInt(KeyEnhanceLevel(), enhLevel);
        }

        public virtual int GetDefaultVGain(int index)
        {
            return defaultVGain[index];
        }

        public virtual void SetDefaultVGain(int vgain, int index)
        {
            // TGC changes are only persisted and are not reported through the delegate.
            defaultVGain[index] = vgain;
            USPreferences.GetInstance().PutInt(KeyVGain(index), vgain);
        }

        public virtual float GetBiopsyEnhanceAngle(int index)
        {
            // The base class returns 0 for every index.
            return 0;
        }

        /// <summary>
        /// Steer of the compound frames (radians), from the largest steer in the table.
        /// </summary>
        public virtual float GetCompoundAngle()
        {
            int steer = 0;
            // The loop stops at compoundLevel or at the table's 8 entries, whichever comes first.
            // For example, level 3 with steers -7, 0, 7 gives 7 degrees to DegToRad.
            for (int i = 0; i < getCompoundLevel() && i < enhanceParameter.compoundSteer.Length; i++)
            {
                steer = Math.Max(steer, Math.Abs(getCompoundSteer(i)));
            }
            return (float)DegToRad(steer);
        }

        /// <summary>
        /// Element pitch (mm) of a linear array.
        /// </summary>
        public virtual float GetPitch()
        {
            // A probe with no lines returns 0 rather than dividing by zero.
            return imagingParameter.lineCount > 0 ? imagingParameter.linearWidth / imagingParameter.lineCount : 0;
        }

        public virtual int getCompoundLevel()
        {
            return enhanceParameter.compoundLevel;
        }

        public virtual int getCompoundSteer(int index)
        {
            return enhanceParameter.compoundSteer[index];
        }

        /// <summary>
        /// Number of focus levels the user steps through.
        /// </summary>
        public virtual int GetFocusLevel()
        {
            // This is always 4, the row count of the table, whatever its contents.
            return enhanceParameter.focusPos.GetLength(0);
        }

        public virtual int GetFocusCount()
        {
            return enhanceParameter.focusCount;
        }

        public virtual float GetFocusPos(int level, int pos)
        {
            return enhanceParameter.focusPos[level, pos];
        }

        internal virtual USReverter MakeReverter()
        {
            return new USReverter();
        }

        /// <summary>
        /// Driver with a packager for the probe's lines and the probe's reverter.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USEnhanceDriver driver = new USEnhanceDriver();
            // The packager is sized to the probe's line count.
            driver.thePackager = new USPackager(imagingParameter.lineCount, 0);
            // MakeReverter is virtual, so a subclass can supply its own reverter. MakeDriver
            // leaves theCompounder unset, so OnCoreData skips compounding.
            driver.theReverter = MakeReverter();
            driver.theProbe = this;
            driver.SetBMLine(imagingParameter.lineCount / 2);
            return driver;
        }
    }
}
