/*
 * Holds byte-sized scan parameters and turns them into fixed-layout command packets with an
 * additive checksum. Each setter stores its value and marks the set as changed. MakeCommand builds
 * a 16-byte packet and makeCommand_NT a 24-byte one; either returns null unless the set has
 * changed, and clears that mark when it builds. Both builders share one flag, so a single change
 * yields a packet only from whichever is called first. CorrectFlipOver must be called before
 * building for the line range to be mirrored across lineCount lines.
 */
namespace ZalteTro.ZalteTro
{
    class BCParameters
    {
        private byte ucStartPoint;

        private byte ucVolume;

        private byte ucFocusPos;

        private byte ucSteerIndex;

        private byte ucMode;

        private byte ucGain;

        private byte ucLineStart;

        private byte ucLineEnd;

        private byte ucPRFIndex;

        private byte ucWFIndex;

        /// <summary>
        /// Raised by every setter and cleared by whichever Make method builds a packet.
        /// setUpdateCommand lets a caller force or suppress the next packet.
        /// </summary>
        private bool updateCommand;

        /// <summary>
        /// Both this and lineCount are set only through CorrectFlipOver, and lineCount is read only
        /// while correctFlipOver is true.
        /// </summary>
        private bool correctFlipOver = false;

        private int lineCount;

        public void setUpdateCommand(bool updateCommand) 
        {
            this.updateCommand=updateCommand;
        }

        /// <summary>
        /// Like every setter below, this stores the value without a range check and raises
        /// updateCommand, even when the value is unchanged.
        /// </summary>
        public void setUcStartPoint(byte ucStartPoint) {
            this.ucStartPoint = ucStartPoint;
            this.updateCommand = true;
        }

        public byte getUcStartPoint() {
            return this.ucStartPoint;
        }

        public void setUcFocusPos(byte ucFocusPos) {
            this.ucFocusPos = ucFocusPos;
            this.updateCommand = true;
        }

        public byte getUcFocusPos() {
            return this.ucFocusPos;
        }

        public void setUcVolume(byte ucVolume) {
            this.ucVolume = ucVolume;
            this.updateCommand = true;
        }

        public byte getUcVolume() {
            return this.ucVolume;
        }

        public void setUcSteerIndex(byte ucSteerIndex) {
            this.ucSteerIndex = ucSteerIndex;
            this.updateCommand = true;
        }

        public byte getUcSteerIndex() {
            return this.ucSteerIndex;
        }

        public void setUcMode(byte ucMode) {
            this.ucMode = ucMode;
            this.updateCommand = true;
        }

        public byte getUcMode() {
            return this.ucMode;
        }

        public void setUcGain(byte ucGain) {
            this.ucGain = ucGain;
            this.updateCommand = true;
        }

        public byte getUcGain() {
            return this.ucGain;
        }

        public void setUcLineStart(byte ucLineStart) {
            this.ucLineStart = ucLineStart;
            this.updateCommand = true;
        }

        public byte getUcLineStart() {
            return this.ucLineStart;
        }

        public void setUcLineEnd(byte ucLineEnd) {
            this.ucLineEnd = ucLineEnd;
            this.updateCommand = true;
        }

        public byte getUcLineEnd() {
            return this.ucLineEnd;
        }

        public void setUcPRFIndex(byte ucPRFIndex) {
            this.ucPRFIndex = ucPRFIndex;
            this.updateCommand = true;
        }

        public byte getUcPRFIndex() {
            return this.ucPRFIndex;
        }

        public void setUcWFIndex(byte ucWFIndex) {
            this.ucWFIndex = ucWFIndex;
            this.updateCommand = true;
        }

        public byte getUcWFIndex() {
            return this.ucWFIndex;
        }


