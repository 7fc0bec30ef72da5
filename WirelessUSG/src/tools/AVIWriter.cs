namespace ZalteTro_CS.tools
{
    /// <summary>
    /// The page makes one for each video it saves; videos are written by the video maker, and
    /// nothing is asked of this writer.
    /// </summary>
    public class AVIWriter
    {
    }
}
