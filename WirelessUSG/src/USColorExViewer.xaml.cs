using Panuon.UI.Silver;
using ZalteTro;
using ZalteTro.ZalteTro;
using ZalteTro.Enums;
using ZalteTro_CS.Model;
using ZalteTro_CS.wirelessusg3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZalteTro_CS.USViewers;

namespace ZalteTro_CS
{
    public partial class USColorExViewer : USViewer
    {
        /// <summary>
        /// The last frame that passed the layout-size check in SetRawImage. CreatMark resets the
        /// converter to this frame so a new measure takes its pixel scale; it stays null until the
        /// first drawn frame.
        /// </summary>
        private USRawImage generalImage = null;
        /// <summary>
        /// The current frame and its probe, cast to their enhanced types. They supply the ENH, DR
        /// and frequency labels.
        /// </summary>
        private USEnhanceImage enhanceImage;
        private USEnhanceProbe enhanceProbe;
        /// <summary>
        /// The pixel scale in use when the ruler was last drawn. It is compared with the
        /// converter's current M_dbScalePixel to decide whether the ruler must be redrawn.
        /// </summary>
        private double oldScale;
        /// <summary>
        /// The probe of the last Doppler frame. Both PutColorImage and PutPowerImage set it, and
        /// both use it to turn the frame's focus index into a ruler position.
        /// </summary>
        private USColorExProbe colorExProbe = null;
        /// <summary>
        /// The last colour frame or power frame. Each Put method sets its own field and nulls the
        /// other, so at most one of the two is non-null.
        /// </summary>
        private USColorExImage colorExImage = null;
        private USPowerExImage powerExImage = null;
        /// <summary>
        /// The shared scan converter. SetRawImage and DrawPath both fetch it by the same key, so
        /// every draw in this class works on one sized instance.
        /// </summary>
        private USDSCor ColorDsc;
        /// <summary>
        /// Doppler region bounds in line and sample units, copied from the last colour or power
        /// frame before the corners are mapped to screen pixels.
        /// </summary>
        private float lineStart;
        private float lineEnd;
        private float sampleStart;
        private float sampleEnd;
        /// <summary>
        /// Line and sample counts taken from the imaging parameters of every frame, including
        /// frames that arrive before the layout has a size.
        /// </summary>
        private int linecount;
        private int samplecount;
        /// <summary>
        /// Holds the current mark group and the measure or annotation being created or selected.
        /// RemoveAllMark replaces the whole object to drop all of that state at once.
        /// </summary>
        private USMarkView markView = new USMarkView();
        /// <summary>
        /// The last trace point accepted by a move handler. It starts at (0,0), so a first trace
        /// move clamped to exactly (0,0) counts as a repeat and is ignored.
        /// </summary>
        private Point lastPosition;
        /// <summary>
        /// The press position. It becomes the first point of a trace and is the reference that a
        /// move must differ from before a segment is drawn.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// The press position on empty space and the flag that arms a swipe. The release handlers
        /// compare the release X against it and then clear the flag.
        /// </summary>
        private Point slidestartPoint;
        private bool isSliding = false;
        private Point SelectedPoint;
        private float oldFocus = -1;
        /// <summary>
        /// Starts true so the first Doppler frame draws the ruler: the -1 branch in the Put methods
        /// stores the current focus and scale, so without this flag the change test would find
        /// nothing changed.
        /// </summary>
        private bool needRefeshRuler = true;
        /// <summary>
        /// The single viewer returned by GetInstance. Marks, timers and drag state therefore
        /// persist for as long as the process uses it.
        /// </summary>
        protected static USColorExViewer instance;
        /// <summary>
        /// The reusable Doppler region outline. DrawPath swaps only its geometry, so it is added to
        /// the canvas once.
        /// </summary>
        System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
        /// <summary>
        /// Corner handles for resizing the Doppler region. DrawSizablerectangle places rectangle1
        /// at p00, rectangle2 at p01, rectangle3 at p11 and rectangle4 at p10.
        /// </summary>
        System.Windows.Shapes.Rectangle rectangle1 = new System.Windows.Shapes.Rectangle();
        System.Windows.Shapes.Rectangle rectangle2 = new System.Windows.Shapes.Rectangle();
        System.Windows.Shapes.Rectangle rectangle3 = new System.Windows.Shapes.Rectangle();
        System.Windows.Shapes.Rectangle rectangle4 = new System.Windows.Shapes.Rectangle();
        /// <summary>
        /// Set by a left press and cleared on release. Both move handlers act only while it is set
        /// and the left button is still down.
        /// </summary>
        private bool IsMouseDown;
        /// <summary>
        /// The last handled pointer position. In frozen mode it is the press point used for hit
        /// tests; path_MouseMove also advances it so the dragged element moves by the difference
        /// between moves.
        /// </summary>
        private Point mousePoint;
        /// <summary>
        /// The press point used as the fixed origin of a live region drag. Moves measure their
        /// delta from here, not from the previous move, and the release handler resets it.
        /// </summary>
        private Point mousePointColor;
        /// <summary>
        /// The element that received the press. path_MouseMove shifts it on the canvas by the
        /// pointer delta.
        /// </summary>
        private Object mouseCtrl;
        /// <summary>
        /// The driver's Doppler region captured at press time. Live drags add the total pointer
        /// delta to these values, so each move sets an absolute region rather than adding to the
        /// last one.
        /// </summary>
        private int nLineStart;
        private int nLineEnd;
        private int nStartPoint;
        private int nVolume;
        /// <summary>
        /// Trace points collected since the last press. The press handlers clear it, and the trace
        /// branch in the move handlers appends to it.
        /// </summary>
        private List<Point> pointList = new List<Point>();
        /// <summary>
        /// The auto-repeat timer for the nudge pad. Each press replaces it, and the stop handlers
        /// act on whichever timer the field holds.
        /// </summary>
        DispatcherTimer timerMoveMeasure = new DispatcherTimer();

