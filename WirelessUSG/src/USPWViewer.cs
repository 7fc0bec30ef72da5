/*
 * Shows a pulsed-wave Doppler view: a scan-converted image with an overlay for the Doppler beam,
 * sample gate and angle line, a spectrum strip with velocity and time ticks, and a layer for
 * measures and annotations. Each frame comes in through SetRawImage, which converts it with the
 * shared "BM_DSC" converter, redraws the ruler only when focus or scale changes, and calls
 * DrawContainerLine, which first calls DrawWaveTick to rebuild the spectrum axes. Dragging on the
 * image canvas sends new gate line and sample positions to the colour driver, and the overlay
 * catches up on the next frame. When not live, the path_ handlers send presses and drags to the
 * mark view to create, select, move and swipe, and the move pad with its repeat timer nudges the
 * selected anchor in 5-pixel steps. CreatMark gives each new measure velocity and time scales
 * built from the same PRF, f0 and angle formula that the spectrum ticks use.
 */
using ZalteTro.ZalteTro;
using ZalteTro.Enums;
using ZalteTro_CS.Model;
using ZalteTro_CS.USViewers;
using ZalteTro_CS.wirelessusg3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ZalteTro_CS
{
    public partial class USPWViewer : USViewer
    {
        /// <summary>
        /// Holds the last frame that passed the layout-size check in SetRawImage.
        /// </summary>
        private USRawImage generalImage;
        /// <summary>
        /// Set to the press point on each press that is not live.
        /// </summary>
        private Point SelectedPoint;
        /// <summary>
        /// Last point accepted into a trace. path_MouseMove compares it with the current point to
        /// skip repeats.
        /// </summary>
        private Point lastPosition;
        /// <summary>
        /// Press point when not live. It becomes the first point of a trace on the first move.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Press point of a possible swipe. path_MouseUp compares the release X against it, and
        /// isSliding says whether the press began on empty space.
        /// </summary>
        private Point slidestartPoint;
        private bool isSliding;
        /// <summary>
        /// These three are set at the top of SetRawImage, before its layout check, so they follow
        /// every frame even when nothing is drawn. CreatMark reads PWImage, so a measure can only
        /// be created after at least one frame has arrived.
        /// </summary>
        private USDSCor PWDsc;
        private USPWImage PWImage;
        private USProbe PWProbe;
        /// <summary>
        /// Focus depth last drawn on the ruler. It is null until the first frame and is shared by
        /// every viewer because it is static.
        /// </summary>
        private static float[] oldFocuses;
        private static double oldScale;
        /// <summary>
        /// Beam line index under the pointer during a gate drag, after rounding and clamping to 0
        /// through lineCount-1.
        /// </summary>
        private int SelectedLine;
        /// <summary>
        /// One-based number of the image being shown, as set by UpdateCount.
        /// </summary>
        private int CurrentImageIndex;
        /// <summary>
        /// Singleton holder, filled on the first GetInstance call.
        /// </summary>
        protected static USPWViewer instance;
        /// <summary>
        /// Drag flag shared by the CanvasLineImage handlers and the path_ handlers. Each pair sets
        /// it on a left press and clears it on release.
        /// </summary>
        private bool IsMouseDown;
        /// <summary>
        /// Gate-drag flag and press point. The press point is not updated during a move, so each
        /// move measures its delta from the original press.
        /// </summary>
        private bool MovePointIsMouseDown;
        private Point mousePoint;
        private Point MovePointmousePoint;
        /// <summary>
        /// Element that the drag handlers move. Each press handler sets it to its event sender.
        /// </summary>
        private object mouseCtrl;
        /// <summary>
        /// Steer angle passed to SteerDscMap while dragging the gate.
        /// </summary>
        protected int nSteer;
        /// <summary>
        /// Driver gate values read at mouse-down. MovePoint_MouseMove adds the pointer deltas to
        /// these, not to the values it sent last.
        /// </summary>
        protected int nLinePos;
        protected int nStartPoint;
        protected int nVolume;
        /// <summary>
        /// Records the mark-layer position on press and again on release.
        /// </summary>
        private Point mousePointColor;
        /// <summary>
        /// Holds the mark group together with the measure or annotation being created or selected.
        /// RemoveAllMark replaces it with a new instance.
        /// </summary>
        private USMarkView markView = new USMarkView();
        /// <summary>
        /// Points of the trace being drawn. It is cleared on each press when not live, so each drag
        /// starts a new list.
        /// </summary>
        private List<Point> pointList = new List<Point>();
        /// <summary>
        /// Two drag handles on CanvasLineImage. Both are first placed at the press point, and the
        /// six lines in the list below are spread between them.
        /// </summary>
        private Image FirstPoint = new Image();
        private Image SecondPoint = new Image();
        private List<Line> lines = new List<Line>();
        /// <summary>
        /// Beam, gate-cap and angle lines. The constructor adds each one to CanvasImage once, and
        /// DrawContainerLine only moves their end points afterward.
        /// </summary>
        private Line MoveLineUp = new Line { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line MoveLineDown = new Line { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line containerLineUp = new Line { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line containerLineDown = new Line { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line angleLine = new Line { Stroke = Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Default beam size. SetRawImage replaces both with the probe's values, and
        /// MovePoint_MouseMove clamps to them.
        /// </summary>
        private int lineCount = 128;
        private int sampleCount = 512;
        private bool Freeze = true;
        /// <summary>
        /// 262144 bytes is 512 samples times 128 lines times 4 bytes, the same size UpdateCount
        /// allocates for the default line count.
        /// </summary>
        private byte[] rectangelimage = new byte[262144];
        /// <summary>
        /// Baseline position in quarters of the spectrum height, where 2 is the middle. The old_
        /// copy and the three fields below let DrawWaveTick skip redrawing when nothing changed.
        /// </summary>
        private int BaseLineIndex = 2;
        private int old_BaseLineIndex = 2;
        /// <summary>
        /// Values of -1 never match real settings, so the first DrawWaveTick call always draws.
        /// </summary>
        private int old_rawPW_PRF = -1;
        private float old_rawPW_f0 = -1f;
        private int old_rawPW_angle = -1;
        /// <summary>
        /// A new timer replaces this one on each move-pad press. The release, leave and touch-up
        /// handlers stop whichever timer is current.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timerMoveMeasure = new System.Windows.Threading.DispatcherTimer();

        #region single mode
        /// <summary>
        /// Creates the viewer the first time it is called and returns that same instance on every
        /// later call.
        /// </summary>
        public static USPWViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USPWViewer();
            }
            return instance;
        }
        /// <summary>
        /// The constructor is private, so instances only come through GetInstance.
        /// </summary>
        private USPWViewer()
        {
            this.InitializeComponent();
            //绑定数据至患者信息
            this.UserIdLabel.SetBinding(Label.ContentProperty, new Binding { Path = new PropertyPath("UserId"), Source = Patient.GetInstance() });
            this.UserNameLabel.SetBinding(Label.ContentProperty, new Binding { Path = new PropertyPath("Name"), Source = Patient.GetInstance() });
            this.GenderLabel.SetBinding(Label.ContentProperty, new Binding { Path = new PropertyPath("Gender"), Source = Patient.GetInstance() });
            this.AgeLabel.SetBinding(Label.ContentProperty, new Binding { Path = new PropertyPath("Age"), Source = Patient.GetInstance() });
            this.PatientStackpanel.SetBinding(VisibilityProperty, new Binding { Path = new PropertyPath("PatientVisible"), Source = Preset.GetInstance() });
            this.InfoStackpanel.SetBinding(VisibilityProperty, new Binding { Path = new PropertyPath("InfoVisible"), Source = Preset.GetInstance() });
            this.InfoStackpanel.SetBinding(OpacityProperty, new Binding { Path = new PropertyPath("StackpanelOpacity"), Source = Preset.GetInstance() });

            //界面初始化
            this.StateLabel.Content = Properties.Resources.StateLive;
            // These checks stop the same element from being added twice. WPF throws an exception
            // if an element that already has a parent is added again.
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
            //PW坐标初始化
            USDSCor dsCor = USDSCor.GetInstance("BM_DSC");
            // Gate dragging is attached here and runs on every press on the image canvas, live or
            // frozen. MovePoint_MouseDown decides whether a driver is present.
            this.CanvasImage.MouseDown += this.MovePoint_MouseDown;
            this.CanvasImage.MouseMove += this.MovePoint_MouseMove;
            this.CanvasImage.MouseUp += this.MovePoint_MouseUp;
        }
        #endregion
        #region USViewer
        /// <summary>
        /// Index is zero-based, so index 0 with a count of 10 shows "1/10".
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            if (index == 0)
            {
                // Resets the buffer to 512 samples times the line count times 4 bytes whenever the
                // first image of a sequence arrives.
                this.rectangelimage = new byte[512 * this.lineCount * 4];
            }
            int imageNumber = index + 1;
            this.CurrentImageIndex = imageNumber;
            this.ImageCountLabel.Content = imageNumber.ToString() + "/" + count.ToString();
        }
        /// <summary>
        /// Also sets the layer order of RectangleCanvas, which holds the marks and the move pad.
        /// </summary>
        public override void UpdateState(int freeze)
        {
            //冻结状态，显示图像层下移，Measure/Annotation信息层上移，使其可编辑
            if (freeze == 1)
            {
                // State 1 puts the mark layer behind its siblings. Frozen, replay and any other
                // state put it in front at 100, so it is drawn over the image.
                Panel.SetZIndex(RectangleCanvas, -100);
            }
            else
            {
                Panel.SetZIndex(RectangleCanvas, 100);
            }
            // Freeze code 0 means frozen, 1 means live, and any other value means replay.
            if (freeze == 0)
            {
                this.StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == 1)
            {
                this.StateLabel.Content = Properties.Resources.StateLive;
            }
            else
            {
                this.StateLabel.Content = Properties.Resources.StateReplay;
            }
        }
        /// <summary>
        /// Needs a USPWImage whose probe is a USColorProbe, because both are cast directly, and a
        /// failed cast throws InvalidCastException. Enhance frames also need a USEnhanceProbe.
        /// </summary>
        public override void SetRawImage(USRawImage rawImage)
        {
            // lineCount changes before the layout check, but sampleCount only changes after it, so
            // on a frame that is not drawn the two can come from different probes.
            lineCount = rawImage.probeCap.imagingParameter.lineCount;
            PWDsc = USDSCor.GetInstance("BM_DSC");
            PWProbe = rawImage.probeCap;
            PWImage = (USPWImage)rawImage;
            USDSCor dsc = USDSCor.GetInstance("BM_DSC");
            // Returns before any drawing while the image has no layout size, because the DSC
            // target size would be zero. The probe and image fields above are still updated.
            if (this.imageView.ActualWidth == 0 || this.imageView.ActualHeight == 0)
            {
                return;
            }
            // The target size is set on every frame, so the converter follows the current size of
            // the image view.
            dsc.SetDestSize((int)this.imageView.ActualWidth, (int)this.imageView.ActualHeight);
            sampleCount = rawImage.probeCap.imagingParameter.sampleCount;
            int dscW = dsc.GetDscWidth();
            int dscH = dsc.GetDscHeight();
            this.generalImage = rawImage;
            USColorProbe colorPorbe = (USColorProbe)rawImage.probeCap;
            USPWImage pw = (USPWImage)rawImage;
            // The focus and scale cache is static, so all viewers share it. The ruler is redrawn
            // only when the focus position or the pixel scale changes.
            if (USPWViewer.oldFocuses == null)
            {
                // The first cache holds a single 0 and the current scale. With that scale, a first
                // frame whose focus is 0 does not draw the ruler.
                USPWViewer.oldFocuses = new float[1];
                USPWViewer.oldScale = dsc.M_dbScalePixel;
            }
            // Picks the one focus depth from the probe's colour focus table using the frame's
            // focus index.
            float[] newFocuses = new float[] { colorPorbe.colorParameter.focusPos[pw.rawPW.focusPos] };
            if (!oldFocuses.SequenceEqual(newFocuses) || USPWViewer.oldScale != dsc.M_dbScalePixel)
            {
                USPWViewer.oldScale = dsc.M_dbScalePixel;
                USPWViewer.oldFocuses = newFocuses;
                USScaleView scaleView = new USScaleView();
                // The cache was updated just above, so oldFocuses here already holds the new
                // value.
                scaleView.SetFocus(oldFocuses, Brushes.Lime);
                scaleView.SetScale((float)dsc.M_dbScalePixel);
                scaleView.DrawScaleFocus(CanvasRuler);
            }

            // Both bitmaps are made by the shared converter, which was just sized to the view.
            this.imageView.Source = dsc.DscImage((USRawImage)PWImage);
            this.GrayImage.Source = PWDsc.GetGrayBar(rawImage.probeCap);

            try
            {
                // Point (0,0) is the first line at the first sample. For example, a mapped X of
                // 100 places the marker at 65, and a mapped X of 70 gives 35, which is raised to
                // 40.
                USDSCor.USPoint temp1 = dsc.DscMap(new USDSCor.USPoint(0, 0));
                // Places the green marker 35 pixels left of the first image point, but never
                // closer than 40 pixels to the left edge.
                temp1.X -= 35;
                if (temp1.X < 40)
                {
                    temp1.X = 40;
                }
                temp1.Y += 15;
                Canvas.SetLeft(GreenPoint, temp1.X);
            }
            catch(Exception e1)
            {

            }
            //parameter
            USPWImage pwImage = (USPWImage)rawImage;
            // The spectrum bitmap depends on the baseline index, so a baseline change shows in
            // both the bitmap and the ticks on the next frame.
            this.WaveImage.Source = pwImage.rawPW.GetWaveBitmap(this.BaseLineIndex);
            // Redraws the beam, gate and angle overlay and, when the Doppler settings changed, the
            // spectrum axes.
            DrawContainerLine(pwImage);
            this.timeLabel.Content = rawImage.timeCap.ToString("yyyy-MM-dd HH:mm:ss");
            this.gainLabel.Content = String.Format("GN:{0}dB", rawImage.gain);
            // Depth and sample rate both come from tables selected by the frame's zoom level.
            int depth1 = rawImage.probeCap.imagingParameter.namicDepth[rawImage.zoom];
            this.depthLabel.Content = String.Format("D:{0}mm", depth1);
            this.GNLabel.Content = "GN: " + pwImage.rawPW.gain;
            this.SteerLabel.Content = "Steer: " + pwImage.rawPW.steerDegree;
            float vol = pwImage.rawPW.sampleVolume;
            float sr = rawImage.probeCap.imagingParameter.sampleRate(rawImage.zoom);
            // Converts the sample-volume length from samples to millimetres: samples divided by
            // the sample rate gives seconds, times 1560 gives metres of sound travel, halved for
            // the round trip, times 1000 for millimetres. For example, 8 samples at a sample rate
            // of 20,000,000 gives 8 / 20e6 * 1560 / 2 * 1000 = 0.312 mm, which the label shows as
            // 0 after adding 0.5 and truncating.
            vol = vol / sr * 1560 / 2 * 1000;
            // Rounds to the nearest millimetre by adding 0.5 before truncating, so 2.6 mm shows as
            // 3.
            this.VolumeLabel.Content = "Volume: " + ((int)(vol + 0.5f)).ToString() + "mm";
            this.AngleLabel.Content = "Angle: " + pwImage.rawPW.angle;
            //enhance
            if (rawImage.IsEnhanceImage())
            {
                this.DRLabel.Visibility = Visibility.Visible;
                this.ENHLabel.Visibility = Visibility.Visible;
                this.FLabel.Visibility = Visibility.Visible;
                USEnhanceImage enhanceImage = (USEnhanceImage)rawImage;
                USEnhanceProbe enhanceProbe = (USEnhanceProbe)rawImage.probeCap;
                this.ENHLabel.Content = "ENH: " + enhanceImage.enhanceLevel;
                this.DRLabel.Content = "DR: " + enhanceImage.dynamicRange;
                USProbe.USParam usParam = rawImage.probeCap.getUSParam(ProbeMode.Enhance, enhanceImage.harmonic);
                this.MILabel.Content = usParam.MI.ToString("0.0");
                this.TISLabel.Content = usParam.TIS.ToString("0.0");
                // Harmonic frames show the harmonic frequency with an "H" prefix, and other frames
                // show the base frequency.
                if (enhanceImage.harmonic)
                {
                    this.FLabel.Content = "F: H" + enhanceProbe.enhanceParameter.harmonicFrequency + " MHz";
                }
                else
                {
                    this.FLabel.Content = "F: " + enhanceProbe.enhanceParameter.frequency + " MHz";
                }
            }
        }

        /// <summary>
        /// Takes all geometry from the frame's Doppler data (line, steer, gate start and end,
        /// angle), so the overlay always matches the latest image.
        /// </summary>
        private void DrawContainerLine(USPWImage currentPWImage)
        {
            // Runs first and returns at once when baseline, PRF, f0 and angle are unchanged, so
            // most frames only move the overlay lines.
            DrawWaveTick(WaveCanvas, currentPWImage);

            USDSCor dscor = USDSCor.GetInstance("BM_DSC");
            int linePos = currentPWImage.rawPW.linePos;
            int sampleCount = currentPWImage.probeCap.imagingParameter.sampleCount;
            int steer = currentPWImage.rawPW.steerDegree;
            int startpoint = currentPWImage.rawPW.sampleStart;
            int endpoint = currentPWImage.rawPW.sampleEnd;

            // Beam-space points are (line index, sample index), with sample 0 at the skin and
            // sampleCount at full depth.
            USDSCor.USPoint MoveTopPoint = new USDSCor.USPoint(linePos, 0);
            USDSCor.USPoint MoveBottomPoint = new USDSCor.USPoint(linePos, sampleCount);
            USDSCor.USPoint startpointTopPoint = new USDSCor.USPoint(linePos, startpoint);
            USDSCor.USPoint endpointBottomPoint = new USDSCor.USPoint(linePos, endpoint);

            // Maps beam-space points (line index, sample index) to screen coordinates along the
            // steered beam. The upper line runs from the skin down to the gate start, and the
            // lower line runs from the gate end to the full depth, which leaves a visible gap at
            // the gate.
            USDSCor.USPoint MoveLineUpPoint = dscor.SteerDscMap(MoveTopPoint, steer);
            USDSCor.USPoint MoveLineDownPoint = dscor.SteerDscMap(MoveBottomPoint, steer);
            USDSCor.USPoint startpointTopLinePoint = dscor.SteerDscMap(startpointTopPoint, steer);
            USDSCor.USPoint endpointBottomLinePoint = dscor.SteerDscMap(endpointBottomPoint, steer);

            // For example, with a gate from sample 200 to 240 and 512 samples, the upper line
            // covers samples 0 to 200 and the lower line covers 240 to 512.
            MoveLineUp.X1 = MoveLineUpPoint.X;
            MoveLineUp.Y1 = MoveLineUpPoint.Y;
            MoveLineUp.X2 = startpointTopLinePoint.X;
            MoveLineUp.Y2 = startpointTopLinePoint.Y;

            MoveLineDown.X1 = endpointBottomLinePoint.X;
            MoveLineDown.Y1 = endpointBottomLinePoint.Y;
            MoveLineDown.X2 = MoveLineDownPoint.X;
            MoveLineDown.Y2 = MoveLineDownPoint.Y;

            // Each cap reaches 4 lines to either side of the beam at the gate start or the gate
            // end.
            USDSCor.USPoint containerLineUpPoint = new USDSCor.USPoint(linePos - 4, startpoint);
            USDSCor.USPoint containerLineDownPoint = new USDSCor.USPoint(linePos + 4, startpoint);
            USDSCor.USPoint containerLineBottomUpPoint = new USDSCor.USPoint(linePos - 4, endpoint);
            USDSCor.USPoint containerLineBottomDownPoint = new USDSCor.USPoint(linePos + 4, endpoint);

            // The gate caps span 8 lines across and are first mapped unsteered. They are then
            // rotated by the steer angle about the top of the beam, so that they stay
            // perpendicular to the steered beam.
            USDSCor.USPoint containerLineUpLinePoint = dscor.SteerDscMap(containerLineUpPoint, 0);
            USDSCor.USPoint containerLineDownLinePoint = dscor.SteerDscMap(containerLineDownPoint, 0);
            USDSCor.USPoint containerLineBottomUpLinePoint = dscor.SteerDscMap(containerLineBottomUpPoint, 0);
            USDSCor.USPoint containerLineBottomDownLinePoint = dscor.SteerDscMap(containerLineBottomDownPoint, 0);
            // All four cap ends turn about the mapped top of the beam, the same pivot that the
            // steered beam line starts from.
            containerLineUpLinePoint = this.rotatePoint(containerLineUpLinePoint, steer, MoveLineUpPoint);
            containerLineDownLinePoint = this.rotatePoint(containerLineDownLinePoint, steer, MoveLineUpPoint);
            containerLineBottomUpLinePoint = this.rotatePoint(containerLineBottomUpLinePoint, steer, MoveLineUpPoint);
            containerLineBottomDownLinePoint = this.rotatePoint(containerLineBottomDownLinePoint, steer, MoveLineUpPoint);
            containerLineUp.X1 = containerLineUpLinePoint.X;
            containerLineUp.Y1 = containerLineUpLinePoint.Y;
            containerLineUp.X2 = containerLineDownLinePoint.X;
            containerLineUp.Y2 = containerLineDownLinePoint.Y;
            containerLineDown.X1 = containerLineBottomUpLinePoint.X;
            containerLineDown.Y1 = containerLineBottomUpLinePoint.Y;
            containerLineDown.X2 = containerLineBottomDownLinePoint.X;
            containerLineDown.Y2 = containerLineBottomDownLinePoint.Y;

            // The angle comes from the frame in degrees. It tilts the short line about the gate
            // centre, and DrawWaveTick uses it for the cosine.
            int angle = currentPWImage.rawPW.angle;
            if (angle != 0)
            {
                //angle line chg
                USDSCor.USPoint angleLinePoint = new USDSCor.USPoint(linePos, (startpoint + endpoint) / 2f);
                USDSCor.USPoint angleLineStartPoint = new USDSCor.USPoint(angleLinePoint.X, angleLinePoint.Y - 32);
                USDSCor.USPoint angleLineEndPoint = new USDSCor.USPoint(angleLinePoint.X, angleLinePoint.Y + 32);

                // The three points are steered like the beam, and the two ends are then turned by
                // the angle about the mapped centre.
                USDSCor.USPoint angleLineMap = dscor.SteerDscMap(angleLinePoint, steer);
                USDSCor.USPoint angleLineStartMap = dscor.SteerDscMap(angleLineStartPoint, steer);
                USDSCor.USPoint angleLineEndMap = dscor.SteerDscMap(angleLineEndPoint, steer);
                angleLineStartMap = this.rotatePoint(angleLineStartMap, angle, angleLineMap);
                angleLineEndMap = this.rotatePoint(angleLineEndMap, angle, angleLineMap);

                angleLine.X1 = angleLineStartMap.X;
                angleLine.Y1 = angleLineStartMap.Y;
                angleLine.X2 = angleLineEndMap.X;
                angleLine.Y2 = angleLineEndMap.Y;
            }
            else
            {
                // A zero angle collapses the angle line to a single point, which hides it without
                // removing it from the canvas.
                angleLine.X1 = 0;
                angleLine.Y1 = 0;
                angleLine.X2 = 0;
                angleLine.Y2 = 0;
            }
        }
        /// <summary>
        /// Rotates a point counter-clockwise in maths axes about ptOrigin by the given degrees.
        /// Because WPF's Y axis points down, this looks clockwise on screen. For example, (10,0)
        /// rotated by 90 degrees about (0,0) becomes (0,10), which is straight down on screen.
        /// </summary>
        private USDSCor.USPoint rotatePoint(USDSCor.USPoint point, float degree, USDSCor.USPoint ptOrigin)
        {
            USDSCor.USPoint temp = new USDSCor.USPoint();
            // Works in offsets from the origin, applies the standard 2-D rotation matrix, and adds
            // the origin back. The degrees are converted to radians in single precision.
            float newX = (float)(point.X - ptOrigin.X);
            float newY = (float)(point.Y - ptOrigin.Y);
            float radian = (float)(degree / 180.0f * Math.PI);
            float retX = (float)(Math.Cos(radian) * newX - Math.Sin(radian) * newY);
            float retY = (float)(Math.Sin(radian) * newX + Math.Cos(radian) * newY);
            temp.X = retX + ptOrigin.X;
            temp.Y = retY + ptOrigin.Y;
            return temp;
        }
        #endregion
        #region ColorDopplerMode
        /// <summary>
        /// Puts the six lines and both handles on the canvas the first time, with each handle
        /// offset 15 pixels up and left of the press. It then unsubscribes itself, so later presses
        /// do not run this setup again.
        /// </summary>
        private void CanvasLineImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            for (int i = 0; i < 6; i++)
            {
                // lines is indexed 0 through 5 here and in the move handler, so it must hold six
                // Line elements before a press.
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
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.IsMouseDown = true;
                // Saves the press point and the element being dragged so that the move handler can
                // keep the same grab offset.
                mousePoint = e.GetPosition(CanvasLineImage);
                mouseCtrl = sender;
            }
            CanvasLineImage.MouseDown -= CanvasLineImage_MouseDown;
        }
        /// <summary>
        /// Moves the grabbed element with the pointer inside the canvas and respaces the six lines
        /// between the two handles.
        /// </summary>
        private void CanvasLineImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pt = e.GetPosition(CanvasLineImage);
                if (pt.X < 0)
                {
                    pt.X = 0;
                }
                pt.X = pt.X < 0 ? 0 : pt.X;
                pt.X = pt.X > CanvasLineImage.ActualWidth ? CanvasLineImage.ActualWidth : pt.X;
                pt.Y = pt.Y < 0 ? 0 : pt.Y;
                pt.Y = pt.Y > CanvasLineImage.ActualHeight ? CanvasLineImage.ActualHeight : pt.Y;
                pt.X = pt.X < 0 ? 0 : pt.X;

                // newLeft = pt.X - (mousePoint.X - oldLeft), which is oldLeft plus the pointer
                // movement. For example, left 100, previous point 115 and new point 130 give 115.
                Canvas.SetLeft((UIElement)this.mouseCtrl, pt.X - (mousePoint.X - Canvas.GetLeft((UIElement)this.mouseCtrl)));
                Canvas.SetTop((UIElement)this.mouseCtrl, pt.Y - (mousePoint.Y - Canvas.GetTop((UIElement)this.mouseCtrl)));

                mousePoint = pt;
                // The gap between the handles is split into five equal parts. With handles at 100
                // and 200, the part is 20 and the lines fall at 115, 135 through 215, so the first
                // and last lines sit on the handles.
                double sectionWidth = (Canvas.GetLeft(SecondPoint) - Canvas.GetLeft(FirstPoint)) / 5;
                for (int i = 0; i < 6; i++)
                {
                    lines[i].Stroke = System.Windows.Media.Brushes.Yellow;
                    lines[i].StrokeThickness = 2;
                    lines[i].X1 = Canvas.GetLeft(FirstPoint) + i * sectionWidth + 15;
                    lines[i].X2 = Canvas.GetLeft(FirstPoint) + i * sectionWidth + 15;
                    lines[i].Y1 = 0;
                    lines[i].Y2 = CanvasLineImage.ActualHeight;
                }
            }
        }
        /// <summary>
        /// Ends the handle drag. Moves after this are ignored until the next left press sets the
        /// flag again.
        /// </summary>
        private void CanvasLineImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseDown)
            {
                this.IsMouseDown = false;
            }
        }
        private void MovePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.MovePointIsMouseDown = true;
                // Coordinates are taken on CanvasImage, the same canvas that ReDSCMap works in
                // during the move.
                this.MovePointmousePoint = e.GetPosition(CanvasImage);
                mouseCtrl = sender;
                USManager manager = USManager.GetInstance(null);
                // Gate dragging works only with a colour driver. The starting line position, start
                // sample and volume are read once at mouse-down, and each move applies its delta
                // to these starting values.
                if (manager.GetCurrentDriver() == null || !(manager.GetCurrentDriver() is USColorDriver))
                {
                    return;
                }
                USColorDriver colorSystem = (USColorDriver)manager.GetCurrentDriver();
                this.nLinePos = colorSystem.GetBDLinePos();
                this.nStartPoint = colorSystem.GetBDStartPoint();
                this.nVolume = colorSystem.GetBDVolume();
            }
        }
        /// <summary>
        /// Maps the pointer back into beam space for SelectedLine and turns the movement since the
        /// press into gate changes for the colour driver.
        /// </summary>
        private void MovePoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.MovePointIsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pt = e.GetPosition(CanvasImage);
                Canvas.SetLeft((UIElement)mouseCtrl, pt.X - 15);
                Canvas.SetTop((UIElement)mouseCtrl, pt.Y - 15);
                USDSCor dsCor = USDSCor.GetInstance("BM_DSC");
                USDSCor.USPoint usPointCenter = new USDSCor.USPoint(pt.X, pt.Y);
                // ReDSCMap goes from screen to beam space, the reverse of DscMap, giving a
                // fractional line and sample.
                USDSCor.USPoint usPointReal = dsCor.ReDSCMap(usPointCenter);
                // Rounds to the nearest line and then clamps it to 0 through lineCount-1. The
                // depth is kept at least 10 samples away from either end.
                usPointReal.X = (int)(usPointReal.X + 0.5f);
                if (usPointReal.X < 0)
                {
                    usPointReal.X = 0;
                }
                else if (usPointReal.X > (this.lineCount - 1))
                {
                    usPointReal.X = this.lineCount - 1;
                }
                if (usPointReal.Y < 10)
                {
                    usPointReal.Y = 10;
                }
                else if (usPointReal.Y > (this.sampleCount - 10))
                {
                    usPointReal.Y = this.sampleCount - 10;
                }
                int x = (int)usPointReal.X;
                int y = (int)usPointReal.Y;
                SelectedLine = x;
                dsCor.DscMap(new USDSCor.USPoint(x, 0));
                dsCor.DscMap(new USDSCor.USPoint(x, this.sampleCount));
                dsCor.DscMap(new USDSCor.USPoint(x, y));

                dsCor.DscMap(new USDSCor.USPoint(x - 5, this.sampleCount / 2));
                dsCor.DscMap(new USDSCor.USPoint(x + 5, this.sampleCount / 2));
                dsCor.DscMap(new USDSCor.USPoint(x, this.sampleCount / 2));

                dsCor.DscMap(new USDSCor.USPoint(x - 5, this.sampleCount / 2 + 10));
                dsCor.DscMap(new USDSCor.USPoint(x + 5, this.sampleCount / 2 + 10));
                dsCor.DscMap(new USDSCor.USPoint(x, this.sampleCount / 2 + 10));

                USDSCor.USPoint pt1 = new USDSCor.USPoint(this.MovePointmousePoint.X, this.MovePointmousePoint.Y);
                USDSCor.USPoint beforePoint = dsCor.SteerDscMap(pt1, this.nSteer);

                USDSCor.USPoint pt2 = new USDSCor.USPoint(pt.X, pt.Y);
                USDSCor.USPoint afterPoint = dsCor.SteerDscMap(pt2, this.nSteer);
                // Horizontal screen movement is halved before it becomes a line offset. Vertical
                // pixels are used directly as the sample offset. Both are measured from the point
                // where the mouse went down, not from the previous move.
                int third_line_delta = (int)((pt.X - this.MovePointmousePoint.X) / 2);
                int fourth_line_delta = (int)(pt.Y - this.MovePointmousePoint.Y);

                USManager manager = USManager.GetInstance(null);
                if (manager.GetCurrentDriver() == null || !(manager.GetCurrentDriver() is USColorDriver))
                {
                    return;
                }
                USColorDriver colorSystem = (USColorDriver)manager.GetCurrentDriver();
                // The new gate settings are sent to the device. The displayed lines are redrawn
                // only when the next image arrives through SetRawImage.
                colorSystem.SetBDLinePos(this.nLinePos + third_line_delta);
                // The start sample moves by the vertical delta while the volume read at mouse-down
                // is sent unchanged, so a drag shifts the gate without resizing it.
                colorSystem.SetBDSample(this.nStartPoint + fourth_line_delta, this.nVolume);
            }
        }
        /// <summary>
        /// Ends the gate drag. Moves after this send nothing until the next left press.
        /// </summary>
        private void MovePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.MovePointIsMouseDown)
            {
                this.MovePointIsMouseDown = false;
            }
        }
        #endregion
        #region others
        /// <summary>
        /// Sizes CanvasImage to the displayed image so that overlay coordinates match the converted
        /// image, and places the move pad in from the bottom-right corner.
        /// </summary>
        private void USViewer_Loaded(object sender, RoutedEventArgs e)
        {
            CanvasImage.Width = imageView.ActualWidth;
            CanvasImage.Height = imageView.ActualHeight;
            // The pad's left edge sits 1.3 pad widths in from the right. For example, a window of
            // 800 by 600 and a pad of 100 by 100 give left 670 and top 470.
            Canvas.SetLeft(gridMoves, this.ActualWidth - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight - 1.3 * gridMoves.Height);

            // The spectrum image is 80 pixels narrower than its canvas. DrawWaveTick keeps its own
            // right margin of 90 pixels for the velocity scale.
            WaveImage.Width = WaveCanvas.ActualWidth-80;
        }
        /// <summary>
        /// Rebuilds the spectrum axes: the baseline, the velocity ticks with their labels on the
        /// right, and the time ticks along the bottom. It does this only when the Doppler settings
        /// behind them change.
        /// </summary>
        private void DrawWaveTick(Canvas canvas, USPWImage pwImage)
        {
            USColorProbe pw = (USColorProbe)pwImage.probeCap;
            int zoom = pwImage.zoom;
            const float d_SoundSpeed_ = 154000.0f;
            int prf = pw.colorParameter.PRF[zoom];
            // f0 is stored in MHz and is converted to Hz here so that it matches the PRF in Hz and
            // the sound speed in cm/s.
            float f0 = pw.colorParameter.f0 * 1000000;
            float cos = (float)Math.Cos((float)(pwImage.rawPW.angle / 180.0f * Math.PI));
            // Nyquist velocity limit in cm/s, from the Doppler relation v = c * PRF / (4 * f0 *
            // cos(angle)) with c = 154000 cm/s. For example, PRF 4000 Hz, f0 = 3 MHz and angle 0
            // give 154000 * 4000 / (4 * 3e6 * 1) = 51.3 cm/s. An angle of 90 degrees makes the
            // cosine close to zero, so this value becomes very large.
            float RapSpeed = d_SoundSpeed_ * prf / (4 * f0 * cos);

            // The tick canvas is rebuilt only when the baseline, PRF, f0 or angle changes. A
            // window resize alone does not redraw the ticks, because canvas size is not part of
            // this check.
            if (old_BaseLineIndex != BaseLineIndex ||
                old_rawPW_PRF != prf ||
                old_rawPW_f0 != f0 ||
                old_rawPW_angle != pwImage.rawPW.angle
                )
            {
                old_BaseLineIndex = BaseLineIndex;
                old_rawPW_PRF = prf;
                old_rawPW_f0 = f0;
                old_rawPW_angle = pwImage.rawPW.angle;
            }
            else
            {
                return;
            }

            // Every child of the canvas is removed, so anything else placed on it would be lost on
            // each redraw.
            canvas.Children.Clear();
            // The bitmap width is the number of spectrum columns, and the time ticks are spaced in
            // these columns before they are scaled to pixels.
            int width = pwImage.rawPW.GetWaveBitmap(this.BaseLineIndex).PixelWidth;
            int Width = (int)canvas.ActualWidth - 90;
            int Height = (int)canvas.ActualHeight;
            // The baseline sits at BaseLineIndex quarters of the spectrum height. With a height of
            // 200 and an index of 2, the white zero line is drawn at y = 100.
            float perHeightPixel = ((float)Height) * this.BaseLineIndex / 4.0f;

            //White Mid Line
            Line line0 = new Line();
            line0.X1 = 0;
            line0.X2 = Width + 40;
            // This uses integer division, so a height of 201 with index 1 puts the line at 50 and
            // not 50.25. The tick loops use the float starty, which can differ from it by a
            // fraction of a pixel.
            line0.Y1 = Height * this.BaseLineIndex / 4;
            line0.Y2 = Height * this.BaseLineIndex / 4;
            line0.Stroke = Brushes.White;
            line0.StrokeThickness = 2;
            canvas.Children.Add(line0);
            //Unit Scale
            Label label0 = new Label();
            label0.FontWeight = FontWeights.Light;
            label0.FontSize = 14;
            label0.Content = "cm/s";
            label0.Foreground = Brushes.White;
            // The unit label sits 24 pixels above the baseline, just right of where the velocity
            // labels start.
            Canvas.SetTop(label0, Height * this.BaseLineIndex / 4 - 24);
            Canvas.SetLeft(label0, Width + 40);
            canvas.Children.Add(label0);
            float ps = Height / 2f;
            float RapidSpeedM = RapSpeed;
            // Half the canvas height stands for one Nyquist velocity. With a height of 200 and a
            // velocity of 51.3 cm/s, that gives 100 / 51.3 = about 1.95 pixels per cm/s.
            float speedPixel = ps / RapidSpeedM;
            float longScaleSep = 10;
            float fewScaleSep = 5;
            float[] longScaleSepArr = new float[] { 10, 20, 50, 100, 200 };
            float[] fewScaleSepArr = new float[] { 5, 10, 10, 20, 50 };
            // Picks the first major tick step that gives at most three major ticks per Nyquist
            // velocity, with its paired minor step. For 51.3 cm/s, 10 gives 5.1 and 20 gives 2.6,
            // so the major step is 20 and the minor step is 10. Above 600 cm/s no step fits, so
            // the loop ends on 200 while the minor step keeps its starting value of 5.
            foreach (var lsa in longScaleSepArr)
            {
                longScaleSep = lsa;
                if (RapidSpeedM / longScaleSep <= 3)
                {
                    fewScaleSep = fewScaleSepArr[Array.IndexOf(longScaleSepArr, lsa)];
                    break;
                }
            }
            // The velocity ticks are centred 30 pixels to the right of the tick area's width, in
            // the right margin.
            float startx = Width + 30;
            float starty = ((float)Height) * this.BaseLineIndex / 4;
            // Velocity span above the baseline in cm/s: the full span is two Nyquist velocities,
            // split at the baseline fraction. With index 1, a quarter of that span is above the
            // baseline and three quarters below.
            float CanvasY1 = RapidSpeedM * (this.BaseLineIndex / 4f) * 2;
            float CanvasY2 = RapidSpeedM * (1 - this.BaseLineIndex / 4f) * 2;

            // The minor ticks above the baseline are mirrored below it. For index 1, the span
            // below the baseline is larger than the span above, so the loop that follows adds the
            // ticks that this mirroring does not reach.
            for (int i = 1; i <= (int)(CanvasY1 / fewScaleSep); i++)
            {
                float relaty = i * fewScaleSep * speedPixel;
                Line line1 = new Line();
                line1.X1 = startx - 5;
                line1.X2 = startx + 5;
                line1.Y1 = line1.Y2 = starty - relaty;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;
                canvas.Children.Add(line1);

                Line line2 = new Line();
                line2.X1 = startx - 5;
                line2.X2 = startx + 5;
                line2.Y1 = line2.Y2 = starty + relaty;
                line2.Stroke = Brushes.White;
                line2.StrokeThickness = 1;
                canvas.Children.Add(line2);
            }
            for (int i = 1; i <= (int)(CanvasY2 / fewScaleSep); i++)
            {
                float relaty = i * fewScaleSep * speedPixel;
                Line line2 = new Line();
                line2.X1 = startx - 5;
                line2.X2 = startx + 5;
                line2.Y1 = line2.Y2 = starty + relaty;
                line2.Stroke = Brushes.White;
                line2.StrokeThickness = 1;
                canvas.Children.Add(line2);
            }
            for (int i = 1; i <= (int)(CanvasY1 / (longScaleSep)); i++)
            {
                // At 1.95 pixels per cm/s, a major step of 20 puts the ticks 39 pixels apart, and
                // each label is raised 14 pixels so that it sits on its tick.
                float relaty = i * longScaleSep * speedPixel;
                Line line1 = new Line();
                line1.X1 = startx - 10;
                line1.X2 = startx + 10;
                line1.Y1 = line1.Y2 = starty - relaty;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;
                canvas.Children.Add(line1);

                Label label1 = new Label();
                label1.FontWeight = FontWeights.Light;
                label1.FontSize = 14;
                label1.Content = ((int)(i * longScaleSep)).ToString();
                label1.Foreground = Brushes.White;
                Canvas.SetLeft(label1, startx + 20);
                Canvas.SetTop(label1, starty - relaty - 14);
                canvas.Children.Add(label1);

            }
            for (int i = 1; i <= (int)(CanvasY2 / (longScaleSep)); i++)
            {
                float relaty = i * longScaleSep * speedPixel;

                Line line2 = new Line();
                line2.X1 = startx - 10;
                line2.X2 = startx + 10;
                line2.Y1 = line2.Y2 = starty + relaty;
                line2.Stroke = Brushes.White;
                line2.StrokeThickness = 1;
                canvas.Children.Add(line2);

                Label label1 = new Label();
                label1.FontWeight = FontWeights.Light;
                label1.FontSize = 14;
                // Labels below the baseline are negative and show flow in the opposite direction.
                label1.Content = ((int)(-i * longScaleSep)).ToString();
                label1.Foreground = Brushes.White;
                Canvas.SetLeft(label1, startx + 20);
                Canvas.SetTop(label1, starty + relaty - 14);
                canvas.Children.Add(label1);
            }
            // Screen pixels per spectrum column. For example, a canvas 590 wide gives a Width of
            // 500, and with 1024 columns that is about 0.488 pixels per column.
            float perPixel = (float)Width / (float)width;
            float lineTime = 1f / 16;
            float tickSeconds = 5f;
            // Assumes one spectrum column per 16 pulses, so the number of columns per second is
            // PRF / 16. Dividing by tickSeconds then spaces the ticks 5 columns-per-second apart.
            // With PRF 4000 that gives 4000 / 16 / 5 = 50 columns between ticks.
            float pixelPerSecond = 1f / tickSeconds * prf * lineTime;
            // In columns, this is the bitmap width over the tick spacing. With 1024 columns and 50
            // columns per tick it is 20.48, so the loop below draws ticks for i = 0 through 20.
            float totalSec = width / pixelPerSecond;
            //bottom line
            Line line = new Line();
            line.X1 = 0;
            line.X2 = Width;
            line.Y1 = Height;
            line.Y2 = Height;
            line.Stroke = Brushes.White;
            line.StrokeThickness = 1;
            canvas.Children.Add(line);

            // Ticks are laid out from the right edge toward the left, and every fifth tick is
            // drawn longer.
            for (int i = 0; i < totalSec; i++)
            {
                // With 50 columns per tick and 0.488 pixels per column, ticks fall every 24.4
                // pixels from x = 500 leftward. Tick 0 is at the right edge and is one of the long
                // ones.
                float x1 = Width - i * pixelPerSecond * perPixel;
                float y1 = Height;
                float x2 = x1;
                float y2 = y1 - 10;
                if (i % 5 == 0)
                {
                    y2 = y1 - 20;
                }
                Line line1 = new Line();
                line1.X1 = x1;
                line1.X2 = x2;
                line1.Y1 = y1;
                line1.Y2 = y2;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;
                canvas.Children.Add(line1);
            }
        }

        /// <summary>
        /// Same as GetBaseLineIndex.
        /// </summary>
        public int GetBaseLine()
        {
            return GetBaseLineIndex();
        }

        /// <summary>
        /// Same as SetBaseLineIndex, so 0 is raised to 1 here too.
        /// </summary>
        public void SetBaseLine(int index)
        {
            SetBaseLineIndex(index);
        }
        //--------------------------------------------------------------------
        // Function: set base line index
        // Input:   BLineIndex: the index of base line 
        // Return:  No
        //--------------------------------------------------------------------
        public void SetBaseLineIndex(int BLineIndex)
        {
            // An index of 0 is raised to 1, so the baseline never sits on the top edge of the
            // spectrum.
            if (BLineIndex == 0)
            {
                BLineIndex = 1;
            }
            // Only 0 is changed. Other values are stored as given, and with Height*index/4, an
            // index of 4 puts the baseline on the bottom edge. The new value takes effect on the
            // next SetRawImage, through the wave bitmap and the change check in DrawWaveTick.
            this.BaseLineIndex = BLineIndex;
        }

        //--------------------------------------------------------------------
        // Function: get base line index
        // Return: the index of base line
        //--------------------------------------------------------------------
        public int GetBaseLineIndex()
        {
            return this.BaseLineIndex;
        }
        /// <summary>
        /// When not live, a left press goes to one of three states: placing anchors of a measure
        /// being created, placing an annotation being created, or selecting. Any press then redraws
        /// the marks and may start a swipe.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(RectangleCanvas);
                mousePointColor = e.GetPosition(RectangleCanvas);
                mouseCtrl = sender;
                // While live, only the drag flag, points and sender are recorded, and marks are
                // not touched.
                if (!USViewers.USViewer.IsLive)
                {
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);
                    markView.theMarks.Deselect();
                    //新建测量计数状态
                    if ((markView.creatingMeasure != null) && !markView.creatingMeasure.IsCreateYet() && !(markView.creatingMeasure is USMeasureTrace))
                    {
                        if (markView.creatingMeasure.IsTrace())
                        {
                            markView.creatingMeasure.AddAnchor(mousePoint);
                        }
                        else
                        {
                            // Each click adds one anchor. When the measure reports that it is
                            // complete, creation ends and the move pad takes on the viewer's own
                            // visibility.
                            markView.creatingMeasure.AddAnchor(mousePoint);
                            if (markView.creatingMeasure.IsCreateYet())
                            {
                                markView.creatingMeasure = null;
                                this.gridMoves.Visibility = this.Visibility;
                            }
                            // A completing click that lands on a measure also selects it, so the
                            // pad can move it at once.
                            USMark hitMark = markView.theMarks.HitTest(mousePoint);
                            if (hitMark != null)
                            {
                                if (hitMark is USMeasure)
                                {
                                    markView.selectedMeasure = (USMeasure)hitMark;
                                    this.gridMoves.Visibility = this.Visibility;
                                }
                            }
                            markView.theMarks.Draw(RectangleCanvas, null);
                        }
                    }
                    else if (markView.creatingAnnotate != null && !markView.creatingAnnotate.IsCreateYet())//新建批注标记状态
                    {
                        USMark hitMark = markView.theMarks.HitTest(mousePoint);
                        float mposx = (float)mousePoint.X;
                        float mposy = (float)mousePoint.Y;
                        // An annotation is placed as a fixed 100 by 50 box whose corner is at the
                        // click point.
                        USMeasure.USRect rt = new USMeasure.USRect(mposx, mposy, 100, 50);
                        markView.creatingAnnotate.setRect(rt);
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
                        USMark hitMark = markView.theMarks.HitTest(mousePoint);
                        if (hitMark != null)
                        {
                            if (hitMark is USMeasure)
                            {
                                markView.selectedMeasure = (USMeasure)hitMark;
                                gridMoves.Visibility = Visibility.Visible;
                                markView.theMarks.Draw(RectangleCanvas, null);
                            }
                            else if (hitMark is USAnnotate)
                            {
                                markView.selectedAnnotate = (USAnnotate)hitMark;
                            }
                        }
                        else
                        {
                            markView.selectedMeasure = null;
                            markView.selectedAnnotate = null;
                            this.gridMoves.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            //平滑移动界面
            if (!USViewers.USViewer.IsLive)
            {
                if (markView.selectedAnnotate != null)
                {
                    USMeasure.USRect rt = markView.selectedAnnotate.getRect();
                }
                // Redraws after every press when not live, so selection changes show even when no
                // branch above drew.
                markView.theMarks.Draw(RectangleCanvas, null);
                // A press on empty space starts a possible swipe between images, and path_MouseUp
                // decides whether it counts.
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
        /// Moves the grabbed element by the pointer delta, as in CanvasLineImage_MouseMove, and,
        /// when not live, either extends a trace being created or drags the selected anchor.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pt = e.GetPosition(RectangleCanvas);
                // The element is moved with the unclamped point. The clamping below only applies
                // to the trace and anchor positions.
                Canvas.SetLeft((UIElement)mouseCtrl, pt.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, pt.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));
                if (!USViewers.USViewer.IsLive)
                {
                    if (pt.X <= 0)
                    {
                        pt.X = 0;
                    }
                    if (pt.X > RectangleCanvas.ActualWidth)
                    {
                        pt.X = RectangleCanvas.ActualWidth;
                    }
                    // In frozen mode, drag points are kept within the spectrum area, which is the
                    // lower two fifths of the window, matching the 3:2 row split.
                    if (pt.Y <= RectangleCanvas.ActualHeight * 3 / 5)
                    {
                        pt.Y = RectangleCanvas.ActualHeight * 3 / 5;
                    }
                    if (pt.Y > RectangleCanvas.ActualHeight)
                    {
                        pt.Y = RectangleCanvas.ActualHeight;
                    }

                    try
                    {
                        // While a trace is being created, each move adds an anchor and a temporary
                        // red segment, then returns before the selected-anchor code below.
                        if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && markView.creatingMeasure is USMeasureTrace)
                        {
                            // A repeated identical point is ignored, so no zero-length trace
                            // segment is drawn.
                            if (lastPosition.Equals(pt))
                            {
                                return;
                            }
                            lastPosition.X = pt.X;
                            lastPosition.Y = pt.Y;
                            // The first move records the press point, so the trace begins where
                            // the drag started.
                            if (pointList.Count == 0)
                            {
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            }
                            else
                            {
                                pointList.Add(pt);
                            }
                            // The temporary red segment joins the last distinct point before this
                            // one to the current point, and is tagged so that mouse-up can find
                            // and remove it.
                            List<Point> pointListNew = pointList.Distinct().ToList();
                            int count = pointListNew.Count();
                            // No segment is drawn while the pointer is still exactly at the press
                            // point. Fewer than two distinct points also draws nothing, but the
                            // anchor is not added either in that case.
                            if (pt != startPoint)
                            {
                                Point lastPoint = (Point)startPoint;
                                Line tempLine = new Line();
                                tempLine.Stroke = System.Windows.Media.Brushes.Red;
                                tempLine.StrokeThickness = 1;
                                if (count < 2)
                                    return;
                                tempLine.X1 = pointListNew[count - 2].X;
                                tempLine.Y1 = pointListNew[count - 2].Y;
                                tempLine.X2 = pt.X;
                                tempLine.Y2 = pt.Y;
                                tempLine.Name = "TraceLine";
                                RectangleCanvas.Children.Add(tempLine);
                            }
                            // The trace receives every accepted point as an anchor. ClosePath on
                            // mouse-up finishes it.
                            markView.creatingMeasure.AddAnchor(pt);
                            return;
                        }
                        //移动测量框
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)pt.X;
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)pt.Y;
                        markView.selectedMeasure.Draw(RectangleCanvas, null);
                    }
                    catch (Exception e1)
                    {

                    }
                }
                // Saves the clamped point when not live, so the next move's delta starts from
                // where the point was held.
                mousePoint = pt;
            }
        }
        /// <summary>
        /// When not live, release either finishes a trace being created or ends a possible swipe.
        /// In every state it clears the drag flag.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseDown)
            {
                if (!USViewers.USViewer.IsLive)
                {
                    this.IsMouseDown = false;
                    Point pt = e.GetPosition(RectangleCanvas);
                    if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && markView.creatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)markView.creatingMeasure).ClosePath();
                        markView.creatingMeasure = null;
                        markView.theMarks.Draw(RectangleCanvas, null);

                        // Removes the tagged temporary segments one at a time and rescans after
                        // each removal, because removing an item shifts the indexes that follow
                        // it.
                        bool removed = true;
                        while (removed)
                        {
                            removed = false;
                            for (int j = 0; j < RectangleCanvas.Children.Count; j++)
                            {
                                Line line = RectangleCanvas.Children[j] as Line;
                                // Only Line children named "TraceLine" are removed, so the closed
                                // trace drawn by the mark group stays.
                                if (line != null && line.Name.ToString() == "TraceLine")
                                {
                                    RectangleCanvas.Children.RemoveAt(j);
                                    removed = true;
                                    break;
                                }
                            }
                        }
                        return;
                    }
                    //移动界面
                    if (isSliding)
                    {
                        // A horizontal release more than 120 pixels away from the press point
                        // switches images: moving right calls SlideRight, and moving left calls
                        // SlideLeft.
                        if (pt.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }
                        if (pt.X - slidestartPoint.X < -120)
                        {
                            SlideLeft();
                        }
                        isSliding = false;
                    }
                }
                this.IsMouseDown = false;
                mousePointColor = e.GetPosition(RectangleCanvas);
            }
        }
        /// <summary>
        /// Each pad button moves the selected measure's selected anchor 5 pixels in its direction,
        /// within the same limits as dragging, and then starts the hold-to-repeat timer.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image image = (Image)sender;
            // Buttons are identified by their element names: btnUp, btnDown, btnLeft and btnRight.
            // The same names are kept in the timer Tag for MoveMeasure.
            if (image.Name.ToString() == "btnUp")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY -= 5;
                    // Moving a measure upward stops at three fifths of the canvas height, which is
                    // the top of the spectrum area.
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY <= RectangleCanvas.ActualHeight / 5 * 3)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)RectangleCanvas.ActualHeight / 5 * 3;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
                {

                }
            }
            if (image.Name.ToString() == "btnDown")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY += 5;
                    // Down and right stop at the canvas height and width, and left stops at 0.
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY > RectangleCanvas.ActualHeight)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)RectangleCanvas.ActualHeight;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
                {

                }
            }
            if (image.Name.ToString() == "btnLeft")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX -= 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX < 0)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = 0;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
                {

                }
            }
            if (image.Name.ToString() == "btnRight")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionX += 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionX > RectangleCanvas.ActualWidth)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionX = (float)RectangleCanvas.ActualWidth;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
                {

                }
            }

            // A new timer is started on each press. After a 200 ms hold, MoveMeasure repeats the
            // 5-pixel step, and the timer is stopped on release, on leave, or on touch up.
            timerMoveMeasure = new System.Windows.Threading.DispatcherTimer();
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(200);
            try
            {
                // The Tag tells MoveMeasure which direction to repeat, and it must match the name
                // checks there.
                timerMoveMeasure.Tag = image.Name.ToString(); ;
            }
            catch (Exception ex)
            {
            }
            timerMoveMeasure.Tick += new EventHandler(MoveMeasure);
            timerMoveMeasure.Start();
            // Marks the preview press as handled so that the bubbling press does not reach
            // handlers further up the tree, unless they ask for handled events too.
            e.Handled = true;
        }
        /// <summary>
        /// Repeats the step of the button named in the timer's Tag, with the same 5-pixel step and
        /// limits as the first press.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            // After the first repeat, the interval drops to 1 ms, so the step repeats as fast as
            // the dispatcher allows.
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                try
                {
                    markView.selectedMeasure.GetSelectedAnchor().positionY -= 5;
                    if (markView.selectedMeasure.GetSelectedAnchor().positionY <= RectangleCanvas.ActualHeight / 5 * 3)
                    {
                        markView.selectedMeasure.GetSelectedAnchor().positionY = (float)RectangleCanvas.ActualHeight / 5 * 3;
                    }
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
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
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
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
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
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
                    markView.theMarks.Draw(RectangleCanvas, null);
                }
                catch (Exception e1)
                {

                }
            }
        }
        /// <summary>
        /// Releasing the button ends the repeat, so a quick click moves the anchor only once if it
        /// is released within 200 ms.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }
        /// <summary>
        /// Leaving the button while holding also ends the repeat, so the anchor does not keep
        /// moving after the pointer slides off.
        /// </summary>
        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }
        /// <summary>
        /// Touch release ends the repeat in the same way as a mouse release.
        /// </summary>
        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }
        /// <summary>
        /// Hides the move pad and, through the Biopsy singleton, both biopsy button groups.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            this.gridMoves.Visibility = Visibility.Hidden;
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Removes every child of the canvas except Grid children, so the move pad stays in place.
        /// The list is rescanned after each removal, because the indexes shift.
        /// </summary>
        public override void PutMarks(USMarkGroup uSMarkGroup)
        {
            // For example, children [Grid, Line, Label] take three passes: the Line is removed,
            // then the Label, and then 1 equals 1 and the loop ends. An empty canvas ends at once
            // with 0 equal to 0.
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
            // The new group replaces the old one completely and is drawn on the cleared canvas.
            markView.theMarks = uSMarkGroup;
            markView.theMarks.Draw(RectangleCanvas, null);
        }

        /// <summary>
        /// Adds a new measure or annotation to the group and makes it the one being created, so the
        /// next presses in path_MouseDown place its anchors or box.
        /// </summary>
        public override void CreatMark(USMark mark)
        {
            // Any selected annotation is dropped first, even when the request is then refused.
            markView.selectedAnnotate = null;
            // Only one mark is created at a time, so a request made while another is still being
            // created is ignored.
            if (markView.creatingAnnotate != null)
            {
                return;
            }
            if (markView.creatingMeasure != null)
            {
                return;
            }
            // A new measure is refused once MarkCount(1) reaches 4. Only one trace measure is
            // allowed at a time.
            if ((mark is USMeasure) && markView.theMarks.MarkCount(1) >= 4)
            {
                _ = MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            if (markView.theMarks.isHaveTrace && mark is USMeasureTrace)
            {
                markView.creatingAnnotate = null;
                markView.creatingMeasure = null;
                return;
            }
            // Clears the selection before adding, so only the new mark is active.
            markView.theMarks.Deselect();
            markView.theMarks.AddMark(mark);
            if (mark is USMeasure)
            {
                markView.creatingMeasure = (USMeasure)mark;
                USColorProbe colorPorbe = (USColorProbe)PWImage.probeCap;
                int zoom = PWImage.zoom;
                // Uses the same Nyquist formula as DrawWaveTick, with PRF chosen by zoom, f0 in Hz
                // and the frame's angle.
                float prf = colorPorbe.colorParameter.PRF[zoom];
                float f0 = colorPorbe.colorParameter.f0 * 1000000;
                const float speed = 154000.0f;
                float cos = (float)Math.Cos((float)(PWImage.rawPW.angle / 180.0f * Math.PI));
                float RapSpeed = speed * prf / (4 * f0 * cos);
                // Sets the velocity scale in cm/s per pixel: the Nyquist velocity covers half the
                // spectrum height, using the same formula as DrawWaveTick.
                float m_ScaleRatio = (float)(RapSpeed / (this.CanvasLineImage.ActualHeight / 2));
                markView.creatingMeasure.SetScale(m_ScaleRatio);
                float width1 = (float)this.CanvasLineImage.ActualWidth - 90;
                // Counts the spectrum columns, assuming 128 values per column. With PRF / 16
                // columns per second, realStep gives pixels per second. For example, 1024 columns,
                // PRF 4000 and a width of 500 give 1024 / 250 = 4.096 s, and 500 / 4.096 is about
                // 122 pixels per second.
                int lineNum = PWImage.rawPW.pwWaveData.Length / 128;
                float per = width1 / lineNum;
                float perXDis = (float)prf / 16;
                float PerWidth = lineNum / perXDis;
                float realStep = width1 / PerWidth;
                markView.creatingMeasure.setTimeScale(realStep);
                // The measure receives the baseline index that is current when it is created.
                markView.creatingMeasure.setBaseLineIndex(this.GetBaseLineIndex());
                markView.creatingMeasure = (USMeasure)mark;
                if (mark is USMeasureLength)
                {
                    ((USMeasureLength)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureLength)mark;
                }
                else if (mark is USMeasureArea)
                {
                    ((USMeasureArea)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureArea)mark;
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
                    // Marks the group as holding a trace, so CreatMark refuses a second one until
                    // RemoveSelected or RemoveAllMark clears the flag.
                    markView.theMarks.isHaveTrace = true;
                    ((USMeasureTrace)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasureTrace)mark;
                }
                else if (mark is USMeasurePWSpeed)
                {
                    ((USMeasurePWSpeed)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasurePWSpeed)mark;
                }
                else if (mark is USMeasurePWSD)
                {
                    ((USMeasurePWSD)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasurePWSD)mark;
                }
                else if (mark is USMeasurePWHeartRate)
                {
                    ((USMeasurePWHeartRate)mark).measureInfo.Click += RemoveCurrentMeasure;
                    markView.creatingMeasure = (USMeasurePWHeartRate)mark;
                }
                BitmapImage image = new BitmapImage();
                // Trace measures always use anchor icon type 4, whatever type they report.
                image = GetAnchorBitmap(mark is USMeasureTrace ? 4 : markView.creatingMeasure.GetAnchorType(), false);
                // Both icons are 30 by 30 pixels: the first is used when the anchor is not
                // selected and the second when it is selected.
                Image anchorUncheckedImage = new Image();
                anchorUncheckedImage.Source = image;
                anchorUncheckedImage.Width = 30;
                anchorUncheckedImage.Height = 30;
                BitmapImage imageChecked = new BitmapImage();
                imageChecked = GetAnchorBitmap(mark is USMeasureTrace ? 4 : markView.creatingMeasure.GetAnchorType(), true);
                Image anchorCheckedImage = new Image();
                anchorCheckedImage.Source = imageChecked;
                anchorCheckedImage.Width = 30;
                anchorCheckedImage.Height = 30;
                markView.creatingMeasure.SetAnchorBitmap(anchorUncheckedImage, anchorCheckedImage);
            }
            else if (mark is USAnnotate)
            {
                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                markView.creatingAnnotate = (USAnnotate)mark;
            }
        }
        /// <summary>
        /// Removes whatever measure and annotation are selected, which is not necessarily the one
        /// whose control was clicked, ends any creation in progress and hides the pad.
        /// </summary>
        private void RemoveCurrentMeasure(object sender, RoutedEventArgs e)
        {
            this.RemoveSelected(RectangleCanvas);
            markView.creatingMeasure = null;
            gridMoves.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Maps anchor types 0 through 4 to pack URIs for icons in the application's resources,
        /// with a separate set when the anchor is selected. Any other type falls back to the type 0
        /// icon.
        /// </summary>
        protected BitmapImage GetAnchorBitmap(int anchorType, bool selected)
        {
            BitmapImage image = null;
            if (selected)
            {
                switch (anchorType)
                {
                    case 0:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;
                    case 1:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/mi_liang.png", UriKind.Relative));
                        break;
                    case 2:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shiquan_liang.png", UriKind.Relative));
                        break;
                    case 3:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shi_liang.png", UriKind.Relative));
                        break;
                    case 4:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/traceh.png", UriKind.Relative));
                        break;
                    default:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;

                }
            }
            else
            {
                switch (anchorType)
                {
                    case 0:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                    case 1:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/mi.png", UriKind.Relative));
                        break;
                    case 2:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shiquan.png", UriKind.Relative));
                        break;
                    case 3:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/shi.png", UriKind.Relative));
                        break;
                    case 4:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/trace.png", UriKind.Relative));
                        break;
                    default:
                        image = new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                }
            }
            return image;

        }
        /// <summary>
        /// Removes the selected measure and annotation, but leaves any creation in progress and the
        /// pad visibility as they are.
        /// </summary>
        private void RemoveCurrentAnnotate(object sender, RoutedEventArgs e)
        {
            this.RemoveSelected(RectangleCanvas);
        }
        /// <summary>
        /// Clearing isHaveTrace lets a new trace be created after the current one is removed.
        /// </summary>
        private void RemoveSelected(Canvas canvas)
        {
            if (markView.selectedMeasure is USMeasureTrace)
            {
                markView.theMarks.isHaveTrace = false;
            }
            // Both removals run, and each selection is cleared afterward, so nothing stays
            // selected.
            markView.theMarks.RemoveMark(markView.selectedMeasure, canvas);
            markView.theMarks.RemoveMark(markView.selectedAnnotate, canvas);
            markView.selectedMeasure = null;
            markView.selectedAnnotate = null;
        }
        #endregion
        /// <summary>
        /// Clears the pad and every mark from the canvas, then starts over with an empty mark view.
        /// </summary>
        public override void RemoveAllMark()
        {
            this.gridMoves.Visibility = Visibility.Hidden;
            markView.theMarks.Clear(RectangleCanvas);
            // A new mark view also drops any measure or annotation that is still being created or
            // is selected.
            markView = new USMarkView();
            // Resets the trace flag on the new view's group, so a new trace can be created.
            markView.theMarks.isHaveTrace = false;
        }
    }
}
