/*
 * Drives probes whose frames the host enhances. Each setter writes the value into
 * USEnhanceParameters, which marks the enhance packet pending, and into the probe's stored
 * defaults. Each control tick appends that packet to the base control packet. On connect the
 * stored defaults are written back, so the next tick resends them all. Each B frame is packaged,
 * reverted, compounded when steered, checked for size, enhanced in place and handed to the manager
 * under one static lock.
 */
using System;
using Newtonsoft.Json.Linq;
using ZalteTro.Enums;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Driver of probes whose image the host enhances: sends harmonic, dynamic range, focus,
    /// compounding and TGC to the probe, compounds steered frames, and enhances each B frame
    /// before it goes to the manager (an M-mode frame in BM mode).
    /// </summary>
    public class USEnhanceDriver : USDriver
    {
        internal USCompounder theCompounder;
        public USReverter theReverter;
        internal USEnhanceParameters theEnhanceParameters = new USEnhanceParameters();

        private int enhanceMode;
        private int enhanceLevel;

        private static readonly object enhanceLock = new object();
        private static bool nativeEnhancerMissing;
        private static bool nativeEnhancerReady;

        /// <summary>
        /// Enhances raw (sampleCount samples by lineCount lines) in place with the native EI.dll,
        /// or with its managed stand-in where that library is not installed.
        /// </summary>
        public static void Enhance(byte[] raw, int sampleCount, int lineCount, int level, int mode, USEnhanceImage img)
        {
            // One lock covers both paths and the static init flags, because level and mode are set
            // as shared enhancer state just before EnhanceImage uses them.
            lock (ImageEnhancer.EILock)
            {
                // The flag is static, so after one load failure every later call in the process
                // goes straight to the managed path.
                if (!nativeEnhancerMissing)
                {
                    try
                    {
                        // Init runs once, with the PSF table. The ready flag is set only after
                        // Init returns, so an exception inside Init leaves it false.
                        if (!nativeEnhancerReady)
                        {
                            int[] psf = PSFPool.getInstance().getPSFs();
                            ImageEnhancer.Init(psf, psf.Length, 0);
                            nativeEnhancerReady = true;
                        }
                        ImageEnhancer.SetEnhanceLevel(level);
                        ImageEnhancer.SetEnhanceMode(mode);
                        ImageEnhancer.EnhanceImage(raw, sampleCount, lineCount);
                        // Enhancement works on raw in place, so the image gets the same array.
                        img.rawData = raw;
                        return;
                    }
                    catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
                    {
                        // Only these three load errors lead to the managed path, which also runs
                        // for this same frame. Any other exception goes out to the caller.
                        nativeEnhancerMissing = true;
                    }
                }
                EI.ImageEnhance.SetEnhanceLevel(level);
                EI.ImageEnhance.SetEnhanceMode(mode);
                EI.ImageEnhance.EnhanceImage(raw, sampleCount, lineCount);
                img.rawData = raw;
            }
        }

        protected USEnhanceProbe TheEnhanceProbe()
        {
            // This throws InvalidCastException when the current probe is not a USEnhanceProbe.
            return (USEnhanceProbe)theProbe.GetCurrentProbe();
        }

        public void setEnhanceMode(int mode)
        {
            // The mode is kept only on the driver. It is not sent to the probe or stored, and is
            // passed to Enhance with each frame.
            enhanceMode = mode;
        }

        public int getEnhanceMode()
        {
            return enhanceMode;
        }

        public virtual void SetEnhanceLevel(int level)
        {
            enhanceLevel = level;
            // The level is not part of the probe packet; it is used only by host-side enhancement.
            // It is still stored as the probe's default.
            TheEnhanceProbe().SetDefaultEnhanceLevel(level);
        }

        public virtual int GetEnhanceLevel()
        {
            return enhanceLevel;
        }

        /// <summary>
        /// TGC: gain of one of the 8 depth bands, 0..255.
        /// </summary>
        public void SetVGain(int value, int band)
        {
            // Values are clamped before the byte cast, e.g. 300 becomes 255 and -5 becomes 0. Band
            // must be 0..7, or the 8-element arrays throw.
            value = Math.Max(0, Math.Min(255, value));
            theEnhanceParameters.setUcVGain(band, (byte)value);
            TheEnhanceProbe().SetDefaultVGain(value, band);
        }

        public int GetVGain(int band)
        {
            return theEnhanceParameters.getUcVGain(band);
        }

        public virtual void SetHarmonic(bool harmonic)
        {
            theEnhanceParameters.setUcHarmonic((byte)(harmonic ? 1 : 0));
            TheEnhanceProbe().SetDefaultHarmonic(harmonic);
        }

        public virtual bool GetHarmonic()
        {
            return theEnhanceParameters.getUcHarmonic() != 0;
        }

        public virtual void SetDynamicRange(int dr)
        {
            // The packet carries dr as one byte, while the probe's default keeps the int.
            theEnhanceParameters.setUcDynamicRange((byte)dr);
            TheEnhanceProbe().SetDefaultDynamicRange(dr);
        }

        public virtual int GetDynamicRange()
        {
            return theEnhanceParameters.getUcDynamicRange();
        }

        public virtual void SetFocusPos(int focusPos)
        {
            theEnhanceParameters.setUcFocusPos((byte)focusPos);
            TheEnhanceProbe().SetDefaultFocusPos(focusPos);
        }

        public virtual int GetFocusPos()
        {
            return theEnhanceParameters.getUcFocusPos();
        }

        public virtual bool isHarmonicAvailable()
        {
            // Harmonic counts as available only when the probe has at least one harmonic focal
            // zone.
            return TheEnhanceProbe().enhanceParameter.harmonicFocusCount > 0;
        }

        protected virtual byte[] MakeEnhanceCommand(int tick)
        {
            // Both builders return null when nothing changed since the last packet.
            return isNTDriver() ? theEnhanceParameters.MakeCommand_NT() : theEnhanceParameters.MakeCommand();
        }

        /// <summary>
        /// On connect the probe's stored imaging settings are sent again.
        /// </summary>
        private void RestoreDefaults()
        {
            USEnhanceProbe probe = TheEnhanceProbe();
            SetHarmonic(probe.DefaultHarmonic());
            SetDynamicRange(probe.DefaultDynamicRange());
            SetFocusPos(probe.DefaultFocusPos());
            SetEnhanceLevel(probe.GetDefaultEnhanceLevel());
            // Compounding has no driver setter, so it goes straight into the parameters. This
            // marks the packet pending without touching the probe's default.
            theEnhanceParameters.setUcCompound((byte)(probe.DefaultCompound() ? 1 : 0));
            for (int band = 0; band < 8; band++)
            {
                // Each default is passed back unchanged, so the probe's change callbacks do not
                // fire. The values are still written to the preferences again.
                SetVGain(probe.GetDefaultVGain(band), band);
            }
        }

        public override void OnCoreConnection(bool isConn)
        {
            if (isConn)
            {
                // Restoring marks the enhance packet pending, so the next control tick sends every
                // stored setting to the probe.
                RestoreDefaults();
            }
            base.OnCoreConnection(isConn);
        }

        public override void onNTCoreConnection(bool isConn)
        {
            if (isConn)
            {
                RestoreDefaults();
            }
            base.onNTCoreConnection(isConn);
        }

        public override byte[] OnCoreControl(int tick)
        {
            // The enhance packet follows the base packet and is built only after a change.
            return LinkArray(base.OnCoreControl(tick), MakeEnhanceCommand(tick));
        }

        public override byte[] onNTCoreControl(int tick)
        {
            return LinkArray(base.onNTCoreControl(tick), MakeEnhanceCommand(tick));
        }

        /// <summary>
        /// B frames: reverted, compounded when the probe marks them steered (bit 7 of the angle
        /// code, steer index in the low nibble), enhanced and handed on.
        /// </summary>
        public override void OnCoreData(byte[] data)
        {
            byte[] rawData = PackageFrame(data);
            if (rawData == null)
            {
                return;
            }
            // The angle code is read before reverting and compounding, from the packager's state
            // for this frame.
            byte angleIndex = thePackager.CompoundAngleIndex();
            if (theReverter != null)
            {
                rawData = theReverter.revertBScan(rawData);
            }
            // For example, code 0x82 has bit 7 set and steer index 2, so it is compounded with
            // getCompoundSteer(2). Code 0x02 passes through unchanged.
            if (theCompounder != null && (angleIndex & 0x80) != 0)
            {
                rawData = theCompounder.FlushFrameEx(rawData, TheEnhanceProbe().getCompoundSteer(angleIndex & 0x0F), GetZoom());
            }
            // A null frame, or one whose size is not lines by samples, is dropped. For example,
            // 128 lines by 512 samples needs 65536 bytes.
            if (rawData == null || rawData.Length != theProbe.LineCount() * theProbe.SampleCount())
            {
                return;
            }
            USEnhanceImage image = new USEnhanceImage
            {
                probeCap = theProbe,
                timeCap = thePackager.CaptureTime(),
                zoom = GetZoom(),
                gain = GetGain(),
                dynamicRange = GetDynamicRange(),
                harmonic = GetHarmonic(),
                focusPos = GetFocusPos(),
                enhanceLevel = GetEnhanceLevel(),
                rawData = rawData
            };
            // The lock is static, so frames from every driver instance are enhanced and handed on
            // one at a time.
            lock (enhanceLock)
            {
                Enhance(rawData, theProbe.SampleCount(), theProbe.LineCount(), GetEnhanceLevel(), getEnhanceMode(), image);
                // In BM mode the enhanced B frame is wrapped with the current BM line before it
                // goes on.
                USRawImage captured = currentMode == ProbeMode.MODE_BM ? USBMImage.MakeBMImage(image, GetBMLine()) : image;
                theManager?.OnUSImage(captured);
            }
        }

        /// <summary>
        /// Adds harmonic, dynamic range, enhance level and focus to the gain and depth of the
        /// preset; values are whole numbers, harmonic is on only for 1.
        /// </summary>
        public override void ExaminationSetting(JObject settings)
        {
            try
            {
                if (settings.ContainsKey("harmonic"))
                {
                    // "1" gives true; "0" or "2" give false. A value that is not an integer throws
                    // FormatException, which skips the remaining keys.
                    bool harmonic = int.Parse(settings["harmonic"].ToString()) == 1;
                    // Harmonic is set only on a change, so an unchanged preset does not mark the
                    // packet pending.
                    if (GetHarmonic() != harmonic)
                    {
                        SetHarmonic(harmonic);
                    }
                }
                if (settings.ContainsKey("dr"))
                {
                    SetDynamicRange(int.Parse(settings["dr"].ToString()));
                }
                if (settings.ContainsKey("enhance"))
                {
                    SetEnhanceLevel(int.Parse(settings["enhance"].ToString()));
                }
                if (settings.ContainsKey("focus"))
                {
                    SetFocusPos(int.Parse(settings["focus"].ToString()));
                }
            }
            catch (Exception ex)
            {
                USLog.LogInfo("USEnhanceDriver.ExaminationSetting: " + ex.Message);
            }
            // The base handler runs even after a parse error.
            base.ExaminationSetting(settings);
        }
    }
}
