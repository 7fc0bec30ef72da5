/*
 * Lets the user place two anchors on a canvas and shows, in one label, each anchor's height above
 * a baseline scaled into cm/s, plus their ratio and normalised difference. AddAnchor fills the
 * first anchor and then the second. Draw adds four dashed guide lines to the canvas once, moves
 * them to follow the anchors, and then calls DrawResult to place and refill the label. HitTest
 * checks the label, then the second anchor, then the first anchor, then the result area. It sets
 * the selection flags and line colours that Draw and DrawResult render, and Deselect resets them.
 * measureGaBPD turns a CalGA result into a weeks-and-days string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using static ZalteTro_CS.USMeasureBPD;


namespace ZalteTro_CS
{
    public class USMeasurePWSD : USMeasure
    {
        /// <summary>
        /// Filled in order by AddAnchor. Both must be non-null before DrawResult writes values and
        /// before IsCreateYet reports true.
        /// </summary>
        protected Anchor firstAnchor;
        protected Anchor secondAnchor;
        /// <summary>
        /// Holds the anchor that the last HitTest hit, or null. Draw tells Anchor.Draw whether each
        /// anchor is this one.
        /// </summary>
        protected Anchor selectedAnchor;

        /// <summary>
        /// Written only by measureGaBPD: the resource label followed by either ":-" or the
        /// weeks-and-days text.
        /// </summary>
        protected string stringVelocity;

        /// <summary>
        /// The first anchor's guides. Draw stretches the horizontal line across the full width and
        /// places the vertical line in the bottom two fifths of the canvas.
        /// </summary>
        private Line firstdashLineHorizontal = new Line { StrokeDashArray = new DoubleCollection { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2 };
        private Line firstdashLineVertical = new Line { StrokeDashArray = new DoubleCollection { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2 };
        /// <summary>
        /// The second anchor's guides, laid out the same way as the first anchor's.
        /// </summary>
        private Line seconddashLineHorizontal = new Line { StrokeDashArray = new DoubleCollection { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2 };
        private Line seconddashLineVertical = new Line { StrokeDashArray = new DoubleCollection { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2 };

        /// <summary>
        /// Result label. DrawResult places it 90 units below resultRect's top, and HitTest tests
        /// clicks against its current bounds.
        /// </summary>
        public TextboxDel measureInfo = new TextboxDel();

        /// <summary>
        /// Set by HitTest when a click lands on the label. DrawResult then paints the label green
        /// and shows its close button.
        /// </summary>
        bool IsHitlabel = false;

        /// <summary>
        /// Lookup rows that measureGaBPD passes to CalGA together with the measured value.
        /// </summary>
        public static Int32[][] BPD_GA = new Int32[][]
        {
           new[]{   23, -1},
           new[]{   26, 130},
           new[]{   29, 140},
           new[]{   32, 150},
           new[]{   36, 160},
           new[]{   39, 170},
           new[]{   43, 180},
           new[]{   46, 190},
           new[]{   49, 200},
           new[]{   52, 210},
           new[]{   55, 220},
           new[]{   58, 230},
           new[]{   61, 240},
           new[]{   64, 250},
           new[]{   67, 260},
           new[]{   70, 270},
           new[]{   72, 280},
           new[]{   75, 290},
           new[]{   78, 300},
           new[]{   80, 310},
           new[]{   82, 320},
           new[]{   84, 330},
           new[]{   86, 340},
           new[]{   87, 350},
           new[]{   88, 360},
           new[]{   89, 370},
           new[]{   90, 380},
           new[]{   91, 390},
           new[]{   92, 400},          
           new[]{   93, -1},         
       };

        /// <summary>
        /// Reads CalGA's return value as weeks times ten plus days, so 253 gives 25 weeks and 3
        /// days, shown as "25w3d". A negative return sets the text to the label followed by ":-"
        /// and exits early.
        /// </summary>
        protected void measureGaBPD(float BPD) {
            String strGA = "-";
            Int64 productionWeek = 0;
            Int64 productionDay = 0;

            int pTotalDay = CalGA(BPD,BPD_GA);
            if (pTotalDay < 0)
            {
                this.stringVelocity = ZalteTro_CS.Properties.Resources.MeasureVelocity + ":-";
                return;
            }

            productionWeek = pTotalDay / 10;  //整周
            productionDay = pTotalDay % 10;  //余数（天）

            strGA = productionWeek + "w" + productionDay + "d";

            DateTime time = DateTime.Now;
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan toNow = time.Subtract(dtStart);

            long date = long.Parse(((long)((toNow.Ticks / 10000) + ((40 - productionWeek) * 7 - productionDay) * 24 * 60 * 60 * 1000)).ToString() + "0000");
            TimeSpan timeSpan = new TimeSpan(date);
            DateTime dtbirth = dtStart.Add(timeSpan);
            String birth = dtbirth.ToString("yyyy-M-d");

            this.stringVelocity = ZalteTro_CS.Properties.Resources.MeasureVelocity + ":" + strGA;
        }


        public override void Draw(Canvas canvas, object obj = null)
        {
            

            // The Contains checks add each guide line only once, so Draw can run repeatedly and
            // later calls only move the lines.
            if (!canvas.Children.Contains(firstdashLineHorizontal)) {
                canvas.Children.Add(firstdashLineHorizontal);
            }
            if (!canvas.Children.Contains(firstdashLineVertical)) {
                canvas.Children.Add(firstdashLineVertical);
            }

            if (!canvas.Children.Contains(seconddashLineHorizontal)) {
                canvas.Children.Add(seconddashLineHorizontal);
            }
            if (!canvas.Children.Contains(seconddashLineVertical)) {
                canvas.Children.Add(seconddashLineVertical);
            }

            // The horizontal guide crosses the whole canvas at the anchor's Y. The vertical guide
            // runs from 3/5 of the height down to the bottom at the anchor's X; for a height of
            // 500 that is Y 300 to Y 500.
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);

                firstdashLineHorizontal.X1 = 0;
                firstdashLineHorizontal.Y1 = firstAnchor.positionY;
                firstdashLineHorizontal.X2 = canvas.ActualWidth;
                firstdashLineHorizontal.Y2 = firstAnchor.positionY;

                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 = canvas.ActualHeight*3/5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;
            }

            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == selectedAnchor);

                seconddashLineHorizontal.X1 = 0;
                seconddashLineHorizontal.Y1 = secondAnchor.positionY;
                seconddashLineHorizontal.X2 = canvas.ActualWidth;
                seconddashLineHorizontal.Y2 = secondAnchor.positionY;

                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight*3/5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;
            }
          
            // The label is positioned and added even before both anchors exist, but its text is
            // filled only once both do.
            DrawResult(canvas);

        }

        /// <summary>
        /// 绘制测距结果的方法
        /// </summary>
        /// <param name="canvas">标记面板</param>
        public void DrawResult(Canvas canvas)
        {
            // The label's position is reset from resultRect on every call, so it follows any
            // change to resultRect.
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top+90);
            
            // The baseline sits at (0.6 + BaseLineIndex/10) of the canvas height, and each value
            // is the anchor's height above that baseline times scale. Example: height 500,
            // BaseLineIndex 0 and scale 0.1, with the first anchor at Y 200 and the second at Y
            // 260, give PS 10.00 and ED 4.00.
            if ((firstAnchor!=null)&& secondAnchor!= null)
            {
                //实时测量和显示测量值
                double PS = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - firstAnchor.positionY) * scale;
                double ED = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - secondAnchor.positionY) * scale;
                // With PS 10 and ED 4, RI is |6/10| = 0.60 and S/D is 2.50. Anchors below the
                // baseline give negative values. A PS or ED of zero gives infinity or NaN from the
                // double division rather than an exception.
                double RI = Math.Abs((PS - ED) / PS);
                measureInfo.Content = "PS:" + PS.ToString("0.00cm/s") + "\r\nED:" + ED.ToString("0.00cm/s") + "\r\nS/D:" + (PS / ED).ToString("0.00") + "\r\nRI:" + RI.ToString("0.00");
            }
            // A Z-index of -2 keeps the label behind children at the default index 0.
            Panel.SetZIndex(measureInfo, -2);
            // The highlight and the close button follow the flag that HitTest last set.
            if (IsHitlabel) {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else {
                measureInfo.Background = Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }

            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception e)
            {

            }
            // The label is added once; later calls only update its content and position.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
           
        }

        public override USMark HitTest(Point point)
        {
            // The label is checked first and returns before selectedAnchor is touched, so a click
            // on the label keeps the current anchor selection.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth) && point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;



            // The second anchor is tested before the first, so where the two overlap the second
            // wins. A hit shows its horizontal guide and turns both its guides lime, hides the
            // first anchor's horizontal guide and resets the first anchor's vertical guide to
            // white.
            if (secondAnchor != null)
            {
                selectedAnchor = secondAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    seconddashLineHorizontal.Visibility = Visibility.Visible;
                    seconddashLineHorizontal.Stroke = Brushes.Lime;
                    seconddashLineVertical.Stroke = Brushes.Lime;
                    firstdashLineHorizontal.Visibility = Visibility.Hidden;
                    firstdashLineVertical.Stroke = Brushes.White;
                    return this;
                }
            }
            // Mirrors the second-anchor case for the first anchor, hiding and whitening the second
            // anchor's guides instead.
            if (firstAnchor != null) {
                selectedAnchor = firstAnchor.HitTest(point);
                if (selectedAnchor != null) {
                    firstdashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineHorizontal.Stroke = Brushes.Lime;
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    seconddashLineHorizontal.Visibility = Visibility.Hidden;
                    seconddashLineVertical.Stroke = Brushes.White;
                    return this;
                }
            }
            // Any anchor test that ran has left selectedAnchor null, so a hit on the result area
            // selects the mark with no anchor selected.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
                resultSelected = false;
            selectedAnchor = null;
            resultSelected = false;
            // Nothing was hit, so the anchor and result selections are cleared and the caller gets
            // null.
            return null;
        }

        /// <summary>
        /// The first call fills firstAnchor and the second fills secondAnchor; later calls do
        /// nothing. Each anchor gets its own 30x30 Image elements that share the mark's bitmap
        /// sources, because a WPF element can have only one visual parent. The casts require those
        /// sources to be BitmapImage instances.
        /// </summary>
        public override void AddAnchor(Point point)
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);
                Image newAnchorImage = new Image();
                newAnchorImage.Width = 30;
                newAnchorImage.Height = 30;
                BitmapImage imageAnchorSource = (BitmapImage)AnchorBitmap.Source;
                newAnchorImage.Source = (ImageSource)imageAnchorSource;
                firstAnchor.AnchorBitmap = newAnchorImage;

                Image newSelectedAnchorImage = new Image();
                newSelectedAnchorImage.Width = 30;
                newSelectedAnchorImage.Height = 30;
                BitmapImage imageSelectedAnchorSource = (BitmapImage)SelectedAnchorBitmap.Source;
                newSelectedAnchorImage.Source = (ImageSource)imageSelectedAnchorSource;
                firstAnchor.SelectedAnchorBitmap = newSelectedAnchorImage;
                // A newly placed anchor starts unselected.
                selectedAnchor = null;
            }
            else if(secondAnchor == null)
            {
                secondAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);
                Image newAnchorImage = new Image();
                newAnchorImage.Width = 30;
                newAnchorImage.Height = 30;
                BitmapImage imageAnchorSource = (BitmapImage)AnchorBitmap.Source;
                newAnchorImage.Source = (ImageSource)imageAnchorSource;
                secondAnchor.AnchorBitmap = newAnchorImage;

                Image newSelectedAnchorImage = new Image();
                newSelectedAnchorImage.Width = 30;
                newSelectedAnchorImage.Height = 30;
                BitmapImage imageSelectedAnchorSource = (BitmapImage)SelectedAnchorBitmap.Source;
                newSelectedAnchorImage.Source = (ImageSource)imageSelectedAnchorSource;
                secondAnchor.SelectedAnchorBitmap = newSelectedAnchorImage;
                selectedAnchor = null;
            }
        }

        /// <summary>
        /// Reads AnchorBitmap after the base call and gives each existing anchor a fresh 30x30
        /// element on that source. The anchors' selected images are left unchanged.
        /// </summary>
        public override void SetAnchorBitmap(Image bitmap, Image selectedBitmap)
        {
            base.SetAnchorBitmap(bitmap, selectedBitmap);

            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = new Image { Width = 30, Height = 30, Source = AnchorBitmap.Source };
            }

            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = new Image { Width = 30, Height = 30, Source = AnchorBitmap.Source };
            }
        }

        public override Anchor GetSelectedAnchor()
        {
            return selectedAnchor;
        }

        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// True only once AddAnchor has placed both anchors.
        /// </summary>
        public override bool IsCreateYet()
        {
           if(firstAnchor != null && secondAnchor!= null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides both horizontal guides and resets both vertical guides to white; the vertical
        /// guides stay visible.
        /// </summary>
        public override void Deselect()
        {
            firstdashLineHorizontal.Visibility = Visibility.Hidden;
            firstdashLineVertical.Stroke = Brushes.White;
            seconddashLineHorizontal.Visibility = Visibility.Hidden;
            seconddashLineVertical.Stroke = Brushes.White;
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        public override void Clear(Canvas canvas)
        {
            // Index 0 is kept. Each pass removes the first child after index 0 that is not a Grid,
            // then recurses on the shorter list.
            if (canvas.Children.Count > 1)
            {
                UIElement target = canvas.Children.Cast<UIElement>().Skip(1).FirstOrDefault(c => !(c is Grid));
                if (target != null)
                {
                    canvas.Children.Remove(target);
                    // Each removal restarts the search from index 1, and the recursion ends when
                    // no non-Grid child remains after index 0. The recursion depth grows with the
                    // number of children removed.
                    Clear(canvas);
                }
            }
            else
            {
                return;
            }
        }
    }

}
