/*
 * Shows each B-mode frame and the marks drawn on it. SetRawImage scan-converts the frame into the
 * image area, fills the labels through ShowImageInfo and the ruler through FocusList, and redraws
 * the biopsy guide. Subclasses change the labels, focus marks, scan converter, anchor data and
 * live presses through the virtual members. The mouse handlers, the move buttons and CreatMark
 * share markView, which holds the frame's marks and the one mark being created or selected; while
 * live, presses only reach LivePress. Patient, preset and biopsy state arrive through bindings and
 * the biopsy PropertyChanged handler set up in the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZalteTro.Enums;
using ZalteTro.ZalteTro;
using ZalteTro_CS.Model;
using ZalteTro_CS.USViewers;
using ZalteTro_CS.wirelessusg3;

namespace ZalteTro_CS
{
    /// <summary>
    /// The B-mode viewer: the scan-converted image with the depth ruler, the grey bar, the image
    /// and patient information, the biopsy guide, and the marks (measures and annotations) of a
    /// frozen frame. The enhance, key-probe and M-mode viewers build on it.
    /// </summary>
    public partial class USGeneralView : USViewer
    {
        /// <summary>
        /// Holds the frame's mark group and the measure or annotation being created or selected;
        /// RemoveAllMark replaces it as a whole.
        /// </summary>
        protected USMarkView markView = new USMarkView();
        /// <summary>
        /// The last frame passed to SetRawImage; SetMeasureScale rebuilds the converter from it, so
        /// a new measure gets that frame's scale.
        /// </summary>
        protected USRawImage generalImage;
        /// <summary>
        /// Focus depths and pixel scale last drawn on the ruler, so the ruler is redrawn only when
        /// either changes; null forces a redraw.
        /// </summary>
        private float[] oldFocuses;
        private double oldScale;

        /// <summary>
        /// Set by a left press here and cleared on release; moves and releases without such a press
        /// are ignored.
        /// </summary>
        private bool IsMouseDown = false;
        private Point mousePoint;
        /// <summary>
        /// End of the last trace segment; default(Point) means the trace has no segment yet, and
        /// the next one starts at startPoint.
        /// </summary>
        private Point lastPosition;
        private Point startPoint;
        /// <summary>
        /// Where a press on empty space began; isSliding marks that the release may count as a
        /// swipe.
        /// </summary>
        private Point slidestartPoint;
        private bool isSliding = false;
        /// <summary>
        /// Repeats anchor moves while a move button is held; a new timer replaces it on every
        /// press.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new DispatcherTimer();

        /// <summary>
        /// Each subclass hides this field and GetInstance with its own, so every viewer class keeps
        /// its own single instance, created on the first call.
        /// </summary>
        protected static USGeneralView instance = null;

        public static USGeneralView GetInstance()
        {
            if (instance == null)
            {
                instance = new USGeneralView();
            }
            return instance;
        }

        protected USGeneralView()
        {
            InitializeComponent();
            // The labels follow the Patient singleton and the panels and guide buttons follow
            // Preset and Biopsy, so they update without this class being called.
            UserIdLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("UserId") });
            UserNameLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("Name") });
            GenderLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("Gender") });
            AgeLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Source = Patient.GetInstance(), Path = new PropertyPath("Age") });
            PatientStackpanel.SetBinding(VisibilityProperty, new Binding() { Source = Preset.GetInstance(), Path = new PropertyPath("PatientVisible") });
            InfoStackpanel.SetBinding(VisibilityProperty, new Binding() { Source = Preset.GetInstance(), Path = new PropertyPath("InfoVisible") });
            InfoStackpanel.SetBinding(OpacityProperty, new Binding() { Source = Preset.GetInstance(), Path = new PropertyPath("StackpanelOpacity") });
            InPlaneButtons.SetBinding(VisibilityProperty, new Binding() { Source = Biopsy.GetInstance(), Path = new PropertyPath("InPlaneFivebuttonsVisible") });
            OutPlaneButtons.SetBinding(VisibilityProperty, new Binding() { Source = Biopsy.GetInstance(), Path = new PropertyPath("OutPlaneSevenbuttonsVisible") });
            // Any biopsy property change queues a redraw on this view's dispatcher, so a change
            // raised off the UI thread is still drawn on it.
            Biopsy.GetInstance().PropertyChanged += (sender, e) => Dispatcher.BeginInvoke((Action)DrawBiopsy);
            StateLabel.Content = Properties.Resources.StateLive;
        }

        /// <summary>
        /// The scan converter this viewer draws with; MainWindow sizes it for the B area.
        /// </summary>
        protected virtual string DscName
        {
            get { return "GeneralViewerDSCor"; }
        }

        private void USViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Forgets the last ruler so the first frame after loading redraws it.
            oldFocuses = null;
        }

        public override void UpdateCount(int index, int count)
        {
            // index is zero-based: index 0 of 12 shows 1/12.
            ImageCountLabel.Content = (index + 1).ToString() + "/" + count.ToString();
        }

        public override void UpdateState(int freeze)
        {
            // 0 means frozen and 1 live; any other value shows the replay state.
            if (freeze == 0)
                StateLabel.Content = Properties.Resources.StateFreeze;
            else if (freeze == 1)
                StateLabel.Content = Properties.Resources.StateLive;
            else
                StateLabel.Content = Properties.Resources.StateReplay;
        }

        public override void SetRawImage(USRawImage rawImage)
        {
            // Before layout the area has no size and the frame is dropped.
            if (imageArea.ActualWidth == 0 || imageArea.ActualHeight == 0)
            {
                return;
            }
            USDSCor dsc = USDSCor.GetInstance(DscName);
            // The converter's output is set to the area's size rounded to whole pixels, e.g. 640.6
            // by 480.2 gives 641 by 480.
            dsc.SetDestSize((int)(imageArea.ActualWidth + 0.5), (int)(imageArea.ActualHeight + 0.5));
            generalImage = rawImage;
            imageView.Source = dsc.DscImage(rawImage);
            GrayImage.Source = dsc.GetGrayBar(rawImage.probeCap);
            // A failed mapping leaves the dot where it was, and the frame is still shown.
            try
            {
                // The green dot marks the probe's left edge: 35 px left of the first line's start,
                // never left of x = 40.
                USDSCor.USPoint point = dsc.DscMap(new USDSCor.USPoint(0, 0));
                Canvas.SetLeft(GreenPoint, Math.Max(40, point.X - 35));
            }
            catch (Exception)
            {
            }
            timeLabel.Content = rawImage.timeCap.ToString("yyyy-MM-dd HH:mm:ss");
            gainLabel.Content = string.Format("GN:{0}dB", rawImage.gain);
            // The probe's depth table is indexed by the frame's zoom.
            depthLabel.Content = string.Format("D:{0}mm", rawImage.probeCap.imagingParameter.namicDepth[rawImage.zoom]);
            ShowImageInfo(rawImage);

            float[] focuses = FocusList(rawImage);
            // SequenceEqual compares depths element by element, so a new array with the same
            // depths does not redraw, while a change in the converter's pixel scale does.
            if (oldFocuses == null || !oldFocuses.SequenceEqual(focuses) || oldScale != dsc.M_dbScalePixel)
            {
                oldFocuses = focuses;
                oldScale = dsc.M_dbScalePixel;
                USScaleView scaleView = new USScaleView();
                scaleView.SetFocus(focuses, Brushes.Lime);
                scaleView.SetScale((float)dsc.M_dbScalePixel);
                scaleView.DrawScaleFocus(CanvasRuler);
            }
            // The guide is sized from the area, so it is redrawn with each frame too.
            DrawBiopsy();
        }

        /// <summary>
        /// MI and TIS of a plain B frame; the enhance viewer adds its own labels.
        /// </summary>
        protected virtual void ShowImageInfo(USRawImage rawImage)
        {
            // Plain B frames read the non-harmonic B-mode parameters.
            USProbe.USParam param = rawImage.probeCap.getUSParam(ProbeMode.PM_B, false);
            MILabel.Content = param.MI.ToString("0.0");
            TISLabel.Content = param.TIS.ToString("0.0");
        }

        /// <summary>
        /// The enhancement level, dynamic range and transmit frequency (H for harmonic) of an
        /// enhance probe's frame.
        /// </summary>
        protected void ShowEnhanceInfo(USEnhanceProbe probe, int enhanceLevel, int dynamicRange, bool harmonic)
        {
            ENHLabel.Content = "ENH: " + enhanceLevel;
            DRLabel.Content = "DR: " + dynamicRange;
            // With harmonic on and a harmonicFrequency of 5, the label reads "F: H5 MHz".
            FLabel.Content = harmonic ? "F: H" + probe.enhanceParameter.harmonicFrequency + " MHz" : "F: " + probe.enhanceParameter.frequency + " MHz";
        }

        /// <summary>
        /// Depths (mm) of the focus marks on the ruler.
        /// </summary>
        protected virtual float[] FocusList(USRawImage rawImage)
        {
            // An empty list draws a ruler with no focus marks.
            return new float[0];
        }

        /// <summary>
        /// The needle line (in-plane) or the target circle (out-of-plane) over the B image.
        /// </summary>
        protected void DrawBiopsy()
        {
            // The guide is rebuilt from scratch on each call, so a guide that was turned off
            // simply disappears.
            BiopsyCanvas.Children.Clear();
            Biopsy biopsy = Biopsy.GetInstance();
            double width = imageArea.ActualWidth;
            double height = imageArea.ActualHeight;
            Brush brush = Brushes.Yellow;
            DoubleCollection dashes = new DoubleCollection() { 4, 4 };
            if (biopsy.InPlaneVisible == Visibility.Visible)
            {
                double x0 = biopsy.Offset;
                // The line is as long as the area's diagonal, enough to cross the whole area from
                // any start; 300 by 400 gives 500.
                double length = Math.Sqrt(width * width + height * height);
                // Angle is in degrees from the horizontal, and y grows downward, so positive
                // angles run down into the image: 45° from x0 = 20 with length 500 ends near
                // (373.6, 353.6).
                double x1 = x0 + length * Math.Cos(biopsy.Angle * Math.PI / 180);
                double y1 = length * Math.Sin(biopsy.Angle * Math.PI / 180);
                // Horizontal revert mirrors both ends across the width; vertical revert starts the
                // line at the bottom edge and mirrors its end.
                if (biopsy.HorizontalRevert)
                {
                    x0 = width - x0;
                    x1 = width - x1;
                }
                double y0 = biopsy.VerticalRevert ? height : 0;
                if (biopsy.VerticalRevert)
                {
                    y1 = height - y1;
                }
                BiopsyCanvas.Children.Add(new Line { X1 = x0, Y1 = y0, X2 = x1, Y2 = y1, Stroke = brush, StrokeThickness = 2, StrokeDashArray = dashes });
            }
            if (biopsy.OutPlaneVisible == Visibility.Visible)
            {
                // TargetX and TargetY are percentages of the area: TargetX 50 on a 300 px width
                // gives x = 150.
                double x = width * biopsy.TargetX / 100;
                double y = height * biopsy.TargetY / 100;
                if (biopsy.HorizontalRevert)
                {
                    x = width - x;
                }
                if (biopsy.VerticalRevert)
                {
                    y = height - y;
                }
                Ellipse target = new Ellipse { Width = biopsy.TargetSize, Height = biopsy.TargetSize, Stroke = brush, StrokeThickness = 2 };
                // The circle is placed by its top-left corner, so half its size is subtracted to
                // centre it on the target.
                Canvas.SetLeft(target, x - biopsy.TargetSize / 2.0);
                Canvas.SetTop(target, y - biopsy.TargetSize / 2.0);
                BiopsyCanvas.Children.Add(target);
                // A thin dashed guide runs from the entry edge (top, or bottom when vertically
                // reverted) to the near side of the circle.
                BiopsyCanvas.Children.Add(new Line { X1 = x, Y1 = biopsy.VerticalRevert ? height : 0, X2 = x, Y2 = biopsy.VerticalRevert ? y + biopsy.TargetSize / 2.0 : y - biopsy.TargetSize / 2.0, Stroke = brush, StrokeThickness = 1, StrokeDashArray = dashes });
            }
        }

        /// <summary>
        /// A guide button's Tag is "KEY:step", or CLOSE to hide the buttons.
        /// </summary>
        private void BiopsyGuide_Click(object sender, RoutedEventArgs e)
        {
            string tag = (string)((Button)sender).Tag;
            if (tag == "CLOSE")
            {
                Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
                Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
                return;
            }
            // A Tag without a colon, or with a step that is not an integer, makes the indexing or
            // int.Parse throw.
            string[] parts = tag.Split(':');
            Biopsy.GetInstance().Adjust(parts[0], int.Parse(parts[1]));
        }

        /// <summary>
        /// With a key probe the parameter its buttons adjust is shown in green: 0 and 1 gain,
        /// 2 depth, 3 frequency, 4 dynamic range.
        /// </summary>
        protected void HighlightKeyIndex()
        {
            // The array index is the key index, so gain fills two slots.
            Label[] labels = { gainLabel, gainLabel, depthLabel, FLabel, DRLabel };
            foreach (Label label in labels)
            {
                label.Foreground = Brushes.White;
            }
            // A key index outside 0 to 4 leaves every label white.
            if (keyIndex >= 0 && keyIndex < labels.Length)
            {
                labels[keyIndex].Foreground = Brushes.Green;
            }
        }

        /// <summary>
        /// What a dragged anchor carries to its measure: nothing here, the capture time of the
        /// column in the M-mode viewer.
        /// </summary>
        protected virtual object AnchorInfo(Point point)
        {
            return null;
        }

        /// <summary>
        /// While live a press goes to LivePress (the M-mode viewer moves its line); frozen, it
        /// places the anchor of the mark being created, selects a mark, or starts a swipe.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left presses count; other presses leave IsMouseDown unchanged.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            IsMouseDown = true;
            mousePoint = e.GetPosition(RectangleCanvas);
            if (IsLive)
            {
                LivePress(mousePoint);
                return;
            }
            startPoint = mousePoint;
            // Every frozen press first deselects all marks; the branches below reselect.
            markView.theMarks.Deselect();
            // A non-trace measure being created takes one anchor per press and is finished once it
            // has all of them; traces are built in path_MouseMove instead.
            if (markView.creatingMeasure != null && !markView.creatingMeasure.IsCreateYet() && !(markView.creatingMeasure is USMeasureTrace))
            {
                markView.creatingMeasure.AddAnchor(mousePoint);
                if (markView.creatingMeasure.IsCreateYet())
                {
                    markView.creatingMeasure = null;
                }
                // After an anchor is placed, a measure under the press becomes selected and
                // gridMoves is shown.
                USMark hit = markView.theMarks.HitTest(mousePoint);
                if (hit is USMeasure)
                {
                    markView.selectedMeasure = (USMeasure)hit;
                    gridMoves.Visibility = Visibility.Visible;
                }
            }
            else if (markView.creatingAnnotate != null && !markView.creatingAnnotate.IsCreateYet())
            {
                // A new annotation gets a 100 by 50 box with its top-left corner at the click.
                markView.creatingAnnotate.setRect(new USMeasure.USRect((float)mousePoint.X, (float)mousePoint.Y, 100, 50));
                if (markView.creatingAnnotate.IsCreateYet())
                {
                    markView.selectedAnnotate = markView.creatingAnnotate;
                    markView.creatingAnnotate = null;
                }
            }
            else
            {
                // With nothing being created, the press selects the mark under it: a measure also
                // shows gridMoves, while empty space hides it.
                markView.selectedMeasure = null;
                markView.selectedAnnotate = null;
                USMark hit = markView.theMarks.HitTest(mousePoint);
                if (hit is USMeasure)
                {
                    markView.selectedMeasure = (USMeasure)hit;
                    gridMoves.Visibility = Visibility.Visible;
                }
                else if (hit is USAnnotate)
                {
                    markView.selectedAnnotate = (USAnnotate)hit;
                }
                else
                {
                    gridMoves.Visibility = Visibility.Hidden;
                }
            }
            // AnchorInfo lets a subclass pass extra data for the press position to the redraw.
            markView.theMarks.Draw(RectangleCanvas, AnchorInfo(mousePoint));
            // A press on no mark, including one that just placed an anchor away from any mark, can
            // start a swipe.
            if (markView.theMarks.HitTest(mousePoint) == null)
            {
                slidestartPoint = mousePoint;
                isSliding = true;
            }
        }

        /// <summary>
        /// A press on the live image; nothing in B mode.
        /// </summary>
        protected virtual void LivePress(Point point)
        {
        }

        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless a press began here and the left button is still down.
            if (!IsMouseDown || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point currentPoint = e.GetPosition(RectangleCanvas);
            // While live, dragging keeps calling LivePress with each position.
            if (IsLive)
            {
                LivePress(currentPoint);
                return;
            }
            // Anchors stay inside the image.
            currentPoint.X = Math.Max(0, Math.Min(RectangleCanvas.ActualWidth, currentPoint.X));
            currentPoint.Y = Math.Max(0, Math.Min(RectangleCanvas.ActualHeight, currentPoint.Y));
            if (markView.creatingMeasure is USMeasureTrace && !markView.creatingMeasure.IsCreateYet())
            {
                // A repeated identical position adds no segment or anchor.
                if (lastPosition.Equals(currentPoint))
                {
                    return;
                }
                // The trace is drawn as temporary red segments until the mouse is released.
                Point from = lastPosition == default(Point) ? startPoint : lastPosition;
                lastPosition = currentPoint;
                RectangleCanvas.Children.Add(new Line { X1 = from.X, Y1 = from.Y, X2 = currentPoint.X, Y2 = currentPoint.Y, Stroke = Brushes.Red, StrokeThickness = 1, Name = "TraceLine" });
                markView.creatingMeasure.AddAnchor(currentPoint);
                return;
            }
            // Dragging a selected anchor moves it to the clamped point and cancels the swipe, so
            // the release does not step the clip.
            if (markView.selectedMeasure != null && markView.selectedMeasure.GetSelectedAnchor() != null)
            {
                isSliding = false;
                markView.selectedMeasure.GetSelectedAnchor().positionX = (float)currentPoint.X;
                markView.selectedMeasure.GetSelectedAnchor().positionY = (float)currentPoint.Y;
                markView.selectedMeasure.Draw(RectangleCanvas, AnchorInfo(currentPoint));
            }
        }

        /// <summary>
        /// Closes a trace being drawn; otherwise a horizontal swipe of more than 120 px steps
        /// through the clip.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseDown)
            {
                return;
            }
            // Cleared before the live check, so a live drag also ends here.
            IsMouseDown = false;
            if (IsLive)
            {
                return;
            }
            Point currentPoint = e.GetPosition(RectangleCanvas);
            // Releasing ends the trace: the path is closed, the creation state is cleared, and
            // lastPosition is reset so the next trace starts from its own press.
            if (markView.creatingMeasure is USMeasureTrace && !markView.creatingMeasure.IsCreateYet())
            {
                ((USMeasureTrace)markView.creatingMeasure).ClosePath();
                markView.creatingMeasure = null;
                lastPosition = default(Point);
                // Walking backwards keeps each removal from shifting items not yet checked; only
                // the temporary TraceLine segments go, then the marks are drawn again.
                for (int i = RectangleCanvas.Children.Count - 1; i >= 0; i--)
                {
                    if (RectangleCanvas.Children[i] is Line line && line.Name == "TraceLine")
                    {
                        RectangleCanvas.Children.RemoveAt(i);
                    }
                }
                markView.theMarks.Draw(RectangleCanvas);
                return;
            }
            if (isSliding)
            {
                // Only horizontal travel counts: a press at x = 100 released at x = 250 moves 150
                // px and calls SlideRight, while 100 px in either direction does nothing.
                if (currentPoint.X - slidestartPoint.X > 120)
                {
                    SlideRight();
                }
                if (currentPoint.X - slidestartPoint.X < -120)
                {
                    SlideLeft();
                }
                isSliding = false;
            }
        }

        /// <summary>
        /// An arrow moves the selected anchor 5 px, and keeps moving it while held.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Image's Name picks the direction, as in btnUp.
            string name = ((Image)sender).Name;
            // The first step happens at once on the press.
            MoveSelectedAnchor(name);
            // The previous timer is stopped before it is replaced, so only one keeps ticking.
            timerMoveMeasure.Stop();
            timerMoveMeasure = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200), Tag = name };
            timerMoveMeasure.Tick += (s, args) =>
            {
                // The first repeat comes after 200 ms and the rest every 50 ms.
                timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(50);
                MoveSelectedAnchor((string)timerMoveMeasure.Tag);
            };
            timerMoveMeasure.Start();
            e.Handled = true;
        }

        private void MoveSelectedAnchor(string button)
        {
            // With no selected measure or no selected anchor, the buttons do nothing.
            USMeasure.Anchor anchor = markView.selectedMeasure?.GetSelectedAnchor();
            if (anchor == null)
            {
                return;
            }
            switch (button)
            {
                case "btnUp":
                    // Each step is 5 px, clamped to the canvas: positionY 3 moved up becomes 0,
                    // not -2.
                    anchor.positionY = Math.Max(0, anchor.positionY - 5);
                    break;
                case "btnDown":
                    anchor.positionY = (float)Math.Min(RectangleCanvas.ActualHeight, anchor.positionY + 5);
                    break;
                case "btnLeft":
                    anchor.positionX = Math.Max(0, anchor.positionX - 5);
                    break;
                case "btnRight":
                    anchor.positionX = (float)Math.Min(RectangleCanvas.ActualWidth, anchor.positionX + 5);
                    break;
            }
            // A name that matches no case only redraws.
            markView.selectedMeasure.Draw(RectangleCanvas, AnchorInfo(new Point(anchor.positionX, anchor.positionY)));
        }

        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing, leaving the button or lifting a touch all stop the repeat.
            timerMoveMeasure.Stop();
        }

        private void btnMoves_MouseLeave(object sender, MouseEventArgs e)
        {
            timerMoveMeasure.Stop();
        }

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            timerMoveMeasure.Stop();
        }

        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            gridMoves.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the marks of another frame: the marks drawn so far leave the canvas.
        /// </summary>
        public override void PutMarks(USMarkGroup uSMarkGroup)
        {
            // The old group removes its own drawings first; then leftovers such as trace segments
            // are cleared before the new group is drawn.
            markView.theMarks.Clear(RectangleCanvas);
            RectangleCanvas.Children.Clear();
            markView.theMarks = uSMarkGroup;
            markView.theMarks.Draw(RectangleCanvas);
        }

        /// <summary>
        /// Starts a new mark while no other is being created; at most four measures and one trace
        /// per frame.
        /// </summary>
        public override void CreatMark(USMark mark)
        {
            markView.selectedAnnotate = null;
            // A request made while a mark is still being created is ignored, so at most one mark
            // is created at a time.
            if (markView.creatingAnnotate != null || markView.creatingMeasure != null)
            {
                return;
            }
            if (mark is USMeasure && markView.theMarks.MarkCount(1) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            // A second trace is refused without a message, unlike the measure limit.
            if (markView.theMarks.isHaveTrace && mark is USMeasureTrace)
            {
                return;
            }
            markView.theMarks.Deselect();
            // The mark joins the group before its first anchor is placed.
            markView.theMarks.AddMark(mark);
            if (mark is USMeasure measure)
            {
                markView.creatingMeasure = measure;
                // The scale comes from the last frame shown, so the measure's values are in that
                // frame's millimetres.
                SetMeasureScale(measure);
                if (measure is USMeasureTrace)
                {
                    // The flag blocks further traces until RemoveSelected clears it.
                    markView.theMarks.isHaveTrace = true;
                }
                // The info box of each measure removes it; derived measures (CRL, BPD, GS, FL and
                // their EFW forms, HC, AC) use their base's box.
                TextboxDel measureInfo = null;
                if (measure is USMeasureLength length)
                    measureInfo = length.measureInfo;
                else if (measure is USMeasureArea area)
                    measureInfo = area.measureInfo;
                else if (measure is USMeasureAngle angle)
                    measureInfo = angle.measureInfo;
                else if (measure is USMeasureTrace trace)
                    measureInfo = trace.measureInfo;
                else if (measure is USMeasureBMDistance bmDistance)
                    measureInfo = bmDistance.measureInfo;
                else if (measure is USMeasureBMHeartRate bmHeartRate)
                    measureInfo = bmHeartRate.measureInfo;
                else if (measure is USMeasureBMTime bmTime)
                    measureInfo = bmTime.measureInfo;
                if (measureInfo != null)
                {
                    // Clicking the info box removes the selected mark through
                    // RemoveCurrentMeasure.
                    measureInfo.Click += RemoveCurrentMeasure;
                }
                // Traces always use icon 4; other measures report their own anchor type.
                int anchorType = measure is USMeasureTrace ? 4 : measure.GetAnchorType();
                measure.SetAnchorBitmap(new Image { Source = GetAnchorBitmap(anchorType, false), Width = 30, Height = 30 },
                                        new Image { Source = GetAnchorBitmap(anchorType, true), Width = 30, Height = 30 });
            }
            else if (mark is USAnnotate annotate)
            {
                // The annotation's edit button removes the selected mark through
                // RemoveCurrentAnnotate.
                annotate.AnnotateEdit.Click += RemoveCurrentAnnotate;
                markView.creatingAnnotate = annotate;
            }
        }

        /// <summary>
        /// Millimetres per pixel of the frame the measure is made on.
        /// </summary>
        protected virtual void SetMeasureScale(USMeasure measure)
        {
            USDSCor dsc = USDSCor.GetInstance(DscName);
            // The converter is reset to generalImage before its scale is read.
            dsc.ResetCurrentDSConverter(generalImage);
            measure.SetScale((float)dsc.M_dbScalePixel);
        }

        protected BitmapImage GetAnchorBitmap(int anchorType, bool selected)
        {
            string[] icons = { "cha", "mi", "shiquan", "shi", "trace" };
            // An anchor type outside 0 to 4 falls back to the first icon; the selected form
            // appends "h" for traces and "_liang" for the rest.
            string iconName = anchorType >= 0 && anchorType < icons.Length ? icons[anchorType] : "cha";
            if (selected)
            {
                iconName += anchorType == 4 ? "h" : "_liang";
            }
            // Icons load as relative pack URIs from the WirelessUSG assembly's
            // Resource/MeasureIcons folder.
            return new BitmapImage(new Uri("/WirelessUSG;component/Resource/MeasureIcons/" + iconName + ".png", UriKind.Relative));
        }

        private void RemoveCurrentMeasure(object sender, RoutedEventArgs e)
        {
            RemoveSelected();
            // creatingMeasure is cleared too, so a measure deleted during creation stops taking
            // anchors.
            markView.creatingMeasure = null;
            gridMoves.Visibility = Visibility.Hidden;
        }

        private void RemoveCurrentAnnotate(object sender, RoutedEventArgs e)
        {
            RemoveSelected();
            markView.creatingAnnotate = null;
        }

        private void RemoveSelected()
        {
            // Removing the trace clears the flag so that CreatMark accepts a new one.
            if (markView.selectedMeasure is USMeasureTrace)
            {
                markView.theMarks.isHaveTrace = false;
            }
            if (markView.selectedMeasure != null)
            {
                markView.theMarks.RemoveMark(markView.selectedMeasure, RectangleCanvas);
            }
            if (markView.selectedAnnotate != null)
            {
                markView.theMarks.RemoveMark(markView.selectedAnnotate, RectangleCanvas);
            }
            // Both selections are cleared even when nothing was removed.
            markView.selectedMeasure = null;
            markView.selectedAnnotate = null;
        }

        public override void RemoveAllMark()
        {
            gridMoves.Visibility = Visibility.Hidden;
            // The marks leave the canvas before the mark view is replaced; the new view drops the
            // group along with any mark being created or selected.
            markView.theMarks.Clear(RectangleCanvas);
            markView = new USMarkView();
        }
    }
}
