/*
 * Specialises the B-mode viewer for enhance frames: the frame is cast to the enhance image and its
 * probe to the enhance probe, and their harmonic flag, enhancement level, dynamic range and focus
 * position choose the MI and TIS values, the information labels and the focus marks on the ruler.
 */
using ZalteTro.Enums;
using ZalteTro.ZalteTro;

namespace ZalteTro_CS
{
    /// <summary>
    /// B-mode viewer of an enhance probe: adds the enhancement, dynamic range and frequency to the
    /// information and the focus depths to the ruler.
    /// </summary>
    public class USEnhanceViewer : USGeneralView
    {
        protected static new USEnhanceViewer instance = null;

        public static new USEnhanceViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USEnhanceViewer();
            }
            return instance;
        }

        protected USEnhanceViewer()
        {
        }

        protected override void ShowImageInfo(USRawImage rawImage)
        {
            // A frame or probe of another type makes these casts throw, so only enhance frames may
            // be shown here.
            USEnhanceImage enhanceImage = (USEnhanceImage)rawImage;
            USProbe.USParam param = rawImage.probeCap.getUSParam(ProbeMode.Enhance, enhanceImage.harmonic);
            MILabel.Content = param.MI.ToString("0.0");
            TISLabel.Content = param.TIS.ToString("0.0");
            ShowEnhanceInfo((USEnhanceProbe)rawImage.probeCap, enhanceImage.enhanceLevel, enhanceImage.dynamicRange, enhanceImage.harmonic);
        }

        protected override float[] FocusList(USRawImage rawImage)
        {
            USEnhanceImage enhanceImage = (USEnhanceImage)rawImage;
            return ((USEnhanceProbe)rawImage.probeCap).FocusList(enhanceImage.harmonic, enhanceImage.focusPos);
        }
    }
}
