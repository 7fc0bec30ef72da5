/*
 * Extends the enhanced ultrasound driver with colour flow (BC), power and pulsed-wave (BD)
 * handling. Setters clamp their input, pack it into the BC and BD parameter blocks and save it as
 * probe defaults, and the two connection handlers read those defaults back to rebuild both blocks.
 * On each control tick the base general command is joined with a BC and a BD command. The BC and
 * BD builders produce output only on every fifth tick, and gain and zoom changes are flagged in
 * the next eight general commands through tick counters. Incoming frames are packaged, optionally
 * reverted and compounded, turned into a mode-specific image, then enhanced under a static lock
 * before reaching the manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NT.CDK.USImage;
using ZalteTro.Enums;
using Newtonsoft.Json.Linq;

namespace ZalteTro.ZalteTro
{
    // This class defines the color capability of the driver
    public class USColorExDriver : USEnhanceDriver
    {
        // BCParameter controls the command of DF color, including color frame preset command
        internal BCParameters theBCParam = new BCParameters();

        // BDParameter controls the command of DF blood  flow, including blood  flow  frame preset command
        internal BDParameters theBDParam = new BDParameters();

        /// <summary>
        /// Turns the colour suffix data into colour or power images, and holds the dark-pass filter
        /// and simplify flags that setBCDarkPassFilter and setBCSimplify toggle.
        /// </summary>
        internal BCProcor theBCProcor;

        /// <summary>
        /// Static, so EnhanceFunc runs one frame at a time across every instance of this driver.
        /// </summary>
        private static object mylock = new object();
        /// <summary>
        /// Taken only by getBCLineStart and getBCLineEnd, which the colour and power image builders
        /// use to read the line window.
        /// </summary>
        private static object bclinestartlock = new object();
        private static object bclineendlock = new object();

        /// <summary>
        /// Public mode numbers; the methods of this class switch on ProbeMode rather than on these
        /// values.
        /// </summary>
        public const int MODE_COLOR = 5;
        public const int MODE_PDI = 6;
        public const int MODE_PW = 7;

        // Current operating mode within the driver
        protected const int INNER_MODE_B = 0;
        /// <summary>
        /// SetMode stores one of these in innerMode, and both B and BM map to INNER_MODE_B.
        /// </summary>
        protected const int INNER_MODE_BC = 2;
        protected const int INNER_MODE_BD = 3;
        // Color subgroup operating mode within the driver
        protected const int INNER_BC_COLOR = 0;
        /// <summary>
        /// SetMode writes these into the BC block through setBCMode, so colour sends 0 and power
        /// sends 1.
        /// </summary>
        protected const int INNER_BC_POWER = 1;

        // current mode
        protected int innerMode;
        // color sub-status
        protected int innerBCMode;
        // When the gain button is first pressed, the reader Enhances the readout gain value several times
        protected int gainTick;
        // When the zoom button is first pressed, the reader Enhances the readout zoom value several times
        protected int zoomTick;

        // Point to the image in cache
        private USEnhanceImage theEnhImage;

        // Gets the current probe (ultrasound probe integrated color parameters)
        public USColorExProbe theColorProbe()
        {
            // An unchecked cast: it throws InvalidCastException when the current probe is not a
            // USColorExProbe. Most BC and BD accessors go through it.
            return (USColorExProbe) theProbe;
        }

        // Set the gain for B, CFM, BD, and PDI, with a value range of [0105] overwriting the parent method
        public override void SetGain(int gain)
        {
            // Requests are clamped to 30..105 before they reach the base class. ctrlGain keeps the
            // requested value, while stateGain, returned by GetGain, follows the gain the device
            // reports. Setting gainTick to 8 marks the change in the next eight general control
            // commands.
            if (gain < 30) {
                gain = 30;
            } else if (gain > 105) {
                gain = 105;
            }
            base.SetGain(gain);
            ctrlGain = gain;
            gainTick = 8;
        }

        // Gets the current status gain value, overwriting the parent method
        public override int GetGain()
        {
            // Returns the gain parsed from device status in OnCoreState or onNTCoreState, which
            // can lag behind a value just passed to SetGain.
            return stateGain;
        }

        // Adjust the gain value, overwrite the parent method
        public override void IncGain()
        {
            // Steps from ctrlGain rather than from the reported gain, so repeated presses keep
            // advancing before the device echoes the change.
            if (ctrlGain < 105) {
                SetGain(ctrlGain + 1);
            }
        }

        // Lower the gain value, overwrite the parent method
        public override void DecGain()
        {
            if (ctrlGain > 30) {
                SetGain(ctrlGain - 1);
            }
        }

        // Set the range for B, CFM, BD, PDI, overwriting the parent method
        public override void SetZoom(int zoom)
        {
            // Values below 0 become 0, and values at or above GetDepthCount() become
            // GetDepthCount(). Only in that upper case, and only for USProbeSW1C, USProbeUW1CA or
            // USProbeSA1C with harmonic on, the zoom is capped further at 2. Any exception is
            // logged and swallowed, so ctrlZoom and zoomTick stay unchanged when the failure comes
            // before they are set.
            try {
                int zoomCount = GetDepthCount();
                if (zoom < 0) {
                    zoom = 0;
                } else if (zoom >= zoomCount) {
                    zoom = zoomCount;
                    if ((theColorProbe() is USProbeSW1C) ||
                        (theColorProbe() is USProbeUW1CA) ||
                        (theColorProbe() is USProbeSA1C)
                    ) {
                        if (GetHarmonic()) {
                            if (zoom > 2) {
                                zoom = 2;
                            }
                        }
                    }
                }
                base.SetZoom(zoom);
                ctrlZoom = zoom;
                // Flags the zoom change in the next eight general control commands, as gainTick
                // does for gain.
                zoomTick = 8;
            } catch (Exception ex) {
                USLog.LogInfo(ex.ToString());
            }
        }

        // set up
        public override void SetMode(ProbeMode mode)
        {
            // Modes not listed fall to default and leave currentMode and innerMode unchanged.
            // Colour and power also push innerBCMode into the BC block. Each non-B mode turns
            // harmonic off when the probe's colour parameters mark it unavailable for that mode,
            // while B and BM leave harmonic as it is.
            USColorExProbe probe = (USColorExProbe)theProbe;
            switch (mode) {
                case ProbeMode.MODE_B:
                    currentMode = mode;
                    innerMode = INNER_MODE_B;
                    break;
                case ProbeMode.MODE_BM:
                    currentMode = mode;
                    innerMode = INNER_MODE_B;
                    break;
                case ProbeMode.MODE_COLOR:
                    currentMode = mode;
                    innerMode = INNER_MODE_BC;
                    innerBCMode = INNER_BC_COLOR;
                    if (!probe.colorParameter.bcHarmonicAvailable) {
                        SetHarmonic(false);
                    }
                    setBCMode(innerBCMode);
                    break;
                case ProbeMode.MODE_PDI:
                    currentMode = mode;
                    innerMode = INNER_MODE_BC;
                    innerBCMode = INNER_BC_POWER;
                    if (!probe.colorParameter.bcHarmonicAvailable) {
                        SetHarmonic(false);
                    }
                    setBCMode(innerBCMode);
                    break;
                case ProbeMode.MODE_PW:
                    currentMode = mode;
                    innerMode = INNER_MODE_BD;
                    if (!probe.colorParameter.bdHarmonicAvailable) {
                        SetHarmonic(false);
                    }
                    break;
                default:
                    break;
            }
        }

        // Get the current output mode
        public override ProbeMode GetMode()
        {
            return currentMode;
        }

        // Set how many bytes to sample in color mode
        public (int, int) SetBCSample(int nStartPoint, int nVolume, bool isOnCoreConnection = false)
        {
            // The colour gate runs from nStartPoint for nVolume samples. In repair mode, used on
            // core connection, stored defaults are fixed first: start raised to the dead region,
            // volume clamped, and a window reaching sampleCount recentred at (sampleCount -
            // maxVolume) / 2, e.g. 156 for 512 samples and a maximum of 200. The general checks
            // then reject a too-large volume, or a window reaching sampleCount, by returning the
            // saved defaults.
            int deadZoom = theColorProbe().GetBCDeadRegion();
            int minVolume = theColorProbe().GetBCMinVolume();
            int maxVolume = theColorProbe().GetBCMaxVolume();
            if (isOnCoreConnection) {
                if (nStartPoint < deadZoom) {
                    nStartPoint = deadZoom;
                }
                if (nVolume < minVolume) {
                    nVolume = minVolume;
                } else if (nVolume > maxVolume) {
                    nVolume = maxVolume;
                }
                if (nStartPoint + nVolume >= theProbe.imagingParameter.sampleCount) {
                    nStartPoint = (theProbe.imagingParameter.sampleCount - maxVolume) / 2;
                }
            }
            if (nStartPoint < deadZoom) {
                nStartPoint = deadZoom;
            }
            if (nVolume < minVolume) {
                nVolume = minVolume;
            } else if (nVolume > maxVolume) {
                nVolume = maxVolume;
                // A rejected request writes nothing to the BC block and returns the saved window
                // as (start, end).
                return (theColorProbe().BcDefaultStartPoint(), theColorProbe().BcDefaultStartPoint()+theColorProbe().BcDefaultVolume());
            }
            if (nStartPoint + nVolume >= theProbe.imagingParameter.sampleCount) {
                return (theColorProbe().BcDefaultStartPoint(), theColorProbe().BcDefaultStartPoint()+theColorProbe().BcDefaultVolume());
            }
            // The block keeps half of each sample value in a byte, so odd values lose their low
            // bit: a start of 101 is sent as 50 and read back by GetBCStartPoint as 100. Values
            // above 511 wrap.
            theBCParam.setUcStartPoint((byte) ((nStartPoint / 2) & 0xff));
            theBCParam.setUcVolume((byte) ((nVolume / 2) & 0xff));

            // Both the colour focus and the temporary B focus are chosen nearest the gate centre,
            // so moving the gate also moves both foci.
            int focusIndex = SelectBCFocusPos(nStartPoint, nVolume);
            SetBCFocusPos(focusIndex);

            int BfocusIndex = SelectBFocusPos(nStartPoint, nVolume);
            SetFocusPosTemporarily(BfocusIndex);

            // The unhalved values are saved as defaults, which OnCoreConnection and
            // onNTCoreConnection replay.
            theColorProbe().SetBcDefaultStartPoint(nStartPoint);
            theColorProbe().SetBcDefaultVolume(nVolume);

            return (nStartPoint, nStartPoint + nVolume);
        }

        // Set color skim start and end lines
        public (int, int) SetBCLines(int nLineStart, int nLineEnd, bool isOnCoreConnection = false)
        {
            // The values 16 and 64 are fallbacks, used only when the current probe is not a
            // USColorExProbe; otherwise the probe's own line limits apply.
            int minLines = 16;
            int maxLines = 64;
            if ((theProbe.GetCurrentProbe() is USColorExProbe probe)) {
                minLines = probe.colorParameter.bcMinLineCount;
                maxLines = probe.colorParameter.bcMaxLineCount;
            }
            // In repair mode any out-of-range stored window is replaced by one centred on the
            // middle line and spanning 2 * (maxLines / 3). With 128 lines and maxLines 64,
            // halfThird is 21 and the window becomes 43..85. These checks use the fixed 16 and 64
            // rather than minLines and maxLines.
            if (isOnCoreConnection) {
                bool correct = false;
                if (nLineStart < 0) {
                    correct = true;
                }
                if (nLineEnd > theProbe.LineCount()) {
                    correct = true;
                }
                if (nLineEnd - nLineStart < 0) {
                    correct = true;
                }
                if (nLineEnd - nLineStart < 0) {
                    correct = true;
                }
                if (nLineEnd - nLineStart + 1 < 16) {
                    correct = true;
                }
                if (nLineEnd - nLineStart + 1 > 64) {
                    correct = true;
                }

                if (correct) {
                    int halfThird = maxLines / 3;
                    nLineStart = theProbe.imagingParameter.lineCount / 2 - halfThird;
                    nLineEnd = theProbe.imagingParameter.lineCount / 2 + halfThird;
                }
            }
            // A negative start returns the saved defaults and writes nothing.
            if (nLineStart < 0) {
                return (theColorProbe().BcDefaultLineStart(), theColorProbe().BcDefaultLineEnd());
            }
            // An end past the last line shifts the window left and keeps its width: with 128
            // lines, 100..130 becomes 97..127.
            if (nLineEnd >= theProbe.imagingParameter.lineCount) {
                nLineStart = theProbe.LineCount() - (nLineEnd - nLineStart) - 1;
                nLineEnd = theProbe.LineCount() - 1;
            }
            // Reversed, too-narrow or too-wide windows are rejected in the same way. Widths count
            // both end lines, so 10..25 is 16 lines.
            if (nLineEnd <= nLineStart) {
                return (theColorProbe().BcDefaultLineStart(), theColorProbe().BcDefaultLineEnd());
            }
            if (nLineEnd - nLineStart + 1 < minLines) {
                return (theColorProbe().BcDefaultLineStart(), theColorProbe().BcDefaultLineEnd());
            }
            if (nLineEnd - nLineStart + 1 > maxLines) {
                return (theColorProbe().BcDefaultLineStart(), theColorProbe().BcDefaultLineEnd());
            }
            // Only the low 8 bits of each line index are stored, so indices above 255 wrap.
            theBCParam.setUcLineStart((byte) (nLineStart & 0xff));
            theBCParam.setUcLineEnd((byte) (nLineEnd & 0xff));
            theColorProbe().SetBcDefaultLineStart(nLineStart);
            theColorProbe().SetBcDefaultLineEnd(nLineEnd);
            return (nLineStart, nLineEnd);
        }

        // Selects the corresponding zoom file based on the sampling start and sampling bytes
        public int SelectBCFocusPos(int startPoint, int volume)
        {
            // Picks the BC focus nearest the gate centre, after converting the centre with the
            // zoom's sample scale. Example: start 100 and volume 40 give a centre of 120; with
            // scale 0.5 that is 60. Focus positions 40, 70 and 100 then give distances 20, 10 and
            // 40, so index 1 is chosen. Ties keep the lower index, and a probe with no focus
            // positions yields 0.
            int zoom = GetZoom();
            float resolveScale = theProbe.SampleScale(zoom);
            float samplePos = (startPoint + volume / 2) * resolveScale;
            int focusCount = theColorProbe().GetBCFocusCount();
            float distance = 1e6f;
            int matchIndex = 0;
            for (int i = 0; i < focusCount; i++) {
                float temp = Math.Abs(theColorProbe().GetBCFocusPos(i) - samplePos);
                if (temp < distance) {
                    matchIndex = i;
                    distance = temp;
                }
            }
            return matchIndex;
        }

        // Sets the ready zoom file index (sent to the inverter side, but calibrated as an exception to center and parameter module 3)
        public void SetBCFocusPos(int ucFocusPos)
        {
            // Replaces whatever SelectBCFocusPos chose until the gate moves again, and saves the
            // index as the probe default.
            theBCParam.setUcFocusPos((byte) (ucFocusPos & 0xff));
            theColorProbe().SetBcDefaultFocusPos(ucFocusPos);
        }

        // Set the zoom file index (not for inverter printing, but for calibrated use)
        public void SetFocusPosTemporarily(int focusPos)
        {
            // Writes only the enhance parameters; this B focus choice is not saved as a probe
            // default here.
            theEnhanceParameters.setUcFocusPos((byte) (focusPos & 0xff));
        }

        // Set the steer index value
        public void SetBCSteerIndex(int nSteerIndex)
        {
            // An index at or beyond the probe's steer level count falls back to 0 rather than
            // being clamped, so 5 with 5 levels becomes 0.
            int index = theColorProbe().GetBCSteerLevel();
            if (nSteerIndex >= index) {
                nSteerIndex = 0;
            }
            theBCParam.setUcSteerIndex((byte) (nSteerIndex & 0xff));
            theColorProbe().SetBcDefaultSteerIndex(nSteerIndex);
        }

        // Set color mode
        public void setBCMode(int mode)
        {
            // Receives INNER_BC_COLOR or INNER_BC_POWER from SetMode.
            theBCParam.setUcMode((byte) (mode & 0xff));
        }

        // Sets the skim gain (note value range)
        public void SetBCGain(int gain)
        {
            // Clamped to 0..100 before storing. Unlike the B gain, it has no change-flag counter.
            if (gain < 0) {
                gain = 0;
            } else if (gain > 100) {
                gain = 100;
            }
            theBCParam.setUcGain((byte) (gain & 0xff));
            theColorProbe().SetBcDefaultGain(gain);
        }

        // Set the PRF index value
        public void setBCPRFIndex(int nPRFIndex)
        {
            // GetBCPRF later uses this index to look up the probe's PRF table, and only its low 8
            // bits are sent.
            theBCParam.setUcPRFIndex((byte) (nPRFIndex & 0xff));
            theColorProbe().SetBCDefaultPRFIndex(nPRFIndex);
        }

        // Set the WF index value
        public void setBCWFIndex(int nWFIndex)
        {
            theBCParam.setUcWFIndex((byte) (nWFIndex & 0xff));
            theColorProbe().SetBcDefaultWFIndex(nWFIndex);
        }

        // Gets the start sample bit value of the Color frame
        public int GetBCStartPoint()
        {
            // Undoes the halving done by SetBCSample, so results are always even.
            return (theBCParam.getUcStartPoint() & 0xff) * 2;
        }

        // Gets the Color frame sample byte value
        public int GetBCVolume()
        {
            return (theBCParam.getUcVolume() & 0xff) * 2;
        }

        // Gets the index value of the steer angle of the Color frame
        public int GetBCSteerIndex()
        {
            return (theBCParam.getUcSteerIndex() & 0xff);
        }

        // Gets the actual Steer sweep angle value for the Color
        public int GetBCSteer()
        {
            int index = GetBCSteerIndex();
            return theColorProbe().GetBCSteer(index);
        }

        // Get the BC line start item
        public int getBCLineStart()
        {
            // Locked reads used by the image builders; GetBCLineStart and GetBCLineEnd return the
            // same values without the lock.
            lock (bclinestartlock) {
                return theBCParam.getUcLineStart() & 0xff;
            }
        }

        // Get the BC line end item
        public int getBCLineEnd()
        {
            lock (bclineendlock) {
                return theBCParam.getUcLineEnd() & 0xff;
            }
        }

        // Obtains the start line value of the Color
        public int GetBCLineStart()
        {
            return (theBCParam.getUcLineStart() & 0xff);
        }

        // Get the line end value of the Color
        public int GetBCLineEnd()
        {
            return (theBCParam.getUcLineEnd() & 0xff);
        }

        // Get the colour mode
        public int GetBCMode()
        {
            return theBCParam.getUcMode() & 0xff;
        }

        // Gets the gain value of the Color
        public int GetBCGain()
        {
            // The byte mask already yields 0..255, so only the upper clamp to 100 can change the
            // value.
            int gain = theBCParam.getUcGain() & 0xff;
            if (gain < 0) {
                gain = 0;
            } else if (gain > 100) {
                gain = 100;
            }
            return gain;
        }

        // Obtains the zoom file index value of the Color
        public int GetBCFocusPos()
        {
            return theBCParam.getUcFocusPos() & 0xff;
        }

        // Obtains the PRF index value of the Color
        public int GetBCPRFIndex()
        {
            return (theBCParam.getUcPRFIndex() & 0xff);
        }

        // BC Get WF index value
        public int GetBCWFIndex()
        {
            return theBCParam.getUcWFIndex() & 0xff;
        }

        // Get BC PRF value
        public int GetBCPRF()
        {
            // Maps the stored index through the probe's PRF table; the colour and power images
            // record this value with each frame.
            int index = GetBCPRFIndex();
            return theColorProbe().GetBCPRF(index);
        }

        // Obtains the Steer sweep angle level
        public int GetBCSteerLevels()
        {
            return theColorProbe().GetBCSteerLevel();
        }

        // Obtains the WF cardiac flash file level
        public int GetBCWFLevels()
        {
            return theColorProbe().GetBCWFLevel();
        }

        // Set the BD line position
        public int SetBDLinePos(int nLinePos)
        {
            // Negative positions are rejected with -1 and nothing is stored. Positions past the
            // last line become the last line, so 140 with 128 lines becomes 127.
            if (nLinePos < 0) {
                return -1;
            }
            if (nLinePos >= theProbe.LineCount()) {
                nLinePos = theProbe.LineCount() - 1;
            }
            theBDParam.setUcLinePos((byte) (nLinePos & 0xff));
            theColorProbe().SetBdDefaultLinePos(nLinePos);
            return nLinePos;
        }

        // Set the BD steer index
        public void SetBDSteerIndex(int nSteerIndex)
        {
            // Uses the same fallback as SetBCSteerIndex: an index at or beyond the BD steer level
            // count becomes 0.
            int index = theColorProbe().GetBDSteerLevel();
            if (nSteerIndex >= index) {
                nSteerIndex = 0;
            }
            theBDParam.setUcSteerIndex((byte) (nSteerIndex & 0xff));
            theColorProbe().SetBdDefaultSteerIndex(nSteerIndex);
        }

        // Set BD sampling start point
        public (int, int) SetBDStartPoint(int startPoint)
        {
            // The start is clamped to 20..SampleCount() - 17, e.g. 20..495 for 512 samples. Both
            // focus choices use the current BD volume converted to B-scan samples, and the result
            // is (start, start + volume).
            if (startPoint < 20) {
                startPoint = 20;
            } else if (startPoint > theProbe.SampleCount() - 1 - 16) {
                startPoint = theProbe.SampleCount() - 1 - 16;
            }
            int volume = GetBDVolumeInBScan();

            int focusIndex = SelectBDFocusPos(startPoint, volume);
            SetBDFocusPos(focusIndex);

            // Stored halved like the BC start, while the default keeps the full value, so an odd
            // start reads back one lower from GetBDStartPoint.
            theBDParam.setUcStartPoint((byte) ((startPoint / 2) & 0xff));
            theColorProbe().SetBdDefaultStartPoint(startPoint);


            int BfocusIndex = SelectBFocusPos(startPoint, volume);
            SetFocusPosTemporarily(BfocusIndex);

            return (startPoint, startPoint + volume);
        }

        // Set BD sampling range
        public void SetBDVolumeIndex(int volumeIndex)
        {
            // Out-of-range indices are ignored and nothing changes. Otherwise the index and the
            // probe's volume for it are stored, then both focus choices are recomputed around the
            // current start point read back from the block.
            if (volumeIndex < 0 || volumeIndex >= theColorProbe().GetBDVolumeLevel()) {
                return;
            }
            theColorProbe().SetBdDefaultVolumeIndex(volumeIndex);
            theBDParam.setUcVolumeIndex((byte)(volumeIndex & 0xff));
            theBDParam.setUcVolume((byte)(theColorProbe().GetBDVolume(volumeIndex) & 0xff));

            int volume = GetBDVolumeInBScan();
            int startPoint = GetBDStartPoint();
            int focusIndex = SelectBDFocusPos(startPoint, volume);
            SetBDFocusPos(focusIndex);
            // Saves the start as read back, which the halving has made even.
            theColorProbe().SetBdDefaultStartPoint(startPoint);

            int BfocusIndex = SelectBFocusPos(startPoint, volume);
            SetFocusPosTemporarily(BfocusIndex);
        }

        /// <summary>
        /// Runs the same nearest-match search as SelectBCFocusPos, over the BD focus table. Callers
        /// pass the B-scan volume, so start 200 and volume 6 give a centre of 203 before scaling.
        /// </summary>
        public int SelectBDFocusPos(int startPoint, int volume)
        {
            int zoom = GetZoom();
            float resolveScale = theProbe.SampleScale(zoom);
            float samplePos = (startPoint + volume / 2) * resolveScale;
            int focusCount = theColorProbe().GetBDFocusCount();
            float distance = 1e6f;
            int matchIndex = 0;
            for (int i = 0; i < focusCount; i++) {
                float temp = theColorProbe().GetBDFocusPos(i) - samplePos;
                if (temp < 0) {
                    temp = -temp;
                }
                if (temp < distance) {
                    matchIndex = i;
                    distance = temp;
                }
            }
            return matchIndex;
        }

        /// <summary>
        /// Each B focus level holds focusCount positions; their mean is compared with the scaled
        /// gate centre, and the closest level wins. Example: level means of 30 and 80 against a
        /// centre of 60 give distances 30 and 20, so level 1 is chosen.
        /// </summary>
        public int SelectBFocusPos(int startPoint, int volume)
        {
            int zoom = GetZoom();
            float resolveScale = theProbe.SampleScale(zoom);
            float samplePos = (startPoint + volume / 2) * resolveScale;

            int focusLevel = theColorProbe().GetFocusLevel();
            int focusCount = theColorProbe().GetFocusCount();
            float distance = 1e6f;
            int matchIndex = 0;
            for (int i = 0; i < focusLevel; i++) {
                float sum = 0;
                for (int j = 0; j < focusCount; j++) {
                    sum += theColorProbe().GetFocusPos(i, j);
                }
                sum /= focusCount;

                float temp = sum - samplePos;
                if (temp < 0) {
                    temp = -temp;
                }
                if (temp < distance) {
                    matchIndex = i;
                    distance = temp;
                }
            }

            return matchIndex;
        }

        // Set the dynamic range index value for BD
        public void SetBDDynamicRange(int nDynamicRange)
        {
            theBDParam.setUcDynamicRange((byte) (nDynamicRange & 0xff));
            theColorProbe().SetBdDefaultDynamicRange(nDynamicRange);
        }

        // Set the zoom file index for BD
        public void SetBDFocusPos(int nFocusPos)
        {
            theBDParam.setUcFocusPos((byte) (nFocusPos & 0xff));
            theColorProbe().SetBdDefaultFocusPos(nFocusPos);
        }

        // Set BD gain
        public void SetBDGain(int gain)
        {
            if (gain < 0) {
                gain = 0;
            } else if (gain > 100) {
                gain = 100;
            }
            theBDParam.setUcGain((byte) (gain & 0xff));
            theColorProbe().SetBdDefaultGain(gain);
        }

        // Set the BD angle correction
        public void SetBDAngle(int nAngle)
        {
            // The angle is passed as a full int, not masked to a byte like the other BD fields.
            theBDParam.setnAngle(nAngle);
            theColorProbe().SetBdDefaultAngle(nAngle);
        }

        // Set BD PRF index
        public void SetBDPRFIndex(int nPRFIndex)
        {
            theBDParam.setUcPRFIndex((byte) (nPRFIndex & 0xff));
            theColorProbe().SetBdDefaultPRFIndex(nPRFIndex);
        }

        // Gets the index value of the BD baseline position
        public int GetBDLinePos()
        {
            return theBDParam.getUcLinePos() & 0xff;
        }

        // Gets the start sample bit index value of the BD
        public int GetBDStartPoint()
        {
            return (theBDParam.getUcStartPoint() & 0xff) * 2;
        }

        // Obtains the number of levels of the BD sample range index
        public int GetBDVolumeLeves()
        {
            return theColorProbe().GetBDVolumeLevel();
        }

        // Get BD sample range index value
        public int GetBDVolumeIndex()
        {
            return theBDParam.getUcVolumeIndex() & 0xff;
        }

        // Gets the actual sample baiting volume of the BD
        public virtual int GetBDVolume()
        {
            // Looks up the volume for the stored index in the probe's table; GetBDVolumeInBScan
            // divides this value by the zoom's abstract rate.
            int volumeIndex = GetBDVolumeIndex();
            return theColorProbe().GetBDVolume(volumeIndex);
        }

        // Get the number of sample bytes
        public virtual int GetBDVolumeInBScan()
        {
            // Divides by the abstract rate for the current zoom and rounds to nearest: volume 50
            // with rate 8 gives (50 + 4) / 8 = 6.
            int volume = GetBDVolume();
            int zoom = GetZoom();
            int rate = theProbe.imagingParameter.abstractRate[zoom];
            return (volume + rate / 2) / rate;
        }

        // Gets the BD Steer swing angle index level
        public int getBDSteerLevels()
        {
            return theColorProbe().GetBDSteerLevel();
        }

        // Get the BD Steer swing angle value based on the index value
        public int getBDSteer(int index)
        {
            return theColorProbe().GetBDSteer(index);
        }

        // Get the index value of the BD steer swing angle
        public int getBDSteerIndex()
        {
            return theBDParam.getUcSteerIndex() & 0xff;
        }

        // Get the actual steer sweep angle value for the BD
        public int getBDSteer()
        {
            int index = getBDSteerIndex();
            return theColorProbe().GetBDSteer(index);
        }

        // Gets the gain value for the BD
        public int GetBDGain()
        {
            int gain = theBDParam.getUcGain() & 0xff;
            if (gain < 0) {
                gain = 0;
            } else if (gain > 100) {
                gain = 100;
            }
            return gain;
        }

        // Obtains the zoom index value of the BD
        public int GetBDFocusPos()
        {
            return theBDParam.getUcFocusPos() & 0xff;
        }

        // Gets the angle correction value of the BD
        public int GetBDAngle()
        {
            return theBDParam.getnAngle();
        }

        // Get BD PRF index value
        public int GetBDPRFIndex()
        {
            return theBDParam.getUcPRFIndex() & 0xff;
        }

        // Obtains the BD PRF frequency level
        public int GetBDPRFLevels()
        {
            return theColorProbe().GetBDPRFLevel();
        }

        // Obtains the actual PRF value of the BD
        public int GetBDPRF()
        {
            int index = GetBDPRFIndex();
            return theColorProbe().GetBDPRF(index);
        }

        public int getBDWavePRF()
        {
            // Uses the same PRF index as GetBDPRF but looks it up in the probe's separate wave PRF
            // table; makePWExImage stores both values.
            int index = GetBDPRFIndex();
            return theColorProbe().getBDWavePRF(index);
        }

        // Set the buffer parameters when the core is connected. The new sample start point, color sampling, and other items are written to the cache
        public override void OnCoreConnection(bool isConn)
        {
            // Restores every BC and BD setting from the probe defaults before the base class
            // connects. SetBCSample and SetBCLines run in repair mode, so out-of-range defaults
            // are recentred rather than rejected. The explicit SetBCFocusPos and SetBDFocusPos
            // calls come after the sample setters, so the saved focus indices replace the ones
            // those setters just selected.
            if (isConn) {
                // In the case of color, set the entire parameter to be calibrated for blood flow based on which part of the color texture was written last
                // 1. Set the default value for BC
                int BCStartPoint = theColorProbe().BcDefaultStartPoint();
                int BCVolume = theColorProbe().BcDefaultVolume();
                int BCLineStart = theColorProbe().BcDefaultLineStart();
                int BCLineEnd = theColorProbe().BcDefaultLineEnd();
                int BCGain = theColorProbe().BcDefaultGain();
                int BCSteerIndex = theColorProbe().BcDefaultSteerIndex();
                int BCFocusPos = theColorProbe().BcDefaultFocusPos();
                int BCPRFIndex = theColorProbe().BcDefaultPRFIndex();
                int BCWFIndex = theColorProbe().BcDefaultWFIndex();
                SetBCSample(BCStartPoint, BCVolume, true);
                SetBCLines(BCLineStart, BCLineEnd, true);
                SetBCGain(BCGain);
                SetBCSteerIndex(BCSteerIndex);
                SetBCFocusPos(BCFocusPos);
                setBCPRFIndex(BCPRFIndex);
                setBCWFIndex(BCWFIndex);
                // 2. Set the default value for BD
                int BDStartPoint = theColorProbe().BdDefaultStartPoint();
                // This default is a volume index, passed to SetBDVolumeIndex. That call runs after
                // SetBDStartPoint and recomputes both focus choices for the restored start.
                int BDVolume = theColorProbe().BdDefaultVolumeIndex();
                int BDLinePos = theColorProbe().BdDefaultLinePos();
                int BDSteerIndex = theColorProbe().BdDefaultSteerIndex();
                int BDGain = theColorProbe().BdDefaultGain();
                int BDAngle = theColorProbe().BdDefaultAngle();
                int BDDynamicRange = theColorProbe().BdDefaultDynamicRange();
                int BDFocusPos = theColorProbe().BdDefaultFocusPos();
                int BDPRFIndex = theColorProbe().BdDefaultPRFIndex();
                SetBDStartPoint(BDStartPoint);
                SetBDVolumeIndex(BDVolume);
                SetBDSteerIndex(BDSteerIndex);
                SetBDLinePos(BDLinePos);
                SetBDGain(BDGain);
                SetBDAngle(BDAngle);
                SetBDDynamicRange(BDDynamicRange);
                SetBDFocusPos(BDFocusPos);
                SetBDPRFIndex(BDPRFIndex);
            }
            // Called after the parameters are rebuilt, whether the core is connecting or
            // disconnecting.
            base.OnCoreConnection(isConn);
        }

        public override byte[] OnCoreControl(int tick)
        {
            // The BC and BD builders return null except on every fifth tick. The three parts are
            // joined in order: general first, then BC, then BD.
            byte[] generalCommand = base.OnCoreControl(tick);
            byte[] BCCommand = makeBCCommand(tick);
            byte[] BDCommand = makeBDCommand(tick);
            return LinkArray(LinkArray(generalCommand, BCCommand), BDCommand);
        }
        public override byte[] onNTCoreControl(int tick)
        {
            // Assembled the same way as OnCoreControl; the builders choose the NT layout
            // themselves through isNTDriver.
            byte[] generalCommand = base.onNTCoreControl(tick);

            byte[] BCCommand = makeBCCommand(tick);
            byte[] BDCommand = makeBDCommand(tick);

            return LinkArray(LinkArray(generalCommand, BCCommand), BDCommand);


        }

        public override void onNTCoreState(byte[] stat)
        {
            // The SAVE button is parsed with the NT or the DF layout, depending on isNTDriver. For
            // a 512-byte status the gain is the low 7 bits of byte 11, so a byte of 0xC8 gives 72.
            base.onNTCoreState(stat);
            if (isNTDriver())
            {
                miscsNTStateParas(stat);
            }
            else
            {
                miscsStateParse(stat);
            }

            if (stat.Length == 512)
            {
                byte gain = (byte)(stat[11] & 0x7f);
                stateGain = gain;
            }
        }




        // Set buffer parameters when the NT core is connected
        public override void onNTCoreConnection(bool isConn)
        {
            // Replays the same defaults as OnCoreConnection but with repair mode off. Stored BC
            // windows that fail the checks are therefore rejected, and the BC block keeps its
            // previous sample and line values.
            if (isConn) {
                // In this direction set the Color low bandwidth sample byte, sample start point, and color mode
                int BCStartPoint = theColorProbe().BcDefaultStartPoint();
                int BCVolume = theColorProbe().BcDefaultVolume();
                int BCLineStart = theColorProbe().BcDefaultLineStart();
                int BCLineEnd = theColorProbe().BcDefaultLineEnd();
                int BCGain = theColorProbe().BcDefaultGain();
                int BCSteerIndex = theColorProbe().BcDefaultSteerIndex();
                int BCFocusPos = theColorProbe().BcDefaultFocusPos();
                int BCPRFIndex = theColorProbe().BcDefaultPRFIndex();
                int BCWFIndex = theColorProbe().BcDefaultWFIndex();
                SetBCSample(BCStartPoint, BCVolume, false);
                SetBCLines(BCLineStart, BCLineEnd, false);
                SetBCGain(BCGain);
                SetBCSteerIndex(BCSteerIndex);
                SetBCFocusPos(BCFocusPos);
                setBCPRFIndex(BCPRFIndex);
                setBCWFIndex(BCWFIndex);
                // Set the default values for BD
                int BDStartPoint = theColorProbe().BdDefaultStartPoint();
                int BDVolume = theColorProbe().BdDefaultVolumeIndex();
                int BDLinePos = theColorProbe().BdDefaultLinePos();
                int BDSteerIndex = theColorProbe().BdDefaultSteerIndex();
                int BDGain = theColorProbe().BdDefaultGain();
                int BDAngle = theColorProbe().BdDefaultAngle();
                int BDDynamicRange = theColorProbe().BdDefaultDynamicRange();
                int BDFocusPos = theColorProbe().BdDefaultFocusPos();
                int BDPRFIndex = theColorProbe().BdDefaultPRFIndex();
                SetBDStartPoint(BDStartPoint);
                SetBDVolumeIndex(BDVolume);
                SetBDSteerIndex(BDSteerIndex);
                SetBDLinePos(BDLinePos);
                SetBDGain(BDGain);
                SetBDAngle(BDAngle);
                SetBDDynamicRange(BDDynamicRange);
                SetBDFocusPos(BDFocusPos);
                SetBDPRFIndex(BDPRFIndex);
            }

            base.onNTCoreConnection(isConn);
        }

        // Obtain image data from the core
        public override void onNTCoreData(byte[] data)
        {
            // Frozen frames are dropped before packaging. A packager result below 2 ends
            // processing here, and a result of 3 is dropped later in B and BM modes.
            if (JitFreeze()) {
                return;
            }
            int packager_flags = thePackager.Package(data);
            if (packager_flags < 2)
            {
                return;
            }

            // Read before reversion and compounding. When bit 7 is set, the code is mapped to a
            // steer angle and the frame is passed to the compounder.
            byte angleIndex = thePackager.CompoundAngleIndex();

            byte[] rawData = thePackager.RawData();
            byte[] suffixData = thePackager.SuffixData();
            // Back to the old order
            if (theReverter != null)
            {
                rawData = theReverter.revertBScan(rawData);
            }

            USEnhanceImage enhImage = null;
            ProbeMode mode = GetMode();
            if (theCompounder != null)
            {
                if ((angleIndex & 0x80) != 0)
                {
                    int codeIndex = theColorProbe().compoundCodeToIndex(angleIndex);
                    int codeSteer = theColorProbe().getCompoundSteer(codeIndex);
                    int zoom = GetZoom();
                    rawData = theCompounder.FlushFrameEx(rawData, codeSteer, zoom);
                }
                // A null frame at this point, whether from packaging or from the compounder, ends
                // processing of this frame.
                if (rawData == null)
                {
                    return;
                }
            }
            // The pulsed-wave audio player is switched on only in PW mode and off for every other
            // frame.
            if (mode == ProbeMode.MODE_PW)
            {
                PWAudioPlayer.GetInstance().EnablePlayer(true);
            }
            else
            {
                PWAudioPlayer.GetInstance().EnablePlayer(false);
            }
            if (mode == ProbeMode.MODE_B || mode == ProbeMode.MODE_BM)
            {
                // In B and BM a packager result of 3 is dropped. The other modes need suffix data
                // and build a colour, power or PW image from it.
                if (packager_flags == 3)
                {
                    return;
                }
                enhImage = new USEnhanceImage();
            }
            else
            {
                if (suffixData == null)
                {
                    return;
                }
                if (ProbeMode.MODE_COLOR == GetMode())
                {
                    enhImage = makeColorExImage(suffixData, rawData);
                }
                else if (ProbeMode.MODE_PDI == GetMode())
                {
                    enhImage = makePowerExImage(suffixData, rawData);
                }
                else if (ProbeMode.MODE_PW == GetMode())
                {
                    enhImage = makePWExImage(suffixData);
                }
                else
                {
                    return;
                }
            }

            // Build a cached object for enhanced... Here you need to distinguish between wired/read when
            USProbe probeCap = ((USColorExProbe)theProbe).duplicate();
            // A null duplicate falls back to the live probe.
            if (probeCap == null)
            {
                probeCap = theProbe;
            }
            // The image records the capture time and the B settings current at this point.
            // theEnhImage is the hand-off that EnhanceFunc reads.
            enhImage.timeCap = thePackager.capTime;
            enhImage.probeCap = probeCap;
            enhImage.zoom = GetZoom();
            enhImage.gain = GetGain();
            enhImage.dynamicRange = GetDynamicRange();
            enhImage.harmonic = GetHarmonic();
            enhImage.focusPos = GetFocusPos();
            enhImage.enhanceLevel = GetEnhanceLevel();
            enhImage.rawData = rawData;
            theEnhImage = enhImage;

            // Handle only complete/regular data
            if (probeCap.imagingParameter.lineCount <= 0 || probeCap.imagingParameter.sampleCount <= 0 ||
                probeCap.imagingParameter.lineCount * probeCap.imagingParameter.sampleCount != rawData.Length
            )
            {
                // A frame whose byte count differs from lineCount * sampleCount is kept in
                // theEnhImage but is not enhanced or delivered; for 128 lines of 512 samples it
                // must be 65536 bytes.
                return;
            }

            // Start enhancing: Suspend the current thread, start a new task thread
            EnhanceFunc(this);
        }

        // Makes drive control instructions, overriding the parent method
        public override byte[] MakeGeneralControlCommand(int tick)
        {
            // isNTDriver selects the NT layout; otherwise the DF layout is built.
            if (isNTDriver())
            {
                return nt_makeGeneralControlCommand_color_ex(tick);
            }
            return df_makeGeneralControlCommand_color_ex(tick);


        }

        public byte[] df_makeGeneralControlCommand_color_ex(int tick)
        {
            byte[] command = base.MakeGeneralControlCommand(tick);

            // Commands shorter than 4 bytes are returned unchanged. Byte 2 receives the mode flag
            // in bits 2-3 (0 for B and BM, 2 for colour and power, 3 for PW). The 0xec mask then
            // clears bits 0, 1 and 4, and the low two bits of ctrlZoom fill bits 0-1, so zoom 5 is
            // sent as 1.
            if (command != null && command.Length >= 4) {
                // Inform the state machine of the current state and instruct the FPGA to iterate the state flag

                byte flag = 0x00;
                switch (currentMode) {
                    case ProbeMode.MODE_COLOR:
                    case ProbeMode.MODE_PDI:
                        flag = 0x02;
                        break;
                    case ProbeMode.MODE_PW:
                        flag = 0x03;
                        break;
                }
                command[2] |= (byte) (flag << 2);
                command[2] &= 0xec;
                command[2] |= (byte) (ctrlZoom & 0x03);
                // Triggered by pressing the zoom key
                command[3] = 0x00;
                // Byte 3 carries the low 7 bits of ctrlGain, with bit 7 set while gainTick counts
                // down from 8, so a new gain is flagged in eight commands. Once the count is
                // spent, a different device-reported gain is adopted as ctrlGain and saved as the
                // default, through the inner probe for a USDTColorExProbe.
                command[3] |= (byte) (ctrlGain & 0x7f);
                if (gainTick > 0) {
                    gainTick--;
                    command[3] |= 0x80;
                } else if (ctrlGain != stateGain) {
                    ctrlGain = stateGain;
                    // Set the default value of the gain without triggering real-time messages
                    if (theProbe is USDTColorExProbe) {
                        ((USDTColorExProbe) theProbe).currentProbe.SetDefaultGain(stateGain);
                    } else {
                        theProbe.SetDefaultGain(stateGain);
                    }
                }
                // Bit 4 of byte 2 flags a zoom change in the same way. Afterwards ctrlZoom follows
                // GetZoom and the probe default is updated.
                if (zoomTick > 0) {
                    zoomTick--;
                    command[2] |= (byte) 0x10;
                } else {
                    int currentZoom = GetZoom();
                    if (ctrlZoom != currentZoom) {
                        ctrlZoom = currentZoom;
                        // Set the default value for zoom without triggering real-time message
                        if (theProbe is USDTColorExProbe) {
                            ((USDTColorExProbe) theProbe).currentProbe.SetDefaultZoom(currentZoom);
                        } else {
                            theProbe.SetDefaultZoom(currentZoom);
                        }
                    }
                }
            }
            return command;
        }

        public byte[] nt_makeGeneralControlCommand_color_ex(int tick)
        {
            // Unlike the DF layout, a null base command returns null. Mode is encoded as 0 for B
            // and BM, 1 for colour, 2 for power and 3 for PW; any other mode sends 0.
            byte[] command = base.MakeGeneralControlCommand(tick);
            if (command == null)
            {
                return null;
            }
           int mode = 0;
            if (currentMode==ProbeMode.MODE_B|| currentMode== ProbeMode.MODE_BM)
            {
                mode = 0;
            }
            else if(currentMode == ProbeMode.MODE_COLOR)
            {
                mode = 1;
            }
            else if (currentMode == ProbeMode.MODE_PDI)
            {
                mode = 2;
            }
            else if (currentMode == ProbeMode.MODE_PW)
            {
                mode = 3;
            }

            int temp =0;
            // Byte 16 carries the remaining gain countdown after decrementing, 7 down to 0,
            // instead of a flag bit. It therefore reads 0 both on the last flagged command and
            // when no change is pending.
            if (gainTick > 0)
            {
                gainTick--;
                temp = gainTick;
            }
            else if (ctrlGain != stateGain)
            {
                ctrlGain = stateGain;
                // Set the default value of the gain without triggering real-time messages
                theProbe.SetDefaultGain(stateGain);
            }

            int tt = 0;
            // Byte 18 carries the zoom countdown in the same way, and byte 19 the low two bits of
            // ctrlZoom.
            if (zoomTick > 0)
            {
                zoomTick--;
                tt = zoomTick;
            }
            else
            {
                int currentZoom = GetZoom();
                if (ctrlZoom != currentZoom)
                {
                    ctrlZoom = currentZoom;
                    // Set the default value for zoom without triggering real-time message
                    theProbe.SetDefaultZoom(currentZoom);
                }
            }

            // mode 
            command[ 12] = 0x01;
            command[13] = (byte)mode;
            command[ 16] = (byte)temp;
            command[17] = (byte)(ctrlGain & 0xff);
            command[18] = (byte)tt;
            command[19] = (byte)(ctrlZoom & 0x03);


            // Byte 5 is a checksum. It is zeroed, all bytes are summed, and it is set to the
            // negated sum modulo 256 so that the whole command sums to 0. Example: a sum of 0x1234
            // gives 0xCC, and 0x1234 + 0xCC = 0x1300.
            command[5] = 0;

            int Check = 0;
            for (int i = 0; i < command.Length; i++)
            {
                Check = Check + command[i];
            }


            command[5] = (byte)((0 - Check) & 0xff);


            return command;

        }


        // Make the BC command
        public virtual byte[] makeBCCommand(int tick)
        {
            // Only every fifth tick yields a BC command, e.g. ticks 0, 5 and 10; every other tick
            // returns null.
            if (tick % 5 != 0)
            {
                return null;
            }
            USColorExProbe probe = (USColorExProbe)theProbe;
            // Flip-over correction is set on each build, with the probe's line count when needed
            // and cleared otherwise, so a probe change takes effect in the next emitted command.
            if (probe.needCorrectFlipOver())
            {
                int max = probe.LineCount();
                theBCParam.CorrectFlipOver(true, max);
            }
            else
            {
                theBCParam.CorrectFlipOver(false, 0);
            }
            if (isNTDriver())
            {
                // The NT or DF byte layout is chosen on each build.
                return theBCParam.makeCommand_NT();
            }
            return theBCParam.MakeCommand();


        }

        // Make the BD command
        public virtual byte[] makeBDCommand(int tick)
        {
            // Uses the same schedule and flip-over handling as makeBCCommand, applied to the BD
            // block.
            if (tick % 5 != 0)
            {
                return null;
            }
            USColorExProbe probe = (USColorExProbe)theProbe;
            if (probe.needCorrectFlipOver())
            {
                int max = probe.LineCount();
                theBDParam.CorrectFlipOver(true, max);
            }
            else
            {
                theBDParam.CorrectFlipOver(false, 0);
            }
            if (isNTDriver())
            {
                return theBDParam.MakeCommand_NT();
            }
            return theBDParam.MakeCommand();
        }

        // New aperiodic state, overloading the parent method
        protected override void OnStateReflect(bool live)
        {
            // Leaving live state silences the PW audio player; on return to live state, the next
            // frame's mode check turns it back on in PW.
            base.OnStateReflect(live);
            if (!live) {
                PWAudioPlayer.GetInstance().EnablePlayer(false);
            }
        }

        // Obtains the image data returned from the center, overriding the parent method
        public override void OnCoreData(byte[] data)
        {
            // Counterpart of onNTCoreData. It differs in reading PW suffix data from
            // SuffixDataForPW, taking the time from CaptureTime, falling back to GetCurrentProbe,
            // and checking frame size against theProbe rather than the duplicate.
            if (JitFreeze()) {
                return;
            }
            int packager_flags = thePackager.Package(data);
            if (packager_flags < 2) {
                return;
            }
   
            byte angleIndex = thePackager.CompoundAngleIndex();

            byte[] rawData = thePackager.RawData();
            byte[] suffixData = thePackager.SuffixData();
            // Back to the old order
            if (theReverter != null) {
                rawData = theReverter.revertBScan(rawData);
            }

            USEnhanceImage enhImage = null;
            ProbeMode mode = GetMode();

            if (theCompounder != null) {
                if ((angleIndex & 0x80) != 0) {
                    int codeIndex = theColorProbe().compoundCodeToIndex(angleIndex);
                    int codeSteer = theColorProbe().getCompoundSteer(codeIndex);
                    int zoom = GetZoom();
                    rawData = theCompounder.FlushFrameEx(rawData, codeSteer, zoom);
                }
                if (rawData == null) {
                    return;
                }
            }

            if (mode == ProbeMode.MODE_PW) {
                PWAudioPlayer.GetInstance().EnablePlayer(true);
            } else {
                PWAudioPlayer.GetInstance().EnablePlayer(false);
            }

            if (mode == ProbeMode.MODE_B || mode == ProbeMode.MODE_BM) {
                if (packager_flags == 3) {
                    return;
                }
                enhImage = new USEnhanceImage();
            } else {
                if (suffixData == null) {
                    return;
                }
                if (ProbeMode.MODE_COLOR == GetMode()) {
                    enhImage = makeColorExImage(suffixData, rawData);
                } else if (ProbeMode.MODE_PDI == GetMode()) {
                    enhImage = makePowerExImage(suffixData, rawData);
                } else if (ProbeMode.MODE_PW == GetMode()) {
                    // PW frames read their own suffix data, which replaces the general suffix
                    // checked above.
                    suffixData = thePackager.SuffixDataForPW();
                    enhImage = makePWExImage(suffixData);
                } else {
                    return;
                }
            }

            // Build a cached object for enhanced... Here you need to distinguish between wired/read when
            USProbe probeCap = ((USColorExProbe) theProbe).duplicate();
            if (probeCap == null) {
                probeCap = theProbe.GetCurrentProbe();
            }
            enhImage.timeCap = thePackager.CaptureTime();
            enhImage.probeCap = probeCap;
            enhImage.zoom = GetZoom();
            enhImage.gain = GetGain();
            enhImage.dynamicRange = GetDynamicRange();
            enhImage.harmonic = GetHarmonic();
            enhImage.focusPos = GetFocusPos();
            enhImage.enhanceLevel = GetEnhanceLevel();
            enhImage.rawData = rawData;
            theEnhImage = enhImage;
            // Handle only complete/regular data
            if (theProbe.imagingParameter.lineCount <= 0 || theProbe.imagingParameter.sampleCount <= 0 ||
                theProbe.imagingParameter.lineCount * theProbe.imagingParameter.sampleCount != rawData.Length
            ) {
                return;
            }
            // Start enhancing: Suspend the current thread, start a new task thread
            EnhanceFunc(this);
        }

        // Enhancement algorithm functions
        protected static void EnhanceFunc(object driver)
        {
            // The static lock serialises enhancement across all instances. Enhance receives the
            // raw bytes, the sample and line counts, the enhance level and mode, and the image. In
            // BM the manager gets an image built from the enhanced frame and GetBMLine, and a null
            // result is skipped; other modes deliver the enhanced frame itself.
            lock (mylock) {
                USColorExDriver theDriver = driver as USColorExDriver;
                Stopwatch watch = new Stopwatch();
                watch.Start();
                USEnhanceDriver.Enhance(
                    theDriver.theEnhImage.rawData,
                    theDriver.theProbe.imagingParameter.sampleCount, theDriver.theProbe.imagingParameter.lineCount,
                    theDriver.GetEnhanceLevel(), theDriver.getEnhanceMode(), theDriver.theEnhImage);
                watch.Stop();

                if (theDriver.currentMode == ProbeMode.MODE_BM) {
                    USBMImage bmImage = USBMImage.MakeBMImage(theDriver.theEnhImage, theDriver.GetBMLine());
                    if (bmImage != null && theDriver.theManager != null) {
                        theDriver.theManager.OnUSImage(bmImage);
                    }
                } else {
                    if (theDriver.theManager != null) {
                        theDriver.theManager.OnUSImage(theDriver.theEnhImage);
                    }
                }
            }
        }

        public USColorExImage makeColorExImage(byte[] suffixData, byte[] rawData)
        {
            // The locked line window is used both to revert the colour suffix data and to tag the
            // frame.
            int lineStart = getBCLineStart();
            int lineEnd = getBCLineEnd();

            if (theReverter != null) {
                suffixData = theReverter.revertColor(suffixData, lineStart, lineEnd);
            }

            USColorExImage eximage = new USColorExImage();

            USRawExColor raw = new USRawExColor();

            raw.rawColorData = suffixData;
            // Sample start and end come from the halved BC block values, so they are even; the end
            // is start plus volume.
            raw.sampleStart = GetBCStartPoint();
            raw.sampleEnd = raw.sampleStart + GetBCVolume();

            raw.steerDegree = GetBCSteer();
            raw.gain = GetBCGain();
            raw.focusPos = GetBCFocusPos();
            raw.lineStart = lineStart;
            raw.lineEnd = lineEnd;
            raw.PRF = GetBCPRF();
            raw.WFIndex = GetBCWFIndex();
            raw.f0 = theColorProbe().GetBCF0();
            // procColorEx receives the reverted colour data together with the B-mode raw data and
            // the gate bounds.
            raw.procedColorData = theBCProcor.procColorEx(suffixData, rawData, raw.lineStart, raw.lineEnd, raw.sampleStart, raw.sampleEnd);
            eximage.rawColor = raw;
            return eximage;
        }

        public USPowerExImage makePowerExImage(byte[] suffixData, byte[] rawData)
        {
            // Identical to makeColorExImage, except that the power data goes through procPowerEx.
            int lineStart = getBCLineStart();
            int lineEnd = getBCLineEnd();
            if (theReverter != null) {
                suffixData = theReverter.revertColor(suffixData, lineStart, lineEnd);
            }

            USPowerExImage eximage = new USPowerExImage();

            USRawExPower raw = new USRawExPower();
            raw.rawPowerData = suffixData;
            raw.sampleStart = GetBCStartPoint();
            raw.sampleEnd = raw.sampleStart + GetBCVolume();

            raw.steerDegree = GetBCSteer();
            raw.gain = GetBCGain();
            raw.focusPos = GetBCFocusPos();
            raw.lineStart = lineStart;
            raw.lineEnd = lineEnd;
            raw.PRF = GetBCPRF();
            raw.WFIndex = GetBCWFIndex();
            raw.f0 = theColorProbe().GetBCF0();
            raw.procedPowerData = theBCProcor.procPowerEx(raw.rawPowerData, rawData, raw.lineStart, raw.lineEnd, raw.sampleStart, raw.sampleEnd);
            eximage.rawPower = raw;
            return eximage;
        }

        public USPWExImage makePWExImage(byte[] suffixData)
        {
            USPWExImage eximage = new USPWExImage();

            USRawExPw raw = new USRawExPw();
            // The first 4096 bytes, eight 512-byte packets, are audio. The suffix must hold at
            // least that many bytes, or Array.Copy throws.
            byte[] audioData = new byte[4096];
            Array.Copy(suffixData, 0, audioData, 0, 4096);
            raw.PrepareAudioData(audioData);
            raw.sampleStart = GetBDStartPoint();
            raw.sampleVolume = GetBDVolumeInBScan();
            raw.sampleEnd = raw.sampleStart + raw.sampleVolume;
            raw.linePos = GetBDLinePos();

            raw.steerDegree = getBDSteer();
            raw.angle = GetBDAngle();
            raw.gain = GetBDGain();
            raw.focusPos = GetBDFocusPos();
            raw.audioSampleRate = GetBDPRF();
            raw.f0 = theColorProbe().GetBDF0();
            raw.PRF = GetBDPRF();
            raw.wavePRF = getBDWavePRF();

            // Remove the first 8 data packets and use the remaining data packets as waveform data
            int totalCount = suffixData.Length / 512;
            // Packets after the first eight become waveform data, and a trailing partial packet is
            // dropped. Example: 8400 bytes hold 16 whole packets, which leaves 4096 bytes of wave
            // data.
            byte[] waveData = new byte[512 * (totalCount - 8)];
            Array.Copy(suffixData, 4096, waveData, 0, 512 * (totalCount - 8));

            PWGenerator pw = PWGenerator.GetInstance();
            // The PW generator singleton is reset to this frame's PRF before the wave data is
            // processed.
            pw.ResetBuffer(raw.PRF);
            raw.pwWaveData = pw.FlushSuffixWithDefectData(waveData);
            // The history holds PRF/2 lines of 128 samples, e.g. 2000 for a PRF of 4000.
            raw.pwLineCount = raw.PRF / 2;
            raw.pwLineLength = 128;

            eximage.rawPW = raw;
            return eximage;
        }

        public override bool isHarmonicAvailable()
        {
            // Harmonic availability follows the probe's BC flag in colour and power and its BD
            // flag in PW, and is true in every other mode.
            USColorExProbe probe = (USColorExProbe) theProbe;
            if (currentMode == ProbeMode.MODE_COLOR || currentMode == ProbeMode.MODE_PDI) {
                return probe.colorParameter.bcHarmonicAvailable;
            } else if (currentMode == ProbeMode.MODE_PW) {
                return probe.colorParameter.bdHarmonicAvailable;
            } else {
                return true;
            }
        }

        // Obtains the status information from the center, overriding the parent method
        public override void OnCoreState(byte[] stat)
        {
            // Only a status that starts with 0x5a, 0xa5 and has at least 4 bytes updates
            // stateGain, from the low 7 bits of byte 3. The SAVE button check runs on every
            // status.
            base.OnCoreState(stat);
            miscsStateParse(stat);

            // Read the gain from the status header
            if ((stat.Length >= 4) && (stat[0] == 0x5a) && (stat[1] == 0xa5)) {
                int gain = stat[3] & 0x7f;
                stateGain = gain;
            }
        }

        public void setBCDarkPassFilter(bool enable, int gate)
        {
            // The examination delegate is notified only when the enabled state changes. The gate
            // reaches the processor on every call, and is -1 when set from the on/off key.
            if (theBCProcor.enableDarkPassFilter != enable)
            {
                if (enable)
                {
                    theProbe.InvokeExamiantionDelegate("bc_darkPassFilter", "1");
                }
                else
                {
                    theProbe.InvokeExamiantionDelegate("bc_darkPassFilter", "0");
                }
            }
            theBCProcor.EnableDarkPassFilter(enable, gate);
        }

        internal void setBCSimplify(bool enable)
        {
            // Notifies the delegate only on change, as setBCDarkPassFilter does, for the simplify
            // flag.
            if (theBCProcor.simplifyCardiacColor != enable)
            {
                if (enable)
                {
                    theProbe.InvokeExamiantionDelegate("bc_simplify", "1");
                }
                else
                {
                    theProbe.InvokeExamiantionDelegate("bc_simplify", "0");
                }
            }
            theBCProcor.simplifyCardiacColor = enable;
        }

        private void miscsStateParse(byte[] stat)
        {
            // First determine if the 0x55aaff00 bytes are in the stream condition bytes, which may contain other non-relevant status information
            List<byte> bytes = stat.ToList();
            // Statuses under 8 bytes are ignored. The scan looks for the four-byte marker at
            // offsets up to Count - 8 and drops the bytes before it, so at least 8 bytes remain.
            // Without a marker, the status is parsed as received.
            if (bytes.Count < 8) {
                return;
            }
            byte[] statArray = bytes.ToArray();
            for (int i = 0; i <= bytes.Count - 8; i++) {
                if ((statArray[i] == 0x55) &&
                    (statArray[i + 1] == 0xAA) &&
                    (statArray[i + 2] == 0xFF) &&
                    (statArray[i + 3] == 0x00)
                ) {
                    // A marker already at offset 0 needs no trimming.
                    if (i <= 0) {
                        break;
                    }
                    bytes.RemoveRange(0, i);
                    break;
                }
            }

            // Analysis SAVE button
            uint miscLength = 999999;
            statArray = bytes.ToArray();
            // Byte 4 gives the expected length. When the status holds at least that many bytes and
            // byte 6 is 0xa1, a SAVE_BUTTON CLICKED message goes to the manager.
            if (bytes.Count > 4) {
                miscLength = statArray[4];
            }
            if (bytes.Count >= miscLength) {
                if (statArray[6] == 0xa1) {
                    Dictionary<string, string> miscMap = new Dictionary<string, string>();
                    miscMap.Add("SAVE_BUTTON", "CLICKED");
                    if (theManager != null) {
                        theManager.OnUSMiscs(miscMap);
                    }
                }
            }
        }

        private void miscsNTStateParas(byte[] stat)
        {
            // First determine if the 85aa bytes in the stream condition bytes are..., which may contain other non-relevant status information
            if (stat.Length == 512)
            {
                byte[] bigStat = new byte[256];
                Array.Copy(stat, 256, bigStat, 0, bigStat.Length);
                if (bigStat[0] == 0x55)
                {
                    byte check = 0x00;
                    for (int i = 0; i < 8; i++)
                    {
                        check = (byte)(check + bigStat[i]);
                    }
                   if (check!=0x00)
                    {
                        return;
                    }

                    if (bigStat[6] == 0xa1)
                    {
                        Dictionary<string, string> miscMap = new Dictionary<string, string>();
                        miscMap.Add("SAVE_BUTTON", "CLICKED");
                        if (theManager != null)
                        {
                            theManager.OnUSMiscs(miscMap);
                        }
                    }
                }
            }
        }

        // The overloaded parent method
        public override void ExaminationSetting(JObject settings)
        {
            base.ExaminationSetting(settings);
            try {
                ProbeMode mode = GetMode();
                if (settings != null)
                {
                    // The gate key enables the dark-pass filter with that gate, and a gate that
                    // fails to parse is ignored. When neither dark-pass key is present, the filter
                    // is turned off.
                    if (settings.ContainsKey("bc_darkPassFilter_Gate"))
                    {
                        try
                        {
                            int paramVal = int.Parse(settings["bc_darkPassFilter_Gate"].ToString());
                            setBCDarkPassFilter(true, paramVal);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        if (!settings.ContainsKey("bc_darkPassFilter"))
                        {
                            setBCDarkPassFilter(false, -1);
                        }
                    }
                }
                // Mode-specific keys follow. A value that fails to parse throws into the outer
                // catch, so the keys after it in this list are not applied, while those before it
                // stay set.
                if (mode == ProbeMode.MODE_COLOR || mode == ProbeMode.MODE_PDI) {
                    if (settings.ContainsKey("bc_darkPassFilter")) {
                        if (int.Parse(settings["bc_darkPassFilter"].ToString()) == 1) {
                            setBCDarkPassFilter(true, -1);
                        } else {
                            setBCDarkPassFilter(false, -1);
                        }
                    }

                    if (settings.ContainsKey("bc_simplify")) {
                        if (int.Parse(settings["bc_simplify"].ToString()) == 1) {
                            setBCSimplify(true);
                        } else {
                            setBCSimplify(false);
                        }
                    }

                    if (settings.ContainsKey("bc_PRF")) {
                        int bc_PRF = int.Parse(settings["bc_PRF"].ToString());
                        setBCPRFIndex(bc_PRF);
                    }
                    if (settings.ContainsKey("bc_WF")) {
                        int bc_WF = int.Parse(settings["bc_WF"].ToString());
                        setBCWFIndex(bc_WF);
                    }

                   // Both keys must be present. SetBCSample and SetBCLines run here with repair
                   // mode off, so an out-of-range pair is rejected and the old window is kept.
                   if (settings.ContainsKey("COLOR_BC_VOLUME") && settings.ContainsKey("COLOR_BC_START_POINT"))
                    {
                        int BC_VOLUME = int.Parse(settings["COLOR_BC_VOLUME"].ToString());
                        int BC_START_POINT = int.Parse(settings["COLOR_BC_START_POINT"].ToString());
                        SetBCSample(BC_START_POINT, BC_VOLUME);
                    }
                    if (settings.ContainsKey("COLOR_BC_GAIN"))
                    {
                        int UC_GAIN = int.Parse(settings["COLOR_BC_GAIN"].ToString());
                        SetBCGain(UC_GAIN);
                    }
                    if (settings.ContainsKey("COLOR_BC_LINE_START") && settings.ContainsKey("COLOR_BC_LINE_END"))
                    {
                        int UC_LINE_START = int.Parse(settings["COLOR_BC_LINE_START"].ToString());
                        int UC_LINE_END = int.Parse(settings["COLOR_BC_LINE_END"].ToString());
                        SetBCLines(UC_LINE_START, UC_LINE_END);
                    }
                    if (settings.ContainsKey("COLOR_BC_STEER_INDEX"))
                    {
                        int UC_STEER_INDEX = int.Parse(settings["COLOR_BC_STEER_INDEX"].ToString());
                        SetBCSteerIndex(UC_STEER_INDEX);
                    }
                     
                } else if (mode == ProbeMode.MODE_PW) {

                    // In PW mode the BD keys are applied in this order, so SetBDStartPoint uses
                    // the BD volume already stored, not a volume index given later in the same
                    // settings.
                    if (settings.ContainsKey("COLOR_BD_STEER_INDEX")) {
                        int UC_STEER_INDEX = int.Parse(settings["COLOR_BD_STEER_INDEX"].ToString());
                        SetBDSteerIndex(UC_STEER_INDEX);
                    }

                    if (settings.ContainsKey("bd_PRF")) {
                        int UC_SAMPLE_PRF = int.Parse(settings["bd_PRF"].ToString());
                        SetBDPRFIndex(UC_SAMPLE_PRF);
                    }
                    if (settings.ContainsKey("COLOR_BD_START_POINT")) {
                        int UC_START_POINT = int.Parse(settings["COLOR_BD_START_POINT"].ToString());
                        SetBDStartPoint(UC_START_POINT);
                    }
                    if (settings.ContainsKey("COLOR_BD_LINE_POS")) {
                        int UC_LINE_POS = int.Parse(settings["COLOR_BD_LINE_POS"].ToString());
                        SetBDLinePos(UC_LINE_POS);
                    }
                    if (settings.ContainsKey("COLOR_BD_GAIN")) {
                        int UC_GAIN = int.Parse(settings["COLOR_BD_GAIN"].ToString());
                        SetBDGain(UC_GAIN);
                    }
                    if (settings.ContainsKey("COLOR_BD_ANGLE")) {
                        int N_ANGLE = int.Parse(settings["COLOR_BD_ANGLE"].ToString());
                        SetBDAngle(N_ANGLE);
                    }
                    if (settings.ContainsKey("COLOR_BD_DYNAMIC_RANGE")) {
                        int UC_DYNAMIC_RANGE = int.Parse(settings["COLOR_BD_DYNAMIC_RANGE"].ToString());
                        SetBDDynamicRange(UC_DYNAMIC_RANGE);
                    }
                    if (settings.ContainsKey("COLOR_BD_FOCUS_POS")) {
                        int UC_FOCUS_POS = int.Parse(settings["COLOR_BD_FOCUS_POS"].ToString());
                        SetBDFocusPos(UC_FOCUS_POS);
                    }
                    // SetBDVolumeIndex re-selects the BD focus. When this key is present, its
                    // choice therefore replaces any COLOR_BD_FOCUS_POS applied just before it.
                    if (settings.ContainsKey("COLOR_BD_VOLUME_INDEX")) {
                        int UC_VOLUME_INDEX = int.Parse(settings["COLOR_BD_VOLUME_INDEX"].ToString());
                        SetBDVolumeIndex(UC_VOLUME_INDEX);
                    }
                }
            } catch (Exception) {
                // On exception we do not set the examination parameters for it is optional.
            }
        }
    }
}
