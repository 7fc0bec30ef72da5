/*
 * Holds byte-sized imaging settings and packs them into command frames, either a 16-byte frame or
 * a 24-byte one. Each uc setter stores its value and raises a shared dirty flag. MakeCommand or
 * MakeCommand_NT builds a frame only while that flag is set and then clears it, so later calls
 * return null until something changes. CorrectFlipOver chooses whether the line position is sent
 * as is or mirrored against the line count.
 */
namespace ZalteTro.ZalteTro
{
    class BDParameters
    {
        /// <summary>
        /// Dirty flag shared by both builders: every uc setter sets it, and whichever builder runs
        /// first clears it, so the other then returns null.
        /// </summary>
        private bool updateCommand;

        private byte ucLinePos;

        private byte ucSteerIndex;

        private byte ucStartPoint;

        private byte ucVolumeIndex;

        private byte ucVolume;

        private byte ucDynamicRange;

        private byte ucFocusPos;

        private byte ucGain;

        private byte ucPRFIndex;

        private int nAngle;

        /// <summary>
        /// When true, both builders send the line position mirrored across lineCount instead of
        /// ucLinePos itself.
        /// </summary>
        private bool correctFlipOver = false;

        private int lineCount = 0;

        /// <summary>
        /// Lets a caller force the next build (true) or drop pending changes so the next build
        /// returns null (false).
        /// </summary>
        public void setUpdateCommand(bool updateCommand)
        {
            this.updateCommand = updateCommand;
        }

        public void setUcLinePos(byte ucLinePos)
        {
            this.ucLinePos = ucLinePos;
            this.updateCommand = true;
        }

        public byte getUcLinePos()
        {
            return ucLinePos;
        }

        public void setUcSteerIndex(byte ucSteerIndex)
        {
            this.ucSteerIndex = ucSteerIndex;
            this.updateCommand = true;
        }

        public byte getUcSteerIndex()
        {
            return ucSteerIndex;
        }

        public void setUcStartPoint(byte ucStartPoint)
        {
            this.ucStartPoint = ucStartPoint;
            this.updateCommand = true;
        }

        public byte getUcStartPoint()
        {
            return ucStartPoint;
        }

        public void setUcVolumeIndex(byte ucVolumeIndex)
        {
            this.ucVolumeIndex = ucVolumeIndex;
            this.updateCommand = true;
        }

        public byte getUcVolumeIndex()
        {
            return ucVolumeIndex;
        }

        public void setUcVolume(byte ucVolume)
        {
            this.ucVolume = ucVolume;
            this.updateCommand = true;
        }

        public byte getUcVolume()
        {
            return ucVolume;
        }

        public void setUcDynamicRange(byte ucDynamicRange)
        {
            this.ucDynamicRange = ucDynamicRange;
            this.updateCommand = true;
        }

        public byte getUcDynamicRange()
        {
            return ucDynamicRange;
        }

        public void setUcFocusPos(byte ucFocusPos)
        {
            this.ucFocusPos = ucFocusPos;
            this.updateCommand = true;
        }

        public byte getUcFocusPos()
        {
            return ucFocusPos;
        }

        public void setUcGain(byte ucGain)
        {
            this.ucGain = ucGain;
            this.updateCommand = true;
        }

        public byte getUcGain()
        {
            return ucGain;
        }

        public void setUcPRFIndex(byte ucPRFIndex)
        {
            this.ucPRFIndex = ucPRFIndex;
            this.updateCommand = true;
        }

        public byte getUcPRFIndex()
        {
            return ucPRFIndex;
        }

        /// <summary>
        /// Unlike the uc setters, this leaves the dirty flag untouched.
        /// </summary>
        public void setnAngle(int nAngle)
        {
            this.nAngle = nAngle;
        }

        public int getnAngle()
        {
            return nAngle;
        }

