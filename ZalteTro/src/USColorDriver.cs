/*
 * Extends the enhance driver with two Doppler parameter blocks, one for the color/power region
 * (BC) and one for the spectral gate (BD), and turns incoming frames into mode-specific images.
 * Setters validate values, encode them into the byte fields of theBCParam and theBDParam, raise
 * the matching update flag and, for most, save the accepted value as a probe default; getters
 * decode the bytes back. OnCoreControl runs per tick, and on ticks divisible by 10 MakeBCCommand
 * and MakeBDCommand emit a checksummed packet for any block whose flag is set, then clear it.
 * OnCoreData packages raw data, attaches the current decoded parameters to a color, power or PW
 * image, and hands it to EnhanceFunc under a shared lock. OnCoreConnection replays the stored
 * defaults so both blocks are resent after a connect.
 */
using ZalteTro.Enums;
using ZalteTro.Utils;
using System;
using System.Runtime.InteropServices;

namespace ZalteTro.ZalteTro
{
    public class USColorDriver : USEnhanceDriver
    {
        /// <summary>
        /// Working copy of the BC block; MakeBCCommand sends its byte fields as they are, so each
        /// holds the encoded form (the getters decode it), not the caller's value.
        /// </summary>
        protected BCMODE_PARAM theBCParam = new BCMODE_PARAM();
        /// <summary>
        /// Working copy of the BD block sent by MakeBDCommand; nAngle lives here too but is only
        /// read back into PW images, never sent.
        /// </summary>
        protected BDMODE_PARAM theBDParam = new BDMODE_PARAM();

        /// <summary>
        /// Dirty flags: each BC/BD setter raises its flag, and the matching Make...Command clears
        /// it when it builds a packet, so an unchanged block is not resent.
        /// </summary>
        protected bool updateBCParam;
        protected bool updateBDParam;

        public const int MODE_COLOR = 5;
        public const int MODE_PDI = 6;
        public const int MODE_PW = 7;
        public const int MODE_CD = 8;

        /// <summary>
        /// Values stored in innerMode by SetMode: B and BM use INNER_MODE_B, color and PDI
        /// INNER_MODE_BC, PW INNER_MODE_BD.
        /// </summary>
        protected const int INNER_MODE_B = 0;
        protected const int INNER_MODE_BC = 2;
        protected const int INNER_MODE_BD = 3;

        /// <summary>
        /// Written to ucBCMode through SetBCMode, so these are also the values of the BC mode byte
        /// in the packet.
        /// </summary>
        protected const int INNER_BC_COLOR = 0;
        protected const int INNER_BC_POWER = 1;

        protected int innerMode;            //内部模式
        protected int innerBCMode;          //BC模式

        /// <summary>
        /// When true, line indices passing through the public BC/BD setters and getters are
        /// mirrored with FlipOverLine, while theBCParam and theBDParam keep hardware order.
        /// </summary>
        protected bool enableFlipOver;      //UC侧是否使用颠倒顺序,颠倒顺序后可以为上位机提供方便

        /// <summary>
        /// Set through SetBCParser; OnCoreData dereferences it for color and PDI frames, so it has
        /// to be set before those modes receive data.
        /// </summary>
        internal BCParser theBCParser;

        /// <summary>
        /// Most recent frame built by OnCoreData; EnhanceFunc reads it from the driver instance
        /// passed to it.
        /// </summary>
        private USEnhanceImage theEnhImage;

        internal void SetBCParser(BCParser bcParser)
        {
            theBCParser = bcParser;
        }

        /// <summary>
        /// Records the mode and configures the Doppler path: color and PDI select BC, write the BC
        /// mode byte (0 color, 1 power) and turn harmonic off; PW selects BD and turns harmonic
        /// off; B and BM only set the mode. Any other value is ignored and leaves currentMode as it
        /// was.
        /// </summary>
        public override void SetMode(ProbeMode mode)
        {
            switch (mode)
            {
                case ProbeMode.MODE_B:
                    {
                        currentMode = mode;
                        innerMode = INNER_MODE_B;
                    }
                    break;

                case ProbeMode.MODE_BM:
                    {
                        currentMode = mode;
                        innerMode = INNER_MODE_B;
                    }
                    break;

                case ProbeMode.MODE_COLOR:
                    {
                        currentMode = mode;
                        innerMode = INNER_MODE_BC;
                        innerBCMode = INNER_BC_COLOR;         //BC->彩色,谐波关闭,方向量,方波

                        SetHarmonic(false);
                        SetBCMode(innerBCMode);
                    }
                    break;

                case ProbeMode.MODE_PDI:
                    {
                        currentMode = mode;
                        innerMode = INNER_MODE_BC;
                        innerBCMode = INNER_BC_POWER;         //BC->血流,谐波关闭,能量量,方波

                        SetHarmonic(false);
                        SetBCMode(innerBCMode);
                    }
                    break;

                case ProbeMode.MODE_PW:
                    {
                        currentMode = mode;
                        innerMode = INNER_MODE_BD;

                        SetHarmonic(false);
                    }
                    break;

                default:
                    break;
            }
        }

        public override ProbeMode GetMode()
        {
            return currentMode;
        }

