/*
 * Drives a key-operated probe by turning live, gain and zoom requests into 4-byte general control
 * commands, and by mirroring device state parsed from core status frames. SetLive, IncGain,
 * DecGain and SetZoom fill the ctrl fields and raise updateCtrl. Each MakeGeneralControlCommand
 * call then packs those fields and counts down ctrlLiveTick, so a live change is repeated before
 * the flag clears. OnCoreState overwrites the state fields that the getters return, and it
 * notifies theManager of live and menu changes.
 */
using System;




using Newtonsoft.Json.Linq;

namespace ZalteTro.ZalteTro
{
    public class USKeyDriver : USEnhanceDriver
    {
        /// <summary>
        /// Set while the ctrl fields hold a request that is not yet fully sent;
        /// MakeGeneralControlCommand returns null while this is false.
        /// </summary>
        protected bool updateCtrl = false;
        protected bool harmonic = false;
        protected int dynamicRange = 0;
        protected int currentMenu;//当前界面ID
        /// <summary>
        /// The prev fields hold the value last passed to the base setter. The dest fields and the
        /// sendAgain flags hold a value that MakeEnhanceCommand still has to resend.
        /// </summary>
        protected bool prevHarmonic = false;
        protected bool destHarmonic = false;
        protected bool sendHarmonicAgain = false;
        protected int prevDynamicRange = 0;
        protected int destDynamicRange = 0;
        protected bool sendDynamicRangeAgain = false;

        public override void ToggleLive()
        {
            this.SetLive(!this.stateLive);
        }

        /// <summary>
        /// Requests live or frozen, and arms ctrlLiveTick so that the request goes out in several
        /// consecutive commands. If an update is already pending, its gain and zoom are kept.
        /// Otherwise gain is cleared and zoom copies the current state, so that only live changes.
        /// </summary>
        public override void SetLive(bool live)
        {
            ctrlLive = live;
            ctrlLiveTick = 8;
            if (updateCtrl)
                return;
            ctrlGain = 0;
            ctrlZoom = stateZoom;
            updateCtrl = true;
        }

        public override bool IsLive()
        {
            return this.stateLive;
        }

        public override void IncGain()
        {
            // Stores a fixed gain step code that goes out once in byte 3 of the next command. Live
            // and zoom copy the current state unless another request is already pending.
            ctrlGain = 90;
            if (!updateCtrl)
            {
                ctrlLive = stateLive;
                ctrlZoom = stateZoom;
            }
            updateCtrl = true;
        }

        public override void DecGain()
        {
            ctrlGain = 85;
            if (!updateCtrl)
            {
                ctrlLive = stateLive;
                ctrlZoom = stateZoom;
            }
            updateCtrl = true;
        }

        public override void SetGain(int gain)
        {
        }

        public override int GetGain()
        {
            return this.stateGain;
        }

        public override void IncZoom()
        {
            // Stops at the probe's depth count, but SetZoom still ignores values above 3.
            int depthCount = GetDepthCount();
            int currentZoom = this.stateZoom;
            if (currentZoom >= depthCount)
                return;
            int zoom = currentZoom + 1;
            this.SetZoom(zoom);
        }

        public override void DecZoom()
        {
            int currentZoom = this.stateZoom;
            if (currentZoom <= 0)
                return;
            int zoom = currentZoom - 1;
            this.SetZoom(zoom);
        }

        public override void SetZoom(int zoom)
        {
            // Only 0 to 3 fit the two zoom bits of the command; any other value is dropped and
            // nothing changes.
            if (zoom < 0 || zoom > 3)
                return;
            this.ctrlZoom = zoom;
            if (!this.updateCtrl)
            {
                this.ctrlLive = this.stateLive;
                this.ctrlGain = 0;
            }
            this.updateCtrl = true;
            base.SetZoom(zoom);
        }

        public override int GetZoom()
        {
            return this.stateZoom;
        }

        public override bool GetHarmonic()
        {
            return this.harmonic;
        }

        public override int GetDynamicRange()
        {
            // Rounds down to a multiple of ten and keeps the low byte; e.g. 47 gives 40.
            return (byte)((uint)(this.dynamicRange / 10 * 10) & byte.MaxValue);
        }

        public int CurrentMenu()
        {
            return currentMenu;
        }

        public override bool JitFreeze()
        {
            // Returns true when frozen, or when live but a freeze request is still inside its
            // ctrlLiveTick window; returns false otherwise.
            if (this.stateLive)
            {
                bool ctrlLive = this.ctrlLive;
                if (!ctrlLive && this.ctrlLiveTick > 0)
                    return true;
                return false;
            }
            return true;
        }

        public override byte[] MakeGeneralControlCommand(int tick)
        {
            // The flag is cleared before the tick is decremented. After SetLive sets the tick to
            // 8, eight commands count it down to 0. A ninth command is still sent, with ctrlLive
            // resynced to stateLive, and only then do calls return null.
            if (!updateCtrl)
                return null;
            if (ctrlLiveTick <= 0)
                updateCtrl = false;
            byte[] commond = new byte[4];
            commond[0] = (byte)90;
            commond[1] = (byte)165;
            commond[2] = (byte)0;
            commond[3] = (byte)0;
            if (ctrlLiveTick > 0)
                --ctrlLiveTick;
            else
                ctrlLive = stateLive;
            // Byte 2 carries live in bit 7 and zoom in bits 0-1, and byte 3 carries the gain code
            // in its low 7 bits. For example, live with zoom 2 and no gain gives 130 and 0.
            if (ctrlLive)
                commond[2] |= (byte)128;
            commond[2] |= (byte)(ctrlZoom & 3 & byte.MaxValue);
            commond[3] |= (byte)(ctrlGain & sbyte.MaxValue & byte.MaxValue);
            if (ctrlGain != 0)
                ctrlGain = 0;
            return commond;
        }

