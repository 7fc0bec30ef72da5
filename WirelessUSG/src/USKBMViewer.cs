using ZalteTro.ZalteTro;

namespace ZalteTro_CS
{
    /// <summary>
    /// M-mode viewer of a probe with buttons: the parameter the buttons adjust is shown in green.
    /// </summary>
    public class USKBMViewer : USBMViewer
    {
        protected static new USKBMViewer instance = null;

        public static new USKBMViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USKBMViewer();
            }
            return instance;
        }

        protected USKBMViewer()
        {
        }

        protected override void ShowImageInfo(USRawImage rawImage)
        {
            base.ShowImageInfo(rawImage);
            HighlightKeyIndex();
        }
    }
}