        //设置和获取BC的起始点和体积 换算到ADC点
        public (int, int) SetBCSample(int startpoint, int volume)
        {
            // Clamps the start into [20, sampleCount - 17]; then, if the gate would end past
            // sampleCount - 2 or the volume exceeds a third of sampleCount, nothing is changed and
            // the stored default start and start + volume are returned. Example with sampleCount
            // 512: start 600 becomes 495, and volume 40 gives 535 > 510, so the defaults come
            // back.
            if (startpoint < 20)
            {
                startpoint = 20;
            }
            else if (startpoint >= (theProbe.imagingParameter.sampleCount - 16))
            {
                startpoint = theProbe.imagingParameter.sampleCount - 16 - 1;
            }

            if ((startpoint + volume) > (theProbe.imagingParameter.sampleCount - 2))
            {
                return (TheColorProbe().GetBCDefaultStartPoint(), TheColorProbe().GetBCDefaultStartPoint() + TheColorProbe().GetBCDefaultVolume());
            }
            if (volume > (theProbe.imagingParameter.sampleCount / 3))
            {
                return (TheColorProbe().GetBCDefaultStartPoint(), TheColorProbe().GetBCDefaultStartPoint() + TheColorProbe().GetBCDefaultVolume());
            }

            // Encoded as start/2 - 2 and volume/2 + 4, inverted by GetBCStartPoint and
            // GetBCVolume: start 100 and volume 60 store 48 and 34 and read back as 100 and 60;
            // odd inputs lose one, since 101 also stores 48.
            theBCParam.ucBCStartPoint = (byte)((startpoint / 2 - 2) & 0xff);
            theBCParam.ucBCVolume = (byte)((volume / 2 + 4) & 0xff);

            updateBCParam = true;

            // Picking the focus from the gate centre overwrites ucBCFocusPos and the stored focus
            // default, so an explicit SetBCFocusPos has to come after this call to take effect.
            int focusPos = SelectFocusPos(startpoint, volume);

            SetBCFocusPos(focusPos);

            TheColorProbe().SetBCDefaultStartPoint(startpoint);     //只有设置正确才进行保存和记忆
            TheColorProbe().SetBCDefaultVolume(volume);

            // Returns the accepted gate as start and end sample, not start and volume.
            return (startpoint, startpoint + volume);
        }

        /// <summary>
        /// Returns the index of the probe focus position nearest the gate centre. The centre (start
        /// + volume/2) is scaled by 780000 / sampleRate(zoom) into the units of
        /// colorParameter.focusPos before comparing. Example: sampleRate 1560000 gives factor 0.5,
        /// and start 100 with volume 60 gives centre 130, scaled to 65; with focus positions 40,
        /// 80, 120 the distances are 25, 15, 55, so index 1 is chosen. Ties keep the earlier index,
        /// and with focusCount 0 the result is 0.
        /// </summary>
        protected int SelectFocusPos(int startpoint, int volume)
        {
            int zoom = GetZoom();

            float sRate = theProbe.imagingParameter.sampleRate(zoom);
            float factor = 780000f / sRate;                             //新采样点到老采样点到转换比率

            float fcSample = (startpoint + volume / 2) * factor;        //转换到老采样点

            int focusCount = TheColorProbe().colorParameter.focusCount;
            // Initial minimum; a focus replaces index 0 only when its distance is strictly below
            // the current best.
            float minDis = 100000;
            int minIndex = 0;
            for (int i = 0; i < focusCount; i++)
            {
                float dis = TheColorProbe().colorParameter.focusPos[i] - fcSample;
                if (dis < 0)
                {
                    dis = -dis;
                }
                if (dis < minDis)
                {
                    minIndex = i;
                    minDis = dis;
                }
            }
            return minIndex;
        }

        //设置BC的线范围,覆盖方向的时候要用到
        public (int, int) SetBCLines(int lineStart, int lineEnd)
        {
            // With flip-over on, the pair is mirrored and swapped so start stays below end in
            // hardware order: with lineCount 128, (10, 40) becomes (87, 117). The checks, the
            // stored defaults and the returned pair all use these hardware-order indices.
            if (enableFlipOver)
            {
                int tmpLine = FlipOverLine(lineEnd);

                lineEnd = FlipOverLine(lineStart);
                lineStart = tmpLine;
            }

            // Rejects a start below 0, an end past the last line, or a span outside 16 to 64 lines
            // inclusive, returning the stored default range without touching theBCParam; a
            // reversed pair gives a span under 16 and is rejected as well.
            if (lineStart < 0)
            {
                return (TheColorProbe().GetBCDefaultLineStart(), TheColorProbe().GetBCDefaultLineEnd());
            }
            if (lineEnd > (theProbe.imagingParameter.lineCount - 1))
            {
                return (TheColorProbe().GetBCDefaultLineStart(), TheColorProbe().GetBCDefaultLineEnd());
            }
            if (lineEnd - lineStart + 1 < 16)
            {
                return (TheColorProbe().GetBCDefaultLineStart(), TheColorProbe().GetBCDefaultLineEnd());
            }
            if (lineEnd - lineStart + 1 > 64)
            {
                return (TheColorProbe().GetBCDefaultLineStart(), TheColorProbe().GetBCDefaultLineEnd());
            }

            // The 16 entries sample the range evenly: both ends are exact and entries 1 to 14 are
            // start + i*(end-start)/15 rounded half up. Example: 10 to 40 gives step 2.0 and
            // entries 10, 12, ..., 40; 10 to 30 gives step 1.333, so entry 1 becomes 11.
            theBCParam.ucBCLines[0] = (byte)(lineStart);
            theBCParam.ucBCLines[15] = (byte)(lineEnd);

            float fac = (lineEnd - lineStart) / 15.0f;

            for (int i = 1; i <= 14; i++)
            {
                float calLine = (lineStart + i * fac);
                theBCParam.ucBCLines[i] = (byte)((int)(calLine + 0.5) & 0xff);
            }

            updateBCParam = true;

            TheColorProbe().SetBCDefaultLineStart(lineStart);
            TheColorProbe().SetBCDefaultLineEnd(lineEnd);

            return (lineStart, lineEnd);
        }

