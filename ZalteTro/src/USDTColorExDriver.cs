/*
 * Tracks which of two transducers the hardware reports as active, rebuilds the driver's processing
 * objects when that changes, and sends transducer-select commands when asked. Status arrives
 * through OnCoreState or onNTCoreState. A change in the reported index calls switchTransducer,
 * which takes the packager, processors and parameter objects from a freshly made driver for that
 * transducer, and then notifies the manager. setTransducerIndex arms a five-call countdown.
 * OnCoreControl and onNTCoreControl then append one select command per call until the countdown
 * reaches zero. isNTDriver chooses between the two packet formats.
 */
using System;

namespace ZalteTro.ZalteTro
{
    public class USDTColorExDriver : USColorExDriver
    {

        /// <summary>
        /// Last transducer index taken from a status packet; each new status is compared with it to
        /// detect a switch.
        /// </summary>
        internal int currentTransIndex = 0;

        /// <summary>
        /// Number of control calls that will still append the select command; zero means none are
        /// sent.
        /// </summary>
        int destTransducerCommandTick = 0;
        int _destTransducerIndex = 0;
        public int destTransducerIndex { get { return _destTransducerIndex; } set { _destTransducerIndex = value; } }

        public override void OnCoreState(byte[] stat)
        {
            // Only packets of at least four bytes starting 0x5A 0xA5 are inspected; any other
            // packet goes straight to the base handler.
            if (stat.Length >= 4 && stat[0] == 0x5A &&
               stat[1] == (byte)0xA5)
            {
                int old = currentTransIndex;
                int index = 0;
                // Bit 0x40 of byte 2 picks the transducer: stat[2] = 0x41 gives index 1, 0x01
                // gives index 0.
                if ((stat[2] & 0x40) != 0)
                    index = 1;
                else
                    index = 0;
                // Rebuilding only on a change keeps repeated identical status packets from
                // recreating the driver each time.
                if (old != index)
                {
                    switchTransducer(index);
                    // 通知刷新探头
                    USManager man = USManager.GetInstance();
                    man?.OnRefreshProbe(index);
                }
            }
            base.OnCoreState(stat);
        }

        Object lockswitch = new Object();
        /// <summary>
        /// Holds lockswitch while currentTransIndex and the whole set of processing objects are
        /// replaced together. The new driver is connected before its objects are copied in. Setting
        /// the update flags makes the adopted parameters be resent.
        /// </summary>
        internal void switchTransducer(int transIndex)
        {
            lock (lockswitch)
            {
                currentTransIndex = transIndex;

                USDTColorExProbe dtprobe = (USDTColorExProbe)theProbe;
                dtprobe.switchTransducer(transIndex);
                USColorExDriver driver = (USColorExDriver)dtprobe.MakeDriver();
                driver.OnCoreConnection(true);

                thePackager = driver.thePackager;
                theReverter = driver.theReverter;
                theCompounder = driver.theCompounder;
                theBCProcor = driver.theBCProcor;
                setEnhanceMode(driver.getEnhanceMode());
                theEnhanceParameters = driver.theEnhanceParameters;
                theBCParam = driver.theBCParam;
                theBDParam = driver.theBDParam;

                theEnhanceParameters.setUpdateCommand(true);
                theBCParam.setUpdateCommand(true);
                theBDParam.setUpdateCommand(true);

                USColorExProbe probe = (USColorExProbe)theProbe;
                // The new driver's harmonic is switched off when the probe lacks harmonic support
                // for the current colour, PDI or PW mode.
                if (currentMode == Enums.ProbeMode.MODE_COLOR ||
                    currentMode == Enums.ProbeMode.MODE_PDI)
                {
                    if (!probe.colorParameter.bcHarmonicAvailable)
                        driver.SetHarmonic(false);
                }
                else if (currentMode == Enums.ProbeMode.MODE_PW)
                {
                    if (!probe.colorParameter.bdHarmonicAvailable)
                        driver.SetHarmonic(false);
                }
            }

        }

        public override byte[] OnCoreControl(int tick)
        {
            int length = 0;
            // The base command comes first and the transducer command follows; either may be null,
            // and if both are, an empty array is returned.
            byte[] baseCmd = base.OnCoreControl(tick);
            if (baseCmd != null)
                length = baseCmd.Length;

            byte[] transCmd = makeTransducerCommandCommand(tick);
            if (transCmd != null)
                length += transCmd.Length;

            byte[] cmd = new byte[length];
            if (baseCmd != null)
                Array.Copy(baseCmd, 0, cmd, 0, baseCmd.Length);
            if (transCmd != null)
                Array.Copy(transCmd, 0, cmd, baseCmd != null ? baseCmd.Length : 0, transCmd.Length);

            return cmd;
        }

