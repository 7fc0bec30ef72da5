/*
 * Presents two color transducers as one probe by holding two subprobes and forwarding nearly every
 * query, default setter and factory call to whichever one is currently selected. switchTransducer
 * picks the subprobe from an index, copies its parameter sets into this wrapper's own fields, and
 * clamps its BC default line range to its line count. Until switchTransducer, or an outside
 * assignment, sets currentProbe, every forwarding member except TransducerMark has no subprobe to
 * call and would throw a NullReferenceException. MakeDriver builds a dual-transducer driver around
 * components taken from the selected subprobe's own driver, and points that driver back at this
 * wrapper.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary> Ultrasound probe for dual transducer color </summary>
    public class USDTColorExProbe : USColorExProbe
    {
        /// <summary>
        /// Keeps the last index passed to switchTransducer; only zero selects probeA.
        /// </summary>
        public int transducerIndex;                     // Transducer index
        /// <summary>
        /// The two subprobes are assigned outside this class, and switchTransducer only chooses
        /// between them.
        /// </summary>
        internal USColorExProbe probeA;
        internal USColorExProbe probeB;
        /// <summary>
        /// Public, so it can also be set directly without the parameter copy and line clamping that
        /// switchTransducer performs.
        /// </summary>
        public USColorExProbe currentProbe;
        protected USDTColorExProbe()
        {
        }
        public USDTColorExProbe(string ssid) : base(ssid)
        {
        }
        /// <summary>
        /// Returns the selected subprobe rather than this wrapper, so callers get the
        /// transducer-specific object.
        /// </summary>
        public override USProbe GetCurrentProbe()
        {
            return currentProbe;
        }
        /// <summary>
        /// Any nonzero index selects probeB, so 1, 2 or -1 all pick the second transducer.
        /// </summary>
        public void switchTransducer(int transIndex)
        {
            transducerIndex = transIndex;
            RefreshSubprobeParams();
            if (transIndex == 0)
            {
                currentProbe = probeA;
            }
            else
            {
                currentProbe = probeB;
            }
            // The wrapper's own parameter fields are replaced by the subprobe's, so code that
            // reads imagingParameter or colorParameter from this object sees the selected
            // transducer's values.
            if (currentProbe != null)
            {
                imagingParameter = currentProbe.imagingParameter;
                enhanceParameter = currentProbe.enhanceParameter;
                colorParameter = currentProbe.colorParameter;
                defaultExamination = currentProbe.defaultExamination;
            }
            // Clamps the BC default line range to the subprobe's lines and writes it back; for
            // example, with 128 lines, a start of -5 and an end of 200 become 0 and 127.
            int lineC = currentProbe.LineCount();
            int defaultStart = currentProbe.BcDefaultLineStart();
            int defaultEnd = currentProbe.BcDefaultLineEnd();
            if (defaultStart < 0)
            {
                defaultStart = 0;
            }
            if (defaultEnd > lineC - 1)
            {
                defaultEnd = lineC - 1;
            }
            // An empty or inverted range is rebuilt as 32 lines ending at defaultEnd, so start 127
            // and end 127 give start 95 and end 127.
            if (defaultStart >= defaultEnd)
            {
                defaultStart = defaultEnd - 32;
            }
            currentProbe.SetBcDefaultLineStart(defaultStart);
            currentProbe.SetBcDefaultLineEnd(defaultEnd);
        }
        private void RefreshSubprobeParams()
        {
        }
        /// <summary>
        /// The only member that falls back to base behavior when no subprobe is selected; otherwise
        /// it reports the selected transducer's mark.
        /// </summary>
        public override string TransducerMark()
        {
            string mark = base.TransducerMark();
            if (currentProbe != null)
            {
                mark = currentProbe.TransducerMark();
            }
            return mark;
        }
        /// <summary>
        /// The packager, compounder and BCProcor factories build components for the selected
        /// subprobe, so a switch before this call changes what is built.
        /// </summary>
        public override USPackager MakePackager()
        {
            return currentProbe.MakePackager();
        }
        public override USCompounder MakeCompounder()
        {
            return currentProbe.MakeCompounder();
        }
        internal override BCProcor MakeBCProcor()
        {
            return currentProbe.MakeBCProcor();
        }
        /// <summary>
        /// Zoom and gain defaults are read from and written to the selected subprobe, not to this
        /// wrapper.
        /// </summary>
        public override void SetDefaultZoom(int zoom)
        {
            currentProbe.SetDefaultZoom(zoom);
        }
        public override int GetDefaultZoom()
        {
            return currentProbe.GetDefaultZoom();
        }
        public override void SetDefaultGain(int gain)
        {
            currentProbe.SetDefaultGain(gain);
        }
        public override int GetDefaultGain()
        {
            return currentProbe.GetDefaultGain();
        }

        // Make ultrasound driver from the current transducer's driver.
        public override USDriver MakeDriver()
        {
            USDTColorExDriver driver = new USDTColorExDriver();
            if (IsTi5GProbe())
            {
                NTDriverWiFiCore core = new NTDriverWiFiCore(driver);
                NTPackager packager = new NTPackager();
                core.setPackager(packager);
                driver.setDriverCore(core);
            }
            // The cast throws InvalidCastException if the subprobe's driver is not a
            // USColorExDriver.
            USColorExDriver d = (USColorExDriver)currentProbe.MakeDriver();
            driver.thePackager = d.thePackager;
            driver.theReverter = d.theReverter;
            driver.theCompounder = d.theCompounder;
            driver.theBCProcor = d.theBCProcor;
            driver.setEnhanceMode(d.getEnhanceMode());
            // The driver holds this wrapper rather than the subprobe, so its later queries pass
            // through the forwarding members and follow switchTransducer.
            driver.theProbe = this;
            driver.SetBMLine(currentProbe.imagingParameter.lineCount / 2);
            return driver;
        }

        /// <summary>
        /// Each BC getter from here forwards to the selected subprobe, so the focus, PRF, steer and
        /// volume values it returns change after switchTransducer selects the other transducer.
        /// </summary>
        public override int GetBCFocusCount()
        {
            return currentProbe.GetBCFocusCount();
        }
        public override float GetBCFocusPos(int index)
        {
            return currentProbe.GetBCFocusPos(index);
        }
        public override int GetBCWFLevel()
        {
            return currentProbe.GetBCWFLevel();
        }
        public override int GetBCPRFLevel()
        {
            return currentProbe.GetBCPRFLevel();
        }
        public override int GetBCPRF(int level)
        {
            return currentProbe.GetBCPRF(level);
        }
        public override float GetBCF0()
        {
            return currentProbe.GetBCF0();
        }
        public override int GetBCSteerLevel()
        {
            return currentProbe.GetBCSteerLevel();
        }
        public override int GetBCSteer(int level)
        {
            return currentProbe.GetBCSteer(level);
        }
        public override int GetBCDeadRegion()
        {
            return currentProbe.GetBCDeadRegion();
        }
        public override int GetBCMinVolume()
        {
            return currentProbe.GetBCMinVolume();
        }
        public override int GetBCMaxVolume()
        {
            return currentProbe.GetBCMaxVolume();
        }

        /// <summary>
        /// BD getters forward in the same way, and level arguments are passed through unchanged to
        /// the subprobe.
        /// </summary>
        public override int GetBDFocusCount()
        {
            return currentProbe.GetBDFocusCount();
        }
        public override float GetBDFocusPos(int index)
        {
            return currentProbe.GetBDFocusPos(index);
        }
        public override int GetBDSteerLevel()
        {
            return currentProbe.GetBDSteerLevel();
        }
        public override int GetBDSteer(int level)
        {
            return currentProbe.GetBDSteer(level);
        }
        public override int GetBDPRFLevel()
        {
            return currentProbe.GetBDPRFLevel();
        }
        public override int GetBDPRF(int level)
        {
            return currentProbe.GetBDPRF(level);
        }
        public override float GetBDF0()
        {
            return currentProbe.GetBDF0();
        }
        public override int GetBDVolumeLevel()
        {
            return currentProbe.GetBDVolumeLevel();
        }
        public override int GetBDVolume(int level)
        {
            return currentProbe.GetBDVolume(level);
        }

        /// <summary>
        /// BC default getters and setters act on the selected subprobe, so a default set while one
        /// transducer is selected is written to that subprobe only.
        /// </summary>
        public override int BcDefaultStartPoint()
        {
            return currentProbe.BcDefaultStartPoint();
        }
        public override int BcDefaultVolume()
        {
            return currentProbe.BcDefaultVolume();
        }
        public override int BcDefaultLineStart()
        {
            return currentProbe.BcDefaultLineStart();
        }
        public override int BcDefaultLineEnd()
        {
            return currentProbe.BcDefaultLineEnd();
        }
        public override int BcDefaultFocusPos()
        {
            return currentProbe.BcDefaultFocusPos();
        }
        public override int BcDefaultGain()
        {
            return currentProbe.BcDefaultGain();
        }
        public override int BcDefaultSteerIndex()
        {
            return currentProbe.BcDefaultSteerIndex();
        }
        public override int BcDefaultPRFIndex()
        {
            return currentProbe.BcDefaultPRFIndex();
        }
        public override int BcDefaultWFIndex()
        {
            return currentProbe.BcDefaultWFIndex();
        }
        public override void SetBcDefaultStartPoint(int startPoint)
        {
            currentProbe.SetBcDefaultStartPoint(startPoint);
        }
        public override void SetBcDefaultVolume(int volume)
        {
            currentProbe.SetBcDefaultVolume(volume);
        }
        public override void SetBcDefaultLineStart(int bcDefaultLineStart)
        {
            currentProbe.SetBcDefaultLineStart(bcDefaultLineStart);
        }
        public override void SetBcDefaultLineEnd(int bcDefaultLineEnd)
        {
            currentProbe.SetBcDefaultLineEnd(bcDefaultLineEnd);
        }
        public override void SetBcDefaultFocusPos(int bcDefaultFocusPos)
        {
            currentProbe.SetBcDefaultFocusPos(bcDefaultFocusPos);
        }
        public override void SetBcDefaultGain(int bcDefaultGain)
        {
            currentProbe.SetBcDefaultGain(bcDefaultGain);
        }
        public override void SetBcDefaultSteerIndex(int bcDefaultSteerIndex)
        {
            currentProbe.SetBcDefaultSteerIndex(bcDefaultSteerIndex);
        }
        public override void SetBCDefaultPRFIndex(int prfIndex)
        {
            currentProbe.SetBCDefaultPRFIndex(prfIndex);
        }
        public override void SetBcDefaultWFIndex(int wfIndex)
        {
            currentProbe.SetBcDefaultWFIndex(wfIndex);
        }

        /// <summary>
        /// BD defaults follow the same rule: each read and write goes to whichever subprobe is
        /// currently selected.
        /// </summary>
        public override int BdDefaultStartPoint()
        {
            return currentProbe.BdDefaultStartPoint();
        }
        public override int BdDefaultVolumeIndex()
        {
            return currentProbe.BdDefaultVolumeIndex();
        }
        public override int BdDefaultLinePos()
        {
            return currentProbe.BdDefaultLinePos();
        }
        public override int BdDefaultAngle()
        {
            return currentProbe.BdDefaultAngle();
        }
        public override int BdDefaultDynamicRange()
        {
            return currentProbe.BdDefaultDynamicRange();
        }
        public override int BdDefaultFocusPos()
        {
            return currentProbe.BdDefaultFocusPos();
        }
        public override int BdDefaultGain()
        {
            return currentProbe.BdDefaultGain();
        }
        public override int BdDefaultSteerIndex()
        {
            return currentProbe.BdDefaultSteerIndex();
        }
        public override int BdDefaultPRFIndex()
        {
            return currentProbe.BdDefaultPRFIndex();
        }
        public override void SetBdDefaultStartPoint(int bdDefaultStartPoint)
        {
            currentProbe.SetBdDefaultStartPoint(bdDefaultStartPoint);
        }
        public override void SetBdDefaultVolumeIndex(int bdDefaultVolumeIndex)
        {
            currentProbe.SetBdDefaultVolumeIndex(bdDefaultVolumeIndex);
        }
        public override void SetBdDefaultAngle(int bdDefaultAngle)
        {
            currentProbe.SetBdDefaultAngle(bdDefaultAngle);
        }
        public override void SetBdDefaultDynamicRange(int bdDefaultDynamicRange)
        {
            currentProbe.SetBdDefaultDynamicRange(bdDefaultDynamicRange);
        }
        public override void SetBdDefaultFocusPos(int bdDefaultFocusPos)
        {
            currentProbe.SetBdDefaultFocusPos(bdDefaultFocusPos);
        }
        public override void SetBdDefaultGain(int bdDefaultGain)
        {
            currentProbe.SetBdDefaultGain(bdDefaultGain);
        }
        public override void SetBdDefaultLinePos(int bdDefaultLinePos)
        {
            currentProbe.SetBdDefaultLinePos(bdDefaultLinePos);
        }
        public override void SetBdDefaultSteerIndex(int bdDefaultSteerIndex)
        {
            currentProbe.SetBdDefaultSteerIndex(bdDefaultSteerIndex);
        }
        public override void SetBdDefaultPRFIndex(int bdDefaultPRFIndex)
        {
            currentProbe.SetBdDefaultPRFIndex(bdDefaultPRFIndex);
        }

        /// <summary>
        /// Geometry values such as pitch and compound angle come from the selected transducer, as
        /// does the mapping from a compound code to an index.
        /// </summary>
        public override float GetPitch()
        {
            return currentProbe.GetPitch();
        }
        public override float GetCompoundAngle()
        {
            return currentProbe.GetCompoundAngle();
        }
        public override float GetBiopsyEnhanceAngle(int index)
        {
            return currentProbe.GetBiopsyEnhanceAngle(index);
        }
        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            return currentProbe.compoundCodeToIndex(cmpdAngleCode);
        }

        /// <summary>
        /// Focus, harmonic, dynamic range and compound defaults are forwarded, so each transducer
        /// keeps its own values in its own subprobe.
        /// </summary>
        public override int GetFocusLevel()
        {
            return currentProbe.GetFocusLevel();
        }
        public override int GetFocusCount()
        {
            return currentProbe.GetFocusCount();
        }
        public override float GetFocusPos(int level, int pos)
        {
            return currentProbe.GetFocusPos(level, pos);
        }
        public override bool DefaultHarmonic()
        {
            return currentProbe.DefaultHarmonic();
        }
        public override int DefaultDynamicRange()
        {
            return currentProbe.DefaultDynamicRange();
        }
        public override int DefaultFocusPos()
        {
            return currentProbe.DefaultFocusPos();
        }
        public override bool DefaultCompound()
        {
            return currentProbe.DefaultCompound();
        }
        public override void SetDefaultHarmonic(bool harmonic)
        {
            currentProbe.SetDefaultHarmonic(harmonic);
        }
        public override void SetDefaultDynamicRange(int dr)
        {
            currentProbe.SetDefaultDynamicRange(dr);
        }
        public override void SetDefaultFocusPos(int focusPos)
        {
            currentProbe.SetDefaultFocusPos(focusPos);
        }
        public override void SetDefaultCompound(bool compound)
        {
            currentProbe.SetDefaultCompound(compound);
        }
        /// <summary>
        /// The transMark argument is passed through unchanged to the selected subprobe.
        /// </summary>
        public override void SetDefaultExamination(string exam, string transMark)
        {
            currentProbe.SetDefaultExamination(exam, transMark);
        }
        public override string DefaultExamination(string transMark)
        {
            return currentProbe.DefaultExamination(transMark);
        }

        /// <summary>
        /// Zoom-dependent imaging parameters are computed by the selected subprobe, not taken from
        /// the fields copied in switchTransducer.
        /// </summary>
        public override IMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            return currentProbe.getImagingParameterWithZoom(zoom);
        }
        /// <summary>
        /// The index argument is passed unchanged to the subprobe, which decides which VGain entry
        /// it refers to.
        /// </summary>
        public override int GetDefaultVGain(int index)
        {
            return currentProbe.GetDefaultVGain(index);
        }
        public override void SetDefaultVGain(int vgain, int index)
        {
            currentProbe.SetDefaultVGain(vgain, index);
        }
        public override int GetDefaultEnhanceLevel()
        {
            return currentProbe.GetDefaultEnhanceLevel();
        }
        public override void SetDefaultEnhanceLevel(int enhLevel)
        {
            currentProbe.SetDefaultEnhanceLevel(enhLevel);
        }
    }
}
