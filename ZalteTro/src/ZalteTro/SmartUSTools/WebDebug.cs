/*
 * Offers a static WriteLine that takes a message and does nothing with it.
 */
namespace ZalteTro.SmartUSTools
{
    public class WebDebug
    {
        public static void WriteLine(string msg)
        {

        }
    }
}