        /// <summary>
        /// The constructor is private; use GetInstance. It binds the patient and preset labels and
        /// styles the ROI outline and corner handles.
        /// </summary>
        private USColorExViewer()
        {
            // Must run before the bindings below, because it creates the named labels and panels
            // they attach to.
            InitializeComponent();

            // The patient labels bind to properties of the Patient singleton, so WPF keeps them in
            // step with that object when it raises change notifications.
            UserIdLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("UserId"), Source = Patient.GetInstance() });
            UserNameLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("Name"), Source = Patient.GetInstance() });
            GenderLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("Gender"), Source = Patient.GetInstance() });
            AgeLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("Age"), Source = Patient.GetInstance() });

            // The visibility and opacity of the info panels follow the Preset singleton, not
            // anything this viewer sets.
            PatientStackpanel.SetBinding(VisibilityProperty, new Binding() { Path = new PropertyPath("PatientVisible"), Source = Model.Preset.GetInstance() });
            InfoStackpanel.SetBinding(VisibilityProperty, new Binding() { Path = new PropertyPath("InfoVisible"), Source = Model.Preset.GetInstance() });
            InfoStackpanel.SetBinding(OpacityProperty, new Binding() { Path = new PropertyPath("StackpanelOpacity"), Source = Model.Preset.GetInstance() });
            // A new viewer shows the live state until UpdateState is called.
            StateLabel.Content = Properties.Resources.StateLive;

            // A transparent fill, unlike a null fill, makes the inside of the outline hit-testable
            // in WPF, so presses anywhere inside the region reach the path, not just on its
            // stroke.
            path.Stroke = Brushes.Lime;
            path.StrokeThickness = 2;
            path.Fill = Brushes.Transparent;
            // The 7×7 handle size also sets the half-size offsets DrawSizablerectangle uses to
            // centre each handle on its corner.
            int w = 7;
            int h = 7;
            rectangle1.Width = w;
            rectangle1.Height = h;
            rectangle1.StrokeThickness = 1;
            rectangle1.Stroke = Brushes.Lime;

            rectangle2.Width = w;
            rectangle2.Height = h;
            rectangle2.StrokeThickness = 1;
            rectangle2.Stroke = Brushes.Lime;

            rectangle3.Width = w;
            rectangle3.Height = h;
            rectangle3.StrokeThickness = 1;
            rectangle3.Stroke = Brushes.Lime;

            rectangle4.Width = w;
            rectangle4.Height = h;
            rectangle4.StrokeThickness = 1;
            rectangle4.Stroke = Brushes.Lime;
        }

        /// <summary>
        /// Creates the single shared viewer lazily. Because it builds WPF elements, it must run on
        /// the UI thread.
        /// </summary>
        public static USColorExViewer GetInstance()
        {
            // Every caller after the first gets the same object, so anything one caller changes,
            // such as marks or size-adjust mode, is seen by all of them.
            if (instance == null)
            {
                instance = new USColorExViewer();
            }
            return instance;
        }

        public override void UpdateCount(int index, int count)
        {
            // index is zero-based, so 0 of 10 shows as "1/10".
            ImageCountLabel.Content = (index + 1).ToString() + "/" + count.ToString();
        }

        public override void UpdateState(int freeze)
        {
            // 0 means frozen, 1 means live, and any other value means replay.
            if (freeze == 0)
            {
                // freeze
                StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == 1)
            {
                //live
                StateLabel.Content = Properties.Resources.StateLive;
            }
            else
            {
                //replay
                StateLabel.Content = Properties.Resources.StateReplay;
            }
        }

        /// <summary>
        /// Handles one incoming frame. It measures the screen, sizes the converter, draws the grey
        /// image and grey bar, places the green marker, fills the imaging labels, and then, for
        /// colour or power frames only, draws the Doppler overlay. All later converter calls depend
        /// on the SetDestSize made here.
        /// </summary>
        public override void SetRawImage(USRawImage rawImage)
        {
            linecount = rawImage.probeCap.imagingParameter.lineCount;
            samplecount = rawImage.probeCap.imagingParameter.sampleCount;
            // Rounds the layout size to the nearest whole pixel: an ActualWidth of 640.6 becomes
            // 641.
            int w = (int)(imageScreen.ActualWidth + 0.5);
            int h = (int)(imageScreen.ActualHeight + 0.5);
            // An unmeasured layout (zero size) leaves the frame undrawn. No field except
            // linecount/samplecount is touched, so ColorDsc can still be unset on the first
            // frames.
            if (imageScreen.ActualWidth == 0 || imageScreen.ActualHeight == 0)
                return;
            // The converter is sized to the screen before DscImage runs, so the grey image and the
            // later corner mappings share one pixel scale.
            ColorDsc = USDSCor.GetInstance("GeneralViewerDSCor");
            ColorDsc.SetDestSize(w, h);
            double Scale = ColorDsc.M_dbScalePixel;
            int iRow = ColorDsc.GetDscWidth();
            int iColumn = ColorDsc.GetDscHeight();
            // Stored only after the size check, so CreatMark's reset always refers to a frame that
            // was actually drawn.
            generalImage = rawImage;
            // The grey image goes into imageView. The colour overlay is a separate image source
            // set by the Put methods.
            imageView.Source = ColorDsc.DscImage(rawImage);
            GrayImage.Source = ColorDsc.GetGrayBar(rawImage.probeCap);
            // An exception while placing the marker is caught, so the marker keeps its old
            // position and the label updates below still run.
            try
            {
                // DscMap turns the physical point (0,0), the first sample of the first line, into
                // screen pixels.
                USDSCor.USPoint pSample0Line0 = ColorDsc.DscMap(new USDSCor.USPoint(0, 0));

                // The green marker sits 35 px left of the mapped (0,0) point but never closer than
                // 40 px to the left edge. Only X is applied; the marker's top stays at the fixed
                // Canvas.Top set in the XAML.
                pSample0Line0.X = pSample0Line0.X - 35;
                if (pSample0Line0.X < 40)
                {
                    pSample0Line0.X = 40;
                }
                pSample0Line0.Y = pSample0Line0.Y + 15;
                Canvas.SetLeft(GreenPoint, pSample0Line0.X);
            }
            catch (Exception ex)
            { }
            // The capture time is shown to the second, in year-month-day order with a 24-hour
            // clock.
            timeLabel.Content = rawImage.timeCap.ToString("yyyy-MM-dd HH:mm:ss");
            // The gain is shown in dB, for example a gain of 60 gives "GN:60dB".
            gainLabel.Content = string.Format("GN:{0}dB", rawImage.gain);
            // The displayed depth is looked up from the probe's depth table by the current zoom
            // index.
            int depth = rawImage.probeCap.imagingParameter.namicDepth[(int)rawImage.zoom];
            // With a table entry of 120 for the current zoom, the label reads "D:120mm".
            depthLabel.Content = string.Format("D:{0}mm", depth);
            // Hard casts: a frame or probe that is not the enhanced subtype throws
            // InvalidCastException here, before any Doppler handling.
            enhanceImage = (USEnhanceImage)rawImage;
            enhanceProbe = (USEnhanceProbe)rawImage.probeCap;
            // With isKey set, the label for the active keyIndex turns green and the others white.
            // Without it, label colours are left as they were. A keyIndex outside 0..4 matches no
            // case and leaves the colours unchanged.
            if (USViewer.isKey)
            {
                ENHLabel.Content = "ENH: " + enhanceImage.enhanceLevel;
                // Key indices 0 and 1 both highlight gain; 2 highlights depth, 3 frequency and 4
                // dynamic range.
                switch (USViewer.keyIndex)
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
                }

                // Both isKey branches write the same DR and frequency text; only the colour
                // handling differs.
                DRLabel.Content = "DR: " + enhanceImage.dynamicRange;
                // Harmonic imaging shows the harmonic frequency with an "H" prefix: a
                // harmonicFrequency of 6 gives "F: H6 MHz", while the fundamental path gives "F: 3
                // MHz" for a frequency of 3.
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
                // Same label text as the isKey branch, with no recolouring.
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
            // Grey-only frames skip both branches. The previous Doppler overlay, labels and
            // outline stay on screen, and needRefeshRuler stays as it was until the next Doppler
            // frame.
            if (rawImage.IsColorExImage())
            {
                // The colour image takes its MI/TIS from the Color entry, and so does the power
                // image.
                USProbe.USParam param = rawImage.probeCap.getUSParam(ProbeMode.Color, enhanceImage.harmonic);
                MILabel.Content = param.MI.ToString("0.0");
                TISLabel.Content = param.TIS.ToString("0.0");
                PutColorImage((USColorExImage)rawImage);
                // The flag is cleared only after PutColorImage has used it, so a reload redraws
                // the ruler exactly once.
                needRefeshRuler = false;
            }
            else if (rawImage.IsPowerExImage())
            {
                USProbe.USParam param = rawImage.probeCap.getUSParam(ProbeMode.Color, enhanceImage.harmonic);
                MILabel.Content = param.MI.ToString("0.0");
                TISLabel.Content = param.TIS.ToString("0.0");
                PutPowerImage((USPowerExImage)rawImage);
                needRefeshRuler = false;
            }
        }

        /// <summary>
        /// Draws a colour Doppler frame over the grey image. It sets the overlay and colour bar,
        /// fills the Doppler labels and velocity scale, maps the four region corners through the
        /// steering angle, redraws the ruler if needed, and outlines the region. It relies on
        /// SetRawImage having sized ColorDsc for this same frame.
        /// </summary>
        private void PutColorImage(USColorExImage colorExImage)
        {
            this.colorExImage = colorExImage;
            // Only one of colorExImage/powerExImage is kept at a time, so the other is cleared.
            powerExImage = null;
            colorExProbe = (USColorExProbe)((USRawImage)colorExImage).probeCap;

            int iRow = ColorDsc.GetDscWidth();
            int iColumn = ColorDsc.GetDscHeight();

            // The colour overlay is converted by the same sized converter as the grey image, so
            // the two line up on screen.
            colorimage.Source = ColorDsc.DscColorExImage(colorExImage);
            PseudoColorBarImage.Source = ColorDsc.PseudoColorBar();
            // The velocity labels are shown again here because the power path hides them.
            Uplabel.Visibility = Visibility.Visible;
            Downlabel.Visibility = Visibility.Visible;
            ColorLabel.Content = "Color";
            // Gain, steering angle and wall-filter index are shown as raw numbers from the frame.
            GNLabel.Content = "GN: " + colorExImage.rawColor.gain;
            SteerLabel.Content = "Steer: " + colorExImage.rawColor.steerDegree;
            // PRF arrives in Hz and is shown in kHz, for example 4000 → "PRF: 4K".
            float PRF = colorExImage.rawColor.PRF / 1000.0f;
            PRFLabel.Content = "PRF: " + PRF + "K";
            WFLabel.Content = "WF: " + colorExImage.rawColor.WFIndex;
            // The velocity formula uses the whole PRF in Hz, not the kHz value shown on PRFLabel.
            int PulseFrequency = colorExImage.rawColor.PRF;
            // f0 is scaled by 1e6 to go from MHz to Hz: an f0 of 5 becomes 5,000,000.
            float fc = colorExImage.rawColor.f0 * 1000000;
            float c = 1540 * 100;
            float A_value = (float)Math.Cos((float)(Math.PI / 3));
            // With c given as 1540*100 and f0 scaled by 1e6, this is the Doppler limit c·PRF /
            // (4·f0·cosθ) at a fixed 60° angle, where cos = 0.5. For example, PRF 4000 and f0 5
            // give 154000·4000 / (4·5e6·0.5) = 61.6.
            float velocity = (c * PulseFrequency) / (4 * fc * A_value);
            // The result is divided by 4 and 0.05 is added before it is shown. Continuing the
            // example, 61.6/4 + 0.05 = 15.45, which the 0.0 format shows as "15.5" on Uplabel and
            // "-15.5" on Downlabel.
            velocity = velocity / 4 + 0.05f;
            Uplabel.Content = velocity.ToString("0.0");
            String veloci_down;
            veloci_down = string.Format("{0:f1}", -velocity);
            Downlabel.Content = veloci_down;

            // The region bounds are kept in fields so they outlive this call.
            lineStart = colorExImage.rawColor.lineStart;
            lineEnd = colorExImage.rawColor.lineEnd;
            sampleStart = colorExImage.rawColor.sampleStart;
            sampleEnd = colorExImage.rawColor.sampleEnd;
            //4个点都要计算
            USDSCor.USPoint pline0Sample0 = new USDSCor.USPoint(lineStart, sampleStart);//物理点
            // Corner names follow p<line><sample>: the "0" digit is the start bound and the "1"
            // digit the end bound, so p01 is the start line at the far sample.
            USDSCor.USPoint pline1Sample0 = new USDSCor.USPoint(lineEnd, sampleStart);
            USDSCor.USPoint pline0Sample1 = new USDSCor.USPoint(lineStart, sampleEnd);
            USDSCor.USPoint pline1Sample1 = new USDSCor.USPoint(lineEnd, sampleEnd);

            int steerDegree = colorExImage.rawColor.steerDegree;
            // SteerDscMap maps a physical line/sample point to screen pixels, taking the frame's
            // steering angle into account, so the outline follows a steered region.
            USDSCor.USPoint p00 = ColorDsc.SteerDscMap(pline0Sample0, steerDegree);
            USDSCor.USPoint p10 = ColorDsc.SteerDscMap(pline1Sample0, steerDegree);
            USDSCor.USPoint p01 = ColorDsc.SteerDscMap(pline0Sample1, steerDegree);
            USDSCor.USPoint p11 = ColorDsc.SteerDscMap(pline1Sample1, steerDegree);
            // The converter's centre point is the origin for the two arc radii.
            USDSCor.USPoint p22 = ColorDsc.GetCenterPoint();
            // r1 and r2 are the distances from the probe centre to the near and far corners. They
            // are the arc radii for the top and bottom edges on convex probes.
            double r1 = Math.Sqrt((p00.X - p22.X) * (p00.X - p22.X) + (p00.Y - p22.Y) * (p00.Y - p22.Y));
            double r2 = Math.Sqrt((p01.X - p22.X) * (p01.X - p22.X) + (p01.Y - p22.Y) * (p01.Y - p22.Y));
            // GetBCFocusPos turns the frame's focus index into the position marked on the ruler.
            float FocusPos = colorExProbe.GetBCFocusPos(colorExImage.rawColor.focusPos);

            // -1 is the "no focus seen yet" marker. The first Doppler frame stores its focus and
            // scale so that later frames can detect a change.
            if (oldFocus == -1)
            {
                oldFocus = FocusPos;
                oldScale = ColorDsc.M_dbScalePixel;
            }

            // The ruler is rebuilt only when the focus or pixel scale changes, or when a reload
            // has requested it through needRefeshRuler. That flag is set in Page_Loaded and
            // cleared after each Doppler frame in SetRawImage.
            if (oldFocus != FocusPos || oldScale != ColorDsc.M_dbScalePixel || needRefeshRuler == true)
            {
                oldScale = ColorDsc.M_dbScalePixel;
                oldFocus = FocusPos;
                // A new scale view is built for each redraw and draws the ticks and a lime focus
                // marker onto CanvasRuler.
                USScaleView scaleView = new USScaleView();
                scaleView.SetScale((float)ColorDsc.M_dbScalePixel);
                scaleView.SetFocus(new float[] { oldFocus }, Brushes.Lime);
                scaleView.DrawScaleFocus(CanvasRuler);
            }
            // The dead region comes from the zoom-0 imaging parameters whatever the current zoom.
            // DrawPath uses only its sign, to choose the arc sweep direction.
            USProbe.IMAGING_PARAMETER parameter = ((USRawImage)colorExImage).probeCap.getImagingParameterWithZoom(0);
            // Linear probes get straight near and far edges; convex probes get arcs of radius r1
            // and r2.
            if (((USRawImage)colorExImage).probeCap.IsLinearProbe())
            {
                // Corners are passed in the order p00, p01, p11, p10: down the start line, across
                // the far edge, up the end line, and back along the near edge.
                DrawPath(ColorCanvas, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y), r1, r2, true, parameter.deadRegion);
                // The handles sit on the same four corners. isSizeAdjustable decides only whether
                // they are visible.
                DrawSizablerectangle(ColorCanvas, isSizeAdjustable, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y));
            }
            else
            {
                USDSCor.USPoint centerPoint = ColorDsc.GetCenterPoint();
                DrawPath(ColorCanvas, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y), r1, r2, false, parameter.deadRegion);
                DrawSizablerectangle(ColorCanvas, isSizeAdjustable, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y));
            }
        }

        /// <summary>
        /// The power Doppler counterpart of PutColorImage. It follows the same corner mapping,
        /// ruler test and outline drawing, but shows the PDI bar and label and no velocity scale.
        /// </summary>
        private void PutPowerImage(USPowerExImage powerExImage)
        {
            this.powerExImage = powerExImage;
            // Clearing the colour frame records that the power path produced the current overlay.
            colorExImage = null;
            colorExProbe = (USColorExProbe)((USRawImage)powerExImage).probeCap;
            // Runs before the power image is converted into the overlay.
            ColorDsc.GetScaleExpand();
            //对原图进行处理
            colorimage.Source = ColorDsc.DscPowerExImage(powerExImage);
            PseudoColorBarImage.Source = ColorDsc.PseudoPowerBar();
            ColorLabel.Content = "PDI";
            GNLabel.Content = "GN: " + powerExImage.rawPower.gain;
            SteerLabel.Content = "Steer: " + powerExImage.rawPower.steerDegree;
            // As in the colour path, a PRF of 2500 Hz is shown as "PRF: 2.5K".
            float PRF = powerExImage.rawPower.PRF / 1000.0f;
            PRFLabel.Content = "PRF: " + PRF + "K";
            WFLabel.Content = "WF: " + powerExImage.rawPower.WFIndex;
            // Power Doppler has no velocity scale, so the velocity labels are hidden.
            Uplabel.Visibility = Visibility.Hidden;
            Downlabel.Visibility = Visibility.Hidden;

            // The power frame carries its own region bounds and steering angle, used in exactly
            // the same way as in the colour path.
            lineStart = powerExImage.rawPower.lineStart;
            lineEnd = powerExImage.rawPower.lineEnd;
            sampleStart = powerExImage.rawPower.sampleStart;
            sampleEnd = powerExImage.rawPower.sampleEnd;

            int steerDegree = powerExImage.rawPower.steerDegree;

            USDSCor.USPoint pline0Sample0 = new USDSCor.USPoint(lineStart, sampleStart);
            USDSCor.USPoint pline1Sample0 = new USDSCor.USPoint(lineEnd, sampleStart);
            USDSCor.USPoint pline0Sample1 = new USDSCor.USPoint(lineStart, sampleEnd);
            USDSCor.USPoint pline1Sample1 = new USDSCor.USPoint(lineEnd, sampleEnd);

            // The same p<line><sample> naming as in PutColorImage: each corner is mapped with the
            // frame's steering angle.
            USDSCor.USPoint p00 = ColorDsc.SteerDscMap(pline0Sample0, steerDegree);
            USDSCor.USPoint p10 = ColorDsc.SteerDscMap(pline1Sample0, steerDegree);
            USDSCor.USPoint p01 = ColorDsc.SteerDscMap(pline0Sample1, steerDegree);
            USDSCor.USPoint p11 = ColorDsc.SteerDscMap(pline1Sample1, steerDegree);
            USDSCor.USPoint p22 = ColorDsc.GetCenterPoint();
            double r1 = Math.Sqrt((p00.X - p22.X) * (p00.X - p22.X) + (p00.Y - p22.Y) * (p00.Y - p22.Y));
            double r2 = Math.Sqrt((p01.X - p22.X) * (p01.X - p22.X) + (p01.Y - p22.Y) * (p01.Y - p22.Y));

            // The focus index is read from the power frame but converted by the same probe routine
            // as in the colour path.
            float FocusPos = colorExProbe.GetBCFocusPos(powerExImage.rawPower.focusPos);

            // oldFocus and oldScale are shared with the colour path, so switching between colour
            // and power frames redraws the ruler only when focus or scale actually differ.
            if (oldFocus == -1)
            {
                oldFocus = FocusPos;
                oldScale = ColorDsc.M_dbScalePixel;
            }
            if (oldFocus != FocusPos || oldScale != ColorDsc.M_dbScalePixel || needRefeshRuler == true)
            {
                oldScale = ColorDsc.M_dbScalePixel;
                oldFocus = FocusPos;
                USScaleView scaleView = new USScaleView();
                scaleView.SetScale((float)ColorDsc.M_dbScalePixel);
                scaleView.SetFocus(new float[] { oldFocus }, Brushes.Lime);
                scaleView.DrawScaleFocus(CanvasRuler);
            }
            // Zoom-0 parameters again; only the sign of deadRegion matters for the arcs.
            USProbe.IMAGING_PARAMETER parameter = ((USRawImage)powerExImage).probeCap.getImagingParameterWithZoom(0);
            if (((USRawImage)powerExImage).probeCap.IsLinearProbe())
            {
                DrawPath(ColorCanvas, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y), r1, r2, true, parameter.deadRegion);
                DrawSizablerectangle(ColorCanvas, isSizeAdjustable, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y));
            }
            else
            {
                DrawPath(ColorCanvas, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y), r1, r2, false, parameter.deadRegion);
                DrawSizablerectangle(ColorCanvas, isSizeAdjustable, new Point(p00.X, p00.Y), new Point(p01.X, p01.Y), new Point(p11.X, p11.Y), new Point(p10.X, p10.Y));
            }
        }

        /// <summary>
        /// Shows or hides the four corner handles and moves them to the given corners. Positions
        /// are updated even while hidden, so turning size-adjust on shows them at the current
        /// corners straight away.
        /// </summary>
        private void DrawSizablerectangle(Canvas canvas, bool visible, Point point1, Point point2, Point point3, Point point4)
        {
            // visible comes from isSizeAdjustable, so the handles appear only in resize mode.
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

            // Each 7 px handle is centred on its corner by offsetting it 3.5 px in both
            // directions.
            Canvas.SetLeft(rectangle1, point1.X - rectangle1.Width / 2);
            Canvas.SetTop(rectangle1, point1.Y - rectangle1.Height / 2);

            Canvas.SetLeft(rectangle2, point2.X - rectangle2.Width / 2);
            Canvas.SetTop(rectangle2, point2.Y - rectangle2.Height / 2);

            Canvas.SetLeft(rectangle3, point3.X - rectangle3.Width / 2);
            Canvas.SetTop(rectangle3, point3.Y - rectangle3.Height / 2);

            Canvas.SetLeft(rectangle4, point4.X - rectangle4.Width / 2);
            Canvas.SetTop(rectangle4, point4.Y - rectangle4.Height / 2);
            // The handles are added once and then only moved, so repeated frames do not stack
            // copies.
            if (!canvas.Children.Contains(rectangle1))
            {
                canvas.Children.Add(rectangle1);
            }
            if (!canvas.Children.Contains(rectangle2))
            {
                canvas.Children.Add(rectangle2);
            }
            if (!canvas.Children.Contains(rectangle3))
            {
                canvas.Children.Add(rectangle3);
            }
            if (!canvas.Children.Contains(rectangle4))
            {
                canvas.Children.Add(rectangle4);
            }
        }

        /// <summary>
        /// When the page loads, it places the nudge pad from the viewer's own measured size and
        /// requests a ruler redraw for the next Doppler frame, even if focus and scale have not
        /// changed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The nudge pad is placed 1.3× its size from the bottom-right corner; with 120 px that
            // is 156 px in from each edge.
            Canvas.SetLeft(gridMoves, this.ActualWidth - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight - 1.3 * gridMoves.Height);
            // Forces the ruler to be drawn again after the page is loaded or reloaded.
            needRefeshRuler = true;
        }

        /// <summary>
        /// Handles a press on the element wired to this handler. On a left press in frozen mode it
        /// adds an anchor to the measure being created, places a new annotation, or selects the
        /// mark under the pointer. In live mode it records the driver's current Doppler region as
        /// the base for a drag. Afterwards, frozen mode redraws the marks and arms a swipe if
        /// nothing was hit.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left press starts a drag or edit; the frozen redraw after this block runs for
            // any button.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;

                // Both points start at the press position. mousePoint then moves with the drag,
                // while mousePointColor stays fixed as the live-drag origin until release.
                mousePoint = e.GetPosition(RectangleCanvas);
                mousePointColor = e.GetPosition(RectangleCanvas);

                // The pressed element is remembered so path_MouseMove can move it with the
                // pointer.
                mouseCtrl = sender;
                // Frozen images take measurements and annotations; live images instead capture the
                // Doppler region from the driver for dragging.
                if (IsLive == false)
                {
                    // A new press starts a new trace point list.
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    // A copy of the press point is kept as the trace start and as the reference
                    // for the "moved away from start" test.
                    startPoint = new Point(mousePoint.X, mousePoint.Y);

                    // Clears the highlight on every mark before this press decides what to select.
                    markView.theMarks.Deselect();
                    // Measures other than USMeasureTrace get one anchor per press. USMeasureTrace
                    // is excluded because it builds its anchors from mouse moves and closes on
                    // release.
                    if (markView.creatingMeasure != null &&
                        !markView.creatingMeasure.IsCreateYet() &&
                        !(markView.creatingMeasure is USMeasureTrace))
                    {
                        // Both branches add the anchor, but only the second one checks whether the
                        // measure is now complete.
                        if (markView.creatingMeasure.IsTrace())
                        {
                            markView.creatingMeasure.AddAnchor(mousePoint);
                        }
                        else
                        {
                            markView.creatingMeasure.AddAnchor(mousePoint);
                            // Once the last anchor is placed, the measure stops being "in
                            // creation", so the next press selects instead of adding more anchors.
                            if (markView.creatingMeasure.IsCreateYet())
                            {
                                markView.creatingMeasure = null;
                                // The nudge pad follows the viewer's own visibility once the
                                // measure is complete.
                                gridMoves.Visibility = this.Visibility;
                            }
                            // hit test creating Measure
                            USMark theMark = markView.theMarks.HitTest(mousePoint);
                            // After an anchor is added, a hit on a measure selects it for nudging
                            // with the pad.
                            if (theMark != null && theMark is USMeasure)//perform hit test (choose measure)
                            {
                                markView.selectedMeasure = (USMeasure)theMark;
                                gridMoves.Visibility = this.Visibility;
                            }
                            markView.theMarks.Draw(RectangleCanvas, null);
                        }//createing measure
                    }
                    else if (markView.creatingAnnotate != null &&
                       !markView.creatingAnnotate.IsCreateYet())
                    {
                        // hit test
                        markView.theMarks.HitTest(mousePoint);
                        float x = (float)mousePoint.X;
                        float y = (float)mousePoint.Y;
                        // A new annotation gets a 100×50 box anchored at the press point.
                        USMeasure.USRect rectangle = new USMeasure.USRect(x, y, 100, 50);
                        markView.creatingAnnotate.setRect(rectangle);

                        // if created 
                        if (markView.creatingAnnotate.IsCreateYet())
                        {
                            markView.selectedAnnotate = markView.creatingAnnotate;
                            markView.creatingAnnotate = null;
                        }
                        markView.theMarks.Draw(RectangleCanvas, null);
                    }//createing annotate
                    else
                    {
                        markView.theMarks.Deselect();
                        markView.selectedMeasure = null;
                        markView.selectedAnnotate = null;
                        USMark theMark = markView.theMarks.HitTest(mousePoint);
                        if (theMark != null)
                        {
                            if (theMark is USMeasure)
                            {
                                markView.selectedMeasure = (USMeasure)theMark;
                                // Selecting a measure shows the nudge pad; selecting an annotation
                                // leaves the pad as it was.
                                gridMoves.Visibility = Visibility.Visible;
                                markView.theMarks.Draw(RectangleCanvas, null);
                            }
                            else if (theMark is USAnnotate)
                            {
                                markView.selectedAnnotate = (USAnnotate)theMark;
                            }
                        }
                        else//不是measure或者annotate
                        {
                            markView.selectedMeasure = null;
                            markView.selectedAnnotate = null;
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    // Live mode: the driver's region is read at the moment of the press. Later
                    // moves add to these values, not to the driver's changing state.
                    USManager mgr = USManager.GetInstance(null);
                    // With another driver type, nothing is read and the old values stay. The live
                    // move branch then returns early for that driver anyway.
                    if (mgr.GetCurrentDriver() != null && mgr.GetCurrentDriver() is USColorExDriver)
                    {
                        USColorExDriver colorEx = (USColorExDriver)mgr.GetCurrentDriver();
                        nLineStart = colorEx.GetBCLineStart();
                        nLineEnd = colorEx.GetBCLineEnd();
                        nStartPoint = colorEx.GetBCStartPoint();
                        nVolume = colorEx.GetBCVolume();

                        // When the driver reports line start and end both 0, the region falls back
                        // to lines 50..77 with volume 10 as the base for dragging. nStartPoint
                        // keeps the value the driver reported.
                        if (0 == nLineStart && 0 == nLineEnd)//no current image
                        {
                            nLineStart = 50;
                            nLineEnd = 77;
                            nVolume = 10;
                        }

                    }
                }
            }
            // Frozen mode: redraw all marks and, if the press point hits no mark, record it as a
            // possible swipe start.
            if (IsLive == false)
            {
                if (markView.selectedAnnotate != null)
                {
                    markView.selectedAnnotate.getRect();
                }
                markView.theMarks.Draw(RectangleCanvas, null);
                if (markView.theMarks.HitTest(mousePoint) == null)
                {
                    slidestartPoint.X = mousePoint.X;
                    slidestartPoint.Y = mousePoint.Y;
                    // Sliding is armed only when the press hits no mark, so dragging a mark does
                    // not also page through images.
                    isSliding = true;
                }
            }
        }

        /// <summary>
        /// Handles a left-button drag. It first moves the pressed element by the pointer delta. In
        /// frozen mode it then extends a trace being created or drags the selected anchor. In live
        /// mode it converts the drag into new Doppler line and sample bounds for the driver.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point point = e.GetPosition(RectangleCanvas);
                // The element moves by the pointer delta since the last handled move: with Left
                // 100, mousePoint.X 150 and point.X 160 the new Left is 110. This uses the
                // unclamped point, because clamping happens afterwards.
                Canvas.SetLeft((UIElement)mouseCtrl, point.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, point.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));

                if (IsLive == false)
                {
                    // Clamps the point into the canvas so anchors and trace points cannot leave
                    // it. For example, X = -8 becomes 0 and X = 700 on a 640 px canvas becomes
                    // 640.
                    if (point.X <= 0)
                    {
                        point.X = 0;
                    }
                    else if (point.X > RectangleCanvas.ActualWidth)
                    {
                        point.X = RectangleCanvas.ActualWidth;
                    }
                    if (point.Y <= 0)
                    {
                        point.Y = 0;
                    }
                    else if (point.Y > RectangleCanvas.ActualHeight)
                    {
                        point.Y = RectangleCanvas.ActualHeight;
                    }
                    // If nothing is being traced and no measure is selected, the anchor access in
                    // the else branch throws, and the catch makes the move do nothing.
                    try
                    {
                        if (markView.creatingMeasure != null &&
                                !markView.creatingMeasure.IsCreateYet() &&
                                markView.creatingMeasure is USMeasureTrace)
                        {
                            // Repeated move events at the same position add no point, segment or
                            // anchor.
                            if (lastPosition.Equals(point))
                            {// the same point 
                                return;
                            }
                            else
                            {
                                lastPosition.X = point.X;
                                lastPosition.Y = point.Y;
                            }

                            // The first sample of a trace is the press point, not the current
                            // point, so the drawn trace starts where the button went down.
                            if (pointList.Count == 0)
                            {//first point
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            }
                            else
                            {
                                pointList.Add(point);
                            }

                            //确定path的point有多少个点
                            List<Point> newPointList = pointList.Distinct().ToList();
                            int getPointLength = newPointList.Count();
                            // A move back onto the press point draws no segment but still adds an
                            // anchor below.
                            if (point != startPoint)//if equal means can't create the line
                            {
                                double lenth = (point.X - startPoint.X) * (point.X - startPoint.X) +
                                    (point.Y - startPoint.Y) * (point.Y - startPoint.Y);
                                Line newLine = new Line();
                                newLine.Stroke = Brushes.Red;
                                newLine.StrokeThickness = 1;
                                // With fewer than two distinct points there is no segment yet. The
                                // early return also skips AddAnchor, so the measure gets no anchor
                                // for this move.
                                if (getPointLength >= 2)//pointlist中有2个点以上画lin（X1,Y1,X2,Y2）
                                {
                                    newLine.X1 = (double)newPointList[getPointLength - 2].X;
                                    newLine.Y1 = (double)newPointList[getPointLength - 2].Y;
                                    newLine.X2 = point.X;
                                    newLine.Y2 = point.Y;
                                    // The name "TraceLine" is what path_MouseUp and
                                    // RectangleCanvas_MouseUp look for when they clear the
                                    // temporary red segments after the trace closes.
                                    newLine.Name = "TraceLine";
                                    RectangleCanvas.Children.Add(newLine);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            // The anchor is added only after the segment test passes. Returning
                            // here skips the mousePoint update at the end, so a trace drag does
                            // not change the element-move reference.
                            markView.creatingMeasure.AddAnchor(point);
                            return;
                        }
                        else
                        {
                            // Dragging the selected anchor: its position becomes the clamped
                            // pointer point, and only that measure is redrawn.
                            markView.selectedMeasure.GetSelectedAnchor().positionX = (float)point.X;
                            markView.selectedMeasure.GetSelectedAnchor().positionY = (float)point.Y;
                            markView.selectedMeasure.Draw(RectangleCanvas, null);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {//ROI放大缩小的时候调用  当live的时候才可以

                    // Both the press point and the current point are mapped back from screen
                    // pixels to physical line/sample coordinates, so the delta is in driver units.
                    USDSCor.USPoint past = new USDSCor.USPoint(mousePointColor.X, mousePointColor.Y);
                    USDSCor.USPoint realPast = ColorDsc.ReDSCMap(past);

                    USDSCor.USPoint now = new USDSCor.USPoint(point.X, point.Y);
                    USDSCor.USPoint realNow = ColorDsc.ReDSCMap(now);//窗口点转换成物理点求出差值

                    // The casts truncate toward zero: a delta of 2.9 lines becomes 2 and -2.9
                    // becomes -2.
                    int cha_x = (int)(realNow.X - realPast.X);//物理坐标差值
                    int cha_y = (int)(realNow.Y - realPast.Y);
                    USManager mgr = USManager.GetInstance(null);
                    if (mgr.GetCurrentDriver() != null && mgr.GetCurrentDriver() is USColorExDriver)
                    {
                        USColorExDriver colorEx = (USColorExDriver)mgr.GetCurrentDriver();
                        // isSizeAdjustable decides whether a drag resizes the region around its
                        // centre or moves it whole.
                        if (true == isSizeAdjustable)//拉伸
                        {
                            // Resizing spreads the horizontal drag evenly over both edges: cha_x =
                            // 10 moves the start line back 5 and the end line out 5. Because of
                            // integer division, a drag of ±1 unit changes nothing.
                            colorEx.SetBCLines(nLineStart - cha_x / 2, nLineEnd + cha_x / 2, false);
                            // A volume below 4 samples is refused. Returning here also skips the
                            // mousePoint update, and the line change above has already been sent.
                            if (nVolume + cha_y < 4)
                            {
                                return;
                            }
                            // The sample start moves back by half the vertical delta while the
                            // volume grows by all of it, so both ends move: cha_y = 6 moves the
                            // start 3 up and the end 3 down.
                            colorEx.SetBCSample(nStartPoint - cha_y / 2, nVolume + cha_y, false);
                        }
                        else //拉动
                        {
                            // A move keeps the width: with a press region of 50..77 and cha_x =
                            // 10, the driver gets 60..87.
                            if (0 != cha_x)
                            {
                                colorEx.SetBCLines(nLineStart + cha_x, nLineEnd + cha_x, false);
                            }
                            if (0 != cha_y)//sample方向
                            {
                                // A vertical move shifts only the sample start and keeps the
                                // volume captured at the press.
                                colorEx.SetBCSample(nStartPoint + cha_y, nVolume, false);
                            }
                        }
                    }
                    else
                    {
                        // Without a USColorExDriver, the drag changes nothing and mousePoint is
                        // not advanced.
                        return;
                    }
                }

                // Becomes the reference for the next element-move delta.
                mousePoint = point;

            }
        }

        /// <summary>
        /// Ends a drag started by path_MouseDown. In frozen mode it closes a trace being created
        /// and removes its temporary red segments, or turns a long horizontal drag on empty space
        /// into a page step. In live mode it only clears the press flag and records the release
        /// point.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                // Live releases skip all mark and swipe handling.
                if (IsLive == false)
                {
                    IsMouseDown = false;
                    Point point = e.GetPosition(RectangleCanvas);

                    if (markView.selectedAnnotate == null && markView.selectedMeasure == null &&
                        markView.creatingAnnotate == null && markView.creatingMeasure == null &&
                        StateLabel.Content.ToString() == Properties.Resources.StateLive)
                    {
                        double Y = e.GetPosition(RectangleCanvas).Y;
                        int maxScaleFocusY = (int)(mousePoint.Y - 30);
                        int minScaleFocusY = (int)(mousePoint.Y + 30);
                    }

                    // Releasing the button finishes a trace: the path is closed, the measure
                    // leaves creation mode, and the marks are redrawn before the temporary
                    // segments are removed.
                    if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && markView.creatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)markView.creatingMeasure).ClosePath();
                        markView.creatingMeasure = null;
                        markView.theMarks.Draw(RectangleCanvas, null);
                        // TraceLine children are removed one per pass, and each pass rescans from
                        // index 0. This way the collection is never changed while the foreach
                        // walks it. The method returns once a scan finds no TraceLine left.
                        while (true)
                        {
                            int i = RectangleCanvas.Children.Count;
                            int j = 0;
                            for (j = 0; j < i; j++)
                            {
                                // A fresh Line stands in for a child that is not a Line, so the
                                // Name test below sees an empty name instead of failing a cast.
                                Line newLine = new Line();
                                if (RectangleCanvas.Children[j] is Line)
                                {
                                    newLine = (Line)RectangleCanvas.Children[j];
                                }
                                if (RectangleCanvas.Children[j] is Line && newLine.Name.ToString() == "TraceLine")
                                {//trace -1 draw a new trace line  all delete except measure and annotate -3
                                    RectangleCanvas.Children.Remove(RectangleCanvas.Children[j]);
                                    break;
                                }
                                // This scan runs after each child that is not a TraceLine. If none
                                // is left, the handler returns, which also skips the swipe check
                                // and the mousePointColor update below.
                                bool noTraceLineLeft = true;//没有TraceLine存在
                                foreach (var item in RectangleCanvas.Children)//delete all unvisible TraceLine -3
                                {
                                    if (item is Line && ((Line)item).Name.ToString() == "TraceLine")
                                    {
                                        noTraceLineLeft = false;
                                        break;
                                    }
                                    else
                                    {
                                        noTraceLineLeft = true;
                                    }
                                }
                                if (noTraceLineLeft == true)
                                {
                                    return;
                                }
                            }
                        }
                    }//creating measure check trace state

                    // A horizontal swipe of more than 120 px on empty space steps the frozen
                    // sequence. This handler acts only while the label shows the freeze state.
                    if (isSliding && StateLabel.Content.ToString() == Properties.Resources.StateFreeze)
                    {
                        // For example, a press at X 100 and a release at X 250 gives +150 and
                        // calls SlideRight; a release at X 20 gives -80 and does nothing.
                        if ((point.X - slidestartPoint.X) > 120)
                        {
                            SlideRight();
                        }
                        if ((point.X - slidestartPoint.X) < -120)
                        {
                            SlideLeft();
                        }
                        isSliding = false;
                    }
                }
                // Also cleared here for the live path, which never reaches the frozen branch's own
                // reset.
                IsMouseDown = false;
                // Stored on release; the next live press overwrites it before any drag uses it.
                mousePointColor = e.GetPosition(RectangleCanvas);

            }
        }

        /// <summary>
        /// Builds the closed outline through p1→p2→p3→p4→p1 and assigns it to the reusable path.
        /// The p2→p3 and p4→p1 edges are arcs of radius r2 and r1 on convex probes, and straight
        /// lines on linear ones. As a side effect, ColorDsc is fetched again from the shared key.
        /// </summary>
        public void DrawPath(Canvas canvas, Point p1, Point p2, Point p3, Point p4, double r1, double r2, bool isliner, double deadregion)//线阵没有弧度  凸阵的弧度与角度有关
        {
            PathGeometry myPathGeometry = new PathGeometry();
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
            // The first segment goes to p1, which is also the figure's start, so it adds no
            // length. The visible outline begins with the edge to p2.
            myPathSegmentCollection.Add(new LineSegment(p1, true));
            myPathSegmentCollection.Add(new LineSegment(p2, true));
            // Reassigns the field to the shared instance, so DrawPath can be called even when
            // SetRawImage has not yet set ColorDsc.
            ColorDsc = USDSCor.GetInstance("GeneralViewerDSCor");
            USDSCor.USPoint CenterPoint = ColorDsc.GetCenterPoint();
            // Convex probes get arcs for the near and far edges. The sweep direction flips with
            // the sign of the dead region so that the arcs bulge away from the probe centre.
            if (!isliner)
            {
                if (deadregion < 0)
                {
                    // The p2→p3 edge is the far edge and uses the far radius r2. isLargeArc is
                    // false, so WPF always takes the shorter of the two possible arcs.
                    myPathSegmentCollection.Add(new ArcSegment(p3, new Size(r2, r2), 0, false, SweepDirection.Clockwise, true));
                }
                else
                {
                    myPathSegmentCollection.Add(new ArcSegment(p3, new Size(r2, r2), 0, false, SweepDirection.Counterclockwise, true));
                }

            }
            else
            {
                myPathSegmentCollection.Add(new LineSegment(p3, true));
            }
            // The p3→p4 edge is the end line of the region and is always straight.
            myPathSegmentCollection.Add(new LineSegment(p4, true));
            if (!isliner)
            {
                if (deadregion < 0)
                {
                    myPathSegmentCollection.Add(new ArcSegment(p1, new Size(r1, r1), 0, false, SweepDirection.Counterclockwise, true));
                }
                else
                {
                    // The closing p4→p1 edge is the near edge, using the near radius r1, with the
                    // sweep opposite to the far edge so both arcs curve the same way around the
                    // centre.
                    myPathSegmentCollection.Add(new ArcSegment(p1, new Size(r1, r1), 0, false, SweepDirection.Clockwise, true));
                }
            }
            else
            {
                myPathSegmentCollection.Add(new LineSegment(p1, true));
            }
            // The figure is left open, but the last segment returns to p1, so the outline is still
            // closed.
            PathFigure myPathFigru = new PathFigure(p1, myPathSegmentCollection, false);

            myPathFigureCollection.Add(myPathFigru);
            myPathGeometry.Figures = myPathFigureCollection;

            // One Path is reused and added to the canvas only once; each frame just replaces its
            // geometry.
            path.Data = myPathGeometry;
            if (!canvas.Children.Contains(path))
            {
                canvas.Children.Add(path);
            }
        }

        /// <summary>
        /// The new mode shows on the next Doppler frame, when the handles are redrawn, and on the
        /// next live drag.
        /// </summary>
        public void EnableSizeAdjust(bool enable)
        {
            isSizeAdjustable = enable;
        }

        public bool IsSizeAdjustable()
        {
            return isSizeAdjustable;
        }

        /// <summary>
        /// Handles a press on the mark canvas. It follows the same steps as the frozen branch of
        /// path_MouseDown, but runs in every mode and does not record mousePointColor or read the
        /// driver region.
        /// </summary>
        private void RectangleCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The trace list is cleared before anything else, so a trace started by this press
                // collects only its own points.
                pointList.Clear();
                IsMouseDown = true;
                mousePoint = e.GetPosition(RectangleCanvas);
                mouseCtrl = sender;
                SelectedPoint = mousePoint;
                startPoint = new Point(mousePoint.X, mousePoint.Y);

                markView.theMarks.Deselect();

                // As in path_MouseDown: a press adds one anchor to a measure being created, as
                // long as it is not a USMeasureTrace.
                if (markView.creatingMeasure != null &&
                    !markView.creatingMeasure.IsCreateYet() &&
                    !(markView.creatingMeasure is USMeasureTrace))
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
                        // hit test creating Measure
                        USMark theMark = markView.theMarks.HitTest(mousePoint);
                        if (theMark != null && theMark is USMeasure)
                        {
                            markView.selectedMeasure = (USMeasure)theMark;
                            gridMoves.Visibility = this.Visibility;
                        }

                        markView.theMarks.Draw(RectangleCanvas, null);
                    }
                }
                else if (markView.creatingAnnotate != null &&
               !markView.creatingAnnotate.IsCreateYet())
                {
                    // hit test
                    markView.theMarks.HitTest(mousePoint);
                    float x = (float)mousePoint.X;
                    float y = (float)mousePoint.Y;
                    USMeasure.USRect rectangle = new USMeasure.USRect(x, y, 100, 50);
                    markView.creatingAnnotate.setRect(rectangle);

                    // if created 
                    if (markView.creatingAnnotate.IsCreateYet())
                    {
                        markView.selectedAnnotate = markView.creatingAnnotate;
                        markView.creatingAnnotate = null;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                else
                {
                    markView.theMarks.Deselect();
                    markView.selectedMeasure = null;
                    markView.selectedAnnotate = null;
                    USMark theMark = markView.theMarks.HitTest(mousePoint);
                    if (theMark != null)
                    {
                        if (theMark is USMeasure)
                        {
                            markView.selectedMeasure = (USMeasure)theMark;
                            gridMoves.Visibility = Visibility.Visible;
                            markView.theMarks.Draw(RectangleCanvas, null);
                        }
                        else if (theMark is USAnnotate)
                        {
                            markView.selectedAnnotate = (USAnnotate)theMark;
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

            // Runs for every button. It redraws the marks and arms a swipe when the stored point
            // hits no mark.
            if (markView.selectedAnnotate != null)
            {
                markView.selectedAnnotate.getRect();
            }
            markView.theMarks.Draw(RectangleCanvas, null);
            if (markView.theMarks.HitTest(mousePoint) == null)
            {
                slidestartPoint.X = mousePoint.X;
                slidestartPoint.Y = mousePoint.Y;
                isSliding = true;
            }
        }

        /// <summary>
        /// Handles drags on the mark canvas. It extends a trace being created or moves the selected
        /// anchor to the clamped pointer point. Unlike path_MouseMove it never moves the sender,
        /// never drags the Doppler region, and never advances mousePoint.
        /// </summary>
        private void RectangleCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point point = e.GetPosition((IInputElement)RectangleCanvas);

                // Same clamping as in path_MouseMove: the point is kept within 0..ActualWidth and
                // 0..ActualHeight.
                if (point.X <= 0)
                {
                    point.X = 0;
                }
                else if (point.X > RectangleCanvas.ActualWidth)
                {
                    point.X = RectangleCanvas.ActualWidth;
                }
                if (point.Y <= 0)
                {
                    point.Y = 0;
                }
                else if (point.Y > RectangleCanvas.ActualHeight)
                {
                    point.Y = RectangleCanvas.ActualHeight;
                }
                try
                {
                    if (markView.creatingMeasure != null &&
                            !markView.creatingMeasure.IsCreateYet() &&
                            markView.creatingMeasure is USMeasureTrace)
                    {
                        // Repeated positions are ignored so the trace gets no zero-length
                        // segments.
                        if (lastPosition.Equals(point))
                        {// the same point 
                            return;
                        }
                        else
                        {
                            lastPosition.X = point.X;
                            lastPosition.Y = point.Y;
                        }

                        if (pointList.Count == 0)
                        {//first point
                            pointList.Add(new Point(startPoint.X, startPoint.Y));
                        }
                        else
                        {
                            pointList.Add(point);
                        }
                        //确定path的point有多少个点
                        List<Point> newPointList = pointList.Distinct().ToList();
                        int getPointLength = newPointList.Count();
                        if (point != startPoint)//if equal means can't create the line
                        {
                            double lenth = (point.X - startPoint.X) * (point.X - startPoint.X) +
                                (point.Y - startPoint.Y) * (point.Y - startPoint.Y);
                            Line newLine = new Line();
                            newLine.Stroke = Brushes.Red;
                            newLine.StrokeThickness = 1;
                            if (getPointLength >= 2)//pointlist中有2个点以上画lin（X1,Y1,X2,Y2）
                            {
                                newLine.X1 = (double)newPointList[getPointLength - 2].X;
                                newLine.Y1 = (double)newPointList[getPointLength - 2].Y;
                                newLine.X2 = point.X;
                                newLine.Y2 = point.Y;
                                newLine.Name = "TraceLine";
                                RectangleCanvas.Children.Add(newLine);
                            }
                            else
                            {
                                return;
                            }
                        }
                        // Unlike path_MouseMove there is no return after adding the anchor; the
                        // try block simply ends here.
                        markView.creatingMeasure.AddAnchor(point);


                    }
                    else
                    {
                        // Without a selected measure this throws, and the empty catch turns the
                        // move into a no-op.
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)point.X;
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)point.Y;
                        markView.selectedMeasure.Draw(RectangleCanvas, null);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Release on the mark canvas. It closes a trace being created and removes its temporary
        /// segments, then checks for a swipe. It clears IsMouseDown first, with no live/frozen test
        /// and no mousePointColor update.
        /// </summary>
        private void RectangleCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                IsMouseDown = false;
                Point point = e.GetPosition(RectangleCanvas);

                if (markView.selectedAnnotate == null && markView.selectedMeasure == null &&
                    markView.creatingAnnotate == null && markView.creatingMeasure == null &&
                    StateLabel.Content.ToString() == Properties.Resources.StateLive)
                {
                    double Y = e.GetPosition(RectangleCanvas).Y;
                    int maxScaleFocusY = (int)(mousePoint.Y - 30);
                    int minScaleFocusY = (int)(mousePoint.Y + 30);
                }

                // Same trace completion as in path_MouseUp: close the path, leave creation mode,
                // redraw, and then remove the TraceLine children.
                if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() &&
                            markView.creatingMeasure is USMeasureTrace)
                {//trace -0
                    ((USMeasureTrace)markView.creatingMeasure).ClosePath();
                    markView.creatingMeasure = null;
                    markView.theMarks.Draw(RectangleCanvas, null);

                    // Same removal as in path_MouseUp: one TraceLine per pass, rescanning until
                    // none is left.
                    while (true)
                    {
                        //trace -1 draw a new trace line  all delete except measure and annotate -3
                        int n = RectangleCanvas.Children.Count;
                        int z = 0;
                        for (z = 0; z < n; z++)
                        {
                            // A placeholder Line, as in path_MouseUp, so non-Line children fail
                            // the Name test without a cast.
                            Line newTraceLine = new Line();
                            if (RectangleCanvas.Children[z] is Line)
                            {
                                newTraceLine = (Line)RectangleCanvas.Children[z];
                            }
                            if (RectangleCanvas.Children[z] is Line && newTraceLine.Name.ToString() == "TraceLine")
                            {
                                RectangleCanvas.Children.Remove(RectangleCanvas.Children[z]);
                                break;
                            }
                            bool noTraceLineLeft = true;//没有TraceLine存在
                            foreach (var item in RectangleCanvas.Children)//delete all unvisible TraceLine -3
                            {
                                if (item is Line && ((Line)item).Name.ToString() == "TraceLine")
                                {
                                    noTraceLineLeft = false;
                                    break;
                                }
                                else
                                {
                                    noTraceLineLeft = true;
                                }
                            }
                            if (noTraceLineLeft == true)
                            {
                                return;
                            }
                        }
                    }
                }//creating measure check trace state

                // Same 120 px swipe rule, without the freeze-state check.
                if (isSliding)
                {
                    // For example, a press at X 300 and a release at X 150 gives -150 and calls
                    // SlideLeft.
                    if ((point.X - slidestartPoint.X) > 120)
                    {
                        SlideRight();
                    }
                    if ((point.X - slidestartPoint.X) < -120)
                    {
                        SlideLeft();
                    }
                    isSliding = false;
                }
            }
        }

        /// <summary>
        /// Nudges the selected anchor 5 px in the direction named by the pressed image, then starts
        /// a timer that repeats the nudge while the button is held. The handler assumes the sender
        /// is an Image: the name tests cast it directly, outside any try.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((Image)sender).Name.ToString() == "btnUp")
            {
                try
                {
                    // Each press nudges the selected anchor 5 px and clamps it to the canvas. With
                    // nothing selected, the exception is swallowed and the press does nothing.
                    markView.selectedMeasure.GetSelectedAnchor().positionY = markView.selectedMeasure.GetSelectedAnchor().positionY - 5;
                    // Up clamps at the top edge: a positionY of 3 becomes -2 and then 0.
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY <= 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }

            if (((Image)sender).Name.ToString() == "btnDown")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY = markView.selectedMeasure.GetSelectedAnchor().positionY + 5;
                    // Down clamps at the canvas height: on a 480 px canvas, 478 becomes 483 and
                    // then 480.
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY > RectangleCanvas.ActualHeight)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)RectangleCanvas.ActualHeight;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }

            if (((Image)sender).Name.ToString() == "btnLeft")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX = markView.selectedMeasure.GetSelectedAnchor().positionX - 5;
                    // Left clamps at 0. A value of exactly 0 is kept as it is, because the test is
                    // strictly less than 0.
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX < 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }

            if (((Image)sender).Name.ToString() == "btnRight")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX = markView.selectedMeasure.GetSelectedAnchor().positionX + 5;
                    // Right clamps at the canvas width, for example 638 becomes 643 and then 640
                    // on a 640 px canvas.
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX > RectangleCanvas.ActualWidth)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)RectangleCanvas.ActualWidth;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }

            // Each press makes a new timer: the first repeat comes after 200 ms, and MoveMeasure
            // then shortens the interval to 1 ms. Only the newest timer is stopped by release,
            // leave or touch-up.
            timerMoveMeasure = new DispatcherTimer();
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(200);
            try
            {
                // The Tag carries the button name so MoveMeasure knows which direction to repeat.
                timerMoveMeasure.Tag = ((Image)sender).Name.ToString();
            }
            catch (Exception ex)
            {
            }
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();

            // Marking the preview event as handled also marks the bubbling mouse-down that follows
            // as handled, so ordinary press handlers further up, such as the canvas ones, do not
            // start a selection or swipe.
            e.Handled = true;

        }

        /// <summary>
        /// Tick handler for the nudge timer. It reads the direction from the Tag of the timer
        /// currently in the field, not from sender, and applies the same 5 px move and edge clamps
        /// as the press handler.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            // After the first tick the nudge repeats as fast as the dispatcher allows, 5 px per
            // tick.
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            // The four direction blocks below repeat those of the press handler, each in its own
            // try, so a missing selection just skips the nudge.
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY = markView.selectedMeasure.GetSelectedAnchor().positionY - 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY <= 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }

            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY = markView.selectedMeasure.GetSelectedAnchor().positionY + 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY > RectangleCanvas.ActualHeight)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)RectangleCanvas.ActualHeight;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }

            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX = markView.selectedMeasure.GetSelectedAnchor().positionX - 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX < 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }

            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX = markView.selectedMeasure.GetSelectedAnchor().positionX + 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX > RectangleCanvas.ActualWidth)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)RectangleCanvas.ActualWidth;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Releasing the left button over a pad image stops the auto-repeat.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)//timer可用
            {
                timerMoveMeasure.Stop();
            }
        }

        /// <summary>
        /// Leaving the button also stops the repeat, so the nudge does not continue after the
        /// pointer slides off while held.
        /// </summary>
        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)
            {
                timerMoveMeasure.Stop();
            }
        }

        /// <summary>
        /// Touch release stops the repeat in the same way.
        /// </summary>
        private void btnMoves_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)
            {
                timerMoveMeasure.Stop();
            }
        }

        /// <summary>
        /// Hiding the pad also hides the biopsy in-plane and out-of-plane button sets.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            // The pad is hidden even while a measure stays selected; the next selection shows it
            // again.
            gridMoves.Visibility = Visibility.Hidden;
            Model.Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Model.Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Swaps in a whole mark group: it strips the non-Grid children from the canvas, then
        /// stores and draws the new group.
        /// </summary>
        public override void PutMarks(USMarkGroup uSMarkGroup)
        {
            //remove all previous mark
            int count, countMeasureOrAnnotate;
            // Children are removed one at a time and the scan restarts, until only Grid children
            // remain. This keeps gridMoves and any Grid-based marks, and drops everything else,
            // such as trace lines, the ROI path and the corner squares.
            do
            {
                // Worked example: with children [Grid, Line, Path], the first pass removes the
                // Line and the second removes the Path. The third pass counts 1 Grid out of 1
                // child, so the loop ends.
                count = RectangleCanvas.Children.Count;
                countMeasureOrAnnotate = 0;
                for (int i = 0; i < count; i++)
                {
                    if (RectangleCanvas.Children[i] is Grid)
                    {
                        countMeasureOrAnnotate++;
                    }
                    else
                    {
                        RectangleCanvas.Children.RemoveAt(i);
                        break;
                    }
                }
            }
            while (count != countMeasureOrAnnotate);

            // Only the group is replaced. Creation and selection fields in markView keep whatever
            // they held.
            this.markView.theMarks = uSMarkGroup;
            markView.theMarks.Draw(RectangleCanvas, null);
        }

        /// <summary>
        /// Starts creating a mark; later presses complete it. It refuses while another measure or
        /// annotation is still being created, refuses a fifth measure once MarkCount(1) reaches 4,
        /// and refuses a second trace. Otherwise it adds the mark to the group, sets its scale and
        /// anchor icons, and links its remove control.
        /// </summary>
        public override void CreatMark(USMark mark)//USMark should be create first
        {
            // The annotation selection is cleared even when the request is then refused.
            markView.selectedAnnotate = null;
            if (markView.creatingAnnotate != null)
            {
                return;
            }
            if (markView.creatingMeasure != null)
            {
                return;
            }
            //set const of total measure
            if ((mark is USMeasure) && markView.theMarks.MarkCount(1) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            else if (markView.theMarks.isHaveTrace && mark is USMeasureTrace)//if have Trace add do not add 
            {
                markView.creatingAnnotate = null;
                markView.creatingMeasure = null;
                return;
            }
            markView.theMarks.Deselect();
            // The mark joins the group at once, so it is drawn and hit-tested even before all its
            // anchors are placed.
            markView.theMarks.AddMark(mark);
            if (mark is USMeasure)
            {
                markView.creatingMeasure = (USMeasure)mark;

                USDSCor colorDsc = USDSCor.GetInstance("GeneralViewerDSCor");
                // The converter is reset to the last grey-scale image so the new measure takes
                // that image's pixel scale. This needs a prior SetRawImage.
                colorDsc.ResetCurrentDSConverter(generalImage);
                float scale = (float)colorDsc.M_dbScalePixel;
                // The scale is set before any anchor is added, so lengths are computed in the
                // units of the last grey-scale frame.
                markView.creatingMeasure.SetScale(scale);
                markView.creatingMeasure = (USMeasure)mark;
                // Each listed measure type links its info control's Click to RemoveCurrentMeasure.
                // The branches differ only in the cast, and a USMeasure of any other type gets no
                // Click handler.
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
                    // Recorded before the trace has any anchors, so a second trace is refused even
                    // while the first one is still being drawn.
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
                BitmapImage bitmapImage = new BitmapImage();
                // Traces always use anchor type 4; other measures use their own anchor type. The
                // first image is the normal icon, the second the selected one.
                bitmapImage = GetAnchorBitmap(mark is USMeasureTrace ? 4 : markView.creatingMeasure.GetAnchorType(), false);
                Image img = new Image();
                img.Source = bitmapImage;
                // Both anchor icons are 30×30 images built from the same anchor type.
                img.Width = 30;
                img.Height = 30;

                BitmapImage selectedBitmapImage = new BitmapImage();
                selectedBitmapImage = GetAnchorBitmap(mark is USMeasureTrace ? 4 : markView.creatingMeasure.GetAnchorType(), true);
                Image selectedImg = new Image();
                selectedImg.Source = selectedBitmapImage;
                selectedImg.Width = 30;
                selectedImg.Height = 30;

                // The measure gets the normal and the selected icon, in that order.
                markView.creatingMeasure.SetAnchorBitmap(img, selectedImg);
            }
            else if (mark is USAnnotate)
            {
                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                markView.creatingAnnotate = (USAnnotate)mark;
            }
        }

        /// <summary>
        /// This removes the selected measure and annotation, not the one being created, and then
        /// drops any measure still in creation.
        /// </summary>
        private void RemoveCurrentMeasure(Object sender, RoutedEventArgs e)//Edit
        {
            // Clearing creatingMeasure afterwards means a removal triggered during creation also
            // abandons the measure being built.
            RemoveSelected(RectangleCanvas);
            markView.creatingMeasure = null;
            gridMoves.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the anchor icon for a type: types 0..4 have their own icons, and any other value
        /// falls back to type 0. selected picks the "_liang"/"h" variant.
        /// </summary>
        protected BitmapImage GetAnchorBitmap(int anchorType, bool selected)
        {
            // Each call builds a new BitmapImage from a relative resource URI in the WirelessUSG
            // assembly.
            BitmapImage bitmapImage = null;
            if (selected == true)
            {
                switch (anchorType)
                {
                    case 0:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;
                    case 1:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/mi_liang.png", UriKind.Relative));
                        break;
                    case 2:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/shiquan_liang.png", UriKind.Relative));
                        break;
                    case 3:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/shi_liang.png", UriKind.Relative));
                        break;
                    case 4:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/traceh.png", UriKind.Relative));
                        break;
                    default:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;
                }
            }
            else
            {
                switch (anchorType)
                {
                    case 0:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                    case 1:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/mi.png", UriKind.Relative));
                        break;
                    case 2:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/shiquan.png", UriKind.Relative));
                        break;
                    case 3:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/shi.png", UriKind.Relative));
                        break;
                    case 4:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/trace.png", UriKind.Relative));
                        break;
                    default:
                        bitmapImage = new BitmapImage(new Uri(@"/WirelessUSG;component/Resource/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                }
            }
            return bitmapImage;
        }

        /// <summary>
        /// Calls the same removal as RemoveCurrentMeasure, so the selected measure is removed along
        /// with the selected annotation. Unlike that handler, it leaves creatingMeasure and the pad
        /// alone.
        /// </summary>
        private void RemoveCurrentAnnotate(Object sender, RoutedEventArgs e)
        {
            RemoveSelected(RectangleCanvas);
        }

        /// <summary>
        /// Removes the selected measure and the selected annotation from the group and the canvas,
        /// then clears both selections.
        /// </summary>
        private void RemoveSelected(Canvas canvas)
        {
            // The trace flag must be cleared here, or CreatMark would refuse every later trace.
            if (markView.selectedMeasure is USMeasureTrace)
            {
                markView.theMarks.isHaveTrace = false;
            }
            // Both removals are called even when only one kind of mark is selected; the other
            // argument is then null.
            markView.theMarks.RemoveMark(markView.selectedMeasure, canvas);
            markView.theMarks.RemoveMark(markView.selectedAnnotate, canvas);
            markView.selectedMeasure = null;
            markView.selectedAnnotate = null;
        }

        /// <summary>
        /// Clears every mark from the canvas and starts again with an empty view. This also drops
        /// any measure or annotation in creation and hides the nudge pad.
        /// </summary>
        public override void RemoveAllMark()
        {
            gridMoves.Visibility = Visibility.Hidden;
            markView.theMarks.Clear(RectangleCanvas);
            // The group is cleared from the canvas first, then replaced by a fresh view, so no
            // selection or creation state survives.
            markView = new USMarkView();
            // Set explicitly on the new group, so the next trace request is accepted.
            markView.theMarks.isHaveTrace = false;
        }
    }
}