        public override void SetDynamicRange(int dr)
        {
            // A new value goes straight to the base setter. A repeated value is sent as value+1
            // first, and the wanted value is scheduled for later. For example, with prev 40, a
            // call with 40 sends 41; MakeEnhanceCommand later calls back with 40, which now
            // differs from 41 and is sent.
            if (dr != this.prevDynamicRange)
            {
                base.SetDynamicRange(dr);
                this.prevDynamicRange = dr;
            }
            else
            {
                this.sendDynamicRangeAgain = true;
                this.destDynamicRange = dr;
                ++this.prevDynamicRange;
                base.SetDynamicRange(this.prevDynamicRange);
            }
        }

        public override void SetHarmonic(bool bHarmornic)
        {
            // Uses the same scheme as SetDynamicRange: a repeated value is sent inverted first,
            // and the wanted value follows after the next non-null enhance command.
            if (bHarmornic != this.prevHarmonic)
            {
                base.SetHarmonic(bHarmornic);
                this.prevHarmonic = bHarmornic;
            }
            else
            {
                this.sendHarmonicAgain = true;
                this.destHarmonic = bHarmornic;
                this.prevHarmonic = !this.prevHarmonic;
                base.SetHarmonic(this.prevHarmonic);
            }
        }

        protected override byte[] MakeEnhanceCommand(int tick)
        {
            byte[] bytes = base.MakeEnhanceCommand(tick);
            if (bytes != null)
            {
                if (this.sendHarmonicAgain)
                {
                    this.SetHarmonic(this.destHarmonic);
                    this.sendHarmonicAgain = false;
                }
                if (this.sendDynamicRangeAgain)
                {
                    this.SetDynamicRange(this.destDynamicRange);
                    this.sendDynamicRangeAgain = false;
                }
            }
            return bytes;
        }

        public override void OnCoreState(byte[] stat)
        {
            bool stateLive = this.stateLive;
            int currentMenu = this.currentMenu;
            // Scans backward from length-12 for the two marker bytes, so the last marker with at
            // least 12 bytes from it wins, and the frame is cut there. Shorter input, or input
            // with no marker, leaves all state unchanged.
            if (stat.Length >= 12)
            {
                int length = stat.Length;
                bool markerFound = false;
                for (int index = length - 12; index >= 0; --index)
                {
                    if (stat[index] == 171 && stat[index + 1] == 186)
                    {
                        markerFound = true;
                        byte[] fromMarker = new byte[length - index];
                        for (int offset = 0; offset < length - index; ++offset)
                            fromMarker[offset] = stat[index + offset];
                        stat = fromMarker;
                        break;
                    }
                }
                if (markerFound)
                {
                    if ((stat[2] & 128) != 0)
                        this.stateLive = true;
                    else
                        this.stateLive = false;
                    // Maps the 6-bit gain 0-63 linearly onto 30-105 with rounding; e.g. 63 gives
                    // 105.5, truncated to 105, and 0 gives 30.
                    int gainBits = stat[4] & 63;
                    this.stateGain = (int)((double)(float)gainBits / 63.0 * 75.0 + 30.0 + 0.5);
                    this.stateZoom = stat[5] & 3;
                    if (stat[6] != 0)
                        this.harmonic = true;
                    else
                        this.harmonic = false;
                    this.dynamicRange = stat[7] & byte.MaxValue;
                    this.currentMenu = stat[3] & byte.MaxValue;
                }
            }
            // Listeners are called only when a value differs from the one saved before parsing.
            if (stateLive != this.stateLive)
            {
                this.OnStateReflect(this.stateLive);
                if (this.theManager != null)
                    this.theManager.OnUSLive(this.stateLive);
            }
            if (currentMenu == this.currentMenu || this.theManager == null)
                return;
            this.theManager.OnUSMenuChanged(this.currentMenu);
        }

        
        
        public override void ExaminationSetting(JObject settings)
        {
            // Keys are applied in the order gain, harmonic, dr, enhance, focus, zoom, and a
            // missing key is skipped. A parse failure or setter exception stops the remaining keys
            // and is passed to USLog.LogInfo.
            int gainTemp = 0;
            try
            {
                gainTemp = GetGain();
                if (settings.ContainsKey("gain"))
                {
                    gainTemp = Int32.Parse(settings["gain"].ToString());
                    SetGain(gainTemp);
                }
                if (settings.ContainsKey("harmonic"))
                {
                    int harmonic = Int32.Parse(settings["harmonic"].ToString());
                    bool isHarmonic = false;
                    // Only 1 means harmonic on and any other number means off. SetHarmonic runs
                    // only when the result differs from the reported state.
                    if (harmonic == 1)
                    {
                        isHarmonic = true;
                    }
                    if (GetHarmonic() != isHarmonic)
                    {
                        SetHarmonic(isHarmonic);
                    }
                }
                if (settings.ContainsKey("dr"))
                {
                    int dr = Int32.Parse(settings["dr"].ToString());
                    SetDynamicRange(dr);
                }
                if (settings.ContainsKey("enhance"))
                {
                    int enhance = Int32.Parse(settings["enhance"].ToString());
                    SetEnhanceLevel(enhance);
                }
                if (settings.ContainsKey("focus"))
                {
                    int focus = Int32.Parse(settings["focus"].ToString());
                    SetFocusPos(focus);
                }
                if (settings.ContainsKey("zoom"))
                {
                    int zoom = Int32.Parse(settings["zoom"].ToString());
                    SetZoom(zoom);
                }
            }
            catch (Exception ex)
            {
                USLog.LogInfo("异常位置：USKeyDriver，详细信息" + ex.ToString());
            }
        }
    }
}