        /// <summary>
        /// Only the low byte of focusPos goes into the packet, while the unmasked value is saved as
        /// the default.
        /// </summary>
        public void SetBCFocusPos(int focusPos)
        {
            theBCParam.ucBCFocusPos = (byte)(focusPos & 0xff);

            updateBCParam = true;

            TheColorProbe().SetBCDefaultFocusPos(focusPos);
        }

        /// <summary>
        /// Decodes the steer byte; only the direction survives encoding, so any left steer reads
        /// back as -7 and any right steer as 7.
        /// </summary>
        protected int CodeToSteer(byte code)
        {
            switch (code)
            {
                case 0:             //左偏
                    return -7;

                case 1:             //右偏
                    return 7;

                default:            //正中
                    return 0;
            }
        }

        /// <summary>
        /// Encodes only the sign of steer: -3 and -20 both give 0, so GetBCSteer and GetBDSteer
        /// report -7 afterwards.
        /// </summary>
        protected byte SteerToCode(int steer)
        {
            if (steer < 0)
            {
                return 0x0;
            }
            else if (steer > 0)
            {
                return 0x1;
            }
            else
            {
                return 0x2;
            }
        }

        /// <summary>
        /// Non-linear probes are forced to straight ahead (code 2), and that 0 is what gets saved
        /// as the default.
        /// </summary>
        public void SetBCSteer(int steer)
        {
            if (!theProbe.IsLinearProbe())
            {
                steer = 0;
            }

            theBCParam.ucBCSteer = SteerToCode(steer);

            updateBCParam = true;

            TheColorProbe().SetBCDefaultSteer(steer);
        }

        /// <summary>
        /// Unlike the other BC setters it saves no default; SetMode writes the mode byte when color
        /// or PDI is selected.
        /// </summary>
        protected void SetBCMode(int mode)
        {
            theBCParam.ucBCMode = (byte)mode;

            updateBCParam = true;
        }

        /// <summary>
        /// Only the low byte reaches the packet, so 300 is sent as 44 while the default keeps 300.
        /// </summary>
        public void SetBCGain(int gain)
        {
            theBCParam.ucBCGain = (byte)(gain & 0xff);

            updateBCParam = true;

            TheColorProbe().SetBCDefaultGain(gain);
        }

        /// <summary>
        /// Inverts the start/2 - 2 encoding; after a successful SetBCSample this is the accepted
        /// start rounded down to even.
        /// </summary>
        public int GetBCStartPoint()
        {
            return (((theBCParam.ucBCStartPoint & 0xff) + 2) * 2);
        }

        /// <summary>
        /// Inverts the volume/2 + 4 encoding: stored 34 gives 60.
        /// </summary>
        public int GetBCVolume()
        {
            return (((theBCParam.ucBCVolume & 0xff) - 4) * 2);
        }

        public int GetBCSteer()
        {
            return CodeToSteer(theBCParam.ucBCSteer);
        }

        /// <summary>
        /// With flip-over on, the caller's start is the mirror of the last hardware entry, because
        /// SetBCLines swapped the ends when storing.
        /// </summary>
        public int GetBCLineStart()
        {
            int start = (theBCParam.ucBCLines[0] & 0xff);

            if (enableFlipOver)
            {
                start = (theBCParam.ucBCLines[15] & 0xff);
                start = FlipOverLine(start);
            }
            return start;
        }

        /// <summary>
        /// Counterpart of GetBCLineStart: with flip-over on, entry 0 mirrored gives the caller's
        /// end.
        /// </summary>
        public int GetBCLineEnd()
        {
            int end = (theBCParam.ucBCLines[15] & 0xff);

            if (enableFlipOver)
            {
                end = (theBCParam.ucBCLines[0] & 0xff);
                end = FlipOverLine(end);
            }

            return end;
        }

        /// <summary>
        /// Returns a fresh 16-entry array; with flip-over on the order is reversed and each entry
        /// mirrored, so it runs from the caller's start to end. Example with lineCount 128 and
        /// hardware entries 87 to 117: the result runs 10 to 40.
        /// </summary>
        public int[] GetBCLines()
        {
            int[] lines = new int[16];

            if (enableFlipOver)
            {
                for (int i = 0; i < 16; i++)
                {
                    lines[15 - i] = (theBCParam.ucBCLines[i] & 0xff);
                }
                for (int i = 0; i < 16; i++)
                {
                    lines[i] = FlipOverLine(lines[i]);
                }
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    lines[i] = (theBCParam.ucBCLines[i] & 0xff);
                }
            }

            return lines;
        }

        protected int GetBCMode()
        {
            return theBCParam.ucBCMode;
        }

        public int GetBCGain()
        {
            return (theBCParam.ucBCGain & 0xff);
        }

        public int GetBCFocusPos()
        {
            return (theBCParam.ucBCFocusPos & 0xff);
        }

        //设置BD的线位置,方位角,起始线和体积
        public int SetBDLinePos(int linePos)
        {
            // A negative position is refused and returns -1 with nothing changed; a position past
            // the last line is clamped to LineCount() - 1 before any mirroring. The value returned
            // is the hardware-order line, so with flip-over on and lineCount 128, input 10 returns
            // 117.
            if (linePos < 0)
            {
                return -1;
            }

            if (linePos >= (theProbe.LineCount()))
            {
                linePos = theProbe.LineCount() - 1;
            }

            if (enableFlipOver)
            {
                linePos = FlipOverLine(linePos);
            }

            // The block and default are updated only when the final index lies inside
            // imagingParameter.lineCount; otherwise the index is still returned but nothing is
            // stored.
            if (linePos >= 0 && linePos < theProbe.imagingParameter.lineCount)
            {
                theBDParam.ucBDLinePos = (byte)(linePos);
                updateBDParam = true;

                TheColorProbe().SetBDDefaultLinePos(linePos);          //记住线号,注意存储的线号是修正后的线号,不是用户看到的线号
            }
            return linePos;
        }

