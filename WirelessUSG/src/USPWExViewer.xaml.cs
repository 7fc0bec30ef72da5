/*
 * A pulsed-wave Doppler viewer: one shared WPF page shows a B-mode image with the Doppler sampling
 * line, gate and angle marker drawn over it, and beside it a spectral wave with a velocity and
 * time scale. SetRawImage handles each frame. It scan-converts the image through the shared
 * "BM_DSC" converter, redraws the depth ruler only when focus or scale changed, then calls
 * DrawContainerLine, which first calls DrawWaveTick to rebuild the tick scale when its inputs
 * changed. Dragging on CanvasImage moves the sampling line by sending new line and start positions
 * to the current USColorExDriver. While not live, presses on RectangleCanvas create, select and
 * drag measurements and annotations held in markView, or swipe between images. CreatMark reads
 * PWImage, set by SetRawImage, to give new measurements their velocity and time scales.
 */
using ZalteTro.ZalteTro;
using ZalteTro_CS.USViewers;
using ZalteTro_CS.wirelessusg3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using ZalteTro_CS.Model;
using ZalteTro_CS.Properties;
using Newtonsoft.Json.Linq;
using System.Windows.Input;
using Panuon.UI.Silver;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.ExceptionServices;
using System.Windows.Threading;

namespace ZalteTro_CS
{
    public partial class USPWExViewer : USViewer
    {
        /// <summary>
        /// Last frame accepted by SetRawImage. It is assigned only after the image view has a
        /// non-zero size.
        /// </summary>
        USRawImage generalImage = null;
        /// <summary>
        /// Holds the mark group and the creating and selected measure and annotation, shared by the
        /// path_ mouse handlers, CreatMark and the remove methods. RemoveAllMark swaps in a fresh
        /// instance, which drops all of that state at once.
        /// </summary>
        private USMarkView markView = new USMarkView();
        Point SelectedPoint;
        /// <summary>
        /// Last clamped point handled while drawing a trace. A move event at the same point returns
        /// early, so no zero-length segment or duplicate anchor is added.
        /// </summary>
        Point lastPosition;
        /// <summary>
        /// Press position that starts a trace; path_MouseMove puts it first in pointList.
        /// </summary>
        Point startPoint;    //鼠标第一个点
        /// <summary>
        /// Press position kept only when the press hits no mark. path_MouseUp compares the release
        /// X with it to decide on a swipe.
        /// </summary>
        Point slidestartPoint;
        bool isSliding = false;
        /// <summary>
        /// Points gathered during one trace drag. Each non-live press clears it, and Distinct()
        /// over it gives the previous segment end.
        /// </summary>
        private List<Point> pointList = new List<Point>();
        /// <summary>
        /// The next three are refreshed at the start of every SetRawImage call, before the size
        /// check, so they follow the newest frame even when nothing is drawn.
        /// </summary>
        USDSCor PWDsc;
        USPWExImage PWImage;
        USProbe PWProbe;
        /// <summary>
        /// Ruler inputs last drawn. SetRawImage rebuilds the ruler only when the frame's focus
        /// position or the DSC pixel scale differs from these.
        /// </summary>
        double oldScale = 0.0f;
        float oldFocus = -1.0f;
        /// <summary>
        /// Two draggable markers on CanvasLineImage. They are placed 15 px up and left of the click
        /// so the click falls on their centre offset.
        /// </summary>
        private Image FirstPoint = new Image();
        private Image SecondPoint = new Image();
        /// <summary>
        /// CanvasLineImage handlers index entries 0 to 5, so this list must hold at least six lines
        /// before those handlers run.
        /// </summary>
        List<Line> lines = new List<Line>();
        /// <summary>
        /// MoveLineUp and MoveLineDown draw the sampling line above and below the gate. The gap
        /// between them marks the gate itself.
        /// </summary>
        private Line MoveLineUp = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line MoveLineDown = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Short caps across the sampling line at the gate's start and end sample.
        /// </summary>
        private Line containerLineUp = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line containerLineDown = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Angle-correction marker through the gate centre. It collapses to a point at (0,0) when
        /// the angle is zero.
        /// </summary>
        private Line angleLine = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Line index under the cursor during the last sampling-line drag, after rounding and
        /// clamping.
        /// </summary>
        int SelectedLine = 0;
        /// <summary>
        /// Defaults until SetRawImage reads the probe's values. MovePoint_MouseMove clamps against
        /// them, so a drag before any frame uses 128 lines and 512 samples.
        /// </summary>
        int lineCount = 128;
        int sampleCount = 512;
        bool Freeze = true;
        /// <summary>
        /// One-based index of the shown image, set by UpdateCount.
        /// </summary>
        int CurrentImageIndex = 0;
        /// <summary>
        /// Four bytes per cell of a 512-sample by 128-line grid, 262,144 bytes. UpdateCount
        /// reallocates it with the current lineCount when a sequence restarts at index 0.
        /// </summary>
        byte[] rectangelimage = new byte[512 * 128 * 4];

        /// <summary>
        /// Baseline position in quarters of the wave height; its y is height × index / 4, so 2 puts
        /// it at the middle.
        /// </summary>
        int BaseLineIndex = 2;
        /// <summary>
        /// Values last used by DrawWaveTick, which redraws only when one of these differs from the
        /// current frame. The -1 starts make the first frame with non-negative PRF, f0 and angle
        /// trigger a draw.
        /// </summary>
        int old_BaseLineIndex = 2;
        int old_rawPW_PRF = -1;
        float old_rawPW_f0 = -1;
        int old_rawPW_angle = -1;
        /// <summary>
        /// Repeat timer for the arrow buttons. A new instance is made on every button press.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new DispatcherTimer();
        protected static USPWExViewer instance;
        /// <summary>
        /// Creates the viewer on first call and returns the same object afterwards. The constructor
        /// is private, so this is the only way to get one.
        /// </summary>
        public static USPWExViewer GetInstance()
        {
            if (instance == null) {
                instance = new USPWExViewer();
            }
            return instance;
        }
        private USPWExViewer()
        {
            InitializeComponent();
            // Patient fields bind to the Patient singleton, and panel visibility and opacity bind
            // to the Preset singleton. These labels therefore follow those objects rather than
            // being set per frame.
            UserIdLabel.SetBinding(ContentProperty, new Binding { Path=new PropertyPath("UserId"), Source = Model.Patient.GetInstance() });
            UserNameLabel.SetBinding(ContentProperty, new Binding { Path = new PropertyPath("Name"), Source = Model.Patient.GetInstance() });
            GenderLabel.SetBinding(ContentProperty, new Binding { Path = new PropertyPath("Gender"), Source = Model.Patient.GetInstance() });
            AgeLabel.SetBinding(ContentProperty, new Binding { Path = new PropertyPath("Age"), Source = Model.Patient.GetInstance() });
            PatientStackpanel.SetBinding(VisibilityProperty, new Binding { Path = new PropertyPath("PatientVisible"), Source = Preset.GetInstance(), });
            InfoStackpanel.SetBinding(VisibilityProperty, new Binding { Path = new PropertyPath("InfoVisible"), Source = Preset.GetInstance(), });
            InfoStackpanel.SetBinding(OpacityProperty, new Binding { Path = new PropertyPath("StackpanelOpacity"), Source = Preset.GetInstance(), });
            StateLabel.Content = Properties.Resources.StateLive;
            // The Contains checks add each overlay line to CanvasImage once, so later calls to
            // DrawContainerLine only move existing lines.
            if (!CanvasImage.Children.Contains(MoveLineUp))
            {
                CanvasImage.Children.Add(MoveLineUp);
            }
            if (!CanvasImage.Children.Contains(MoveLineDown))
            {
                CanvasImage.Children.Add(MoveLineDown);
            }
            if (!CanvasImage.Children.Contains(containerLineUp))
            {
                CanvasImage.Children.Add(containerLineUp);
            }
            if (!CanvasImage.Children.Contains(containerLineDown))
            {
                CanvasImage.Children.Add(containerLineDown);
            }
            if (!CanvasImage.Children.Contains(angleLine))
            {
                CanvasImage.Children.Add(angleLine);
            }
            // The result is discarded. The same named converter is fetched again wherever it is
            // needed.
            USDSCor.GetInstance("BM_DSC");
            // These handlers drag the Doppler sampling line. The path_ handlers serve the mark
            // canvas.
            CanvasImage.MouseDown += new MouseButtonEventHandler(MovePoint_MouseDown);
            CanvasImage.MouseMove += new MouseEventHandler(MovePoint_MouseMove);
            CanvasImage.MouseUp += new MouseButtonEventHandler(MovePoint_MouseUp);
        }

