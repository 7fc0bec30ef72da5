namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Colour driver of a probe with a built-in phased-array (PA) mode. Turning PA on or off
    /// changes the probe's geometry, so the frame handling is rebuilt for it; the state goes to
    /// the probe in bit 6 of byte 2 (DF) or in byte 10 (NT) of the general packet.
    /// </summary>
    public class USPAColorExDriver : USColorExDriver
    {
        public void enablePA(bool enable)
        {
            USPAColorExProbe probe = (USPAColorExProbe)theProbe;
            probe.setIsPAEnabled(enable);
            USColorExDriver driver = (USColorExDriver)probe.MakeDriver();
            thePackager = driver.thePackager;
            theReverter = driver.theReverter;
            theCompounder = driver.theCompounder;
            theBCProcor = driver.theBCProcor;
            setEnhanceMode(driver.getEnhanceMode());
            SetBMLine(probe.imagingParameter.lineCount / 2);
        }

        public bool IsPAEnabled()
        {
            return ((USPAColorExProbe)theProbe).isPAEnabled;
        }

        public override byte[] MakeGeneralControlCommand(int tick)
        {
            byte[] command = base.MakeGeneralControlCommand(tick);
            if (command == null)
            {
                return null;
            }
            if (isNTDriver())
            {
                command[10] = (byte)(IsPAEnabled() ? 1 : 0);
                NTCheckSum(command);
            }
            else if (IsPAEnabled())
            {
                command[2] |= 0x40;
            }
            else
            {
                command[2] &= unchecked((byte)~0x40);
            }
            return command;
        }
    }
}