        public (int, int) SetBDSample(int startpoint, int volume)
        {
            // Unlike SetBCSample this never rejects: start is clamped to [20, sampleCount - 17]
            // and volume to [16, 255], the range that fits ucBDVolume.
            if (startpoint < 20)
            {
                startpoint = 20;
            }
            else if (startpoint > (theProbe.imagingParameter.sampleCount - 1 - 16))
            {
                startpoint = (theProbe.imagingParameter.sampleCount - 1 - 16);
            }

            if (volume > 255)
            {
                volume = 255;
            }
            else if (volume < 16)
            {
                volume = 16;
            }

            // Start is stored halved with no offset (GetBDStartPoint doubles it back, so odd
            // starts lose one); the volume is stored as given, in display units.
            theBDParam.ucBDStartPoint = (byte)((startpoint / 2) & 0xff);
            theBDParam.ucBDVolume = (byte)((volume) & 0xff);

            updateBDParam = true;

            // Has to run after ucBDVolume is written, since GetBDVolumeInSample reads the stored
            // byte; the sample count, not the display volume, drives focus selection and the
            // returned end. Example: volume 100 with abstractRate 8 gives 13 samples.
            int realVolume = GetBDVolumeInSample();
            int focusPos = SelectFocusPos(startpoint, realVolume);
            SetBDFocusPos(focusPos);

            TheColorProbe().SetBDDefaultStartPoint(startpoint);
            TheColorProbe().SetBDDefaultVolume(volume);

            return (startpoint, startpoint + realVolume);
        }

        /// <summary>
        /// Same rule as SetBCSteer: non-linear probes get the centre code and a saved steer of 0.
        /// </summary>
        public void SetBDSteer(int steer)
        {
            if (!theProbe.IsLinearProbe())
            {
                steer = 0;
            }

            theBDParam.ucBDSteer = SteerToCode(steer);

            updateBDParam = true;

            TheColorProbe().SetBDDefaultSteer(steer);
        }

        /// <summary>
        /// Only the low byte goes into the packet; the default keeps the full value.
        /// </summary>
        public void SetBDDynamicRange(int dynamicRange)
        {
            theBDParam.ucBDDynamicRange = (byte)(dynamicRange & 0xff);

            updateBDParam = true;

            TheColorProbe().SetBDDefaultDynamicRange(dynamicRange);
        }

        public void SetBDFocusPos(int focusPos)
        {
            theBDParam.ucBDFocusPos = (byte)(focusPos & 0xff);

            updateBDParam = true;

            TheColorProbe().SetBDDefaultFocusPos(focusPos);
        }

        public void SetBDGain(int gain)
        {
            theBDParam.ucBDGain = (byte)(gain & 0xff);

            updateBDParam = true;

            TheColorProbe().SetBDDefaultGain(gain);
        }

        /// <summary>
        /// Sets no update flag because nAngle is not part of the BD packet; it only travels into PW
        /// images through GetBDAngle.
        /// </summary>
        public void SetBDAngle(int angle)
        {
            theBDParam.nAngle = angle;

            TheColorProbe().SetBDDefaultAngle(angle);
        }

        /// <summary>
        /// Undoes the mirroring SetBDLinePos applied, so the caller sees its own line index back.
        /// </summary>
        public int GetBDLinePos()
        {
            int pos = (theBDParam.ucBDLinePos & 0xff);

            if (enableFlipOver)
            {
                pos = FlipOverLine(pos);
            }

            return pos;
        }

        public int GetBDStartPoint()
        {
            return ((theBDParam.ucBDStartPoint & 0xff) * 2);
        }

        public int GetBDVolume()
        {
            return ((theBDParam.ucBDVolume & 0xff));            //这个体积是提供给上位机显示的长度,需要转换
        }

        /// <summary>
        /// Converts the stored display volume to samples by dividing by abstractRate at the current
        /// zoom, rounding to nearest: 100 with factor 8 gives (100 + 4) / 8 = 13. Because it reads
        /// the current zoom, the result follows zoom changes made after the gate was set.
        /// </summary>
        public int GetBDVolumeInSample()
        {
            int volume = (theBDParam.ucBDVolume & 0xff);
            int zoom = GetZoom();
            int factor = theProbe.imagingParameter.abstractRate[zoom];

            return (volume + factor / 2) / factor;
        }

        public int GetBDSteer()
        {
            return CodeToSteer(theBDParam.ucBDSteer);
        }

        public int GetBDGain()
        {
            return (theBDParam.ucBDGain & 0xff);
        }

        public int GetBDFocusPos()
        {
            return (theBDParam.ucBDFocusPos & 0xff);
        }

        public int GetBDAngle()
        {
            return theBDParam.nAngle;
        }

        public void EnableFlipOver(bool enable)
        {
            enableFlipOver = enable;
        }

        public bool IsFlipOver()
        {
            return enableFlipOver;
        }

        /// <summary>
        /// Mirrors an index about the centre of the line range; applying it twice gives the
        /// original, e.g. 0 and 127 swap when lineCount is 128.
        /// </summary>
        protected int FlipOverLine(int line)
        {
            return theProbe.imagingParameter.lineCount - 1 - line;
        }

        /// <summary>
        /// Casts the shared probe; a probe that is not a USColorProbe throws InvalidCastException
        /// here, so this driver needs a color-capable probe.
        /// </summary>
        public USColorProbe TheColorProbe()
        {
            return (USColorProbe)theProbe;
        }