        public override void UpdateCount(int index, int count)
        {
            // A new sequence starts at index 0, so the cell buffer is reallocated with the current
            // lineCount.
            if (index == 0) {
                rectangelimage = new byte[512 * lineCount * 4];
            }
            // The incoming index is zero-based and the label is one-based: index 0 of 10 shows
            // "1/10".
            index = index + 1;
            this.CurrentImageIndex = index;
            ImageCountLabel.Content = index.ToString() + "/" + count.ToString();
        }

        public override void UpdateState(int freeze)
        {
            // In live state (1) the mark canvas goes behind the image at z -100. In any other
            // state it comes in front at 100 so it can receive clicks for measuring.
            if (freeze == 1)
            {
                Panel.SetZIndex(RectangleCanvas, -100);
            }
            else
            {
                Panel.SetZIndex(RectangleCanvas, 100);
            }
            // 0 shows the freeze text, 1 the live text and any other value the replay text.
            if (freeze == 0)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == 1)
            {
                StateLabel.Content = Properties.Resources.StateLive;
            }
            else
            {
                StateLabel.Content = Properties.Resources.StateReplay;
            }
        }
        /// <summary>
        /// Lets the catch below receive corrupted-state exceptions such as access violations, which
        /// .NET Framework otherwise does not hand to managed catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override void SetRawImage(USRawImage rawImage)
        {

            try
            {
                // These reads and casts come before the size check, so a frame that arrives before
                // layout still updates lineCount and the cached probe and image.
                lineCount = rawImage.probeCap.imagingParameter.lineCount;
                PWDsc = USDSCor.GetInstance("BM_DSC");
                PWProbe = rawImage.probeCap;
                PWImage = (USPWExImage)rawImage;
                USDSCor dsc = USDSCor.GetInstance("BM_DSC");
                // Before layout the view has no size and nothing can be scan-converted, so the
                // frame is skipped here.
                if (imageView.ActualWidth == 0 || imageView.ActualHeight == 0)
                {
                    return;
                }
                // The converter's output size is set from the view on every frame, so a resize
                // takes effect on the next image.
                dsc.SetDestSize((int)imageView.ActualWidth, (int)imageView.ActualHeight);
                sampleCount = rawImage.probeCap.imagingParameter.sampleCount;
                int dscWidth = dsc.GetDscWidth();
                int dscHeight = dsc.GetDscHeight();
                generalImage = rawImage;
                // These casts require a USColorExProbe and a USPWExImage. Any other type throws
                // InvalidCastException, which the outer catch logs.
                USColorExProbe btProbe = (USColorExProbe)rawImage.probeCap;
                USPWExImage pwImage = (USPWExImage)rawImage;
                // The image stores an index into the probe's focus table, not a depth.
                float focuspos = btProbe.colorParameter.bdFocusPos[pwImage.rawPW.focusPos];
                // A new USScaleView is drawn into CanvasRuler only when focus or pixel scale
                // changed, so ordinary frames leave the ruler alone.
                if (oldFocus != focuspos || oldScale != dsc.M_dbScalePixel)
                {
                    oldScale = dsc.M_dbScalePixel;
                    oldFocus = focuspos;
                    USScaleView scaleView = new USScaleView();
                    scaleView.SetScale((float)oldScale);
                    scaleView.SetFocus(new float[] { oldFocus }, Brushes.Lime);
                    scaleView.DrawScaleFocus(CanvasRuler);
                }

                // The gray bar comes from the probe, and the scan-converted B-mode image from the
                // shared converter.
                imageView.Source = dsc.DscImage(PWImage);
                GrayImage.Source = PWDsc.GetGrayBar(rawImage.probeCap);
                try
                {
                    USDSCor.USPoint sp = new USDSCor.USPoint(0, 0);
                    sp = dsc.DscMap(sp);
                    sp.X = sp.X - 35;
                    if (sp.X < 40)
                    {
                        sp.X = 40;
                    }
                    sp.Y = sp.Y + 15;
                    Canvas.SetLeft(GreenPoint, sp.X);
                }
                catch (Exception ex) { }
                USPWExImage currentImage = (USPWExImage)rawImage;
                // The wave bitmap depends on BaseLineIndex, so a new baseline shows on the next
                // frame.
                WaveImage.Source = currentImage.rawPW.GetWaveBitmap(BaseLineIndex);

                // This also rebuilds the velocity and time scale when baseline, PRF, f0 or angle
                // changed.
                DrawContainerLine(currentImage);
               
                timeLabel.Content = rawImage.timeCap.ToString("yyyy-MM-dd HH:mm:ss");
                gainLabel.Content = string.Format("GN:{0}dB", rawImage.gain);
                // Depth comes from the probe's depth table, indexed by the frame's zoom level.
                int depth = rawImage.probeCap.imagingParameter.namicDepth[rawImage.zoom];
                depthLabel.Content = string.Format("D:{0}mm", depth);
                GNLabel.Content = "GN: " + currentImage.rawPW.gain;
                SteerLabel.Content = "Steer: " + currentImage.rawPW.steerDegree;
                float sampleVol = currentImage.rawPW.sampleVolume;
                float sampleRate = rawImage.probeCap.imagingParameter.sampleRate(rawImage.zoom);
                // Converts the gate length from samples to a distance. Dividing by the sample rate
                // gives time, which is multiplied by 1560, halved for the two-way path and scaled
                // by 1000. For example, 100 samples at a rate of 40,000,000 give 100/4e7 × 1560 /
                // 2 × 1000 = 1.95.
                sampleVol = sampleVol / sampleRate * 1560.0f / 2.0f * 1000.0f;
                // Adding 0.5 before truncating rounds non-negative values to the nearest integer,
                // so 1.95 shows as 2.
                int smpVol_i = (int)(sampleVol + 0.5);
                VolumeLabel.Content = "Volume: " + smpVol_i.ToString() + "mm";
                AngleLabel.Content = "Angle: " + currentImage.rawPW.angle.ToString();
                // PRF is shown in thousands: 4000 becomes "PRF: 4K".
                float prf = currentImage.rawPW.PRF / 1000.0f;
                PRFLabel.Content = "PRF: " + prf.ToString() + "K";
                // Only enhanced frames show and fill the DR, ENH and F labels, and only they
                // update MI and TIS. Other frames leave these labels as they were.
                if (rawImage.IsEnhanceImage())
                {
                    DRLabel.Visibility = System.Windows.Visibility.Visible;
                    ENHLabel.Visibility = System.Windows.Visibility.Visible;
                    FLabel.Visibility = System.Windows.Visibility.Visible;
                    USEnhanceImage enhanceImage = (USEnhanceImage)rawImage;
                    USEnhanceProbe enhanceProbe = (USEnhanceProbe)rawImage.probeCap;
                    ENHLabel.Content = "ENH: " + enhanceImage.enhanceLevel;
                    DRLabel.Content = "DR: " + enhanceImage.dynamicRange;
                    // MI and TIS come from the probe's PW-mode parameters and depend on whether
                    // harmonic imaging is on.
                    USProbe.USParam param = rawImage.probeCap.getUSParam(ZalteTro.Enums.ProbeMode.PW, enhanceImage.harmonic);
                    MILabel.Content = param.MI.ToString("0.0");
                    TISLabel.Content = param.TIS.ToString("0.0");
                    if (enhanceImage.harmonic)
                    {
                        // Harmonic frames show the harmonic frequency with an "H" prefix; others
                        // show the base frequency.
                        FLabel.Content = "F: H" + enhanceProbe.enhanceParameter.harmonicFrequency + " MHz";
                    }
                    else
                    {
                        FLabel.Content = "F: " + enhanceProbe.enhanceParameter.frequency + " MHz";
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure in the frame is logged. Labels set before the failing step keep
                // their new values, and later ones keep the old.
                USLog.LogInfo(ex.ToString());
            }
        }
        private void DrawContainerLine(USPWExImage currentPWImage)
        {
            // Draws the Doppler overlay in screen space from the frame's line and sample
            // coordinates, after refreshing the wave scale. The sampling line is mapped with
            // steer. The gate caps are mapped flat and then rotated by the steer around the line's
            // top. The angle marker is rotated by the correction angle around the gate centre.
            DrawWaveTick(WaveCanvas, currentPWImage);
            USDSCor dsc = USDSCor.GetInstance("BM_DSC");
            int lineSelected = currentPWImage.rawPW.linePos;
            int sampleCount = currentPWImage.probeCap.imagingParameter.sampleCount;
            int steerDegree = currentPWImage.rawPW.steerDegree;
            int sampleStart = currentPWImage.rawPW.sampleStart;
            int sampleEnd = currentPWImage.rawPW.sampleEnd;

            //测量线
            USDSCor.USPoint up = new USDSCor.USPoint(lineSelected, 0);
            // Four points along the selected line: top (sample 0), bottom (sampleCount), gate
            // start and gate end.
            USDSCor.USPoint down = new USDSCor.USPoint(lineSelected, sampleCount);
            USDSCor.USPoint start = new USDSCor.USPoint(lineSelected, sampleStart);
            USDSCor.USPoint end = new USDSCor.USPoint(lineSelected, sampleEnd);
            USDSCor.USPoint newUp = dsc.SteerDscMap(up, steerDegree);
            USDSCor.USPoint newDown = dsc.SteerDscMap(down, steerDegree);
            USDSCor.USPoint newStart = dsc.SteerDscMap(start, steerDegree);
            USDSCor.USPoint newEnd = dsc.SteerDscMap(end, steerDegree);
            // MoveLineUp runs from the top to the gate start and MoveLineDown from the gate end to
            // the bottom, leaving the gate span undrawn.
            MoveLineUp.X1 = newUp.X; MoveLineUp.Y1 = newUp.Y; MoveLineUp.X2 = newStart.X; MoveLineUp.Y2 = newStart.Y;
            MoveLineDown.X1 = newEnd.X; MoveLineDown.Y1 = newEnd.Y; MoveLineDown.X2 = newDown.X; MoveLineDown.Y2 = newDown.Y;
            //取样容器
            USDSCor.USPoint startLeft = new USDSCor.USPoint(lineSelected - 4, sampleStart);
            // The caps span 4 lines on each side of the selected line. They are mapped with zero
            // steer and then rotated by steerDegree around newUp, so they tilt with the steered
            // line.
            USDSCor.USPoint startRight = new USDSCor.USPoint(lineSelected + 4, sampleStart);
            USDSCor.USPoint endLeft = new USDSCor.USPoint(lineSelected - 4, sampleEnd);
            USDSCor.USPoint endRight = new USDSCor.USPoint(lineSelected + 4, sampleEnd);
            USDSCor.USPoint newStartLeft = dsc.SteerDscMap(startLeft, 0);
            USDSCor.USPoint newStartRight = dsc.SteerDscMap(startRight, 0);
            USDSCor.USPoint newEndLeft = dsc.SteerDscMap(endLeft, 0);
            USDSCor.USPoint newEndRight = dsc.SteerDscMap(endRight, 0);
            newStartLeft = rotatePoint(newStartLeft, steerDegree, newUp);
            newStartRight = rotatePoint(newStartRight, steerDegree, newUp);
            newEndLeft = rotatePoint(newEndLeft, steerDegree, newUp);
            newEndRight = rotatePoint(newEndRight, steerDegree, newUp);
            containerLineUp.X1 = newStartLeft.X; containerLineUp.Y1 = newStartLeft.Y; containerLineUp.X2 = newStartRight.X; containerLineUp.Y2 = newStartRight.Y;
            containerLineDown.X1 = newEndLeft.X; containerLineDown.Y1 = newEndLeft.Y; containerLineDown.X2 = newEndRight.X; containerLineDown.Y2 = newEndRight.Y;

            //角度线
            int angle = currentPWImage.rawPW.angle;
            // A zero angle collapses the marker to a point at the origin instead of removing it
            // from the canvas.
            if (angle != 0)
            {
                // The marker spans 32 samples on each side of the gate centre. For a gate from
                // sample 100 to 140, the centre is 120 and the ends are 88 and 152. Both ends are
                // mapped with steer, then rotated by the angle around the mapped centre.
                USDSCor.USPoint Center = new USDSCor.USPoint(lineSelected, (sampleStart + sampleEnd) / 2f);
                USDSCor.USPoint CenterLeft = new USDSCor.USPoint(Center.X, Center.Y - 32);
                USDSCor.USPoint CenterRight = new USDSCor.USPoint(Center.X, Center.Y + 32);
                USDSCor.USPoint newCenter = dsc.SteerDscMap(Center, steerDegree);
                USDSCor.USPoint newCenterLeft = dsc.SteerDscMap(CenterLeft, steerDegree);
                USDSCor.USPoint newCenterRight = dsc.SteerDscMap(CenterRight, steerDegree);
                newCenterLeft = rotatePoint(newCenterLeft, angle, newCenter);
                newCenterRight = rotatePoint(newCenterRight, angle, newCenter);
                angleLine.X1 = newCenterLeft.X; angleLine.Y1 = newCenterLeft.Y; angleLine.X2 = newCenterRight.X; angleLine.Y2 = newCenterRight.Y;
            }
            else
            {
                angleLine.X1 = angleLine.Y1 = angleLine.X2 = angleLine.Y2 = 0;
            }

        }
        private USDSCor.USPoint rotatePoint(USDSCor.USPoint point, float degree, USDSCor.USPoint ptOrigin)
        {
            // Rotates point about ptOrigin by degree degrees with the usual 2D rotation matrix.
            // Screen y grows downward, so a positive angle turns clockwise on screen. For example,
            // an offset of (10, 0) at 90° becomes (0, 10), straight below the origin.
            USDSCor.USPoint newpoint = new USDSCor.USPoint();
            float tempx = (float)(point.X - ptOrigin.X);
            float tempy = (float)(point.Y - ptOrigin.Y);
            float arc = (float)(degree / 180f * Math.PI);
            float x = (float)(Math.Cos(arc) * tempx - Math.Sin(arc) * tempy);
            float y = (float)(Math.Sin(arc) * tempx + Math.Cos(arc) * tempy);
            newpoint.X = x + ptOrigin.X;
            newpoint.Y = y + ptOrigin.Y;

            return newpoint;
        }
        private void CanvasLineImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // On the first press this adds any of the six guide lines and two markers not yet on
            // the canvas, both markers at the click point. It then starts dragging the sender,
            // sharing drag state with the path_ handlers. It finally unhooks itself, so it runs at
            // most once per subscription.
            for (int i = 0; i < 6; i++)
            {
                if (!CanvasLineImage.Children.Contains(lines[i]))
                {
                    CanvasLineImage.Children.Add(lines[i]);
                }
            }
            if (!CanvasLineImage.Children.Contains(FirstPoint))
            {
                Canvas.SetLeft(FirstPoint, e.GetPosition(CanvasLineImage).X - 15);
                Canvas.SetTop(FirstPoint, e.GetPosition(CanvasLineImage).Y - 15);
                CanvasLineImage.Children.Add(FirstPoint);
            }
            if (!CanvasLineImage.Children.Contains(SecondPoint))
            {
                Canvas.SetLeft(SecondPoint, e.GetPosition(CanvasLineImage).X - 15);
                Canvas.SetTop(SecondPoint, e.GetPosition(CanvasLineImage).Y - 15);
                CanvasLineImage.Children.Add(SecondPoint);
            }
            // IsMouseDown, mousePoint and mouseCtrl are the same fields the path_ handlers use, so
            // a drag started here is also seen by them.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(CanvasLineImage);
                mouseCtrl = sender;
            }
            this.CanvasLineImage.MouseDown -= new MouseButtonEventHandler(CanvasLineImage_MouseDown);
        }

