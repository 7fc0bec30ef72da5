/*
 * Adds a built-in PA on/off state to the dual-transducer driver, acting only when the selected
 * subprobe reports buildInPAFunction. enablePA records the wanted state and applies it at once;
 * MakeGeneralControlCommand reapplies it if the applied state differs from the wanted one, then
 * writes the state into the control command. Before the BC and BD commands are built, the
 * flip-over correction of the selected subprobe is copied into the BC or BD parameters.
 */
using Newtonsoft.Json.Linq;

namespace ZalteTro.ZalteTro
{
    /// <summary> Ultrasound driver for dual-transducer color with built-in PA </summary>
    public class USDTPAColorExDriver : USDTColorExDriver
    {
        private bool isBuildInPAEnabled;
        private bool isPAEnabled;
        private bool destEnablePA;
        /// <summary>
        /// Stores the wanted state even when the subprobe has no built-in PA, so
        /// MakeGeneralControlCommand can apply it on a later tick.
        /// </summary>
        public void enablePA(bool enable)
        {
            destEnablePA = enable;
            USProbe probe = ((USDTColorExProbe)theProbe).currentProbe;
            // Re-running switchTransducer on the same index lets the transducer pick up the new PA
            // setting.
            if (probe.buildInPAFunction())
            {
                isBuildInPAEnabled = enable;
                ((USPAColorExProbe)probe).setIsPAEnabled(enable);
                switchTransducer(currentTransIndex);
            }
        }

        /// <summary>
        /// Reports false whenever the selected subprobe has no built-in PA, whatever was last
        /// requested.
        /// </summary>
        public bool IsPAEnabled()
        {
            return ((USDTColorExProbe)theProbe).currentProbe.buildInPAFunction() && isBuildInPAEnabled;
        }

        public override byte[] MakeGeneralControlCommand(int tick)
        {
            USProbe currentProbe = ((USDTColorExProbe)theProbe).currentProbe;
            // The state is synced here before the base builds the command, so the command reflects
            // the wanted PA state.
            if (currentProbe.buildInPAFunction() && isBuildInPAEnabled != destEnablePA)
            {
                isBuildInPAEnabled = destEnablePA;
                ((USPAColorExProbe)currentProbe).setIsPAEnabled(destEnablePA);
                switchTransducer(currentTransIndex);
            }
            byte[] command = base.MakeGeneralControlCommand(tick);
            byte[] _command = command;
            // Bit 6 of byte 2 (DF) or byte 10 (NT, whose byte 2 is its header) carries the PA
            // state to the probe. The other bits are left as the base command set them.
            if (currentProbe.buildInPAFunction() && command != null)
            {
                if (isNTDriver())
                {
                    // On NT drivers the whole byte is set to 1 or 0, and NTCheckSum is then called
                    // on the changed command.
                    _command[10] = (byte)(isBuildInPAEnabled ? 1 : 0);
                    NTCheckSum(_command);
                }
                else if (isBuildInPAEnabled)
                {
                    _command[2] |= 1 << 6;
                }
                else
                {
                    _command[2] &= unchecked((byte)~(1 << 6));
                }
            }
            return _command;
        }

        public override void ExaminationSetting(JObject settings)
        {
            base.ExaminationSetting(settings);
        }

        public override byte[] makeBCCommand(int tick)
        {
            // The line count passed in is the selected subprobe's, and false with 0 is passed when
            // no correction is needed.
            if (needCorrectFlipOver()) {
                int lc = ((USDTColorExProbe)theProbe).currentProbe.LineCount();
                theBCParam.CorrectFlipOver(true, lc);
            }
            else {
                theBCParam.CorrectFlipOver(false, 0);
            }
            return base.makeBCCommand(tick);
        }

        public override byte[] makeBDCommand(int tick)
        {
            if (needCorrectFlipOver()) {
                int lc = ((USDTColorExProbe)theProbe).currentProbe.LineCount();
                theBDParam.CorrectFlipOver(true, lc);
            }
            else {
                theBDParam.CorrectFlipOver(false, 0);
            }
            return base.makeBDCommand(tick);
        }

        public bool needCorrectFlipOver()
        {
            return ((USDTColorExProbe)theProbe).currentProbe.needCorrectFlipOver();
        }
    }
}