        public byte[] MakeCommand() {
            if (!this.updateCommand) {
                return null;
            }
            // The flag is cleared before the packet is filled, so a second call with no setter in
            // between returns null.
            this.updateCommand = false;
            byte[] parameter = new byte[16];
            parameter[0] = (byte)0x58;
            parameter[1] = (byte)0x85;
            parameter[2] = 0;
            parameter[3] = 0;
            parameter[4] = ucStartPoint;
            parameter[5] = ucVolume;
            parameter[6] = ucFocusPos;
            parameter[7] = ucSteerIndex;
            parameter[8] = ucMode;
            parameter[9] = ucGain;
            parameter[10] = ucPRFIndex;
            parameter[11] = ucWFIndex;
            // Mirrors the range so that index i maps to lineCount-1-i, and start and end swap
            // places. Example: with lineCount 128, start 10 and end 100, byte 12 gets 27 and byte
            // 13 gets 117.
            if (correctFlipOver == true)
            {
                int lineCount = this.lineCount;
                byte tempEnd = (byte)(lineCount - 1 - ucLineEnd);
                byte tempStart = (byte)(lineCount - 1 - ucLineStart);
                parameter[12] = (byte)(tempEnd<0?0:tempEnd);
                parameter[13] = (byte)(tempStart <= lineCount - 1 ? tempStart : lineCount - 1);
            }
            else
            {
                parameter[12] = ucLineStart;
                parameter[13] = ucLineEnd;
            }
            parameter[14] = 0;
            parameter[15] = 0;
            // Byte 15 is still zero while summing, and then receives the negated low byte, so all
            // 16 bytes add to 0 mod 256. Example: a sum of 0x1A3 keeps 0xA3, and byte 15 becomes
            // 0x5D.
            int sum = 0;
            for (int i = 0; i <= 15; i++)
            {
                sum += (parameter[i] & 0xFF);
            }
            sum = sum & 0xFF;
            parameter[15] = (byte)((0 - sum) & 0xFF);
            return parameter;
        }
        
        public byte[] makeCommand_NT()
        {
            if (!this.updateCommand)
            {
                return null;
            }
            this.updateCommand = false;
            // Layout: header 0x55 0xAA 0xFF, the packet length in byte 4, the checksum in byte 5,
            // parameters from byte 8, the line range in bytes 16 and 17, and zero padding to the
            // end.
            byte[] parameter = new byte[24];
            parameter[0] = (byte)0x55;
            parameter[1] = (byte)0xAA;
            parameter[2] = (byte)0xFF;
            parameter[3] = 0;
            parameter[4] = (byte)parameter.Length;
            parameter[5] = 0;
            parameter[6] = 0x20;
            parameter[7] = 0;
            parameter[8] = ucStartPoint;
            parameter[9] = ucVolume;
            parameter[10] = ucFocusPos;
            parameter[11] = (byte)ucSteerIndex;
            parameter[12] = (byte)ucMode;
            parameter[13] = ucGain;
            parameter[14] = (byte)ucPRFIndex;
            parameter[15] = (byte)ucWFIndex;
            if (correctFlipOver == true)
            {
                int lineCount = this.lineCount;
                byte tempEnd = (byte)(lineCount - 1 - ucLineEnd);
                byte tempStart = (byte)(lineCount - 1 - ucLineStart);
                parameter[16] = (byte)(tempEnd < 0 ? 0 : tempEnd);
                parameter[17] = (byte)(tempStart <= lineCount - 1 ? tempStart : lineCount - 1);
            }
            else
            {
                parameter[16] = ucLineStart;
                parameter[17] = ucLineEnd;
            }
            parameter[18] = 0x00;
            parameter[19] = 0x00;
            parameter[20] = 0x00;
            parameter[21] = 0x00;
            parameter[22] = 0x00;
            parameter[23] = 0x00;
            // Byte 5 is zero while summing, so storing the negated low byte there makes all 24
            // bytes add to 0 mod 256. The final & 0xFF replaces masking the running sum.
            int sum = 0;
            for (int i = 0; i < parameter.Length; i++)
            {
                sum += parameter[i];
            }
            parameter[5] = (byte)((0 - sum) & 0xFF);
            return parameter;
        }

        /// <summary>
        /// This does not raise updateCommand, so a new flip setting shows up only in the next
        /// packet that a setter or setUpdateCommand triggers.
        /// </summary>
        public void CorrectFlipOver(bool corFlipOver, int lineCount)
        {
            correctFlipOver = corFlipOver;
            this.lineCount = lineCount;
        }
    }
}