        /// <summary>
        /// After the base handling, a connect replays every stored BC and BD default through the
        /// public setters, which re-encodes them and raises both update flags so the next eligible
        /// ticks resend both blocks.
        /// </summary>
        public override void OnCoreConnection(bool isConn)
        {
            base.OnCoreConnection(isConn);

            if (isConn)
            {
                // All defaults are read up front because the setters below overwrite them as they
                // run; SetBCSample, for one, saves a new focus default.
                int bcStart = TheColorProbe().GetBCDefaultStartPoint();
                int bcVolume = TheColorProbe().GetBCDefaultVolume();
                int bcLineStart = TheColorProbe().GetBCDefaultLineStart();
                int bcLineEnd = TheColorProbe().GetBCDefaultLineEnd();
                int bcGain = TheColorProbe().GetBCDefaultGain();
                int bcSteer = TheColorProbe().GetBCDefaultSteer();
                int bcFocus = TheColorProbe().GetBCDefaultFocusPos();

                SetBCSample(bcStart, bcVolume);
                SetBCLines(bcLineStart, bcLineEnd);
                SetBCGain(bcGain);
                SetBCSteer(bcSteer);
                // Applied after SetBCSample because that call picks its own focus from the gate;
                // this puts back the focus read before it was overwritten.
                SetBCFocusPos(bcFocus);

                int bdStart = TheColorProbe().GetBDDefaultStartPoint();
                int bdVolume = TheColorProbe().GetBDDefaultVolume();
                int bdLine = TheColorProbe().GetBDDefaultLinePos();
                int bdSteer = TheColorProbe().GetBDDefaultSteer();
                int bdGain = TheColorProbe().GetBDDefaultGain();
                int bdAngle = TheColorProbe().GetBDDefaultAngle();
                int bdDynamicRange = TheColorProbe().GetBDDefaultDynamicRange();
                int bdFocusPos = TheColorProbe().GetBDDefaultFocusPos();

                SetBDSample(bdStart, bdVolume);
                SetBDSteer(bdSteer);
                SetBDLinePos(bdLine);
                SetBDGain(bdGain);
                SetBDAngle(bdAngle);
                SetBDDynamicRange(bdDynamicRange);
                // Same ordering reason as the BC focus: SetBDSample has already picked and saved a
                // focus, and this restores the value read earlier.
                SetBDFocusPos(bdFocusPos);
            }
        }

        /// <summary>
        /// Appends the BC and BD packets to the base control bytes each tick; on most ticks both
        /// builders return null, since they act only on ticks divisible by 10 with a pending
        /// change.
        /// </summary>
        public override byte[] OnCoreControl(int tick)
        {
            byte[] rb1 = base.OnCoreControl(tick);

            byte[] rb2 = MakeBCCommand(tick);

            byte[] rb3 = MakeBDCommand(tick);

            rb1 = LinkByteArray(rb1, rb2);
            rb1 = LinkByteArray(rb1, rb3);

            return rb1;
        }

        /// <summary>
        /// ORs a Doppler mode code into bits 2-3 of byte 2 of the base command: 2 for color and PDI
        /// (0x08), 3 for PW (0x0C); other modes add nothing. A null command or one shorter than 4
        /// bytes passes through untouched.
        /// </summary>
        public override byte[] MakeGeneralControlCommand(int tick)
        {
            byte[] rb = base.MakeGeneralControlCommand(tick);

            if (rb != null && rb.Length >= 4)
            {
                byte secondByte = 0;

                switch (currentMode)
                {
                    case ProbeMode.MODE_COLOR:
                    case ProbeMode.MODE_PDI:
                        {
                            secondByte = 0x2;
                        }
                        break;

                    case ProbeMode.MODE_PW:
                        {
                            secondByte = 0x3;
                        }
                        break;
                }

                rb[2] |= (byte)(secondByte << 2);
            }
            return rb;
        }

        /// <summary>
        /// Builds a 32-byte BC packet when the tick is a multiple of 10 and a change is pending; a
        /// change made on another tick stays pending until the next multiple. Bytes 0-1 are fixed,
        /// 2-3 hold version and revision, 4-9 the parameters, 10-14 zero, 15 the checksum and 16-31
        /// the line entries.
        /// </summary>
        protected virtual byte[] MakeBCCommand(int tick)           //BC控制命令
        {
            if (tick % 10 != 0)
            {
                return null;
            }
            if (!updateBCParam)
            {
                return null;
            }
            updateBCParam = false;
            byte[] rb = new byte[32];
            rb[0] = 0x58;
            rb[1] = 0x85;
            rb[2] = theBCParam.ucVersion;
            rb[3] = theBCParam.ucRevision;
            rb[4] = theBCParam.ucBCStartPoint;
            rb[5] = theBCParam.ucBCVolume;
            rb[6] = theBCParam.ucBCFocusPos;
            rb[7] = theBCParam.ucBCSteer;
            rb[8] = theBCParam.ucBCMode;
            rb[9] = theBCParam.ucBCGain;
            for (int i = 10; i <= 14; i++)
            {
                rb[i] = 0x00;
            }
            // rb[15] is still 0 here, so this sums bytes 0-14; storing the negated low byte makes
            // bytes 0-15 add to 0 mod 256. Example: a sum of 0x1A3 keeps 0xA3 and gives a checksum
            // of 0x5D. The line entries are appended afterwards and are not covered.
            int nSum = 0;
            for (int i = 0; i <= 15; i++)
            {
                nSum += rb[i] & 0xff;
            }
            nSum = nSum & 0xff;
            rb[15] = (byte)((0 - nSum) & 0xff);        //校验和,不参与运算
            for (int i = 0; i < 16; i++)
            {
                rb[16 + i] = theBCParam.ucBCLines[i];
            }

            return rb;
        }

