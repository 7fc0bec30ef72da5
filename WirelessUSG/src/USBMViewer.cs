using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ZalteTro.Enums;
using ZalteTro.ZalteTro;
using ZalteTro_CS.USViewers;

namespace ZalteTro_CS
{
    /// <summary>
    /// M-mode viewer: the B image in the upper three fifths with the M line on it, and below it the
    /// M trace, the last 100 samples of that line from left (oldest) to right (newest), at the B
    /// image's depth scale, with its time axis. While live a press on the B image moves the M
    /// line; frozen, the M-mode measures take their times from the trace's columns.
    /// </summary>
    public class USBMViewer : USGeneralView
    {
        protected static new USBMViewer instance = null;
        private USBMImage bmImage;

        public static new USBMViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USBMViewer();
            }
            return instance;
        }

        protected USBMViewer()
        {
            BRow.Height = new GridLength(3, GridUnitType.Star);
            MModeRow.Height = new GridLength(2, GridUnitType.Star);
        }

        protected override string DscName
        {
            get { return "BM_DSC"; }
        }

        public override void SetRawImage(USRawImage rawImage)
        {
            base.SetRawImage(rawImage);
            bmImage = rawImage as USBMImage;
            if (bmImage == null || bmImage.rawBM == null || generalImage != rawImage)
            {
                return;
            }
            DrawMMode();
            USViewerTools.DrawTimeScaleM(TimeCanvas, bmImage);
        }

        protected override void ShowImageInfo(USRawImage rawImage)
        {
            USBMEnhanceImage enhanceImage = rawImage as USBMEnhanceImage;
            USProbe.USParam param = rawImage.probeCap.getUSParam(ProbeMode.PM_MMODE, enhanceImage != null && enhanceImage.harmonic);
            MILabel.Content = param.MI.ToString("0.0");
            TISLabel.Content = param.TIS.ToString("0.0");
            if (enhanceImage != null)
            {
                ShowEnhanceInfo((USEnhanceProbe)rawImage.probeCap, enhanceImage.enhanceLevel, enhanceImage.dynamicRange, enhanceImage.harmonic);
            }
        }

        protected override float[] FocusList(USRawImage rawImage)
        {
            return rawImage is USBMEnhanceImage enhanceImage ? enhanceImage.FocusList() : base.FocusList(rawImage);
        }

        private void DrawMMode()
        {
            List<USRawBMSample> samples = bmImage.rawBM.bmSamples;
            int sampleCount = bmImage.probeCap.imagingParameter.sampleCount;
            if (samples.Count == 0 || sampleCount < 2)
            {
                return;
            }
            int columns = USRawBM.COLUMNS;
            byte[] pixels = new byte[columns * sampleCount];
            for (int i = 0; i < samples.Count; i++)
            {
                int column = columns - samples.Count + i;
                byte[] data = samples[i].GetSampleData();
                for (int y = 0; y < sampleCount && y < data.Length; y++)
                {
                    pixels[y * columns + column] = data[y];
                }
            }
            WriteableBitmap bitmap = new WriteableBitmap(columns, sampleCount, 96, 96, PixelFormats.Gray8, null);
            bitmap.WritePixels(new Int32Rect(0, 0, columns, sampleCount), pixels, columns, 0);
            // The M line's ends in the B image; the trace is drawn at the line's screen pixels per
            // sample.
            int line = samples[samples.Count - 1].GetSampleLine();
            USDSCor dsc = USDSCor.GetInstance(DscName);
            USDSCor.USPoint top = dsc.DscMap(new USDSCor.USPoint(line, 0));
            USDSCor.USPoint bottom = dsc.DscMap(new USDSCor.USPoint(line, sampleCount - 1));
            double pixelsPerSample = Math.Sqrt((bottom.X - top.X) * (bottom.X - top.X) + (bottom.Y - top.Y) * (bottom.Y - top.Y)) / (sampleCount - 1);
            mModeImage.Source = bitmap;
            mModeImage.Width = mModeArea.ActualWidth;
            mModeImage.Height = sampleCount * pixelsPerSample;

            BMLineCanvas.Children.Clear();
            BMLineCanvas.Children.Add(new Line { X1 = top.X, Y1 = top.Y, X2 = bottom.X, Y2 = bottom.Y, Stroke = Brushes.White, StrokeThickness = 1, StrokeDashArray = new DoubleCollection() { 2, 2 } });
        }

        /// <summary>
        /// Moves the M line to the scan line under the press, if the press is on the B image.
        /// </summary>
        protected override void LivePress(Point point)
        {
            USDriver driver = USManager.GetInstance(null).GetCurrentDriver();
            if (driver == null || point.Y >= imageArea.ActualHeight)
            {
                return;
            }
            USDSCor.USPoint scanPoint = USDSCor.GetInstance(DscName).ReDSCMap(new USDSCor.USPoint(point.X, point.Y));
            int lineCount = driver.theProbe.imagingParameter.lineCount;
            driver.SetBMLine(Math.Max(0, Math.Min(lineCount - 1, (int)(scanPoint.X + 0.5))));
        }

        /// <summary>
        /// The capture time of the trace column under the point (columns 1..100).
        /// </summary>
        protected override object AnchorInfo(Point point)
        {
            if (bmImage == null || bmImage.rawBM == null || mModeArea.ActualWidth == 0)
            {
                return null;
            }
            int column = (int)Math.Round(point.X * USRawBM.COLUMNS / mModeArea.ActualWidth);
            return bmImage.rawBM.GetTime(Math.Max(1, Math.Min(USRawBM.COLUMNS, column)));
        }

        /// <summary>
        /// Depths at the B image's scale; times at the trace's pixels per second.
        /// </summary>
        protected override void SetMeasureScale(USMeasure measure)
        {
            base.SetMeasureScale(measure);
            List<USRawBMSample> samples = bmImage?.rawBM?.bmSamples;
            if (samples == null || samples.Count < 2)
            {
                return;
            }
            double seconds = (samples[samples.Count - 1].GetCapTime() - samples[0].GetCapTime()).TotalSeconds;
            if (seconds > 0)
            {
                measure.setTimeScale((float)(mModeArea.ActualWidth / USRawBM.COLUMNS * (samples.Count - 1) / seconds));
            }
        }
    }
}