        private void CanvasLineImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {

                // Clamps the cursor to the canvas bounds before moving the dragged element.
                Point p = e.GetPosition(CanvasLineImage);
                if (p.X < 0)
                {
                    p.X = 0;
                }
                p.X = p.X < 0 ? 0 : p.X;
                p.X = p.X > (CanvasLineImage.ActualWidth) ? (CanvasLineImage.ActualWidth) : p.X;
                p.Y = p.Y < 0 ? 0 : p.Y;
                p.Y = p.Y > CanvasLineImage.ActualHeight ? CanvasLineImage.ActualHeight : p.Y;
                p.X = p.X < 0 ? 0 : p.X;
                // The element moves by the cursor's change since the last event, which keeps the
                // offset between cursor and element where it was grabbed.
                Canvas.SetLeft((UIElement)mouseCtrl, p.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, p.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));
                mousePoint = p;
                // Six yellow lines are spread evenly from FirstPoint to SecondPoint, five gaps
                // apart and shifted 15 px to the marker centres. Markers at left 100 and 200 give
                // gap 20 and lines at x 115, 135, 155, 175, 195 and 215. The gap is negative if
                // the second marker is left of the first.
                double gap = (Canvas.GetLeft(SecondPoint) - Canvas.GetLeft(FirstPoint)) / 5;
                for(int i = 0; i < 6; i++)
                {
                    lines[i].Stroke = Brushes.Yellow;
                    lines[i].StrokeThickness = 2;
                    lines[i].X1 = Canvas.GetLeft(FirstPoint) + i * gap + 15;
                    lines[i].X2 = Canvas.GetLeft(FirstPoint) + i * gap + 15;
                    lines[i].Y1 = 0;
                    lines[i].Y2 = CanvasLineImage.ActualHeight;
                }

            }
        }

        private void CanvasLineImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown == true)
            {


                IsMouseDown = false;

            }
        }

        /// <summary>
        /// Drag state for the sampling line on CanvasImage, kept apart from the path_ drag fields.
        /// </summary>
        Point MovePointmousePoint;
        bool MovePointIsMouseDown = false;
        private void MovePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press point and reads the driver's current line position, start point
            // and volume. Later moves apply offsets to these values. If the driver is missing or
            // is not a USColorExDriver, the old values are kept.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MovePointIsMouseDown = true;
                MovePointmousePoint = e.GetPosition(CanvasImage);
                mouseCtrl = sender;
                USManager manager = USManager.GetInstance(null);
                if (manager.GetCurrentDriver() == null || !(manager.GetCurrentDriver() is USColorExDriver)) return;
                USColorExDriver driver = (USColorExDriver)manager.GetCurrentDriver();
                nLinePos = driver.GetBDLinePos();
                nStartPoint = driver.GetBDStartPoint();
                nVolume = driver.GetBDVolume();
            }
        }
        protected int nSteer = 0;
        /// <summary>
        /// Driver values captured at press; MovePoint_MouseMove adds the drag offset to them.
        /// </summary>
        protected int nLinePos = 0;
        protected int nStartPoint = 0;
        protected int nVolume = 0;
        private void MovePoint_MouseMove(object sender, MouseEventArgs e)
        {
            // Centres the dragged element on the cursor and maps the cursor back to line and
            // sample space. It then sends the driver new absolute positions computed from the
            // press-time values, so repeated move events do not add up.
            if (MovePointIsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {

                Point p = e.GetPosition(CanvasImage);
                Canvas.SetLeft((UIElement)mouseCtrl, p.X - 15);
                Canvas.SetTop((UIElement)mouseCtrl, p.Y - 15);
                USDSCor dsc = USDSCor.GetInstance("BM_DSC");
                USDSCor.USPoint point = new USDSCor.USPoint(p.X, p.Y);
                USDSCor.USPoint destPoint = dsc.ReDSCMap(point);
                // Rounds the mapped line to the nearest integer and clamps it to [0, lineCount -
                // 1].
                destPoint.X = (int)(destPoint.X + 0.5);
                if (destPoint.X < 0)
                {
                    destPoint.X = 0;
                }
                else if (destPoint.X > lineCount - 1)
                {
                    destPoint.X = lineCount - 1;
                }
                // The sample is kept at least 10 from either end: with 512 samples it stays in
                // [10, 502].
                if (destPoint.Y < 10)
                {
                    destPoint.Y = 10;
                }
                else if (destPoint.Y > sampleCount - 10)
                {
                    destPoint.Y = sampleCount - 10;
                }
                int lineSelect = (int)destPoint.X;
                double lineSampleY = (int)destPoint.Y;
                SelectedLine = lineSelect;
                //测量线
                dsc.DscMap(new USDSCor.USPoint(lineSelect, 0));
                dsc.DscMap(new USDSCor.USPoint(lineSelect, sampleCount));
                dsc.DscMap(new USDSCor.USPoint(lineSelect, lineSampleY));
                //取样容器
                dsc.DscMap(new USDSCor.USPoint(lineSelect - 5, sampleCount / 2));
                dsc.DscMap(new USDSCor.USPoint(lineSelect + 5, sampleCount / 2));
                dsc.DscMap(new USDSCor.USPoint(lineSelect, sampleCount / 2));
                dsc.DscMap(new USDSCor.USPoint(lineSelect - 5, sampleCount / 2 + 10));
                dsc.DscMap(new USDSCor.USPoint(lineSelect + 5, sampleCount / 2 + 10));
                dsc.DscMap(new USDSCor.USPoint(lineSelect, sampleCount / 2 + 10));
                USDSCor.USPoint downPoint = new USDSCor.USPoint(MovePointmousePoint.X, MovePointmousePoint.Y);
                USDSCor.USPoint newDownPoint = dsc.SteerDscMap(downPoint, nSteer);
                USDSCor.USPoint moveUpPoint = new USDSCor.USPoint(p.X, p.Y);
                USDSCor.USPoint newUpPoint = dsc.SteerDscMap(moveUpPoint, nSteer);
                // The cast to int comes before the division, so the horizontal pixel offset is
                // truncated, then halved toward zero. A 41 px drag right gives 20, and -3 gives
                // -1. Vertical pixels map one to one to start-point samples.
                int linePosDiff = (int)(p.X - MovePointmousePoint.X) / 2;
                int startPointDiff = (int)(p.Y - MovePointmousePoint.Y);
                USManager manager = USManager.GetInstance(null);
                // Without a USColorExDriver the move changes only the on-screen element, not the
                // scanner.
                if (manager.GetCurrentDriver() == null || !(manager.GetCurrentDriver() is USColorExDriver)) return;
                USColorExDriver driver = (USColorExDriver)manager.GetCurrentDriver();
                driver.SetBDLinePos(nLinePos + linePosDiff);
                driver.SetBDStartPoint(nStartPoint + startPointDiff);
            }
        }

        private void MovePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MovePointIsMouseDown == true)
            {
                MovePointIsMouseDown = false;
            }
        }

        private void USViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the arrow-button grid in the bottom-right corner with a margin of 0.3 of its
            // own size. A 1000 px wide viewer and a 100 px grid give left 870.
            Canvas.SetLeft(gridMoves, this.ActualWidth - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight - 1.3 * gridMoves.Height);
            // Makes the overlay canvas match the image so overlay coordinates line up with DSC
            // output.
            CanvasImage.Width = imageView.ActualWidth;
            CanvasImage.Height = imageView.ActualHeight;
            // Leaves 80 px right of the wave image for the velocity scale that DrawWaveTick draws
            // past the render width.
            WaveImage.Width = WaveCanvas.ActualWidth - 80;
        }

        /// <summary>
        /// Same as GetBaseLineIndex.
        /// </summary>
        public int GetBaseLine()
        {
            return this.GetBaseLineIndex();
        }

        /// <summary>
        /// Same as SetBaseLineIndex; the change appears on the next frame.
        /// </summary>
        public void SetBaseLine(int index)
        {
            SetBaseLineIndex(index);
        }

        public void SetBaseLineIndex(int BLineIndex)
        {
            // Index 0 is raised to 1, so the baseline never sits at the top edge. No upper bound
            // is applied here.
            if (BLineIndex == 0)
            {
                BLineIndex = 1;
            }
            this.BaseLineIndex = BLineIndex;
        }

        public int GetBaseLineIndex()
        {
            return BaseLineIndex;
        }
        /// <summary>
        /// Drag state shared by the path_ and CanvasLineImage handlers.
        /// </summary>
        bool IsMouseDown = false;
        Point mousePoint;
        private object mouseCtrl;
        Point mousePointColor;
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press. When not live, it decides what the press means for marks. A press
            // continues an unfinished non-trace measure by adding an anchor, or places a pending
            // annotation as a 100 by 50 box at the click. Otherwise it selects the mark under the
            // cursor or clears the selection. In live mode only the drag start is recorded.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.IsMouseDown = true;
                mousePoint = e.GetPosition(RectangleCanvas);
                this.mousePointColor = e.GetPosition(RectangleCanvas);
                this.mouseCtrl = sender;
                if (!USViewer.IsLive)
                {
                    pointList.Clear();
                    SelectedPoint = this.mousePoint;
                    startPoint = new Point(mousePoint.X,mousePoint.Y);
                    this.markView.theMarks.Deselect();
                    // Trace measures are excluded here because their anchors come from
                    // path_MouseMove during the drag, not from presses.
                    if (this.markView.creatingMeasure != null && !this.markView.creatingMeasure.IsCreateYet() && !(this.markView.creatingMeasure is USMeasureTrace))
                    {
                        if (this.markView.creatingMeasure.IsTrace())
                        {
                            this.markView.creatingMeasure.AddAnchor(this.mousePoint);

                        }
                        else
                        {
                            this.markView.creatingMeasure.AddAnchor(this.mousePoint);
                            // Once the last anchor is placed, the measure stops being the one
                            // under creation. The arrow buttons then take the viewer's own
                            // visibility.
                            if (this.markView.creatingMeasure.IsCreateYet())
                            {
                                this.markView.creatingMeasure = null;
                                gridMoves.Visibility = this.Visibility;
                            }
                            USMark hit;
                            // The hit test after adding an anchor selects whatever measure lies
                            // under the click, possibly the one just finished.
                            if ((hit = this.markView.theMarks.HitTest(this.mousePoint)) != null && hit is USMeasure)
                            {
                                this.markView.selectedMeasure = (USMeasure)hit;
                                gridMoves.Visibility = this.Visibility;
                            }
                            this.markView.theMarks.Draw(this.RectangleCanvas, null);
                        }
                    }
                    else
                    {
                        if (this.markView.creatingAnnotate != null && !this.markView.creatingAnnotate.IsCreateYet())
                        {
                            this.markView.theMarks.HitTest(this.mousePoint);
                            float left = (float)this.mousePoint.X;
                            float top = (float)this.mousePoint.Y;
                            // The annotation box always gets a fixed 100 by 50 size with its
                            // top-left corner at the click.
                            USMeasure.USRect rect = new USMeasure.USRect(left, top, 100.0f, 50.0f);
                            this.markView.creatingAnnotate.setRect(rect);
                            if (this.markView.creatingAnnotate.IsCreateYet())
                            {
                                this.markView.selectedAnnotate = this.markView.creatingAnnotate;
                                this.markView.creatingAnnotate = null;
                            }
                            this.markView.theMarks.Draw(this.RectangleCanvas, null);
                        }
                        else
                        {
                            this.markView.theMarks.Deselect();
                            this.markView.selectedMeasure = null;
                            this.markView.selectedAnnotate = null;
                            USMark hit;
                            // A hit measure is selected and the arrow buttons appear. A hit
                            // annotation is selected without showing them. A miss clears both
                            // selections and hides the buttons.
                            if ((hit = this.markView.theMarks.HitTest(this.mousePoint)) != null)
                            {
                                if (hit is USMeasure)
                                {
                                    this.markView.selectedMeasure = (USMeasure)hit;
                                    gridMoves.Visibility = Visibility.Visible;
                                    this.markView.theMarks.Draw(this.RectangleCanvas, null);
                                }
                                else if (hit is USAnnotate)
                                {
                                    this.markView.selectedAnnotate = (USAnnotate)hit;
                                }
                            }
                            else
                            {
                                this.markView.selectedMeasure = null;
                                this.markView.selectedAnnotate = null;
                                gridMoves.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
            }
            // After any non-live press the marks are redrawn. A press that hits nothing starts a
            // possible swipe, checked on release.
            if (!USViewer.IsLive)
            {
                if (this.markView.selectedAnnotate != null)
                {
                    USMeasure.USRect rect2 = this.markView.selectedAnnotate.getRect();
                }
                this.markView.theMarks.Draw(this.RectangleCanvas, null);
                if (this.markView.theMarks.HitTest(this.mousePoint) == null)
                {
                    slidestartPoint.X = mousePoint.X;
                    slidestartPoint.Y = mousePoint.Y;
                    isSliding = true;

                }
                this.mouseCtrl = sender;
            }
        }

        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves the grabbed element by the cursor's change, using the unclamped point. When
            // not live, the cursor is then clamped for mark editing. It either extends the trace
            // being drawn or moves the selected measure's selected anchor. Errors are swallowed,
            // so a move with nothing selected has no effect.
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {

                Point p = e.GetPosition(RectangleCanvas);
                Canvas.SetLeft((UIElement)mouseCtrl, p.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, p.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));
                if (!USViewer.IsLive)
                {
                    if (p.X <= 0)
                    {
                        p.X = 0;
                    }
                    if (p.X > (RectangleCanvas.ActualWidth))
                    {
                        p.X = RectangleCanvas.ActualWidth;
                    }
                    // Anchors are kept in the lower two-fifths of the canvas and within its width.
                    // A 500 px high canvas limits y to [300, 500].
                    if (p.Y <= RectangleCanvas.ActualHeight * 3 / 5)
                    {
                        p.Y = RectangleCanvas.ActualHeight * 3 / 5;
                    }
                    if (p.Y > RectangleCanvas.ActualHeight)
                    {
                        p.Y = RectangleCanvas.ActualHeight;
                    }
                    try
                    {
                        if (this.markView.creatingMeasure != null && !this.markView.creatingMeasure.IsCreateYet() && this.markView.creatingMeasure is USMeasureTrace)
                        {
                            if (this.lastPosition.Equals(p)) return;
                            lastPosition.X = p.X;
                            lastPosition.Y = p.Y;
                            // The first move stores the trace's start point, not the cursor. Later
                            // moves store the cursor point.
                            if (pointList.Count == 0)
                            {
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            }
                            else {
                                pointList.Add(p);
                            }
                            
                            // Distinct keeps the first place each point appears. The
                            // second-to-last distinct point is therefore the start of the new red
                            // segment.
                            var uniquePoint = pointList.Distinct().ToList();
                            int points_num = uniquePoint.Count();
                            if (p != this.startPoint)
                            {
                                Line traceline = new Line();
                                traceline.Stroke = System.Windows.Media.Brushes.Red;
                                traceline.StrokeThickness = 1;
                                // On the first move only the start point is listed, so this
                                // returns without drawing or adding an anchor.
                                if (points_num < 2) return;
                                traceline.X1 = uniquePoint[points_num-2].X;
                                traceline.Y1 = uniquePoint[points_num - 2].Y;
                                traceline.X2 = p.X;
                                traceline.Y2 = p.Y;
                                // Segments are named "TraceLine" so path_MouseUp can find and
                                // remove them after the trace is closed.
                                traceline.Name = "TraceLine";
                                RectangleCanvas.Children.Add(traceline);
                            }
                            this.markView.creatingMeasure.AddAnchor(p);

                        }
                        else
                        {

                            // With no selected measure this throws and the catch below ignores it.
                            this.markView.selectedMeasure.GetSelectedAnchor().positionX = (float)p.X;
                            this.markView.selectedMeasure.GetSelectedAnchor().positionY = (float)p.Y;
                            this.markView.selectedMeasure.Draw(this.RectangleCanvas, null);
                        }
                    }
                    catch (Exception ex) { }
                }

                // Storing the clamped point means the next move's offset is measured from inside
                // the allowed area.
                mousePoint = p;

            }
        }

        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // When not live, a finished trace drag closes the path, drops the red helper segments
            // and returns without swipe handling. Otherwise a release more than 120 px right or
            // left of a press that hit no mark pages to the next or previous image. In live mode
            // only the drag flag is cleared.
            if (IsMouseDown == true)
            {
                if (!USViewer.IsLive)
                {
                    IsMouseDown = false;
                    Point p = e.GetPosition(RectangleCanvas);
                    if (this.markView.creatingMeasure != null && !this.markView.creatingMeasure.IsCreateYet() && this.markView.creatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)this.markView.creatingMeasure).ClosePath();
                        this.markView.creatingMeasure = null;
                        this.markView.theMarks.Draw(this.RectangleCanvas, null);
                        // Each pass removes the first "TraceLine" child found and then checks for
                        // any left. The loop exits only by the return once none remain, including
                        // when there were none at the start.
                        while (true)
                        {
                            int count = RectangleCanvas.Children.Count;
                            int j = 0;
                            for (j = 0; j < count; j++)
                            {
                                Line l = new Line();
                                if (RectangleCanvas.Children[j] is Line)
                                {
                                    l = (Line)RectangleCanvas.Children[j];
                                }
                                if (RectangleCanvas.Children[j] is Line && l.Name.ToString() == "TraceLine")
                                {
                                    {
                                        RectangleCanvas.Children.Remove(RectangleCanvas.Children[j]);
                                    }
                                    break;
                                }

                            }
                            bool noTraceLineLeft = true;
                            foreach (var child in RectangleCanvas.Children)
                            {
                                if (child is Line && ((Line)child).Name.ToString() == "TraceLine")
                                {
                                    noTraceLineLeft = false;
                                    break;
                                }
                                noTraceLineLeft = true;
                            }
                            if (noTraceLineLeft)

                            {
                                return;
                            }

                        }      
                    }
                    // For example, a press at x 300 and release at x 450 differ by 150, so
                    // SlideRight runs. A difference of exactly ±120 does nothing.
                    if (isSliding)
                    {
                        if (p.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }
                        if (p.X - slidestartPoint.X < -120)
                        {
                            SlideLeft();
                        }
                        isSliding = false;
                    }
                    
                }
                IsMouseDown = false;
                mousePointColor = e.GetPosition(RectangleCanvas);
            }
        }

        private void MoveSelectedAnchor(string buttonName)
        {
            // Nudges the selected anchor 5 px per call in the direction named by the button and
            // clamps it to the same area used for dragging. An unknown name returns without
            // redrawing, and a missing selection is ignored by the catch.
            try
            {
                var anchor = this.markView.selectedMeasure.GetSelectedAnchor();
                switch (buttonName)
                {
                    case "btnUp":
                        anchor.positionY -= 5f;
                        if (anchor.positionY <= RectangleCanvas.ActualHeight / 5 * 3)
                        {
                            anchor.positionY = (float)RectangleCanvas.ActualHeight / 5f * 3f;
                        }
                        break;
                    case "btnDown":
                        anchor.positionY += 5f;
                        if (anchor.positionY > RectangleCanvas.ActualHeight)
                        {
                            anchor.positionY = (float)RectangleCanvas.ActualHeight;
                        }
                        break;
                    case "btnLeft":
                        anchor.positionX -= 5f;
                        if (anchor.positionX < 0f)
                        {
                            anchor.positionX = 0f;
                        }
                        break;
                    case "btnRight":
                        anchor.positionX += 5f;
                        if (anchor.positionX > (float)RectangleCanvas.ActualWidth)
                        {
                            anchor.positionX = (float)RectangleCanvas.ActualWidth;
                        }
                        break;
                    default:
                        return;
                }
                this.markView.theMarks.Draw(this.RectangleCanvas, null);
            }
            catch (Exception ex) { }
        }

        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves once at once, then starts a timer named after the button. The first tick comes
            // after 200 ms, and MoveMeasure then shortens the interval so holding the button keeps
            // moving. Handled stops the press from also reaching the mark canvas.
            MoveSelectedAnchor(((Image)sender).Name.ToString());
            timerMoveMeasure = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
            try
            {
                timerMoveMeasure.Tag = ((Image)sender).Name.ToString();
            }
            catch (Exception ex) { }
            timerMoveMeasure.Tick += new EventHandler(MoveMeasure);
            timerMoveMeasure.Start();
            e.Handled = true;
        }

        private void MoveMeasure(object sender, EventArgs e)
        {
            // After the first delayed tick the interval drops to 1 ms, so a held button repeats as
            // fast as the dispatcher allows.
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            MoveSelectedAnchor(timerMoveMeasure.Tag.ToString());
        }

        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release, leaving the button and touch-up all stop the repeat, so the anchor stops
            // however the press ends.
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
            // Hides the arrow grid and both biopsy button groups on the shared Biopsy object.
            gridMoves.Visibility = Visibility.Hidden;
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }

        public override void PutMarks(USMarkGroup uSMarkGroup)
        {
            // Removes every child of the mark canvas that is not a Grid. After each removal the
            // scan restarts, because RemoveAt shifts later indexes. The loop ends when every
            // remaining child is a Grid, an empty canvas included. The new group is then drawn.
            int childCount;
            int gridCount;
            do
            {
                childCount = RectangleCanvas.Children.Count;
                gridCount = 0;
                for (int i = 0; i < childCount; i++)
                {
                    if (RectangleCanvas.Children[i] is Grid)
                    {
                        gridCount++;
                    }
                    else
                    {
                        RectangleCanvas.Children.RemoveAt(i);
                        break;
                    }
                }
            } while (childCount != gridCount);
            this.markView.theMarks = uSMarkGroup;
            this.markView.theMarks.Draw(this.RectangleCanvas, null);
        }

        public override void CreatMark(USMark mark)
        {
            // Refuses to start a mark while another measure or annotation is under creation. It
            // also refuses a fifth measure and a second trace.
            this.markView.selectedAnnotate = null;
            if (this.markView.creatingAnnotate != null) return;
            if (this.markView.creatingMeasure != null) return;
            if (mark is USMeasure && this.markView.theMarks.MarkCount(1) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            if (this.markView.theMarks.isHaveTrace && mark is USMeasureTrace)
            {
                this.markView.creatingAnnotate = null;
                this.markView.creatingMeasure = null;
                return;
            }
            this.markView.theMarks.Deselect();
            // The mark is added to the group before it is finished; later presses or trace moves
            // supply its anchors.
            this.markView.theMarks.AddMark(mark);
            if (mark is USMeasure)
            {
                this.markView.creatingMeasure = (USMeasure)mark;
                // Velocity per pixel is the Doppler maximum c × PRF / (4 × f0 × cosθ) over half
                // the wave canvas height. c is 1540 × 100 and f0 is given in MHz. With PRF 4000,
                // f0 5 and angle 0, the maximum is 154000 × 4000 / 2e7 = 30.8, so a 300 px canvas
                // gives 30.8 / 150 ≈ 0.205 per pixel.
                float prf = PWImage.rawPW.PRF;
                float f0 = PWImage.rawPW.f0 * 1e6f;
                float c = 1540 * 100;
                float cosTheta = (float)Math.Cos((float)(PWImage.rawPW.angle / 180f * Math.PI));
                float velScale = (float)(c * prf / (4f * f0 * cosTheta) / (CanvasLineImage.ActualHeight / 2));
                this.markView.creatingMeasure.SetScale(velScale);
                // Time scale is screen pixels per unit of wave time. The width is the canvas minus
                // 90 px, and the wave width is the data length / 128 by integer division, divided
                // by wavePRF. For example, 65,536 values give 512; with wavePRF 100 that is 5.12,
                // and 600 px gives about 117 px per unit.
                float renderWidth = (float)CanvasLineImage.ActualWidth - 90f;
                float waveWidth = PWImage.rawPW.pwWaveData.Length / 128;
                float waveTime = waveWidth / PWImage.rawPW.wavePRF;
                this.markView.creatingMeasure.setTimeScale(renderWidth / waveTime);
                this.markView.creatingMeasure.setBaseLineIndex(GetBaseLineIndex());
                this.markView.creatingMeasure = (USMeasure)mark;
                // Each listed measure type gets its info button wired to RemoveCurrentMeasure. A
                // trace also sets the group's one-trace flag, which RemoveSelected and
                // RemoveAllMark clear.
                if (mark is USMeasureLength lengthMeasure)
                {
                    lengthMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = lengthMeasure;
                }
                else if (mark is USMeasureArea areaMeasure)
                {
                    areaMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = areaMeasure;
                }
                else if (mark is USMeasureAngle angleMeasure)
                {
                    angleMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = angleMeasure;
                }
                else if (mark is USMeasureCRL crlMeasure)
                {
                    crlMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = crlMeasure;
                }
                else if (mark is USMeasureBPD bpdMeasure)
                {
                    bpdMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = bpdMeasure;
                }
                else if (mark is USMeasureGS gsMeasure)
                {
                    gsMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = gsMeasure;
                }
                else if (mark is USMeasureFL flMeasure)
                {
                    flMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = flMeasure;
                }
                else if (mark is USMeasureHC hcMeasure)
                {
                    hcMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = hcMeasure;
                }
                else if (mark is USMeasureAC acMeasure)
                {
                    acMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = acMeasure;
                }
                else if (mark is USMeasureTrace traceMeasure)
                {
                    this.markView.theMarks.isHaveTrace = true;
                    traceMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = traceMeasure;
                }
                else if (mark is USMeasurePWSpeed speedMeasure)
                {
                    speedMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = speedMeasure;
                }
                else if (mark is USMeasurePWSD sdMeasure)
                {
                    sdMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = sdMeasure;
                }
                else if (mark is USMeasurePWHeartRate heartRateMeasure)
                {
                    heartRateMeasure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                    this.markView.creatingMeasure = heartRateMeasure;
                }
                // Traces always use anchor type 4; other measures report their own type.
                int anchorType = mark is USMeasureTrace ? 4 : this.markView.creatingMeasure.GetAnchorType();
                Image anchorImage = new Image { Source = GetAnchorBitmap(anchorType, false), Width = 30, Height = 30 };
                Image selectedAnchorImage = new Image { Source = GetAnchorBitmap(anchorType, true), Width = 30, Height = 30 };
                this.markView.creatingMeasure.SetAnchorBitmap(anchorImage, selectedAnchorImage);
                return;
            }
            // An annotation's edit button removes the current selection, and the annotation then
            // waits for a press to place it.
            if (mark is USAnnotate annotate)
            {
                annotate.AnnotateEdit.Click += new RoutedEventHandler(RemoveCurrentAnnotate);
                this.markView.creatingAnnotate = annotate;
            }
        }

        private void RemoveCurrentMeasure(object sender, RoutedEventArgs e)
        {
            // Removes the currently selected measure and annotation, which need not be the mark
            // whose button was clicked. It also ends any measure under creation and hides the
            // arrow buttons.
            RemoveSelected(RectangleCanvas);
            this.markView.creatingMeasure = null;
            gridMoves.Visibility = Visibility.Hidden;
        }

        protected BitmapImage GetAnchorBitmap(int anchorType, bool selected)
        {
            // Maps an anchor type to an icon under the assembly's MeasureIcons resources, with
            // types other than 1 to 4 using "cha". A selected icon appends "h" for type 4 and
            // "_liang" otherwise, so type 2 selected loads "shiquan_liang.png".
            string iconName;
            switch (anchorType)
            {
                case 1:
                    iconName = "mi";
                    break;
                case 2:
                    iconName = "shiquan";
                    break;
                case 3:
                    iconName = "shi";
                    break;
                case 4:
                    iconName = "trace";
                    break;
                default:
                    iconName = "cha";
                    break;
            }
            if (selected)
            {
                iconName += anchorType == 4 ? "h" : "_liang";
            }
            return new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/" + iconName + ".png", UriKind.Relative));
        }

        private void RemoveCurrentAnnotate(object sender, RoutedEventArgs e)
        {
            RemoveSelected(RectangleCanvas);
        }

        private void RemoveSelected(Canvas canvas)
        {
            // Removing a selected trace clears the one-trace flag so CreatMark will accept a new
            // trace.
            if (this.markView.selectedMeasure is USMeasureTrace)
            {
                this.markView.theMarks.isHaveTrace = false;
            }
            this.markView.theMarks.RemoveMark(this.markView.selectedMeasure, canvas);
            this.markView.theMarks.RemoveMark(this.markView.selectedAnnotate, canvas);
            this.markView.selectedMeasure = null;
            this.markView.selectedAnnotate = null;
        }

        public override void RemoveAllMark()
        {
            // Clears the canvas through the old group, then replaces markView entirely, so any
            // selection or mark under creation is dropped too.
            gridMoves.Visibility = Visibility.Hidden;
            this.markView.theMarks.Clear(RectangleCanvas);
            this.markView = new USMarkView();
            this.markView.theMarks.isHaveTrace = false;
        }

        private void DrawWaveTick(Canvas canvas, USPWExImage pwImage)
        {
            // Rebuilds the wave scale only when baseline, PRF, f0 or angle changed since the last
            // draw, and returns otherwise. The canvas is cleared first. It draws the baseline and
            // unit label, velocity ticks above and below the baseline, and time ticks along the
            // bottom.
            if (this.old_BaseLineIndex != this.BaseLineIndex || this.old_rawPW_PRF != pwImage.rawPW.PRF || this.old_rawPW_f0 != pwImage.rawPW.f0 || this.old_rawPW_angle != pwImage.rawPW.angle)
            {
                this.old_BaseLineIndex = this.BaseLineIndex;
                this.old_rawPW_PRF = pwImage.rawPW.PRF;
                this.old_rawPW_f0 = pwImage.rawPW.f0;
                this.old_rawPW_angle = pwImage.rawPW.angle;
            }
            else
            {
                return;
            }
            canvas.Children.Clear();
            float prf = pwImage.rawPW.PRF;
            float f0 = pwImage.rawPW.f0 * 1e6f;
            float c = 1540 * 100;
            float cosTheta = (float)Math.Cos(pwImage.rawPW.angle / 180.0f * Math.PI);
            // Maximum velocity for half the wave height, with the same formula as the scale in
            // CreatMark, for example 30.8 for PRF 4000, f0 5 and angle 0.
            float maxVel = c * prf / f0 / 4 / cosTheta;

            int WaveWidth = pwImage.rawPW.GetWaveBitmap(BaseLineIndex).PixelWidth;
            int WaveRenderWidth = (int)WaveCanvas.ActualWidth - 90;
            int WaveRenderHeight = (int)WaveCanvas.ActualHeight;

            Line baseLine = new Line();
            baseLine.X1 = 0;
            baseLine.X2 = WaveRenderWidth + 40;
            // Baseline height follows the quarter index: a 400 px canvas puts index 2 at y 200 and
            // index 1 at y 100.
            baseLine.Y1 = WaveRenderHeight * BaseLineIndex / 4;
            baseLine.Y2 = WaveRenderHeight * BaseLineIndex / 4;
            baseLine.Stroke = System.Windows.Media.Brushes.White;
            baseLine.StrokeThickness = 2;
            canvas.Children.Add(baseLine);

            Label lbl = new Label();
            lbl.FontWeight = FontWeights.Light;
            lbl.FontSize = 14;
            lbl.Content = "cm/s";
            lbl.Foreground = System.Windows.Media.Brushes.White;
            System.Windows.Controls.Canvas.SetTop(lbl, WaveRenderHeight * BaseLineIndex / 4 - 24);
            System.Windows.Controls.Canvas.SetLeft(lbl, WaveRenderWidth + 40);
            canvas.Children.Add(lbl);

            // Pixels per velocity unit: half the height spans maxVel.
            float divideV = WaveRenderHeight / 2.0f;
            float vel_100 = maxVel;
            float vel_px = divideV / vel_100;
            float velRange = 50.0f;
            //可能出现的刻度数
            float ScaleLabelNum = 3f;

            float velTickMid = 5f;
            // Picks the first major spacing where maxVel / spacing is at most 3, with the paired
            // minor spacing. For 30.8, spacings 5 and 10 give 6.16 and 3.08, so 20 is chosen with
            // minor ticks every 10. If none qualify, spacing stays 200 and the minor spacing stays
            // 5.
            float[] absVelRangeArr = { 5, 10, 20, 50,100,200 };
            float[] velelTickArr = { 2.5f, 5f, 10f,10f, 20f, 50f };
            for (int i = 0; i < absVelRangeArr.Length; i++)
            {
                velRange = absVelRangeArr[i];
                if (vel_100 / velRange <= ScaleLabelNum)
                {
                    velTickMid = velelTickArr[i];
                    break;
                }
            }

            float renderXTick = WaveRenderWidth + 30;
            //正绘制区域
            float renderPositiveY = (float)WaveRenderHeight * BaseLineIndex / 4;
            // The two sides together span 2 × maxVel. Index 2 gives maxVel on each side, and index
            // 1 gives 0.5 × maxVel above and 1.5 × maxVel below.
            float velRangePositive = maxVel * (BaseLineIndex / 4f) * 2;
            //负绘制区域
            float renderNegativeY = (float)WaveRenderHeight * BaseLineIndex / 4;
            float velRangeNegative = maxVel * (1 - BaseLineIndex / 4f) * 2;

            //小刻度上
            for (int i = 1; i <= (int)(velRangePositive / velTickMid); i += 1)
            {
                // Each minor tick above the baseline is also drawn at the same distance below it,
                // in addition to the ticks from the next loop.
                float liney = i * velTickMid * vel_px;
                Line lines = new Line();
                lines.X1 = renderXTick - 5;    //起始坐标
                lines.X2 = renderXTick + 5;    //终止坐标
                lines.Y1 = lines.Y2 = renderPositiveY - liney;
                lines.Stroke = Brushes.White;
                lines.StrokeThickness = 1;
                canvas.Children.Add(lines);
                Line mirroredLine = new Line();
                mirroredLine.X1 = renderXTick - 5;    //起始坐标
                mirroredLine.X2 = renderXTick + 5;    //终止坐标
                mirroredLine.Y1 = mirroredLine.Y2 = renderPositiveY + liney;
                mirroredLine.Stroke = Brushes.White;
                mirroredLine.StrokeThickness = 1;
                canvas.Children.Add(mirroredLine);
            }
            //小刻度下
            for (int i = 1; i <= (int)(velRangeNegative / velTickMid); i += 1)
            {
                float liney = i * velTickMid * vel_px;
                Line lines = new Line();
                lines.X1 = renderXTick - 5;    //起始坐标
                lines.X2 = renderXTick + 5;    //终止坐标
                lines.Y1 = lines.Y2 = renderNegativeY + liney;
                lines.Stroke = Brushes.White;
                lines.StrokeThickness = 1;
                canvas.Children.Add(lines);
            }
            //大刻度文字
            //上
            for (int i = 1; i <= (int)(velRangePositive / velRange); i += 1)
            {
                // Major ticks are 20 px wide and labelled with whole multiples of the spacing: 20
                // and 40 above, -20 and -40 below.
                float liney = i * velRange * vel_px;
                Line lines = new Line();
                lines.X1 = renderXTick - 10;    //起始坐标
                lines.X2 = renderXTick + 10;    //终止坐标
                lines.Y1 = lines.Y2 = renderPositiveY - liney;
                lines.Stroke = Brushes.White;
                lines.StrokeThickness = 1;
                canvas.Children.Add(lines);
                Label label = new Label();
                label.FontWeight = FontWeights.Light;
                label.FontSize = 14;
                label.Content = ((int)(velRange * i)).ToString();
                label.Foreground = System.Windows.Media.Brushes.White;
                System.Windows.Controls.Canvas.SetLeft(label, renderXTick + 20);
                System.Windows.Controls.Canvas.SetTop(label, renderPositiveY - liney - 14);
                canvas.Children.Add(label);
            }
            //下
            for (int i = 1; i <= (int)(velRangeNegative / velRange); i += 1)
            {
                float liney = i * velRange * vel_px;
                Line lines = new Line();
                lines.X1 = renderXTick - 10;    //起始坐标
                lines.X2 = renderXTick + 10;    //终止坐标
                lines.Y1 = lines.Y2 = renderNegativeY +liney;
                lines.Stroke = Brushes.White;
                lines.StrokeThickness = 1;
                canvas.Children.Add(lines);
                Label label = new Label();
                label.FontWeight = FontWeights.Light;
                label.FontSize = 14;
                label.Content = ((int)(-velRange * i)).ToString();
                label.Foreground = System.Windows.Media.Brushes.White;
                System.Windows.Controls.Canvas.SetLeft(label, renderXTick + 20);
                System.Windows.Controls.Canvas.SetTop(label, renderNegativeY + liney - 14);
                canvas.Children.Add(label);
            }


            float renderWidth = WaveWidth; ;
            // Time ticks fall every wavePRF / 5 bitmap pixels, scaled to screen width. They are
            // counted from the right edge leftward, and every fifth is twice as tall. With wavePRF
            // 100, a 500 px bitmap and a 600 px render width, ticks are 24 px apart and the tall
            // ones 120 px apart.
            float renderXPerTime = WaveRenderWidth / renderWidth;
            float waveSpeed =  pwImage.rawPW.wavePRF;
            float ticksPerWave = 5;
            float tickStep = 1 / ticksPerWave * waveSpeed;
            float tickCount = WaveWidth / tickStep;

            // Horizontal time axis along the bottom edge of the wave canvas.
            Line topWaveLine = new Line();
            topWaveLine.X1 = 0;    //起始坐标
            topWaveLine.X2 = WaveRenderWidth;       //终止坐标
            topWaveLine.Y1 = topWaveLine.Y2 = WaveRenderHeight;
            topWaveLine.Stroke = Brushes.White;
            topWaveLine.StrokeThickness = 1;
            canvas.Children.Add(topWaveLine);
            for (int i = 0; i < tickCount; i++)
            {
                float x = WaveRenderWidth - i * tickStep * renderXPerTime;
                float y = WaveRenderHeight;
                float x2 = x;
                float y2 = y - 10;
                if (i % 5 == 0)
                {
                    y2 = y - 20;
                }
                Line baseWaveLine2 = new Line();
                baseWaveLine2.X1 = x;    //起始坐标
                baseWaveLine2.X2 = x2;       //终止坐标
                baseWaveLine2.Y1 = y;
                baseWaveLine2.Y2 = y2;
                baseWaveLine2.Stroke = Brushes.White;
                baseWaveLine2.StrokeThickness = 1;
                canvas.Children.Add(baseWaveLine2);
            }
        }
    }
}
