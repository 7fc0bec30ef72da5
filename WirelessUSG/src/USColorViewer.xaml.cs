/*
 * Shows a color or power (PDI) frame over its grayscale image, and lets the user place
 * measurements and annotations on it. SetRawImage is called once per frame. It maps the image
 * through the shared USDSCor converter, fills the parameter labels, and then passes a color or
 * power frame to PutColorImage or PutPowerImage. Those two draw the overlay, the ruler and the
 * outline of the color box. In live mode, dragging that outline sends new box settings to the
 * current USColorDriver. Otherwise the mouse handlers, direction buttons and repeat timer create,
 * select and nudge the marks held in markView on RectangleCanvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZalteTro;
using ZalteTro.Enums;
using ZalteTro.ZalteTro;
using ZalteTro_CS.Model;
using ZalteTro_CS.Properties;
using ZalteTro_CS.USViewers;
using ZalteTro_CS.wirelessusg3;
using Preset = ZalteTro_CS.Model.Preset;

namespace ZalteTro_CS
{
    /// <summary>
    /// USColorViewer.xaml 的交互逻辑
    /// </summary>
    public partial class USColorViewer : USViewer
    {

        /// <summary>
        /// Holds the current mark group, plus the measure or annotation being created and the one
        /// selected. The mouse, button and timer handlers all read and change it, and RemoveAllMark
        /// replaces it with a fresh instance.
        /// </summary>
        private USMarkView markView = new USMarkView();
        /// <summary>
        /// Last frame passed to SetRawImage. CreatMark resets the general converter to it, so a new
        /// measure gets the pixel scale of the frame on screen.
        /// </summary>
        private USRawImage generalImage;
        private USEnhanceImage enhanceImage;
        private USEnhanceProbe enhanceProbe;
        private USColorProbe colorProbe;
        private USColorImage colorImage;
        private USPowerImage powerImage;
        /// <summary>
        /// Set by SetRawImage once the screen has a size. PutColorImage, PutPowerImage and the live
        /// drag in path_MouseMove all map through it, so they rely on at least one frame having
        /// been shown.
        /// </summary>
        private USDSCor ColorDsc = null;
        /// <summary>
        /// Edges of the current color or power box in line and sample units. They are copied from
        /// the raw frame before the four corners are mapped to the screen.
        /// </summary>
        private float lineStart = 0;
        private float lineEnd = 0;
        private float sampleStart = 0;
        private float sampleEnd = 0;
        private float lastfocus = 0;
        private System.Windows.Point lastPosition;
        /// <summary>
        /// Focus positions and pixel scale last drawn on the ruler. Being static, they survive
        /// between frames. A change in either, or a pending needRefeshRuler, makes the overlay
        /// methods redraw CanvasRuler.
        /// </summary>
        private static float[] oldFocuses;
        private static double oldScale = 0.0f;
        /// <summary>
        /// True at start and after Page_Loaded, so the next color or power frame always redraws the
        /// ruler. SetRawImage clears it after handing such a frame to PutColorImage or
        /// PutPowerImage.
        /// </summary>
        private bool needRefeshRuler = true;
        /// <summary>
        /// One outline shape for the color box, reused for every frame. DrawPath swaps its geometry
        /// and adds it to the canvas only once.
        /// </summary>
        private Path path = new Path();
        /// <summary>
        /// Corner handles of the color box. DrawSizablerectangle centres them on the four mapped
        /// corners and shows them only while resizing is enabled.
        /// </summary>
        private Rectangle rectangle1 = new Rectangle();
        private Rectangle rectangle2 = new Rectangle();
        private Rectangle rectangle3 = new Rectangle();
        private Rectangle rectangle4 = new Rectangle();

        // Tarce Measure
        System.Windows.Point startPoint;
        /// <summary>
        /// Points of a trace being drawn by dragging. Each mouse-down clears it, and the move
        /// handlers use it only to find the previous distinct point for the red preview line.
        /// </summary>
        List<System.Windows.Point> pointList = new List<System.Windows.Point>();
        /// <summary>
        /// Repeats a direction-button step while the button is held. A new timer is made on each
        /// press, and release, leave or touch-up stops it.
        /// </summary>
        DispatcherTimer timerMoveMeasure = new DispatcherTimer();
        //移动Trace

        Point slidestartPoint;
        /// <summary>
        /// Set when a mouse-down lands on no mark. The next mouse-up then checks for a horizontal
        /// swipe of more than 120 pixels.
        /// </summary>
        bool isSliding = false;
        System.Windows.Point SelectedPoint;
        /// <summary>
        /// The single view returned by GetInstance. The constructor is private, so code outside
        /// this class gets the view only through that method.
        /// </summary>
        protected static USColorViewer instance = null;

        /// <summary>
        /// Creates the view on the first call and returns the same object on every later call.
        /// </summary>
        public static USColorViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USColorViewer();
            }
            return instance;
        }

        /// <summary>
        /// Set on a left-button press and cleared on release. The move handlers do nothing unless
        /// it is set and the left button is still pressed.
        /// </summary>
        private bool IsMouseDown = false;
        private System.Windows.Point mousePoint;
        /// <summary>
        /// Canvas point where a live-mode drag began. path_MouseMove measures the whole drag from
        /// this point, not step by step, and path_MouseUp moves it to the release point.
        /// </summary>
        private System.Windows.Point mousePointColor;
        /// <summary>
        /// Element that received the press. path_MouseMove moves it with the pointer.
        /// </summary>
        private object mouseCtrl = null;
        /// <summary>
        /// Color box settings read from the driver at mouse-down. The live drag adds its total
        /// offset to these fixed values, so the box follows the overall drag rather than summing
        /// small steps.
        /// </summary>
        private int nLineStart = 0;
        private int nLineEnd = 0;
        private int nStartPoint = 0;
        private int nVolume = 0;

        /// <summary>
        /// Binds the patient labels to the shared Patient instance, and the visibility and opacity
        /// of the two info panels to the shared Preset instance, so they follow changes in those
        /// objects. The view starts showing the live state text.
        /// </summary>
        private USColorViewer()
        {
            InitializeComponent();
            //初始化Patient信息
            UserIdLabel.SetBinding(
                ContentControl.ContentProperty,
                new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("UserId") });
            UserNameLabel.SetBinding(
                ContentControl.ContentProperty,
                new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("Name") });
            GenderLabel.SetBinding(
                ContentControl.ContentProperty,
                new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("Gender") });
            AgeLabel.SetBinding(
                ContentControl.ContentProperty,
                new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("Age") });
            PatientStackpanel.SetBinding(
                VisibilityProperty,
                new Binding() { Source = Preset.GetInstance(), Path = new PropertyPath("PatientVisible") });
            InfoStackpanel.SetBinding(
                VisibilityProperty,
                new Binding() { Source = Preset.GetInstance(), Path = new PropertyPath("InfoVisible") });
            InfoStackpanel.SetBinding(
                OpacityProperty,
                new Binding() { Source = Preset.GetInstance(), Path = new PropertyPath("StackpanelOpacity") });

            StateLabel.Content = Properties.Resources.StateLive;
            // The box outline is drawn in lime with a transparent fill, so the color overlay under
            // it stays visible.
            path.Stroke = Brushes.Lime;
            path.StrokeThickness = 2;
            path.Fill = Brushes.Transparent;

            // Handles are 7 by 7 pixels. DrawSizablerectangle subtracts half of each size to
            // centre a handle on its corner.
            int rectWidth = 7;
            int rectHeight = 7;

            rectangle1.Width = rectWidth;
            rectangle1.Height = rectHeight;
            rectangle1.StrokeThickness = 1.0;
            rectangle1.Stroke = Brushes.Lime;
            rectangle2.Width = rectWidth;
            rectangle2.Height = rectHeight;
            rectangle2.StrokeThickness = 1.0;
            rectangle2.Stroke = Brushes.Lime;
            rectangle3.Width = rectWidth;
            rectangle3.Height = rectHeight;
            rectangle3.StrokeThickness = 1.0;
            rectangle3.Stroke = Brushes.Lime;
            rectangle4.Width = rectWidth;
            rectangle4.Height = rectHeight;
            rectangle4.StrokeThickness = 1.0;
            rectangle4.Stroke = Brushes.Lime;
        }

        /// <summary>
        /// index is zero-based and shown one-based: index 2 with count 10 shows "3/10".
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            int i = index + 1;
            ImageCountLabel.Content = i.ToString() + "/" + count.ToString();
        }

        /// <summary>
        /// 0 shows the freeze text, 1 the live text, and every other value the replay text.
        /// </summary>
        public override void UpdateState(int freeze)
        {
            if (freeze == 0)
                StateLabel.Content = Properties.Resources.StateFreeze;
            else if (freeze == 1)
                StateLabel.Content = Properties.Resources.StateLive;
            else
                StateLabel.Content = Properties.Resources.StateReplay;
        }

        /// <summary>
        /// Shows one frame. It fills the grayscale image, gray bar and parameter labels, then
        /// passes a color or power frame to PutColorImage or PutPowerImage for the overlay, ruler
        /// and box outline.
        /// </summary>
        public override void SetRawImage(USRawImage rawImage)
        {
            // Screen size is rounded to whole pixels, so 511.6 by 383.2 becomes 512 by 383. A zero
            // size means layout has not happened yet, and the frame is dropped without changing
            // any state.
            int width = (int)(imageScreen.ActualWidth + 0.5);
            int height = (int)(imageScreen.ActualHeight + 0.5);
            if (imageScreen.ActualWidth == 0 || imageScreen.ActualHeight == 0)
            {
                return;
            }
            // The converter is fetched by name and resized on every frame, so later mapping here
            // and in CreatMark uses the current screen size.
            ColorDsc = USDSCor.GetInstance("GeneralViewerDSCor");
            ColorDsc.SetDestSize(width, height);
            var generalDsc = ColorDsc;
            double generalScaling = generalDsc.M_dbScalePixel;
            int dscImageWidth = generalDsc.GetDscWidth();
            int dscImageHeight = generalDsc.GetDscHeight();

            generalImage = rawImage;
            // The raw frame is kept in generalImage before any label is set, so CreatMark can use
            // it even if a later step in this method throws.
            imageView.Source = ColorDsc.DscImage(rawImage);
            GrayImage.Source = ColorDsc.GetGrayBar(rawImage.probeCap);
            try
            {
                // Maps the data origin to the screen and puts GreenPoint 35 pixels left of it, but
                // never left of 40. An X of 60 gives 40; an X of 120 gives 85. If mapping throws,
                // GreenPoint stays where it was.
                USDSCor.USPoint point = ColorDsc.DscMap(new USDSCor.USPoint(0, 0));
                point.X -= 35;
                if (point.X < 40) point.X = 40;
                point.Y += 15;
                Canvas.SetLeft(GreenPoint, point.X);
            }
            catch (System.Exception ex)
            {
            }

            // Labels show the capture time, the gain in dB, and the depth in mm taken from the
            // probe's depth table at the frame's zoom index.
            timeLabel.Content = rawImage.timeCap.ToString("yyyy-MM-dd HH:mm:ss");
            gainLabel.Content = string.Format("GN:{0}dB", rawImage.gain);
            int depth = rawImage.probeCap.imagingParameter.namicDepth[rawImage.zoom];
            depthLabel.Content = string.Format("D:{0}mm", depth);
            // These casts expect every frame and its probe to be the enhanced types. Any other
            // type throws InvalidCastException here, after the gray image is already on screen.
            enhanceImage = (USEnhanceImage)rawImage;
            enhanceProbe = (USEnhanceProbe)rawImage.probeCap;
            // With isKey set, keyIndex picks one label to show in green and sets the rest to
            // white. 0 and 1 both pick the gain label; other values leave the colours as they
            // were. Label text is the same in both branches.
            if (isKey)
            {

                ENHLabel.Content = "ENH: " + enhanceImage.enhanceLevel;
                switch (keyIndex)
                {
                    case 0:
                        gainLabel.Foreground = Brushes.Green;
                        depthLabel.Foreground = Brushes.White;
                        FLabel.Foreground = Brushes.White;
                        DRLabel.Foreground = Brushes.White;
                        break;
                    case 1:
                        gainLabel.Foreground = Brushes.Green;
                        depthLabel.Foreground = Brushes.White;
                        FLabel.Foreground = Brushes.White;
                        DRLabel.Foreground = Brushes.White;
                        break;
                    case 2:
                        gainLabel.Foreground = Brushes.White;
                        depthLabel.Foreground = Brushes.Green;
                        FLabel.Foreground = Brushes.White;
                        DRLabel.Foreground = Brushes.White;
                        break;
                    case 3:
                        gainLabel.Foreground = Brushes.White;
                        depthLabel.Foreground = Brushes.White;
                        FLabel.Foreground = Brushes.Green;
                        DRLabel.Foreground = Brushes.White;
                        break;
                    case 4:
                        gainLabel.Foreground = Brushes.White;
                        depthLabel.Foreground = Brushes.White;
                        FLabel.Foreground = Brushes.White;
                        DRLabel.Foreground = Brushes.Green;
                        break;
                    default:
                        break;
                }
                DRLabel.Content = "DR: " + enhanceImage.dynamicRange;
                // Harmonic frames show the harmonic frequency with an H prefix; other frames show
                // the plain frequency.
                if (enhanceImage.harmonic)
                {
                    FLabel.Content = "F: H" + enhanceProbe.enhanceParameter.harmonicFrequency + " MHz";
                }
                else
                {
                    FLabel.Content = "F: " + enhanceProbe.enhanceParameter.frequency + " MHz";
                }
            }
            else
            {

                ENHLabel.Content = "ENH: " + enhanceImage.enhanceLevel;
                DRLabel.Content = "DR: " + enhanceImage.dynamicRange;
                if (enhanceImage.harmonic)
                {
                    FLabel.Content = "F: H" + enhanceProbe.enhanceParameter.harmonicFrequency + " MHz";
                }
                else
                {
                    FLabel.Content = "F: " + enhanceProbe.enhanceParameter.frequency + " MHz";
                }
            }

            // Only color and power frames reach the overlay code; for any other frame, the
            // overlay, box and needRefeshRuler keep their previous state. MI and TIS come from the
            // probe parameters for the matching mode and harmonic setting.
            if (rawImage.IsColorImage() == true)
            {
                var param = rawImage.probeCap.getUSParam(ProbeMode.COLOR, enhanceImage.harmonic);

                MILabel.Content = param.MI.ToString("0.0");
                TISLabel.Content = param.TIS.ToString("0.0");
                PutColorImage((USColorImage)rawImage);
                needRefeshRuler = false;
            }
            else if (rawImage.IsPowerImage() == true)
            {
                var param = rawImage.probeCap.getUSParam(ProbeMode.POWER, enhanceImage.harmonic);
                MILabel.Content = param.MI.ToString("0.0");
                TISLabel.Content = param.TIS.ToString("0.0");
                PutPowerImage((USPowerImage)rawImage);
                needRefeshRuler = false;
            }
        }
        /// <summary>
        /// Draws a color frame: overlay image, color bar, the up and down scale labels, the ruler
        /// when needed, and the outline and handles of the color box, all mapped through ColorDsc.
        /// </summary>
        private void PutColorImage(USColorImage colorImage)
        {
            // Exactly one of colorImage and powerImage is left set, so the kind of the current
            // overlay can be told apart.
            this.colorImage = colorImage;
            this.powerImage = null;

            this.colorProbe = (USColorProbe)colorImage.probeCap;
            int w = ColorDsc.GetDscWidth();
            int h = ColorDsc.GetDscHeight();
            colorimage.Source = ColorDsc.DscColorImage(colorImage);
            PseudoColorBarImage.Source = ColorDsc.PseudoColorBar();
            Uplabel.Visibility = System.Windows.Visibility.Visible;
            Downlabel.Visibility = System.Windows.Visibility.Visible;
            ColorLabel.Content = "Color";
            GNLabel.Content = "GN: " + colorImage.rawColor.gain;
            SteerLabel.Content = "Steer: " + colorImage.rawColor.steerDegree;
            // The scale limit comes from PRF at the frame's zoom, f0 times one million, and a 60
            // degree angle whose cosine is 0.5. PRF 4000 and f0 3 give 154000 × 4000 / (4 ×
            // 3000000 × 0.5) ≈ 102.67. Then /4 + 0.05 ≈ 25.72, shown as "25.7" up and "-25.7"
            // down.
            int z = colorImage.zoom;
            int PRF = colorProbe.colorParameter.PRF[z];
            float c0 = colorProbe.colorParameter.f0 * 1000000;
            float c = 154000;
            float v = (float)PRF;
            float cos20 = (float)Math.Cos(60.0f / 180.0f * Math.PI);
            float maxvel = c * v / (4 * c0 * cos20);
            maxvel = maxvel / 4 + 0.05f;
            Uplabel.Content = maxvel.ToString("0.0");
            maxvel = 0 - maxvel;
            Downlabel.Content = maxvel.ToString("0.0");



            // Corners in line and sample units: p and q lie on the start sample, r and t on the
            // end sample; p and r lie on the start line, q and t on the end line. SteerDscMap
            // turns each into a screen point tilted by the steer angle.
            this.lineStart = colorImage.rawColor.lineStart;
            this.lineEnd = colorImage.rawColor.lineEnd;
            this.sampleStart = colorImage.rawColor.sampleStart;
            this.sampleEnd = colorImage.rawColor.sampleEnd;

            USDSCor.USPoint p = new USDSCor.USPoint(lineStart, sampleStart);
            USDSCor.USPoint q = new USDSCor.USPoint(lineEnd, sampleStart);
            USDSCor.USPoint r = new USDSCor.USPoint(lineStart, sampleEnd);
            USDSCor.USPoint t = new USDSCor.USPoint(lineEnd, sampleEnd);
            int angle = colorImage.rawColor.steerDegree;
            USDSCor.USPoint pa = ColorDsc.SteerDscMap(p, angle);
            USDSCor.USPoint qa = ColorDsc.SteerDscMap(q, angle);
            USDSCor.USPoint ra = ColorDsc.SteerDscMap(r, angle);
            USDSCor.USPoint ta = ColorDsc.SteerDscMap(t, angle);
            USDSCor.USPoint center = ColorDsc.GetCenterPoint();
            // r1 and r2 are the distances from the converter's centre point to the start-sample
            // and end-sample corners. DrawPath uses them as arc radii for those edges on
            // non-linear probes. pa at (300,400) with the centre at (300,100) gives r1 = 300.
            double r1 = Math.Sqrt((pa.X - center.X) * (pa.X - center.X) + (pa.Y - center.Y) * (pa.Y - center.Y));
            double r2 = Math.Sqrt((ra.X - center.X) * (ra.X - center.X) + (ra.Y - center.Y) * (ra.Y - center.Y));
            //判断是否一样重新刷取
            if (oldFocuses == null)
            {
                // On the first call, the cache gets an array of the right length and the current
                // scale. Later comparisons then have values to check against, and needRefeshRuler
                // still forces the first draw.
                oldFocuses = new float[colorImage.ColorFocusList().Length];
                oldScale = ColorDsc.M_dbScalePixel;
            }
            float[] focuses = colorImage.ColorFocusList();
            // The ruler is redrawn only when the focus list or pixel scale changed, or a refresh
            // is pending. A fresh USScaleView draws the focus marks in lime at the current scale
            // onto CanvasRuler.
            if (!oldFocuses.SequenceEqual(focuses) || oldScale != ColorDsc.M_dbScalePixel||needRefeshRuler)
            {
                oldScale = ColorDsc.M_dbScalePixel;             
                oldFocuses = focuses;
                USScaleView scaleView = new USScaleView();               
                scaleView.SetFocus(oldFocuses, Brushes.Lime);
                scaleView.SetScale((float)ColorDsc.M_dbScalePixel);
                scaleView.DrawScaleFocus(CanvasRuler);
            }

            // Only the sign of deadRegion at zoom 0 is used, and only to pick the arc directions
            // in DrawPath.
            var param = colorImage.probeCap.getImagingParameterWithZoom(0);
            // Linear probes get a straight-sided box; other probes get arcs for the start-sample
            // and end-sample edges. Corners are passed in the order pa, ra, ta, qa, so the outline
            // runs along the start line, across the end sample, back along the end line, and
            // across the start sample.
            if (colorImage.probeCap.IsLinearProbe())
            {


                DrawPath(ColorCanvas, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y), r1, r2, true, param.deadRegion);
                DrawSizablerectangle(ColorCanvas, USViewer.isSizeAdjustable, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y));

            }
            else
            {
                ColorDsc.GetCenterPoint();
                DrawPath(ColorCanvas, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y), r1, r2, false, param.deadRegion);
                DrawSizablerectangle(ColorCanvas, USViewer.isSizeAdjustable, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y));
            }
        }
        /// <summary>
        /// Does the same steps as PutColorImage for a power frame, but shows the power bar and the
        /// PDI label and hides the up and down scale labels.
        /// </summary>
        private void PutPowerImage(USPowerImage powerImage)
        {
            this.powerImage = powerImage;
            this.colorImage = null;

            this.colorProbe = (USColorProbe)powerImage.probeCap;
            double n = ColorDsc.GetScaleExpand();
            colorimage.Source = ColorDsc.DscPowerImage(powerImage);
            PseudoColorBarImage.Source = ColorDsc.PseudoPowerBar();
            ColorLabel.Content = "PDI";
            GNLabel.Content = "GN: " + powerImage.rawPower.gain;
            SteerLabel.Content = "Steer: " + powerImage.rawPower.steerDegree;
            Uplabel.Visibility = System.Windows.Visibility.Hidden;
            Downlabel.Visibility = System.Windows.Visibility.Hidden;
            this.lineStart = powerImage.rawPower.lineStart;
            this.lineEnd = powerImage.rawPower.lineEnd;
            this.sampleStart = powerImage.rawPower.sampleStart;
            this.sampleEnd = powerImage.rawPower.sampleEnd;
            int angle = powerImage.rawPower.steerDegree;
            USDSCor.USPoint p = new USDSCor.USPoint(lineStart, sampleStart);
            USDSCor.USPoint q = new USDSCor.USPoint(lineEnd, sampleStart);
            USDSCor.USPoint r = new USDSCor.USPoint(lineStart, sampleEnd);
            USDSCor.USPoint t = new USDSCor.USPoint(lineEnd, sampleEnd);
            USDSCor.USPoint pa = ColorDsc.SteerDscMap(p, angle);
            USDSCor.USPoint qa = ColorDsc.SteerDscMap(q, angle);
            USDSCor.USPoint ra = ColorDsc.SteerDscMap(r, angle);
            USDSCor.USPoint ta = ColorDsc.SteerDscMap(t, angle);
            USDSCor.USPoint center = ColorDsc.GetCenterPoint();
            double r1 = Math.Sqrt((pa.X - center.X) * (pa.X - center.X) + (pa.Y - center.Y) * (pa.Y - center.Y));
            double r2 = Math.Sqrt((ra.X - center.X) * (ra.X - center.X) + (ra.Y - center.Y) * (ra.Y - center.Y));
            //判断是否一样重新刷取
            if (oldFocuses == null)
            {
                // Same first-call cache setup as in PutColorImage. Both methods share the static
                // cache, so switching between color and power frames compares against whichever
                // frame drew last.
                oldFocuses = new float[powerImage.ColorFocusList().Length];
                oldScale = ColorDsc.M_dbScalePixel;
            }
            float[] focuses = powerImage.ColorFocusList();
            if (!oldFocuses.SequenceEqual(focuses) || oldScale != ColorDsc.M_dbScalePixel|| needRefeshRuler)
            {
                oldScale = ColorDsc.M_dbScalePixel; 
                oldFocuses = focuses;
                USScaleView scaleView = new USScaleView();               
                scaleView.SetFocus(oldFocuses, Brushes.Lime);
                scaleView.SetScale((float)ColorDsc.M_dbScalePixel);
                scaleView.DrawScaleFocus(CanvasRuler);
            }
            var param = powerImage.probeCap.getImagingParameterWithZoom(0);
            if (powerImage.probeCap.IsLinearProbe())
            {

                DrawPath(ColorCanvas, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y), r1, r2, true, param.deadRegion);

                DrawSizablerectangle(ColorCanvas, USViewer.isSizeAdjustable, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y));
            }
            else
            {
                ColorDsc.GetCenterPoint();
                DrawPath(ColorCanvas, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y), r1, r2, false, param.deadRegion);
                DrawSizablerectangle(ColorCanvas, USViewer.isSizeAdjustable, new Point(pa.X, pa.Y), new Point(ra.X, ra.Y), new Point(ta.X, ta.Y), new Point(qa.X, qa.Y));
            }
        }
        /// <summary>
        /// Centres each handle on its corner: corner (100,200) with a 7-pixel handle gives left
        /// 96.5 and top 196.5. Each handle is added to the canvas once; later calls only move it
        /// and set its visibility.
        /// </summary>
        private void DrawSizablerectangle(Canvas canvas, bool visible, Point point1, Point point2, Point point3, Point point4)
        {
            if (visible == true)
            {

                rectangle1.Visibility = Visibility.Visible;
                rectangle2.Visibility = Visibility.Visible;
                rectangle3.Visibility = Visibility.Visible;
                rectangle4.Visibility = Visibility.Visible;
            }
            else
            {

                rectangle1.Visibility = Visibility.Hidden;
                rectangle2.Visibility = Visibility.Hidden;
                rectangle3.Visibility = Visibility.Hidden;
                rectangle4.Visibility = Visibility.Hidden;
            }
            Canvas.SetLeft(rectangle1, point1.X - rectangle1.Width / 2);
            Canvas.SetTop(rectangle1, point1.Y - rectangle1.Height / 2);
            Canvas.SetLeft(rectangle2, point2.X - rectangle2.Width / 2);
            Canvas.SetTop(rectangle2, point2.Y - rectangle2.Height / 2);
            Canvas.SetLeft(rectangle3, point3.X - rectangle3.Width / 2);
            Canvas.SetTop(rectangle3, point3.Y - rectangle3.Height / 2);
            Canvas.SetLeft(rectangle4, point4.X - rectangle4.Width / 2);
            Canvas.SetTop(rectangle4, point4.Y - rectangle4.Height / 2);

            if (!canvas.Children.Contains(rectangle1))
                canvas.Children.Add(rectangle1);
            if (!canvas.Children.Contains(rectangle2))
                canvas.Children.Add(rectangle2);
            if (!canvas.Children.Contains(rectangle3))
                canvas.Children.Add(rectangle3);
            if (!canvas.Children.Contains(rectangle4))
                canvas.Children.Add(rectangle4);

        }
        /// <summary>
        /// 窗口Loaded事件用于处理一些需要延时处理的问题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the direction pad near the bottom-right corner using the loaded size: page
            // width 800 with pad width 100 gives left 800 - 130 = 670. needRefeshRuler is set so
            // the next color or power frame redraws the ruler on the laid-out page.
            Canvas.SetLeft(gridMoves, (this.ActualWidth - 1.3 * gridMoves.Width));
            Canvas.SetTop(gridMoves, (this.ActualHeight - 1.3 * gridMoves.Height));
            needRefeshRuler = true;
           
        }

        /// <summary>
        /// Handles presses on the color box outline and handles. When not live, it does the same
        /// mark creation and selection as RectangleCanvas_MouseDown. When live, it reads the
        /// current box settings from the driver as the base for the drag.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.IsMouseDown = true;
                mousePoint = e.GetPosition(RectangleCanvas);
                mousePointColor = e.GetPosition(RectangleCanvas);
                mouseCtrl = sender;
                if (!USViewer.IsLive)
                {
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new System.Windows.Point(mousePoint.X, mousePoint.Y);
                    markView.theMarks.Deselect();
                    // A non-trace measure under creation takes the press as its next anchor. Once
                    // it has all its anchors it stops being the creating measure, and the
                    // direction pad takes the page's own visibility. Trace measures are left to
                    // the move handler.
                    if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && !(markView.creatingMeasure is USMeasureTrace))
                    {
                        if (markView.creatingMeasure.IsTrace())
                        {
                            markView.creatingMeasure.AddAnchor(mousePoint);
                        }
                        else
                        {
                            markView.creatingMeasure.AddAnchor(mousePoint);
                            if (markView.creatingMeasure.IsCreateYet())
                            {
                                markView.creatingMeasure = null;
                                gridMoves.Visibility = this.Visibility;
                            }

                            // After the anchor is added, a measure under the press becomes the
                            // selected one that the direction pad and nudge timer act on.
                            USMark hit = markView.theMarks.HitTest(mousePoint);
                            if (hit != null && hit is USMeasure)
                            {
                                markView.selectedMeasure = (USMeasure)hit;
                                gridMoves.Visibility = this.Visibility;
                            }
                            markView.theMarks.Draw(RectangleCanvas);
                        }
                    }
                    else if (markView.creatingAnnotate != null && !markView.creatingAnnotate.IsCreateYet())
                    {
                        //判断是否能创建新标注？
                        USMark hit = markView.theMarks.HitTest(mousePoint);
                        {
                            // An annotation under creation gets a 100 by 50 box with its top-left
                            // corner at the press. If that completes it, it becomes the selected
                            // annotation and creation ends.
                            float left = (float)mousePoint.X;
                            float top = (float)mousePoint.Y;
                            USMeasure.USRect rect = new USMeasure.USRect(left, top, 100, 50);
                            markView.creatingAnnotate.setRect(rect);
                            if (markView.creatingAnnotate.IsCreateYet())
                            {
                                markView.selectedAnnotate = markView.creatingAnnotate;
                                markView.creatingAnnotate = null;
                            }
                            markView.theMarks.Draw(RectangleCanvas);
                        }
                    }
                    else
                    {

                        // With nothing being created, a press selects the mark under it. A measure
                        // also shows the direction pad, an annotation is only selected, and empty
                        // space hides the pad.
                        markView.theMarks.Deselect();
                        markView.selectedMeasure = null;
                        markView.selectedAnnotate = null;

                        USMark hit = markView.theMarks.HitTest(mousePoint);
                        if (hit != null)
                        {
                            if (hit is USMeasure)
                            {
                                markView.selectedMeasure = (USMeasure)hit;
                                gridMoves.Visibility = Visibility.Visible;
                                markView.theMarks.Draw(RectangleCanvas);
                            }
                            else if (hit is USAnnotate)
                            {
                                markView.selectedAnnotate = (USAnnotate)hit;
                            }
                        }
                        else
                        {
                            markView.selectedMeasure = null;
                            markView.selectedAnnotate = null;
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    // Live editing works only with a color driver; with any other driver, or none,
                    // the press stops here.
                    USManager manager = USManager.GetInstance(null);
                    if (manager.GetCurrentDriver() == null
                        || !(manager.GetCurrentDriver() is USColorDriver)) return;
                    USColorDriver driver = (USColorDriver)manager.GetCurrentDriver();
                    nLineStart = driver.GetBCLineStart();
                    nLineEnd = driver.GetBCLineEnd();
                    nStartPoint = driver.GetBCStartPoint();
                    nVolume = driver.GetBCVolume();
                    // When the driver reports both box lines as 0, the fixed values 50, 77 and 10
                    // become the drag base instead.
                    if (nLineStart == 0 && nLineEnd == 0)
                    {
                        nLineStart = 50;
                        nLineEnd = 77;
                        nVolume = 10;
                    }
                }
            }
         
            // When not live, a press that hits no mark starts a possible swipe from that point,
            // which the mouse-up handler then checks.
            if (!USViewer.IsLive)
            {
                if (markView.selectedAnnotate != null)
                {
                    USMeasure.USRect rect = markView.selectedAnnotate.getRect();
                }
                markView.theMarks.Draw(RectangleCanvas);
                if (markView.theMarks.HitTest(mousePoint) == null)
                {
                    slidestartPoint.X = mousePoint.X;
                    slidestartPoint.Y = mousePoint.Y;
                    isSliding = true;
                }
                mouseCtrl = sender;
            }
        }

        /// <summary>
        /// Handles drags that started on the color box. When not live, the pointer is clamped to
        /// the canvas and extends a trace under creation or moves the selected anchor. When live,
        /// the total drag becomes new box settings for the color driver.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                System.Windows.Point currentPoint = e.GetPosition(RectangleCanvas);
                // The pressed element keeps its offset to the pointer: left 100, press at 110 and
                // pointer now at 130 give a new left of 120. mousePoint is updated after each
                // move, so every step is measured from the last one.
                Canvas.SetLeft((UIElement)mouseCtrl, currentPoint.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, currentPoint.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));
                if (!USViewer.IsLive)
                {
                    if (currentPoint.X <= 0)
                        currentPoint.X = 0;
                    if (currentPoint.X > RectangleCanvas.ActualWidth)
                        currentPoint.X = RectangleCanvas.ActualWidth;
                    if (currentPoint.Y <= 0)
                        currentPoint.Y = 0;
                    if (currentPoint.Y > RectangleCanvas.ActualHeight)
                        currentPoint.Y = RectangleCanvas.ActualHeight;
                    try
                    {
                        if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && markView.creatingMeasure is USMeasureTrace)
                        {
                            // Identical consecutive positions are skipped. The first move only
                            // seeds the list with the press point and returns before any anchor is
                            // added, because there is no second distinct point yet.
                            if (lastPosition.Equals(currentPoint)) { return; }
                            lastPosition.X = currentPoint.X;
                            lastPosition.Y = currentPoint.Y;
                            #region  绘画轨迹线
                            if (pointList.Count == 0)
                            {
                                pointList.Add(new System.Windows.Point(startPoint.X, startPoint.Y));
                            }
                            else
                            {
                                pointList.Add(currentPoint);
                            }
                            // The red preview line runs from the second-to-last distinct point to
                            // the pointer. Its name, TraceLine, lets mouse-up find and remove all
                            // preview lines.
                            var pointLists = pointList.Distinct().ToList();
                            int Count = pointLists.Count(); ;
                            if (currentPoint != startPoint)
                            {
                                //绘制线
                                System.Windows.Shapes.Line l = new System.Windows.Shapes.Line();
                                l.Stroke = System.Windows.Media.Brushes.Red;
                                l.StrokeThickness = 1;
                                if (Count < 2) { return; }
                                l.X1 = pointLists[Count - 2].X;
                                l.Y1 = pointLists[Count - 2].Y;
                                l.X2 = currentPoint.X;
                                l.Y2 = currentPoint.Y;
                                l.Name = "TraceLine";
                                RectangleCanvas.Children.Add(l);
                            }
                            markView.creatingMeasure.AddAnchor(currentPoint);
                            return;
                            #endregion
                        }
                        else
                        {
                            // The selected measure's selected anchor follows the pointer and that
                            // measure redraws. With no such selection, the catch below leaves the
                            // move without effect.
                            markView.selectedMeasure.GetSelectedAnchor().positionX = (float)currentPoint.X;
                            markView.selectedMeasure.GetSelectedAnchor().positionY = (float)currentPoint.Y;
                            markView.selectedMeasure.Draw(RectangleCanvas);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {

                    // The press point and the current point are both mapped back to line and
                    // sample units. diff_x is the change in lines and diff_y the change in samples
                    // since the press, truncated to whole numbers.
                    USDSCor.USPoint mousePoint = new USDSCor.USPoint(mousePointColor.X, mousePointColor.Y);
                    USDSCor.USPoint point1 = ColorDsc.ReDSCMap(mousePoint);
                    USDSCor.USPoint currentPoints = new USDSCor.USPoint(currentPoint.X, currentPoint.Y);
                    USDSCor.USPoint point2 = ColorDsc.ReDSCMap(currentPoints);
                    int diff_x = (int)(point2.X - point1.X);
                    int diff_y = (int)(point2.Y - point1.Y);

                    USManager manager = USManager.GetInstance(null);
                    if (manager.GetCurrentDriver() == null
                        || !(manager.GetCurrentDriver() is USColorDriver)) return;
                    USColorDriver driver = (USColorDriver)manager.GetCurrentDriver();
                    if (USViewer.isSizeAdjustable)
                    {
                        driver.SetBCLines(nLineStart - diff_x / 2, nLineEnd + diff_x / 2);
                        if (nVolume + diff_y < 4) return;
                        driver.SetBCSample(nStartPoint - diff_y / 2, nVolume + diff_y);
                    }
                    else
                    {
                        // Move: both lines and the start sample shift by the offsets with the
                        // volume unchanged, so diff_x of -3 moves 50..77 to 47..74. An axis with
                        // zero offset sends nothing.
                        if (diff_x != 0)
                        {
                            driver.SetBCLines(nLineStart + diff_x, nLineEnd + diff_x);
                        }
                        if (diff_y != 0)
                        {
                            driver.SetBCSample(nStartPoint + diff_y, nVolume);
                        }
                    }
                }
                // This sets the field used for the element offset on the next move. The live
                // branch's local of the same name ended with its block.
                mousePoint = currentPoint;
            }
        }

        /// <summary>
        /// When not live, ends a trace under creation: closes its path, ends creation, redraws the
        /// marks and removes the red preview lines. Otherwise, a swipe of more than 120 pixels to
        /// the right calls SlideRight, and more than 120 to the left calls SlideLeft.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseDown)
            {
                if (!USViewer.IsLive)
                {
                    this.IsMouseDown = false;
                    System.Windows.Point currentPoint = e.GetPosition(RectangleCanvas);
                    #region 绘画轨迹线
                    if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && markView.creatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)markView.creatingMeasure).ClosePath();
                        markView.creatingMeasure = null;
                        markView.theMarks.Draw(RectangleCanvas);
                        // Children are visited from the end, so each RemoveAt shifts only indices
                        // that have already been checked.
                        for (int i = RectangleCanvas.Children.Count - 1; i >= 0; i--)
                        {
                            Line l = RectangleCanvas.Children[i] as Line;
                            if (l != null && l.Name == "TraceLine")
                            {
                                RectangleCanvas.Children.RemoveAt(i);
                            }
                        }
                        return;
                    }
                    #endregion
                    if (this.isSliding)
                    {
                        if (currentPoint.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }
                        if (currentPoint.X - slidestartPoint.X < -120)
                        {
                            SlideLeft();
                        }
                        this.isSliding = false;
                    }
                }
                // In every mode the press ends here, and the release point becomes the start of
                // the next live-mode drag.
                this.IsMouseDown = false;
                this.mousePointColor = e.GetPosition(RectangleCanvas);
            }
        }

        /// <summary>
        /// Builds the box outline from p1 through p2, p3 and p4 and back to p1. For a linear probe
        /// every edge is straight. Otherwise the p2 to p3 edge is an arc of radius r2 and the p4 to
        /// p1 edge an arc of radius r1, with both sweep directions swapped when deadregion is
        /// negative. The figure is left open, but its last segment ends at p1.
        /// </summary>
        public void DrawPath(Canvas canvas, System.Windows.Point p1, System.Windows.Point p2, System.Windows.Point p3, System.Windows.Point p4, double r1, double r2, bool isliner, double deadregion)
        {

            PathGeometry geometry = new PathGeometry();
            PathFigureCollection figures = new PathFigureCollection();
            var lineList = new PathSegmentCollection();

            // The figure already starts at p1, so this first segment has no length.
            lineList.Add(new LineSegment(p1, true));
            lineList.Add(new LineSegment(p2, true));
            if (!isliner)
            {

                if (deadregion < 0)
                {
                    lineList.Add(new ArcSegment(p3, new Size(r2, r2), 0, false, SweepDirection.Clockwise, true));
                }
                else
                {

                    lineList.Add(new ArcSegment(p3, new Size(r2, r2), 0, false, SweepDirection.Counterclockwise, true));
                }
            }
            // After an arc to p3 this straight segment has no length; on a linear probe it is the
            // whole edge from p2.
            lineList.Add(new LineSegment(p3, true));
            lineList.Add(new LineSegment(p4, true));

            if (!isliner)
            {

                if (deadregion < 0)
                {
                    lineList.Add(new ArcSegment(p1, new Size(r1, r1), 0, false, SweepDirection.Counterclockwise, true));
                }
                else
                {
                    lineList.Add(new ArcSegment(p1, new Size(r1, r1), 0, false, SweepDirection.Clockwise, true));
                }
            }
            else
            {
                lineList.Add(new LineSegment(p1, true));
            }
            // Only the geometry changes, so the one Path keeps its stroke and is added to the
            // canvas only once.
            PathFigure figure = new PathFigure(p1, lineList, false);
            figures.Add(figure);
            geometry.Figures = figures;
            this.path.Data = geometry;
            if (!canvas.Children.Contains(this.path))
            {
                canvas.Children.Add(this.path);
            }
        }

        /// <summary>
        /// Sets the flag shared through USViewer. When true, live drags resize the box and the next
        /// drawn frame shows the handles; when false, drags move the box.
        /// </summary>
        public void EnableSizeAdjust(bool enable)
        {
            USViewer.isSizeAdjustable = enable;
        }

        public bool IsSizeAdjustable()
        {
            return USViewer.isSizeAdjustable;
        }

        /// <summary>
        /// Mark handling for presses on the measurement canvas. It matches the not-live branch of
        /// path_MouseDown, but it has no live-mode check and does not store a drag base.
        /// </summary>
        private void RectangleCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                pointList.Clear();
                this.IsMouseDown = true;
                mousePoint = e.GetPosition(RectangleCanvas);
                mouseCtrl = sender;
                SelectedPoint = mousePoint;
                startPoint = new System.Windows.Point(mousePoint.X, mousePoint.Y);
                markView.theMarks.Deselect();
                if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && !(markView.creatingMeasure is USMeasureTrace))
                {
                    if (markView.creatingMeasure.IsTrace())
                    {
                        markView.creatingMeasure.AddAnchor(mousePoint);
                    }
                    else
                    {
                        markView.creatingMeasure.AddAnchor(mousePoint);
                        if (markView.creatingMeasure.IsCreateYet())
                        {
                            markView.creatingMeasure = null;
                            gridMoves.Visibility = this.Visibility;
                        }

                        USMark hit = markView.theMarks.HitTest(mousePoint);
                        if (hit != null && hit is USMeasure)
                        {
                            markView.selectedMeasure = (USMeasure)hit;
                            gridMoves.Visibility = this.Visibility;
                        }
                        markView.theMarks.Draw(RectangleCanvas);
                    }
                }
                else if (markView.creatingAnnotate != null && !markView.creatingAnnotate.IsCreateYet())
                {
                    //判断是否能创建新标注？
                    USMark hit = markView.theMarks.HitTest(mousePoint);
                    {
                        float left = (float)mousePoint.X;
                        float top = (float)mousePoint.Y;
                        USMeasure.USRect rect = new USMeasure.USRect(left, top, 100, 50);
                        markView.creatingAnnotate.setRect(rect);
                        if (markView.creatingAnnotate.IsCreateYet())
                        {
                            markView.selectedAnnotate = markView.creatingAnnotate;
                            markView.creatingAnnotate = null;
                        }
                        markView.theMarks.Draw(RectangleCanvas);
                    }
                }
                else
                {

                    markView.theMarks.Deselect();
                    markView.selectedMeasure = null;
                    markView.selectedAnnotate = null;

                    USMark hit = markView.theMarks.HitTest(mousePoint);
                    if (hit != null)
                    {
                        if (hit is USMeasure)
                        {
                            markView.selectedMeasure = (USMeasure)hit;
                            gridMoves.Visibility = Visibility.Visible;
                            markView.theMarks.Draw(RectangleCanvas);
                        }
                        else if (hit is USAnnotate)
                        {
                            markView.selectedAnnotate = (USAnnotate)hit;
                        }
                    }
                    else
                    {
                        markView.selectedMeasure = null;
                        markView.selectedAnnotate = null;
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }
            if (markView.selectedAnnotate != null)
            {
                USMeasure.USRect rect = markView.selectedAnnotate.getRect();
            }
            // Marks redraw after every press so selection changes appear at once. A press on empty
            // canvas starts a possible swipe.
            markView.theMarks.Draw(RectangleCanvas);
            if (markView.theMarks.HitTest(mousePoint) == null)
            {
                slidestartPoint.X = mousePoint.X;
                slidestartPoint.Y = mousePoint.Y;
                isSliding = true;
            }
        }

        /// <summary>
        /// Clamps the pointer to the canvas, then extends a trace under creation or moves the
        /// selected anchor. Unlike path_MouseMove, it moves no element and never sends settings to
        /// the driver.
        /// </summary>
        private void RectangleCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                System.Windows.Point currentPoint = e.GetPosition(RectangleCanvas);
                if (currentPoint.X <= 0)
                    currentPoint.X = 0;
                if (currentPoint.X > RectangleCanvas.ActualWidth)
                    currentPoint.X = RectangleCanvas.ActualWidth;
                if (currentPoint.Y <= 0)
                    currentPoint.Y = 0;
                if (currentPoint.Y > RectangleCanvas.ActualHeight)
                    currentPoint.Y = RectangleCanvas.ActualHeight;
                try
                {
                    if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && markView.creatingMeasure is USMeasureTrace)
                    {
                        // Same trace steps as in path_MouseMove: repeated positions are skipped,
                        // and the first move only records the press point.
                        if (lastPosition.Equals(currentPoint)) { return; }
                        lastPosition.X = currentPoint.X;
                        lastPosition.Y = currentPoint.Y;
                        #region  绘画轨迹线
                        if (pointList.Count == 0)
                        {
                            pointList.Add(new System.Windows.Point(startPoint.X, startPoint.Y));
                        }
                        else
                        {
                            pointList.Add(currentPoint);
                        }
                        var pointLists = pointList.Distinct().ToList();
                        int Count = pointLists.Count(); ;
                        if (currentPoint != startPoint)
                        {
                            //绘制线
                            System.Windows.Shapes.Line l = new System.Windows.Shapes.Line();
                            l.Stroke = System.Windows.Media.Brushes.Red;
                            l.StrokeThickness = 1;
                            if (Count < 2) { return; }
                            l.X1 = pointLists[Count - 2].X;
                            l.Y1 = pointLists[Count - 2].Y;
                            l.X2 = currentPoint.X;
                            l.Y2 = currentPoint.Y;
                            l.Name = "TraceLine";
                            RectangleCanvas.Children.Add(l);
                        }
                        markView.creatingMeasure.AddAnchor(currentPoint);
                        #endregion
                    }
                    else
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)currentPoint.X;
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)currentPoint.Y;
                        markView.selectedMeasure.Draw(RectangleCanvas);
                    }
                }
                catch (Exception ex)
                {
                }

            }
        }

        /// <summary>
        /// Ends a trace under creation and removes its preview lines, or otherwise checks the press
        /// for a swipe of more than 120 pixels.
        /// </summary>
        private void RectangleCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseDown)
            {
                this.IsMouseDown = false;
                System.Windows.Point currentPoint = e.GetPosition(RectangleCanvas);
                #region 绘画轨迹线
                if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && markView.creatingMeasure is USMeasureTrace)
                {
                    ((USMeasureTrace)markView.creatingMeasure).ClosePath();
                    markView.creatingMeasure = null;
                    markView.theMarks.Draw(RectangleCanvas);
                    for (int i = RectangleCanvas.Children.Count - 1; i >= 0; i--)
                    {
                        Line l = RectangleCanvas.Children[i] as Line;
                        if (l != null && l.Name == "TraceLine")
                        {
                            RectangleCanvas.Children.RemoveAt(i);
                        }
                    }
                    return;
                }
                #endregion
                if (this.isSliding)
                {
                    if (currentPoint.X - slidestartPoint.X > 120)
                    {
                        SlideRight();
                    }
                    if (currentPoint.X - slidestartPoint.X < -120)
                    {
                        SlideLeft();
                    }
                    this.isSliding = false;
                }
            }
        }
        /// <summary>
        /// The sender's name picks the direction. One 5-pixel step moves the selected anchor and is
        /// clamped to the canvas: Y of 3 moving up becomes 0, and X two pixels short of the width
        /// moving right becomes the width. Then a repeat timer starts.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((System.Windows.Controls.Image)sender).Name.ToString() == "btnUp")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY -= 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY <= 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }
            if (((System.Windows.Controls.Image)sender).Name.ToString() == "btnDown")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY += 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY > RectangleCanvas.ActualHeight)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)RectangleCanvas.ActualHeight;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }
            if (((System.Windows.Controls.Image)sender).Name.ToString() == "btnLeft")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX -= 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX < 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }
            if (((System.Windows.Controls.Image)sender).Name.ToString() == "btnRight")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX += 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX > RectangleCanvas.ActualWidth)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)RectangleCanvas.ActualWidth;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }

            //定时器 移动
            timerMoveMeasure = new System.Windows.Threading.DispatcherTimer();
            // The first repeat comes after 200 ms. The Tag carries the button name so MoveMeasure
            // knows the direction.
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(200);
            try
            {
                timerMoveMeasure.Tag = ((System.Windows.Controls.Image)sender).Name.ToString();
            }
            catch (Exception ex)
            {

            }
            timerMoveMeasure.Tick += new EventHandler(MoveMeasure);
            timerMoveMeasure.Start();
            // Marking the press handled stops the matching mouse-down handlers from running for
            // it.
            e.Handled = true;
        }

        /// <summary>
        /// The first tick cuts the interval to 1 ms, so holding a button moves the anchor quickly
        /// after the first 200 ms. Each tick repeats the same 5-pixel step and clamping as the
        /// press.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY -= 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY <= 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY += 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY > RectangleCanvas.ActualHeight)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)RectangleCanvas.ActualHeight;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX -= 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX < 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX += 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX > RectangleCanvas.ActualWidth)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)RectangleCanvas.ActualWidth;
                    }
                    markView.theMarks.Draw(RectangleCanvas);
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Releasing the button, leaving it, or lifting a touch stops the repeat.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }

        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }

        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            // Hides the direction pad and both biopsy button groups held by the shared Biopsy
            // instance.
            gridMoves.Visibility = System.Windows.Visibility.Hidden;
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = System.Windows.Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = System.Windows.Visibility.Hidden;

        }
        /// <summary>
        /// Removes every child of RectangleCanvas that is not a Grid, one per pass. Each pass
        /// counts Grids from the start and removes the first other child, then starts over; the
        /// loop ends when every child counted is a Grid. For children Grid, Line, Grid, Path: pass
        /// 1 removes Line, pass 2 removes Path, and pass 3 counts two Grids of two.
        /// </summary>
        public override void PutMarks(USMarkGroup uSMarkGroup)
        {
            int count;
            int nene;
            do
            {
                //重新取值
                count = RectangleCanvas.Children.Count;
                nene = 0;//标记测量框出现的次数

                for (int i = 0; i < count; i++)
                {
                    if (RectangleCanvas.Children[i] is System.Windows.Controls.Grid)
                    {
                        nene++;//测量框出现 同一时间出现  标记为 nene
                    }
                    else
                    {
                        RectangleCanvas.Children.RemoveAt(i);
                        break;
                    }
                }
            }
            while (count != nene);//假如标记的值和显示的数目不一样  则重新判断
            // The given group then becomes the current one and draws onto the cleaned canvas.
            markView.theMarks = uSMarkGroup;
            markView.theMarks.Draw(RectangleCanvas);
        }

        /// <summary>
        /// Starts creating a mark. Nothing happens while another measure or annotation is being
        /// created. A measure is refused with a message when MarkCount(1) is already 4 or more, and
        /// a second trace is refused silently. The mark joins the group at once; later presses and
        /// drags give it its anchors or box.
        /// </summary>
        public override void CreatMark(USMark mark)
        {
            markView.selectedAnnotate = null;
            //判断是否无法增加标注 测量点
            if (markView.creatingAnnotate != null) { return; }
            if (markView.creatingMeasure != null) { return; }
            //判断是否已经有了测量线
            if (mark is USMeasure && markView.theMarks.MarkCount(1) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            //判断是否已经有了Trace测量
            if (markView.theMarks.isHaveTrace && mark is USMeasureTrace)
            {
                markView.creatingAnnotate = null;
                markView.creatingMeasure = null;
                return;
            }

            markView.theMarks.Deselect();
            markView.theMarks.AddMark(mark);
            if (mark is USMeasure)
            {
                //测量
                markView.creatingMeasure = (USMeasure)mark;
                // The general converter is reset to the last shown frame, so the new measure gets
                // the pixel scale of the image on screen.
                USDSCor generalDsc = USDSCor.GetInstance("GeneralViewerDSCor");
                generalDsc.ResetCurrentDSConverter(generalImage);
                float generalScaling = (float)generalDsc.M_dbScalePixel;
                markView.creatingMeasure.SetScale(generalScaling);
                markView.creatingMeasure = (USMeasure)mark;
                // Each listed measure type wires its info button's click to RemoveCurrentMeasure.
                // The first matching test wins, and a measure type not listed gets no such
                // handler. A trace also sets isHaveTrace, which blocks another trace until it is
                // removed.
                if (mark is USMeasureFL_EFW)
                {
                    ((USMeasureFL_EFW)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureFL_EFW)mark;
                }
                else if (mark is USMeasureBPD_EFW)
                {
                    ((USMeasureBPD_EFW)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureBPD_EFW)mark;
                }
                else if (mark is USMeasureAngle)
                {
                    ((USMeasureAngle)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureAngle)mark;
                }
                else if (mark is USMeasureCRL)
                {
                    ((USMeasureCRL)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureCRL)mark;
                }
                else if (mark is USMeasureBPD)
                {
                    ((USMeasureBPD)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureBPD)mark;
                }
                else if (mark is USMeasureGS)
                {
                    ((USMeasureGS)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureGS)mark;
                }
                else if (mark is USMeasureFL)
                {
                    ((USMeasureFL)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureFL)mark;
                }
                else if (mark is USMeasureHC)
                {
                    ((USMeasureHC)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureHC)mark;
                }
                else if (mark is USMeasureAC)
                {
                    ((USMeasureAC)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureAC)mark;
                }
                else if (mark is USMeasureTrace)
                {
                    markView.theMarks.isHaveTrace = true;
                    ((USMeasureTrace)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureTrace)mark;
                }
                else if (mark is USMeasureLength)
                {
                    ((USMeasureLength)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureLength)mark;
                }
                else if (mark is USMeasureArea)
                {
                    ((USMeasureArea)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureArea)mark;
                }
                // Trace measures always use anchor type 4; other measures use their own
                // GetAnchorType. The normal and selected icons are both 30 by 30.
                BitmapImage bitmap = new BitmapImage();
                bitmap = GetAnchorBitmap((mark is USMeasureTrace) ? 4 : markView.creatingMeasure.GetAnchorType(), false);
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = bitmap;
                image.Width = 30;
                image.Height = 30;
                BitmapImage selectedBitmap = new BitmapImage();
                selectedBitmap = GetAnchorBitmap((mark is USMeasureTrace) ? 4 : markView.creatingMeasure.GetAnchorType(), true);
                System.Windows.Controls.Image selectedImage = new System.Windows.Controls.Image();
                selectedImage.Source = selectedBitmap;
                selectedImage.Width = 30;
                selectedImage.Height = 30;
                markView.creatingMeasure.SetAnchorBitmap(image, selectedImage);
            }
            else if (mark is USAnnotate)
            {
                //标注
                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                // The annotation's edit button removes the selected marks through
                // RemoveCurrentAnnotate.
                markView.creatingAnnotate = (USAnnotate)mark;
            }
        }

        /// <summary>
        /// Removes the selected marks, ends any measure creation and hides the direction pad.
        /// </summary>
        private void RemoveCurrentMeasure(object sender, RoutedEventArgs e)
        {
            RemoveSelected(RectangleCanvas);
            markView.creatingMeasure = null;
            gridMoves.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Anchor types 0 to 4 each have one icon and a selected variant; any other value falls
        /// back to the type 0 icons. Icons are loaded from component resources by relative pack
        /// URI.
        /// </summary>
        protected System.Windows.Media.Imaging.BitmapImage GetAnchorBitmap(int anchorType, Boolean selected)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = null;
            if (selected == true)
            {
                switch (anchorType)
                {
                    case 0:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;
                    case 1:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/mi_liang.png", UriKind.Relative));
                        break;
                    case 2:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shiquan_liang.png", UriKind.Relative));
                        break;
                    case 3:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shi_liang.png", UriKind.Relative));
                        break;
                    case 4:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/traceh.png", UriKind.Relative));
                        break;
                    default:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;
                }
            }
            else
            {
                switch (anchorType)
                {
                    case 0:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                    case 1:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/mi.png", UriKind.Relative));
                        break;
                    case 2:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shiquan.png", UriKind.Relative));
                        break;
                    case 3:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shi.png", UriKind.Relative));
                        break;
                    case 4:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/trace.png", UriKind.Relative));
                        break;
                    default:
                        bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Removes the selected marks but leaves any measure or annotation creation as it was.
        /// </summary>
        private void RemoveCurrentAnnotate(object sender, RoutedEventArgs e)
        {
            RemoveSelected(RectangleCanvas);
        }

        //删除选中的mark
        private void RemoveSelected(Canvas canvas)
        {
            // Removing a selected trace clears isHaveTrace, so CreatMark accepts a new trace
            // afterwards.
            if (markView.selectedMeasure is USMeasureTrace)
            {
                markView.theMarks.isHaveTrace = false;
            }
            // Both the selected measure and the selected annotation are removed from the group and
            // canvas, and both selections are cleared.
            markView.theMarks.RemoveMark(markView.selectedMeasure, canvas);
            markView.theMarks.RemoveMark(markView.selectedAnnotate, canvas);
            markView.selectedMeasure = null;
            markView.selectedAnnotate = null;
        }

        /// <summary>
        /// Hides the direction pad and clears all marks from the canvas.
        /// </summary>
        public override void RemoveAllMark()
        {
            gridMoves.Visibility = System.Windows.Visibility.Hidden;
            markView.theMarks.Clear(RectangleCanvas);
            // A fresh USMarkView drops any creating or selected mark along with the old group, and
            // the trace flag is reset so a new trace is allowed.
            markView = new USMarkView();
            markView.theMarks.isHaveTrace = false;
        }
    }
}