        public byte[] MakeCommand()
        {

            if (!this.updateCommand)
            {
                return null;
            }
            this.updateCommand = false;

            // Layout: two fixed header bytes, two zero bytes, eight parameter bytes, three zero
            // bytes, then a checksum in the last byte.
            byte[] cmd = new byte[16];
            cmd[0] = (byte)0x59;
            cmd[1] = (byte)0x95;
            cmd[2] = (byte)0x00;
            cmd[3] = (byte)0x00;
            if (this.correctFlipOver)
            {
                // Mirrors the position, e.g. lineCount 128 and ucLinePos 10 give 128 - 1 - 10 =
                // 117; the cast to byte wraps any result outside 0..255 modulo 256.
                byte tmp = (byte)((byte)this.lineCount - 1 - this.ucLinePos);
                cmd[4] = tmp;
            }
            else
            {
                cmd[4] = this.ucLinePos;
            }
            cmd[5] = this.ucSteerIndex;
            cmd[6] = this.ucStartPoint;
            cmd[7] = this.ucVolume;
            cmd[8] = this.ucDynamicRange;
            cmd[9] = this.ucFocusPos;
            cmd[10] = this.ucGain;
            cmd[11] = this.ucPRFIndex;
            cmd[12] = (byte)0x00;
            cmd[13] = (byte)0x00;
            cmd[14] = (byte)0x00;
            cmd[15] = (byte)0x00;
            int uc_sum = 0;
            for (int i = 0; i <= 15; i++)
            {
                uc_sum = uc_sum + (cmd[i] & 0xff);
            }
            uc_sum = uc_sum & 0xff;
            // cmd[15] was still zero while summing; storing the negated low byte makes all sixteen
            // bytes add to zero modulo 256, e.g. a sum of 0x3A gives 0xC6, and 0x3A + 0xC6 =
            // 0x100.
            cmd[15] = (byte)((0 - uc_sum) & 0xff);

            return cmd;
        }

        public byte[] MakeCommand_NT()
        {
            if (!this.updateCommand)
            {
                return null;
            }
            this.updateCommand = false;

            // Byte 4 carries the frame length, 24; parameters sit in bytes 8 to 15, and bytes 16
            // to 23 stay zero.
            byte[] cmd = new byte[24];
            cmd[0] = (byte)0x55;
            cmd[1] = (byte)0xaa;
            cmd[2] = (byte)0xff;
            cmd[3] = (byte)0x00;
            cmd[4] = (byte)cmd.Length;
            cmd[5] = (byte)0x00;
            cmd[6] = (byte)0x30;
            cmd[7] = (byte)0x00;
            if (this.correctFlipOver)
            {
                byte tmp = (byte)((byte)this.lineCount - 1 - this.ucLinePos);
                cmd[8] = tmp;
            }
            else
            {
                cmd[8] = this.ucLinePos;
            }
            cmd[9] = this.ucSteerIndex;
            cmd[10] = this.ucStartPoint;
            cmd[11] = this.ucVolume;
            cmd[12] = this.ucDynamicRange;
            cmd[13] = this.ucFocusPos;
            cmd[14] = this.ucGain;
            cmd[15] = this.ucPRFIndex;
            cmd[16] = (byte)0x00;
            cmd[17] = (byte)0x00;
            cmd[18] = (byte)0x00;
            cmd[19] = (byte)0x00;
            cmd[20] = (byte)0x00;
            cmd[21] = (byte)0x00;
            cmd[22] = (byte)0x00;
            cmd[23] = (byte)0x00;
            // Only bytes 0 to 15 are summed, with byte 5 still zero; the negated low byte then
            // goes into byte 5, so those sixteen bytes sum to zero modulo 256.
            int uc_sum = 0;
            for (int i = 0; i <= 15; i++)
            {
                uc_sum = uc_sum + (cmd[i] & 0xff);
            }
            uc_sum = uc_sum & 0xff;
            cmd[5] = (byte)((0 - uc_sum) & 0xff);

            return cmd;
        }

        /// <summary>
        /// Does not raise the dirty flag, so a new mode or line count only takes effect in the next
        /// frame that a uc setter or setUpdateCommand triggers.
        /// </summary>
        public void CorrectFlipOver(bool corFlipOver, int lineCount)
        {
            this.correctFlipOver = corFlipOver;
            this.lineCount = lineCount;
        }

    }
}
