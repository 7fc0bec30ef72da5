using ZalteTro.ZalteTro;

namespace ZalteTro_CS
{
    /// <summary>
    /// Enhance viewer of a probe with buttons: the parameter the buttons adjust is shown in green.
    /// </summary>
    public class USKEnhanceViewer : USEnhanceViewer
    {
        protected static new USKEnhanceViewer instance = null;

        public static new USKEnhanceViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USKEnhanceViewer();
            }
            return instance;
        }

        protected USKEnhanceViewer()
        {
        }

        protected override void ShowImageInfo(USRawImage rawImage)
        {
            base.ShowImageInfo(rawImage);
            HighlightKeyIndex();
        }
    }
}
