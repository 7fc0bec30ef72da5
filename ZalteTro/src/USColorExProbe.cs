/*
 * Holds the per-probe-type defaults for two color imaging sub-modes, named BC and BD, along with
 * the probe's color capability table, and builds the driver pipeline for this probe family.
 * loadDefaultParams pulls every default from the USPreferences singleton under keys prefixed with
 * probeType. Each Set method raises an examination notification when the value changes and then
 * writes the value back under the same key, so cached fields and stored preferences stay in step.
 * The Level and indexed getters read colorParameter and clamp indexes into the filled part of its
 * fixed-size arrays. MakeDriver assembles a USColorExDriver from overridable factory methods.
 */
using ZalteTro.Util;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Nearly every member is virtual, so a subclass for a concrete probe can replace defaults,
    /// capability lookups and pipeline parts without touching this class.
    /// </summary>
    public class USColorExProbe : USEnhanceProbe
    {
        /// <summary>
        /// Each bc field mirrors the preference stored under its matching keyBC method.
        /// loadDefaultParams fills the field, and the matching Set method updates the field and the
        /// preference together.
        /// </summary>
        protected int bcDefaultStartPoint;
        //! [0, 100]
        protected int bcDefaultVolume;
        protected int bcDefaultLineStart;
        protected int bcDefaultLineEnd;
        protected int bcDefaultFocusPos;
        protected int bcDefaultGain;
        protected int bcDefaultSteerIndex;
        protected int bcDefaultPRFIndex;
        protected int bcDefaultWFIndex;
        /// <summary>
        /// The bd fields follow the same pairing as the bc fields, each with its own keyBD method
        /// and Set method.
        /// </summary>
        protected int bdDefaultStartPoint;
        protected int bdDefaultVolumeIndex;
        protected int bdDefaultLinePos;
        protected int bdDefaultSteerIndex;
        protected int bdDefaultGain;
        protected int bdDefaultAngle;
        protected int bdDefaultFocusPos;
        protected int bdDefaultDynamicRange;
        /// <summary>
        /// loadDefaultParams reads bdDefaultPRFIndex from the stored preference, falling back
        /// to 0.
        /// </summary>
        protected int bdDefaultPRFIndex;

        //! super bari || TI4 : colorParameter[1] { bc, bd }
        public IMAGING_COLOR_EX_PARAMETER colorParameter = new IMAGING_COLOR_EX_PARAMETER();

        /// <summary>
        /// Parameterless constructor for subclasses only. It passes no ssid to the base.
        /// </summary>
        protected USColorExProbe() : base()
        {

        }
        /// <summary>
        /// The constructor body reads no preferences. The color defaults are filled by
        /// loadDefaultParams.
        /// </summary>
        public USColorExProbe(string ssid) : base(ssid)
        {

        }

        /// <summary>
        /// The base defaults load first, then each color default is read. The literal after each
        /// key applies only when nothing is stored yet, so a probe type with no saved BC start
        /// point gets 80.
        /// </summary>
        public override void loadDefaultParams()
        {
            base.loadDefaultParams();
            // One singleton instance serves every read below, and the Set methods write back
            // through the same singleton.
            USPreferences inst = USPreferences.GetInstance();

            /////////////
            // BC paras
            /////////////
            bcDefaultStartPoint = inst.GetInt(keyBCStartPoint(), /* def */ 80);
            bcDefaultVolume = inst.GetInt(keyBCVolume(), /* def */ 128);
            bcDefaultLineStart = inst.GetInt(keyBCLineStart(), /* def */ 34);
            bcDefaultLineEnd = inst.GetInt(keyBCLineEnd(), /* def */ 94);
            //! POINT( focus, 0 )
            bcDefaultFocusPos = inst.GetInt(keyBCFocusPos(), /* def */ 3);
            //! native gain, bari normal 80, bari new 60
            //! iU22(PCFG) : <def> 60 <max> 120 <step> 10
            //! V10.9.9 2020/9/11 same min/max limit with bd gain
            bcDefaultGain = inst.GetInt(keyBCGain(), /* def */ 80);
            bcDefaultSteerIndex = inst.GetInt(keyBCSteerIndex(), /* def */ 0);

            // The stored index is not checked against bcPRFLevel here. GetBCPRF clamps any index
            // it is given when the value is used.
            bcDefaultPRFIndex = inst.GetInt(keyBCPRFIndex(), /* def */ 0   /* V19.9.14 def 0 (low) */  );
            bcDefaultWFIndex = inst.GetInt(keyBCWFIndex(), /* def */ 5   /* V19.9.14 def 5 (low) */    );

            /////////////
            // BD paras
            /////////////
            bdDefaultStartPoint = inst.GetInt(keyBDStartPoint(), /* def */ 50);
            //! V19.9.14 BD V : <16/32 零阶 our air 0 normalized> { 1 , 5 , 13 , 21 , 31 }
            bdDefaultVolumeIndex = inst.GetInt(keyBDVolumeIndex(), /* def */ 0);
            //! V19.9.14 BD LINE POS : { 64 , 128 , 192 }
            bdDefaultLinePos = inst.GetInt(keyBDLinePos(), /* def */ 64);
            // Read through keyBDSteer, whose suffix ends in _STEER_INDEX.
            bdDefaultSteerIndex = inst.GetInt(keyBDSteer(), /* def */ 0);
            //! native gain
            //! iU22(PCFG) : <def> 140 <max> 210 <step> 10
            //! V10.9.9 2020/9/11 same min/max limit with bc gain 120,210
            bdDefaultGain = inst.GetInt(keyBDGain(), /* def */ 80);
            //! V19.9.14 BD ANGLE : <def> 0 <vals> { 0 , -45 , 45 }
            bdDefaultAngle = inst.GetInt(keyBDAngle(), /* def */ 0);
            //! V19.9.14 BD FOCUS : <def> 2 (mid)  <vals> { 0,1,2,3 }
            bdDefaultFocusPos = inst.GetInt(keyBDFocusPos(), /* def */ 2);
            //! V19.9.14 BD DR : <def> 60 %
            bdDefaultDynamicRange = inst.GetInt(keyBDDynamicRange(), /* def */ 60);
            // Unlike SetBdDefaultPRFIndex, this read does not limit the value to the current
            // probe's bdPRFLevel, so a stored index is taken as is.
            bdDefaultPRFIndex = inst.GetInt(keyBDPRFIndex(), /* def */ 0);

        }


        /////////////////
        //  BC params
        /////////////////
        protected string keyBCStartPoint()
        {
            // Each key is probeType plus a fixed suffix, so every probe type keeps its own stored
            // defaults. USColorProbe uses the same suffixes for start point, volume, line start,
            // line end, focus and gain, so for a given probeType both classes share those entries.
            return probeType + "_COLOR_BC_START_POINT";
        }
        protected string keyBCVolume()
        {
            return probeType + "_COLOR_BC_VOLUME";
        }
        protected string keyBCLineStart()
        {
            return probeType + "_COLOR_BC_LINE_START";
        }
        protected string keyBCLineEnd()
        {
            return probeType + "_COLOR_BC_LINE_END";
        }
        protected string keyBCFocusPos()
        {
            return probeType + "_COLOR_BC_FOCUS_POS";
        }
        protected string keyBCGain()
        {
            return probeType + "_COLOR_BC_GAIN";
        }
        protected string keyBCSteerIndex()
        {
            // This suffix differs from the _COLOR_BC_STEER key of USColorProbe, so the two classes
            // keep separate steer defaults.
            return probeType + "_COLOR_BC_STEER_INDEX";
        }
        protected string keyBCPRFIndex()
        {
            return probeType + "_COLOR_BC_PRF_INDEX";
        }
        protected string keyBCWFIndex()
        {
            return probeType + "_COLOR_BC_WF_INDEX";
        }
        /// <summary>
        /// The getters return only the cached field and never reread preferences. A value changed
        /// in storage reaches them only when loadDefaultParams runs again or a Set method is
        /// called.
        /// </summary>
        public virtual int BcDefaultStartPoint()
        {
            return bcDefaultStartPoint;
        }
        public virtual int BcDefaultVolume()
        {
            return bcDefaultVolume;
        }
        public virtual int BcDefaultLineStart()
        {
            return bcDefaultLineStart;
        }
        public virtual int BcDefaultLineEnd()
        {
            return bcDefaultLineEnd;
        }
        public virtual int BcDefaultFocusPos()
        {
            return bcDefaultFocusPos;
        }
        public virtual int BcDefaultGain()
        {
            return bcDefaultGain;
        }
        public virtual int BcDefaultSteerIndex()
        {
            return bcDefaultSteerIndex;
        }
        public virtual int BcDefaultPRFIndex()
        {
            return bcDefaultPRFIndex;
        }
        public virtual int BcDefaultWFIndex()
        {
            return bcDefaultWFIndex;
        }
     

        /// <summary>
        /// This is the pattern for every Set method below. The notification fires only when the
        /// value differs from the cached one, but the field and the preference are written on every
        /// call. For example, with 80 cached, setting 90 notifies with "90" and stores 90, while
        /// setting 80 again notifies nothing but still re-saves 80.
        /// </summary>
        public virtual void SetBcDefaultStartPoint(int startPoint)
        {
            if (bcDefaultStartPoint != startPoint)
            {
                InvokeExamiantionDelegate("COLOR_BC_START_POINT", startPoint.ToString());
            }
            bcDefaultStartPoint = startPoint;
            USPreferences.GetInstance().PutInt(keyBCStartPoint(), bcDefaultStartPoint);
        }
        public virtual void SetBcDefaultVolume(int volume)
        {
            if (bcDefaultVolume != volume)
            {
                InvokeExamiantionDelegate("COLOR_BC_VOLUME", volume.ToString());
            }
            bcDefaultVolume = volume;
            USPreferences.GetInstance().PutInt(keyBCVolume(), bcDefaultVolume);
        }
        /// <summary>
        /// The parameter shadows the field, hence the this. prefix. Assigning without it would
        /// leave the cached field unchanged while the preference is still saved.
        /// </summary>
        public virtual void SetBcDefaultLineStart(int bcDefaultLineStart)
        {
            if (this.bcDefaultLineStart != bcDefaultLineStart)
            {
                InvokeExamiantionDelegate("COLOR_BC_LINE_START", bcDefaultLineStart.ToString());
            }
            this.bcDefaultLineStart = bcDefaultLineStart;
            USPreferences.GetInstance().PutInt(keyBCLineStart(), bcDefaultLineStart);
        }
        public virtual void SetBcDefaultLineEnd(int bcDefaultLineEnd)
        {
            if (this.bcDefaultLineEnd != bcDefaultLineEnd)
            {
                InvokeExamiantionDelegate("COLOR_BC_LINE_END", bcDefaultLineEnd.ToString());
            }
            this.bcDefaultLineEnd = bcDefaultLineEnd;
            USPreferences.GetInstance().PutInt(keyBCLineEnd(), bcDefaultLineEnd);
        }
        public virtual void SetBcDefaultFocusPos(int bcDefaultFocusPos)
        {
            if (this.bcDefaultFocusPos != bcDefaultFocusPos)
            {
                InvokeExamiantionDelegate("COLOR_BC_FOCUS_POS", bcDefaultFocusPos.ToString());
            }
            this.bcDefaultFocusPos = bcDefaultFocusPos;
            USPreferences.GetInstance().PutInt(keyBCFocusPos(), bcDefaultFocusPos);
        }
        public virtual void SetBcDefaultGain(int bcDefaultGain)
        {
            if (this.bcDefaultGain != bcDefaultGain)
            {
                InvokeExamiantionDelegate("COLOR_BC_GAIN", bcDefaultGain.ToString());
            }
            this.bcDefaultGain = bcDefaultGain;
            USPreferences.GetInstance().PutInt(keyBCGain(), bcDefaultGain);
        }
        public virtual void SetBcDefaultSteerIndex(int bcDefaultSteerIndex)
        {
            if (this.bcDefaultSteerIndex != bcDefaultSteerIndex)
            {
                InvokeExamiantionDelegate("COLOR_BC_STEER_INDEX", bcDefaultSteerIndex.ToString());
            }
            this.bcDefaultSteerIndex = bcDefaultSteerIndex;
            USPreferences.GetInstance().PutInt(keyBCSteerIndex(), bcDefaultSteerIndex);
        }
        public virtual void SetBCDefaultPRFIndex(int prfIndex)
        {
            if (bcDefaultPRFIndex != prfIndex)
            {
                // The notification name is bc_PRF rather than the COLOR_BC_ form used by the other
                // setters, while the preference key keeps the _COLOR_BC_PRF_INDEX suffix.
                InvokeExamiantionDelegate("bc_PRF", prfIndex.ToString());
            }
            bcDefaultPRFIndex = prfIndex;
            USPreferences.GetInstance().PutInt(keyBCPRFIndex(), bcDefaultPRFIndex);
        }
        public virtual void SetBcDefaultWFIndex(int wfIndex)
        {
            if (bcDefaultWFIndex != wfIndex)
            {
                // As with the PRF setter, the notification name bc_WF differs from the
                // _COLOR_BC_WF_INDEX key suffix.
                InvokeExamiantionDelegate("bc_WF", wfIndex.ToString());
            }
            bcDefaultWFIndex = wfIndex;
            USPreferences.GetInstance().PutInt(keyBCWFIndex(), bcDefaultWFIndex);
        }

        /////////////////
        //  BD params
        /////////////////
        public virtual int BdDefaultStartPoint()
        {
            // The BD getters, like the BC ones, return cached fields only.
            return bdDefaultStartPoint;
        }
        public virtual int BdDefaultVolumeIndex()
        {
            return bdDefaultVolumeIndex;
        }
        public virtual int BdDefaultLinePos()
        {
            return bdDefaultLinePos;
        }
        public virtual int BdDefaultAngle()
        {
            return bdDefaultAngle;
        }
        public virtual int BdDefaultDynamicRange()
        {
            return bdDefaultDynamicRange;
        }
        public virtual int BdDefaultFocusPos()
        {
            return bdDefaultFocusPos;
        }
        public virtual int BdDefaultGain()
        {
            return bdDefaultGain;
        }
        public virtual int BdDefaultSteerIndex()
        {
            return bdDefaultSteerIndex;
        }
        public virtual int BdDefaultPRFIndex()
        {
            return bdDefaultPRFIndex;
        }
        /// <summary>
        /// The BD setters repeat the BC setter pattern: notify on change, then always save.
        /// </summary>
        public virtual void SetBdDefaultStartPoint(int bdDefaultStartPoint)
        {
            if(this.bdDefaultStartPoint != bdDefaultStartPoint)
            {
                InvokeExamiantionDelegate("COLOR_BD_START_POINT", bdDefaultStartPoint.ToString());
            }
            this.bdDefaultStartPoint = bdDefaultStartPoint;
            USPreferences.GetInstance().PutInt(keyBDStartPoint(), bdDefaultStartPoint);
        }
        public virtual void SetBdDefaultVolumeIndex(int bdDefaultVolumeIndex)
        {
            if(this.bdDefaultVolumeIndex != bdDefaultVolumeIndex)
            {
                InvokeExamiantionDelegate("COLOR_BD_VOLUME_INDEX", bdDefaultVolumeIndex.ToString());
            }
            this.bdDefaultVolumeIndex = bdDefaultVolumeIndex;
            USPreferences.GetInstance().PutInt(keyBDVolumeIndex(), bdDefaultVolumeIndex);
        }
        public virtual void SetBdDefaultAngle( int bdDefaultAngle)
        {
            if(this.bdDefaultAngle != bdDefaultAngle)
            {          
                InvokeExamiantionDelegate("COLOR_BD_ANGLE", bdDefaultAngle.ToString());                
            }
            this.bdDefaultAngle = bdDefaultAngle;
            USPreferences.GetInstance().PutInt(keyBDAngle(), bdDefaultAngle);
        }
        public virtual void SetBdDefaultDynamicRange( int bdDefaultDynamicRange)
        {
            if(this.bdDefaultDynamicRange != bdDefaultDynamicRange)
            {         
                InvokeExamiantionDelegate("COLOR_BD_DYNAMIC_RANGE", bdDefaultDynamicRange.ToString());                
            }
            this.bdDefaultDynamicRange = bdDefaultDynamicRange;
            USPreferences.GetInstance().PutInt(keyBDDynamicRange(), bdDefaultDynamicRange);
        }
       
        public virtual void SetBdDefaultFocusPos(int bdDefaultFocusPos)
        {
            if(this.bdDefaultFocusPos != bdDefaultFocusPos)
            {
                InvokeExamiantionDelegate("COLOR_BD_FOCUS_POS", bdDefaultFocusPos.ToString());
            }
            this.bdDefaultFocusPos = bdDefaultFocusPos;
            USPreferences.GetInstance().PutInt(keyBDFocusPos(), bdDefaultFocusPos);
        }
        public virtual void SetBdDefaultGain(int bdDefaultGain)
        {
            if(this.bdDefaultGain != bdDefaultGain)
            {
                InvokeExamiantionDelegate("COLOR_BD_GAIN", bdDefaultGain.ToString());
            }
            this.bdDefaultGain = bdDefaultGain;
            USPreferences.GetInstance().PutInt(keyBDGain(), bdDefaultGain);
        }
        public virtual void SetBdDefaultLinePos(int bdDefaultLinePos)
        {
            if(this.bdDefaultLinePos != bdDefaultLinePos)
            {
                InvokeExamiantionDelegate("COLOR_BD_LINE_POS", bdDefaultLinePos.ToString());
            }
            this.bdDefaultLinePos = bdDefaultLinePos;
            USPreferences.GetInstance().PutInt(keyBDLinePos(), bdDefaultLinePos);
        }
        public virtual void SetBdDefaultSteerIndex(int bdDefaultSteerIndex)
        {
            if(this.bdDefaultSteerIndex != bdDefaultSteerIndex)
            {
                InvokeExamiantionDelegate("COLOR_BD_STEER_INDEX", bdDefaultSteerIndex.ToString());
            }
            this.bdDefaultSteerIndex = bdDefaultSteerIndex;
            // Saved under keyBDSteer, the same key that loadDefaultParams reads for this field.
            USPreferences.GetInstance().PutInt(keyBDSteer(), bdDefaultSteerIndex);
        }

        /// <summary>
        /// This is the only setter that limits its input. When the current probe is a
        /// USColorExProbe, an index at or past that probe's bdPRFLevel is lowered to the last valid
        /// index before the change check and the save. For example, bdPRFLevel 4 with input 6 gives
        /// 3. Negative input is not raised, and with any other kind of current probe the value
        /// passes through unchanged.
        /// </summary>
        public virtual void SetBdDefaultPRFIndex(int bdDefaultPRFIndex)
        {

            // The limit comes from the probe returned by GetCurrentProbe, which need not be this
            // instance.
            if (GetCurrentProbe() is USColorExProbe probe)
            {
                //! V19.9.14 根据当前探头可配置参数, QA目前知提出需要响应该策略, 暂时无法同步至 TIO UI
                if (bdDefaultPRFIndex >= probe.colorParameter.bdPRFLevel)
                {
                    bdDefaultPRFIndex = probe.colorParameter.bdPRFLevel - 1;
                }

            }

            // The comparison happens after clamping, so a request that clamps down to the cached
            // value sends no notification.
            if (this.bdDefaultPRFIndex != bdDefaultPRFIndex)
            {
                // As with the BC PRF setter, the notification name bd_PRF differs from its key
                // suffix.
                InvokeExamiantionDelegate("bd_PRF", bdDefaultPRFIndex.ToString());
            }
            this.bdDefaultPRFIndex = bdDefaultPRFIndex;
            USPreferences.GetInstance().PutInt(keyBDPRFIndex(), bdDefaultPRFIndex);
        }

        ///////////////////////////////////////////////

        protected string keyBDStartPoint()
        {
            return probeType + "_COLOR_BD_START_POINT";
        }
        protected string keyBDVolumeIndex()
        {
            return probeType + "_COLOR_BD_VOLUME_INDEX";
        }
        protected string keyBDLinePos()
        {
            return probeType + "_COLOR_BD_LINE_POS";
        }
        protected string keyBDSteer()
        {
            return probeType + "_COLOR_BD_STEER_INDEX";
        }
        protected string keyBDGain()
        {
            return probeType + "_COLOR_BD_GAIN";
        }
        protected string keyBDAngle()
        {
            return probeType + "_COLOR_BD_ANGLE";
        }
        protected string keyBDFocusPos()
        {
            return probeType + "_COLOR_BD_FOCUS_POS";
        }
        protected string keyBDDynamicRange()
        {
            return probeType + "_COLOR_BD_DYNAMIC_RANGE";
        }
        protected string keyBDPRFIndex()
        {
            return probeType + "_COLOR_BD_PRF_INDEX";
        }

        /// <summary>
        /// With enhanceParameter.version 0, the compound level comes from bcSteerLevel in
        /// colorParameter; any other version keeps the base behaviour.
        /// </summary>
        public override int getCompoundLevel()
        {
            if (0 == enhanceParameter.version)
            {
                return GetBCSteerLevel();
            }
            else
            {
                return base.getCompoundLevel();
            }
        }

        /// <summary>
        /// Uses the same version switch as getCompoundLevel. For version 0, the result is the
        /// clamped entry of bcSteerAngle.
        /// </summary>
        public override int getCompoundSteer(int index)
        {
            if (0 == enhanceParameter.version)
            {
                // AC 121 -> angle -10 -> (1 - 10 / 15) -> 0.333 * 255
                return GetBCSteer(index);
            }
            else
            {
                return base.getCompoundSteer(index);
            }
        }
        /// <summary>
        /// Number of valid entries at the start of bcFocusPos.
        /// </summary>
        public virtual int GetBCFocusCount()
        {
            return colorParameter.bcFocusLevel;
        }
        /// <summary>
        /// Clamps the index into [0, bcFocusLevel - 1] instead of throwing. With bcFocusLevel 4,
        /// index 7 reads entry 3 and -2 reads entry 0. The level must be between 1 and 16, the
        /// array length, for the clamped index to land inside the array.
        /// </summary>
        public virtual float GetBCFocusPos(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bcFocusLevel)
            {
                index = colorParameter.bcFocusLevel - 1;
            }
            return colorParameter.bcFocusPos[index];
        }

        //! AC 170 only one element : WF 0 , all followed like color.
        //! NOTE : almost like a virtual pure function, 
        //!     but not conform with master client App : ios, Android clint come from Obstetric
        public virtual int GetBCWFLevel()
        {
            return colorParameter.bcWFLevel;
        }
        ///
        public virtual int GetBCPRFLevel()
        {
            return colorParameter.bcPRFLevel;
        }
        /// <summary>
        /// Clamps like GetBCFocusPos, but against bcPRFLevel, which must also lie between 1 and 16.
        /// </summary>
        public virtual int GetBCPRF(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bcPRFLevel)
            {
                index = colorParameter.bcPRFLevel - 1;
            }
            return colorParameter.bcPRF[index];
        }
        public virtual float GetBCF0()
        {
            return colorParameter.bcF0;
        }
        public virtual int GetBCSteerLevel()
        {
            return colorParameter.bcSteerLevel;
        }
        /// <summary>
        /// Clamps against bcSteerLevel. bcSteerAngle holds only 9 entries, so this level must lie
        /// between 1 and 9.
        /// </summary>
        public virtual int GetBCSteer(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bcSteerLevel)
            {
                index = colorParameter.bcSteerLevel - 1;
            }
            return colorParameter.bcSteerAngle[index];
        }
        public virtual int GetBCDeadRegion()
        {
            return colorParameter.bcDeadRegion;
        }
        public virtual int GetBCMinVolume()
        {
            return colorParameter.bcMinVolume;
        }
        public virtual int GetBCMaxVolume()
        {
            return colorParameter.bcMaxVolume;
        }

        ///////////////////////////////

        public virtual int GetBDFocusCount()
        {
            return colorParameter.bdFocusLevel;
        }
        /// <summary>
        /// Clamps against bdFocusLevel. bdFocusPos is an int array, so the entry is widened to
        /// float on return.
        /// </summary>
        public virtual float GetBDFocusPos(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bdFocusLevel)
            {
                index = colorParameter.bdFocusLevel - 1;
            }
            return colorParameter.bdFocusPos[index];
        }
        public virtual int GetBDSteerLevel()
        {
            return colorParameter.bdSteerLevel;
        }
        /// <summary>
        /// Clamps against bdSteerLevel. bdSteerAngle holds 9 entries, so the level must lie between
        /// 1 and 9.
        /// </summary>
        public virtual int GetBDSteer(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bdSteerLevel)
            {
                index = colorParameter.bdSteerLevel - 1;
            }
            return colorParameter.bdSteerAngle[index];
        }
        public virtual int GetBDPRFLevel()
        {
            return colorParameter.bdPRFLevel;
        }
        /// <summary>
        /// Clamps against bdPRFLevel before reading bdPRF.
        /// </summary>
        public virtual int GetBDPRF(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bdPRFLevel)
            {
                index = colorParameter.bdPRFLevel - 1;
            }
            return colorParameter.bdPRF[index];
        }
        /// <summary>
        /// Clamps like GetBDPRF, then divides by bdWaveDiv with integer division, dropping the
        /// remainder. A bdPRF entry of 4000 with bdWaveDiv 3 gives 1333. bdWaveDiv must be nonzero,
        /// or the division throws.
        /// </summary>
        public int getBDWavePRF(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bdPRFLevel)
            {
                index = colorParameter.bdPRFLevel - 1;
            }
            return colorParameter.bdPRF[index] / colorParameter.bdWaveDiv;
        }
        public virtual float GetBDF0()
        {
            return colorParameter.bdF0;
        }
        public virtual int GetBDVolumeLevel()
        {
            return colorParameter.bdVolumeLevel;
        }
        /// <summary>
        /// Clamps against bdVolumeLevel before reading the bdVolume table.
        /// </summary>
        public virtual int GetBDVolume(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= colorParameter.bdVolumeLevel)
            {
                index = colorParameter.bdVolumeLevel - 1;
            }
            return colorParameter.bdVolume[index];
        }

        /////////////////////////////

        public override bool IsColorProbe()
        {
            // Both this and IsColorExProbe report true, so callers testing either flag treat this
            // class as a color probe.
            return true;
        }

        public override bool IsColorExProbe()
        {
            return true;
        }

        public virtual USPackager MakePackager()
        {
            // The packager is sized by imagingParameter.lineCount, with 32 as a fixed second
            // argument. Subclasses override this method to change either value.
            return new USPackager(imagingParameter.lineCount, 32);
        }

        /**
         * 调整Color数据场序.
         * @return
         */
        internal override USReverter MakeReverter()
        {
            // MakeDriver installs this default reverter as theReverter.
            return new USReverter();
        }

        /**
         * @return 返回Bari系列标准复合器不开复合
         */
        public virtual USCompounder MakeCompounder()
        {
            // MakeDriver stores this null as theCompounder. A subclass returns an instance to
            // enable one.
            return null;
        }

        /**
         * 处理Color图像数据.
         * @return
         */
        internal virtual BCProcor MakeBCProcor()
        {
            // MakeDriver stores the result as theBCProcor.
            return new BCProcor();
        }

        /**
         * @return 返回探头默认的增强图像模式.
         */
        public virtual int defaultImageEnhaneMode()
        {
            // MakeDriver passes this mode to setEnhanceMode as its last step, so overriding this
            // method changes the starting enhance mode.
            return 0;
        }

        /// <summary>
        /// Builds the driver. For probes reporting IsTi5GProbe, it first installs a WiFi driver
        /// core with its own NTPackager. The BM line starts at the middle scan line, so lineCount
        /// 128 gives 64. Packager, compounder, reverter and BC processor come from the virtual Make
        /// methods, so a subclass swaps pipeline parts by overriding those rather than this method.
        /// </summary>
        public override USDriver MakeDriver()
        {
            USColorExDriver thisDriver = new USColorExDriver();
            if (IsTi5GProbe())
            {
                // The core receives the driver in its constructor and is then installed into that
                // same driver, so driver and core refer to each other.
                NTDriverWiFiCore driverWiFi = new NTDriverWiFiCore(thisDriver);
                NTPackager p = new NTPackager();
                driverWiFi.setPackager(p);
                thisDriver.setDriverCore(driverWiFi);
            }
            thisDriver.theProbe = this;
            thisDriver.SetBMLine(imagingParameter.lineCount / 2);
            //! 现在标清和超清都有TGC, 同一个设置值背扫描线数不同对应的实际行号不同
            thisDriver.thePackager = MakePackager();
            thisDriver.theCompounder = MakeCompounder();
            thisDriver.theReverter = MakeReverter();
            thisDriver.theBCProcor = MakeBCProcor();
            thisDriver.setEnhanceMode(defaultImageEnhaneMode());
            return thisDriver;
        }

        /// <summary>
        /// Only the low four bits select the steer entry, so 0x23 gives index 3. GetBCSteer then
        /// clamps that index to bcSteerLevel.
        /// </summary>
        public virtual int GetCompoundAngle(byte cmpdAngleIndex)
        {
            int steerIndex = cmpdAngleIndex & 0xF;
            return GetBCSteer(steerIndex);
        }
        public virtual int compoundCodeToIndex(byte cmpdAngleCode)
        {
            // Uses the same low-nibble mask as GetCompoundAngle but returns the index itself, in 0
            // to 15, without clamping.
            return cmpdAngleCode & 0xF;
        }

        public virtual USColorExProbe duplicate()
        {
            // The base returns null, so callers get an instance only from a subclass that
            // overrides this method.
            return null;
        }

        public virtual bool needCorrectFlipOver()
        {
            // The default is no flip correction; subclasses override this to request it.
            return false;
        }

        ////////////////////////
        //
        // extended colorParameter
        //
        ////////////////////////
        public class IMAGING_COLOR_EX_PARAMETER
        {
            /// <summary>
            /// Each Level field counts the valid leading entries of its matching array, and the
            /// getters above clamp indexes to that count.
            /// </summary>
            public int version;
            public int bcFocusLevel;
            public int bcDeadRegion;
            public int bcMinVolume;      // Linear scale
            public int bcMaxVolume;      // Linear Scale
            /// <summary>
            /// Line-count bounds default to 16 and 64 until the table is filled.
            /// </summary>
            public int bcMinLineCount = 16;
            public int bcMaxLineCount = 64;
            public int bcPRFLevel;
            public float bcF0;
            public int bcWFLevel;    //! Wall Filter
            public int bcSteerLevel;
            public bool bcHarmonicAvailable;

            public int bdFocusLevel;
            public int bdPRFLevel;
            /// <summary>
            /// Divisor for getBDWavePRF; it must be nonzero before that method is called.
            /// </summary>
            public int bdWaveDiv;
            public float bdF0;
            public int bdSteerLevel;
            public int bdVolumeLevel;     // Volume Table Source
            public bool bdHarmonicAvailable;

            public float[] bcFocusPos = new float[16];              // List of BC FocusPos.           normal [0, 15]
            public int[] bcPRF = new int[16];              // List of BC PRF Value
            /// <summary>
            /// The steer tables hold 9 entries, fewer than the 16 of the other arrays.
            /// </summary>
            public int[] bcSteerAngle = new int[9];

            public int[] bdFocusPos = new int[16];
            public int[] bdPRF = new int[16];
            public int[] bdSteerAngle = new int[9];
            /// <summary>
            /// Read through GetBDVolume with indexes clamped to bdVolumeLevel.
            /// </summary>
            public int[] bdVolume = new int[16];     // Volume Table
        }
    }
}