        /// <summary>
        /// Same scheme as MakeBCCommand in 16 bytes: fixed bytes 0-1, version and revision, the
        /// seven BD parameters in 4-10, zeros in 11-14 and the checksum in 15; nAngle and
        /// ucReserved are not sent.
        /// </summary>
        protected virtual byte[] MakeBDCommand(int tick)           //BD控制命令
        {
            if (tick % 10 != 0)
            {
                return null;
            }
            if (!updateBDParam)
            {
                return null;
            }
            updateBDParam = false;
            byte[] rb = new byte[16];
            rb[0] = 0x59;
            rb[1] = 0x95;
            rb[2] = theBDParam.ucVersion;
            rb[3] = theBDParam.ucRevision;
            rb[4] = theBDParam.ucBDLinePos;
            rb[5] = theBDParam.ucBDSteer;
            rb[6] = theBDParam.ucBDStartPoint;
            rb[7] = theBDParam.ucBDVolume;
            rb[8] = theBDParam.ucBDDynamicRange;
            rb[9] = theBDParam.ucBDFocusPos;
            rb[10] = theBDParam.ucBDGain;
            for (int i = 11; i <= 14; i++)
            {
                rb[i] = 0x00;
            }
            int nSum = 0;
            for (int i = 0; i <= 15; i++)
            {
                nSum += rb[i] & 0xff;
            }
            nSum = nSum & 0xff;
            rb[15] = (byte)((0 - nSum) & 0xff);        //校验和,不参与运算

            return rb;
        }

        /// <summary>
        /// Static, so it serialises EnhanceFunc across every driver instance in the process, not
        /// only this one.
        /// </summary>
        private static object mylock = new object();

        /// <summary>
        /// Per frame: drop while frozen, package the bytes, drop incomplete results, switch the PW
        /// audio player to match the mode, build the mode's image type with the current decoded BC
        /// or BD parameters, copy the shared imaging settings, then enhance and deliver it only if
        /// the frame size equals lineCount * sampleCount.
        /// </summary>
        public override void OnCoreData(byte[] data)
        {
            if (JitFreeze())                        //在卡顿,需要跳帧的时候,返回
            {
                return;
            }

            // Frames whose packaged length is below 2 are dropped; lengths 2 and 3 are filtered
            // per mode below.
            int length = thePackager.Package(data);
            if (length < 2)
            {
                return;
            }

            byte[] frameData = thePackager.RawData();
            // Defect recovery happens before any image is built, so every mode receives the
            // repaired scan data.
            frameData = theProbe.RecoverDefect(frameData);

            byte[] suffixData = thePackager.SuffixData();

            USEnhanceImage enhImage = null;

            ProbeMode mode = GetMode();

            // Toggled on every frame that passes the checks above, so leaving PW disables audio on
            // the next such frame.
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
                if (length == 3)              //进帧和出帧的时候,后缀长度为3
                {
                    return;
                }

                enhImage = new USEnhanceImage();
            }
            else
            {
                if (length == 2)              //BC或者BD没有后缀,只有扫描线,没有解析后向图像的信息,不进行入帧操作
                {
                    return;
                }

                if (mode == ProbeMode.MODE_COLOR)           //彩色成像
                {
                    USColorImage colorImage = new USColorImage();
                    enhImage = colorImage;
                    USRawColor rawColor = new USRawColor();                 //提供参数表,处理后得到彩色平面的信息
                    rawColor.sampleStart = GetBCStartPoint();
                    rawColor.sampleEnd = GetBCStartPoint() + GetBCVolume();
                    rawColor.steerDegree = GetBCSteer();
                    rawColor.lines = GetBCLines();
                    rawColor.gain = GetBCGain();
                    rawColor.focusPos = GetBCFocusPos();
                    rawColor.lineStart = GetBCLineStart();
                    rawColor.lineEnd = GetBCLineEnd();
                    rawColor = theBCParser.ParseRawColor(rawColor, suffixData);       //解析ParseRawColor
                    colorImage.rawColor = rawColor;             //解析好的帧图像,这里再没有后处理

                }
                else if (mode == ProbeMode.MODE_PDI)          //血流成像
                {
                    USPowerImage powerImage = new USPowerImage();
                    enhImage = powerImage;
                    USRawPower rawPower = new USRawPower();
                    rawPower.sampleStart = GetBCStartPoint();
                    rawPower.sampleEnd = GetBCStartPoint() + GetBCVolume();
                    rawPower.steerDegree = GetBCSteer();
                    rawPower.lines = GetBCLines();
                    rawPower.gain = GetBCGain();
                    rawPower.focusPos = GetBCFocusPos();
                    rawPower.lineStart = GetBCLineStart();
                    rawPower.lineEnd = GetBCLineEnd();
                    rawPower = theBCParser.ParseRawPower(rawPower, suffixData);
                    powerImage.rawPower = rawPower;             //解析好的帧图像,这里再没有后处理

                }
                else if (mode == ProbeMode.MODE_PW)           //频谱成像
                {
                    USPWImage pwImage = new USPWImage();
                    enhImage = pwImage;
                    // The suffix is read again with the PW-specific call; it needs at least 16384
                    // bytes, 4096 audio bytes followed by 12288 spectrum bytes, or the copies
                    // below index past its end.
                    suffixData = thePackager.SuffixDataForPW();  //重新解析一次,这次pw的时候,效率会有点低

                    USRawPw rawPw = new USRawPw();

                    byte[] audioBytes = new byte[4096];
                    for (int i = 0; i < 4096; i++)
                    {
                        audioBytes[i] = suffixData[i];
                    }
                    rawPw.PrepareAudioData(audioBytes);

                    int zoom = GetZoom();
                    int sampleRate = TheColorProbe().colorParameter.PRF[zoom];      //这个采样率太低,返回这个信息的作用不大,目的是为了换算线宽度

                    rawPw.audioSampleRate = sampleRate;

                    byte[] pwBytes = new byte[12288];
                    for (int i = 0; i < 12288; i++)
                    {
                        pwBytes[i] = suffixData[4096 + i];
                    }

                    // The shared generator is reset with the current PRF before this frame's
                    // spectrum bytes are passed in.
                    PWGenerator pwGenerator = PWGenerator.GetInstance();
                    pwGenerator.ResetBuffer(sampleRate);
                    rawPw.pwWaveData = pwGenerator.FlushSuffix(pwBytes);

                    // Line count is half the PRF value and each line is 128 long; a PRF of 4000
                    // gives 2000 lines.
                    rawPw.pwLineCount = sampleRate / 2;
                    rawPw.pwLineLength = 128;

                    // Gate geometry uses the sample-unit volume, not the stored display volume.
                    rawPw.sampleStart = GetBDStartPoint();
                    rawPw.sampleVolume = GetBDVolumeInSample();
                    rawPw.sampleEnd = rawPw.sampleStart + rawPw.sampleVolume;

                    rawPw.linePos = GetBDLinePos();
                    rawPw.steerDegree = GetBDSteer();
                    rawPw.angle = GetBDAngle();
                    rawPw.gain = GetBDGain();
                    rawPw.focusPos = GetBDFocusPos();

                    pwImage.rawPW = rawPw;

                }
                else
                {
                    // Modes without a Doppler image type produce no frame.
                    return;
                }
            }

