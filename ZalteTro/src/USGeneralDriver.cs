/*
 * Driver variant whose general control command is null on every call.
 */
namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// 简易传感器
    /// 采用默认产品指令与电脑交互
    /// </summary>
    public class USGeneralDriver : USDriver
    {
        public override byte[] MakeGeneralControlCommand(int tick)
        {
            return null;
        }
    }
}
