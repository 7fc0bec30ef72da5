/*
 * Enhanced image marked as a PW image, holding raw PW data and a baseline index that starts at 2.
 */
using Oraycn.MPlayer.MVideo;

namespace ZalteTro.ZalteTro
{
    public class USPWExImage : USEnhanceImage
    {
        public USRawExPw rawPW;
        
        public override bool IsPWExImage()
        {
            return true;
        }

        public int BaseLineIndex = 2;
    }
}