            enhImage.timeCap = thePackager.CaptureTime();
            enhImage.probeCap = theProbe;
            enhImage.zoom = GetZoom();
            enhImage.gain = GetGain();
            enhImage.dynamicRange = GetDynamicRange();
            enhImage.harmonic = GetHarmonic();
            enhImage.focusPos = GetFocusPos();
            enhImage.enhanceLevel = GetEnhanceLevel();

            enhImage.rawData = frameData;

            // Stored before the size check, so a rejected frame still replaces theEnhImage but is
            // neither enhanced nor delivered.
            theEnhImage = enhImage;

            if ((theProbe.imagingParameter.lineCount <= 0) ||
                (theProbe.imagingParameter.sampleCount <= 0) ||
                (theProbe.imagingParameter.lineCount * theProbe.imagingParameter.sampleCount != frameData.Length))          //过滤
            {
                return;
            }

            // Runs on the calling thread and blocks while another driver holds mylock.
            EnhanceFunc(this);
        }

        /// <summary>
        /// Takes the driver as Object and casts it; the local theManager is the driver, while
        /// theManager.theManager receives finished images. theEnhImage is passed to the base
        /// Enhance step with its raw data, dimensions, enhancement level and mode; in BM mode only
        /// the extracted BM image is delivered, and nothing when extraction returns null.
        /// </summary>
        protected static void EnhanceFunc(Object driver)
        {
            lock (mylock)
            {
                USColorDriver theManager = (USColorDriver)driver;
                USEnhanceDriver.Enhance(theManager.theEnhImage.rawData, theManager.theProbe.imagingParameter.sampleCount,
                    theManager.theProbe.imagingParameter.lineCount, theManager.GetEnhanceLevel(), theManager.getEnhanceMode(), theManager.theEnhImage);

                if (theManager.currentMode == ProbeMode.MODE_BM)
                {
                    USBMImage bmImage = USBMImage.MakeBMImage(theManager.theEnhImage, theManager.GetBMLine());        //从一版图像里面抽取符合要求的线
                    if (bmImage != null)
                    {
                        if (theManager.theManager != null)
                        {
                            theManager.theManager.OnUSImage(bmImage);
                        }
                    }
                }
                else
                {
                    if (theManager.theManager != null)
                    {
                        theManager.theManager.OnUSImage(theManager.theEnhImage);
                    }
                }
            }
        }

        public override void OnCoreState(byte[] stat)
        {
            base.OnCoreState(stat);
        }

        /// <summary>
        /// Harmonic availability follows the probe's color parameter flags: the BC flag for color
        /// and PDI, the BD flag for PW; every other mode reports true.
        /// </summary>
        public override bool isHarmonicAvailable()
        {
            USColorProbe imager = (USColorProbe)theProbe;

            if (currentMode == ProbeMode.MODE_COLOR || currentMode == ProbeMode.MODE_PDI)
            {
                return imager.colorParameter.bcHarmonicAvailable;
            }
            else if (currentMode == ProbeMode.MODE_PW)
            {
                return imager.colorParameter.bdHarmonicAvailable;
            }

            return true;
        }

        /// <summary>
        /// Field order follows packet bytes 2-9 and 16-31 built by MakeBCCommand, which copies
        /// fields one by one; ucReserved is not copied and zeros are sent in its place. ucBCMode
        /// holds INNER_BC_COLOR or INNER_BC_POWER as written by SetMode.
        /// </summary>
        public class BCMODE_PARAM
        {
            public byte ucVersion;										        		//版本
            public byte ucRevision;										                //修订版本
            public byte ucBCStartPoint;									                //BC采样起点/2-2
            public byte ucBCVolume;										                //BC体积/2+4
            public byte ucBCFocusPos;									                //BC聚焦位置
            public byte ucBCSteer;										                //BC声束偏转 00->左偏 01->右偏 10->正中
            public byte ucBCMode;										                //BC模式 00->彩色模式 01->能量模式 10->方向模式
            public byte ucBCGain;										                //BC增益
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ucReserved = new byte[4];	        	//保留字节 4个
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ucBCLines = new byte[16];			            //BC线组 16个线
        }

        /// <summary>
        /// Bytes 4-10 of the BD packet come from the seven parameter fields in order; nAngle and
        /// ucReserved stay local.
        /// </summary>
        public class BDMODE_PARAM
        {
            public byte ucVersion;   										            //版本
            public byte ucRevision;  										            //修订版本
            public byte ucBDLinePos; 										            //BD位置线
            public byte ucBDSteer;										                //BD声束偏转  00->左偏 01->右偏
            public byte ucBDStartPoint;   										        //BD开始位置/2
            public byte ucBDVolume;   											        //BD体积
            public byte ucBDDynamicRange;   								            //BD动态范围
            public byte ucBDFocusPos;										            //BD聚焦位置
            public byte ucBDGain;    										            //BD增益
            public int nAngle;  			                                            //BD角度
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] ucReserved = new byte[3];          	//保留字节
        }

        /// <summary>
        /// Applies only the keys for the current mode, so BC keys are ignored outside color and PDI
        /// and BD keys outside PW; paired keys need both present. A value int.Parse cannot read
        /// throws, the catch rethrows it, and settings applied before it remain in effect.
        /// </summary>
        public override void ExaminationSetting(Newtonsoft.Json.Linq.JObject settings)           //有些值需要进行一些换算
        {
            base.ExaminationSetting(settings);
            try
            {
                ProbeMode mode = GetMode();
                if (mode == ProbeMode.MODE_COLOR || mode == ProbeMode.MODE_PDI)
                {
                    if (settings.ContainsKey("COLOR_BC_GAIN"))                                       //BC增益(0-100)
                    {
                        int COLOR_BC_GAIN = int.Parse(settings["COLOR_BC_GAIN"].ToString());
                        SetBCGain(COLOR_BC_GAIN);
                    }
                    // Goes through SetBCLines, so a rejected range leaves the previous lines in
                    // place.
                    if (settings.ContainsKey("COLOR_BC_LINE_START") && settings.ContainsKey("COLOR_BC_LINE_END")) //BC线组起始位置与结束位置
                    {
                        int COLOR_BC_LINE_START = int.Parse(settings["COLOR_BC_LINE_START"].ToString());
                        int COLOR_BC_LINE_END = int.Parse(settings["COLOR_BC_LINE_END"].ToString());
                        SetBCLines(COLOR_BC_LINE_START, COLOR_BC_LINE_END);
                    }
                    if (settings.ContainsKey("COLOR_BC_STEER"))           //BC声束偏转
                    {
                        int COLOR_BC_STEER = int.Parse(settings["COLOR_BC_STEER"].ToString());
                        SetBCSteer(COLOR_BC_STEER);
                    }
                    // SetBCSample chooses the focus from the new gate; this branch has no BC focus
                    // key to override it.
                    if (settings.ContainsKey("COLOR_BC_VOLUME") && settings.ContainsKey("COLOR_BC_START_POINT"))	//BC采样体积与起始位置
                    {
                        int COLOR_BC_VOLUME = int.Parse(settings["COLOR_BC_VOLUME"].ToString());
                        int COLOR_BC_START_POINT = int.Parse(settings["COLOR_BC_START_POINT"].ToString());
                        SetBCSample(COLOR_BC_START_POINT, COLOR_BC_VOLUME);
                    }
                }
                else if (mode == ProbeMode.MODE_PW)
                {
                    if (settings.ContainsKey("COLOR_BD_STEER_INDEX"))                                //BD声束偏转
                    {
                        int COLOR_BD_STEER_INDEX = int.Parse(settings["COLOR_BD_STEER_INDEX"].ToString().ToString());
                        SetBDSteer(COLOR_BD_STEER_INDEX);
                    }
                    // SetBDSample picks and saves a focus here; a COLOR_BD_FOCUS_POS key later in
                    // this branch overrides it.
                    if (settings.ContainsKey("COLOR_BD_START_POINT") && settings.ContainsKey("COLOR_BD_VOLUME"))  //BD采样体积与起始位置
                    {
                        int COLOR_BD_START_POINT = int.Parse(settings["COLOR_BD_START_POINT"].ToString());
                        int COLOR_BD_VOLUME = int.Parse(settings["COLOR_BD_VOLUME"].ToString());
                        SetBDSample(COLOR_BD_START_POINT, COLOR_BD_VOLUME);
                    }
                    // SetBDLinePos refuses any negative value, so -1 leaves the line position
                    // unchanged.
                    if (settings.ContainsKey("COLOR_BD_LINE_POS"))                                  //BD位置线(样例参数变化后数值变为-1)
                    {
                        int COLOR_BD_LINE_POS = int.Parse(settings["COLOR_BD_LINE_POS"].ToString());
                        SetBDLinePos(COLOR_BD_LINE_POS);
                    }
                    if (settings.ContainsKey("COLOR_BD_GAIN"))                                      //BD增益
                    {
                        int COLOR_BD_GAIN = int.Parse(settings["COLOR_BD_GAIN"].ToString());
                        SetBDGain(COLOR_BD_GAIN);
                    }
                    if (settings.ContainsKey("COLOR_BD_ANGLE"))                                    //BD角度
                    {
                        int COLOR_BD_ANGLE = int.Parse(settings["COLOR_BD_ANGLE"].ToString());
                        SetBDAngle(COLOR_BD_ANGLE);
                    }
                    if (settings.ContainsKey("COLOR_BD_DYNAMIC_RANGE"))                            //BD动态范围(0-30)
                    {
                        int COLOR_BD_DYNAMIC_RANGE = int.Parse(settings["COLOR_BD_DYNAMIC_RANGE"].ToString());
                        SetBDDynamicRange(COLOR_BD_DYNAMIC_RANGE);
                    }
                    if (settings.ContainsKey("COLOR_BD_FOCUS_POS"))                                 //BD聚焦位置(声束深度)(0-100)
                    {
                        int COLOR_BD_FOCUS_POS = int.Parse(settings["COLOR_BD_FOCUS_POS"].ToString());
                        SetBDFocusPos(COLOR_BD_FOCUS_POS);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
