/*
 * Extends the general driver with a motor flag, off by default, which EnableMotorLE sets and
 * MakeGeneralControlCommand reads on each call.
 */
namespace ZalteTro.ZalteTro
{
    public class USRFIDDriver: USGeneralDriver
    {
        protected bool enableMotorLE = false;
        public void EnableMotorLE(bool enable)
        {
            enableMotorLE = enable; 
        }
        public bool isMotorLEEnabled()
        {
            return enableMotorLE;   
        }

        // 重设CommandControlPackage内容实现马达控制------------------------------------------------
        public override byte[] MakeGeneralControlCommand(int tick)
        {
            byte[] ret = base.MakeGeneralControlCommand(tick);
            if (enableMotorLE)
            {
                // Only bit 0x10 of byte 2 is set and its other bits are kept: 0x03 becomes 0x13.
                ret[2] = (byte)(ret[2]|0x10);// PACK_CONTROL_COMMAND_LIGHT_MOTOR 声明
            }

            return ret;
        }
    }
}