        public bool setTransducerIndex(int transIndex)
        {
            bool neq = false;
            // Only indexes 0 and 1 are accepted; any other value returns false and arms nothing.
            if (transIndex < 0 || transIndex > 1)
                return neq;
            if (destTransducerIndex != transIndex)
                neq = true;
            // The countdown is rearmed even when the index is unchanged; the return value only
            // reports whether the target differed.
            this.destTransducerCommandTick = 5;
            this.destTransducerIndex = transIndex;
            return neq;
        }

        private byte[] makeTransducerCommandCommand(int tick)
        {
            if (isNTDriver())
            {
                return nt_makeTransCmd(tick);
            }
            else
            {
                return df_makeTransCmd(tick);
            }
        }

        private byte[] df_makeTransCmd(int tick)
        {
            if (destTransducerCommandTick <= 0)
                return null;
            destTransducerCommandTick--;
            // Short format: marker bytes 0x57 0x75, with the index in the low two bits of byte 2.
            byte[] cmd = new byte[] { 0x57, 0x75, 0, 0 };
            cmd[2] = (byte)(this.destTransducerIndex & 0x3);
            return cmd;
        }

        private byte[] nt_makeTransCmd(int tick)
        {

            if (destTransducerCommandTick <= 0)
                return null;
            destTransducerCommandTick--;
            // Twelve-byte frame: byte 4 holds its own length, byte 9 the index, and byte 5 the
            // checksum.
            byte[] cmd = new byte[12];
            cmd[0] = (byte)0x55;
            cmd[1] = (byte)0xaa;
            cmd[2] = (byte)0xff;
            cmd[3] = (byte)0x00;
            cmd[4] = (byte)cmd.Length;
            cmd[5] = (byte)0;
            cmd[6] = (byte)1;
            cmd[7] = (byte)0;
            cmd[8] = (byte)1;

            cmd[9] = (byte)(this.destTransducerIndex & 0x3);

            cmd[10] = (byte)0x00;
            cmd[11] = (byte)0x00;

            // Byte 5 is zeroed before summing, then set to the negated byte sum mod 256, so the
            // whole frame sums to 0 mod 256. For index 0 the sum is 524, the checksum is 244, and
            // the total is 768.
            cmd[5] = (byte)0;
            int sum = 0;
            for (int i = 0; i < cmd.Length; i++)
                sum += cmd[i];
            sum = -sum;
            sum = sum & 0xff;
            cmd[5] = (byte)sum;
            return cmd;
        }

        public override byte[] makeBCCommand(int tick)
        {
            // Runs only every fifth tick. Flip-over correction uses the line count of the active
            // transducer's probe.
            if (tick % 5 != 0) return null;

            USColorExProbe probe;
            probe = ((USDTColorExProbe)theProbe).currentProbe;

            if (probe.needCorrectFlipOver())
            {
                int lcount = probe.LineCount();
                theBCParam.CorrectFlipOver(true, lcount);
            }
            else
                theBCParam.CorrectFlipOver(false, 0);

            if (isNTDriver())
            {
                return theBCParam.makeCommand_NT();
            }
            else
            {
                return theBCParam.MakeCommand();
            }
        }

        public override byte[] makeBDCommand(int tick)
        {
            // Same tick spacing and flip-over handling as makeBCCommand, applied to the BD
            // parameters.
            if (tick % 5 != 0) return null;

            USColorExProbe probe;
            probe = ((USDTColorExProbe)theProbe).currentProbe;

            if (probe.needCorrectFlipOver())
            {
                int lcount = probe.LineCount();
                theBDParam.CorrectFlipOver(true, lcount);
            }
            else
                theBDParam.CorrectFlipOver(false, 0);

            if (isNTDriver())
                return theBDParam.MakeCommand_NT();
            else
                return theBDParam.MakeCommand();
        }

        public override void onNTCoreState(byte[] stat)
        {
            // NT status is handled only when it is exactly 512 bytes long. Byte 8 is used whole as
            // the index, so any value other than the current one triggers a switch.
            if (stat.Length == 512)
            {
                int old = currentTransIndex;
                int index = stat[8] & 255;
                if (old != index)
                {
                    switchTransducer(index);

                    // 通知刷新探头
                    if (theManager != null)
                        theManager.OnRefreshProbe(index);
                }
            }
            base.onNTCoreState(stat);
        }


        public override byte[] onNTCoreControl(int tick)
        {
            byte[] baseCmd = base.onNTCoreControl(tick);
            byte[] transCmd = makeTransducerCommandCommand(tick);
            // The base and transducer commands are joined in that order by LinkArray.
            return LinkArray(baseCmd, transCmd);
        }
    }
}
