/*
 * Holds the probe-side imaging settings and turns them into a 24-byte packet in either of two
 * layouts. Every setter stores its value and marks the packet pending. Whichever builder runs next
 * returns the packet and clears the mark; until another set, both return null. Both layouts share
 * Fill for the 12 values.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Imaging settings that the probe applies (harmonic, dynamic range, focus, compounding and
    /// the 8 TGC bands). Like BCParameters it builds a packet only after a change.
    /// DF: "56 65 00 00", harmonic, dynamic range, focus, compound, 8 TGC bytes, zeros, and a
    /// checksum in byte 23. NT: "55 AA FF 00 len chk 40 00" and the same 12 values from byte 8.
    /// Both sum to 0 mod 256.
    /// </summary>
    class USEnhanceParameters
    {
        private byte ucHarmonic;
        private byte ucDynamicRange;
        private byte ucFocusPos;
        private byte ucCompound;
        private byte[] ucVGain = new byte[8];
        /// <summary>
        /// The pending mark is shared by both builders, so a change goes out in only one of the two
        /// formats.
        /// </summary>
        private bool updateCommand;

        public void setUpdateCommand(bool updateCommand)
        {
            this.updateCommand = updateCommand;
        }

        public void setUcHarmonic(byte ucHarmonic)
        {
            this.ucHarmonic = ucHarmonic;
            updateCommand = true;
        }

        public byte getUcHarmonic()
        {
            return ucHarmonic;
        }

        public void setUcDynamicRange(byte ucDynamicRange)
        {
            this.ucDynamicRange = ucDynamicRange;
            updateCommand = true;
        }

        public byte getUcDynamicRange()
        {
            return ucDynamicRange;
        }

        public void setUcFocusPos(byte ucFocusPos)
        {
            this.ucFocusPos = ucFocusPos;
            updateCommand = true;
        }

        public byte getUcFocusPos()
        {
            return ucFocusPos;
        }

        public void setUcCompound(byte ucCompound)
        {
            this.ucCompound = ucCompound;
            updateCommand = true;
        }

        public void setUcVGain(int band, byte vgain)
        {
            // Band must be 0..7.
            ucVGain[band] = vgain;
            updateCommand = true;
        }

        public byte getUcVGain(int band)
        {
            return ucVGain[band];
        }

        public byte[] MakeCommand()
        {
            if (!updateCommand)
            {
                return null;
            }
            // The mark is cleared before building, so the next call returns null until another
            // setter runs.
            updateCommand = false;
            byte[] cmd = new byte[24];
            cmd[0] = 0x56;
            cmd[1] = 0x65;
            // Bytes 4..15 get the values, and bytes 16..22 stay zero.
            Fill(cmd, 4);
            int sum = 0;
            foreach (byte b in cmd)
            {
                sum += b;
            }
            // For example, if bytes 0..22 sum to 0x1F3, byte 23 is -0x1F3 & 0xff = 0x0D, and the
            // total 0x200 is 0 mod 256. Byte 23 is still zero while the sum is taken.
            cmd[23] = (byte)(-sum & 0xff);
            return cmd;
        }

        public byte[] MakeCommand_NT()
        {
            if (!updateCommand)
            {
                return null;
            }
            updateCommand = false;
            byte[] cmd = new byte[24];
            cmd[0] = 0x55;
            cmd[1] = 0xAA;
            cmd[2] = 0xFF;
            // The length byte is 24.
            cmd[4] = (byte)cmd.Length;
            cmd[6] = 0x40;
            Fill(cmd, 8);
            USDriver.NTCheckSum(cmd);
            return cmd;
        }

        private void Fill(byte[] cmd, int offset)
        {
            cmd[offset] = ucHarmonic;
            cmd[offset + 1] = ucDynamicRange;
            cmd[offset + 2] = ucFocusPos;
            cmd[offset + 3] = ucCompound;
            // The 8 TGC bytes land at offset+4..offset+11: bytes 8..15 for DF and 12..19 for NT.
            ucVGain.CopyTo(cmd, offset + 4);
        }
    }
}
