/*
 * Places two anchors on a canvas and shows the time between them. A dashed vertical line sits
 * under each anchor, from three fifths of the canvas height to the bottom, and a dashed horizontal
 * line at four fifths of the height joins them, with a two-line arrowhead at each end. AddAnchor
 * creates the first and then the second anchor, HitTest selects one, and a DateTime passed to Draw
 * becomes the start or end time of the selected anchor. DrawResult turns those two times into
 * elapsed seconds on the result label, or "ILLEGAL" when they cannot be compared. Deselect undoes
 * HitTest's line colours and selection flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ZalteTro_CS
{
    public class USMeasureBMTime : USMeasure
    {
        /// <summary>
        /// When obj is given it must be a DateTime, or the cast throws. The horizontal line and
        /// arrowheads are laid out only when both anchors exist, but every line is added to the
        /// canvas on each call.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
             // It becomes start while the first anchor is selected and end while the second is.
             // While selectedAnchor is null and an anchor is still missing, the comparison also
             // holds, so one time can land in start, in end, or in both.
             if(obj != null && selectedAnchor == firstAnchor)
             {
                 start = (DateTime)obj;
             }
             if (obj != null && selectedAnchor == secondAnchor)
             {
                 end = (DateTime)obj;
             }
             if (firstAnchor != null && secondAnchor != null)
             {
                 try
                 {
                     // Each arrowhead arm spans 12 pixels in both x and y, so it slants at 45
                     // degrees.
                     const double arrowLength = 12;

                     middledashLineHorizontal.X1 = firstAnchor.positionX;
                     // The horizontal line sits at four fifths of the canvas height, y 400 on a
                     // 500-pixel canvas, below where the vertical lines begin at y 300.
                     middledashLineHorizontal.Y1 = middledashLineHorizontal.Y2 = canvas.ActualHeight * 4 / 5;
                     middledashLineHorizontal.X2 = secondAnchor.positionX;
                     // Each arrowhead's tip sits at its anchor, with its arms reaching back toward
                     // the other anchor, so both tips point outward. Example: anchors at x 100 and
                     // 300 on a 500-pixel canvas put the first arms from (100,400) to (112,388)
                     // and (112,412), and the second arms from (300,400) to (288,388) and
                     // (288,412).
                     if (firstAnchor.positionX < secondAnchor.positionX)
                     {
                         firstArrowTop.X1 = firstArrowBottom.X1 = middledashLineHorizontal.X1;
                         firstArrowTop.Y1 = firstArrowBottom.Y1 = middledashLineHorizontal.Y1;
                         firstArrowTop.X2 = firstArrowBottom.X2 = middledashLineHorizontal.X1 + arrowLength;
                         firstArrowTop.Y2 = middledashLineHorizontal.Y1 - arrowLength;
                         firstArrowBottom.Y2 = middledashLineHorizontal.Y1 + arrowLength;

                         secondArrowTop.X1 = secondArrowBottom.X1 = middledashLineHorizontal.X2;
                         secondArrowTop.Y1 = secondArrowBottom.Y1 = middledashLineHorizontal.Y2;
                         secondArrowTop.X2 = secondArrowBottom.X2 = middledashLineHorizontal.X2 - arrowLength;
                         secondArrowTop.Y2 = middledashLineHorizontal.Y2 - arrowLength;
                         secondArrowBottom.Y2 = middledashLineHorizontal.Y2 + arrowLength;
                     }
                     else
                     {
                         // Mirrors the arms for a first anchor to the right of the second; equal x
                         // values also take this branch.
                         firstArrowTop.X1 = firstArrowBottom.X1 = middledashLineHorizontal.X1;
                         firstArrowTop.Y1 = firstArrowBottom.Y1 = middledashLineHorizontal.Y1;
                         firstArrowTop.X2 = firstArrowBottom.X2 = middledashLineHorizontal.X1 - arrowLength;
                         firstArrowTop.Y2 = middledashLineHorizontal.Y1 - arrowLength;
                         firstArrowBottom.Y2 = middledashLineHorizontal.Y1 + arrowLength;

                         secondArrowTop.X1 = secondArrowBottom.X1 = middledashLineHorizontal.X2;
                         secondArrowTop.Y1 = secondArrowBottom.Y1 = middledashLineHorizontal.Y2;
                         secondArrowTop.X2 = secondArrowBottom.X2 = middledashLineHorizontal.X2 + arrowLength;
                         secondArrowTop.Y2 = middledashLineHorizontal.Y2 - arrowLength;
                         secondArrowBottom.Y2 = middledashLineHorizontal.Y2 + arrowLength;
                     }
                 }
                 catch (Exception e)
                 {
                 }
             }
            
            // Children are added only when missing, so repeated Draw calls reuse them. At equal
            // ZIndex, later-added lines are drawn over earlier ones.
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }
            if (!canvas.Children.Contains(firstArrowTop))
            {
                canvas.Children.Add(firstArrowTop);
            }
            if (!canvas.Children.Contains(firstArrowBottom))
            {
                canvas.Children.Add(firstArrowBottom);
            }
            if (!canvas.Children.Contains(middledashLineHorizontal))
            {
                canvas.Children.Add(middledashLineHorizontal);
            }
            if (!canvas.Children.Contains(secondArrowTop))
            {
                canvas.Children.Add(secondArrowTop);
            }
            if(!canvas.Children.Contains(secondArrowBottom))
            {
                canvas.Children.Add(secondArrowBottom);
            }
            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }
            
            if (firstAnchor != null)
            {
 
                // The anchor is told whether it is selected, and its vertical line is then placed
                // from three fifths of the height to the bottom.
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);
                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 = canvas.ActualHeight*3/5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;
            }
            if (secondAnchor != null)
            {
          
                secondAnchor.Draw(canvas, secondAnchor == selectedAnchor);
                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;
            }
            // The label is rebuilt on every Draw, so it follows the latest times.
            DrawResult(canvas);
        }

        /// <summary>
        /// Dashed red line under the first anchor; HitTest turns it lime and Deselect turns it
        /// white.
        /// </summary>
        Line firstdashLineVertical = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };//虚线
        /// <summary>
        /// Arm of the arrowhead at the first anchor. Neither HitTest nor Deselect recolours the
        /// arrow arms, so they stay yellow.
        /// </summary>
        Line firstArrowTop = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Yellow,
            StrokeThickness = 2
        };
        Line firstArrowBottom = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Yellow,
            StrokeThickness = 2
        };
        /// <summary>
        /// Joins the anchors at four fifths of the canvas height; HitTest makes it yellow, and
        /// Deselect also sets it to yellow.
        /// </summary>
        Line middledashLineHorizontal = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };//箭头横线
        Line secondArrowTop = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Yellow,
            StrokeThickness = 2
        };
        Line secondArrowBottom = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Yellow,
            StrokeThickness = 2
        };

        Line seconddashLineVertical = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };
        /// <summary>
        /// Result label; its position and size also decide label hits in HitTest.
        /// </summary>
        public TextboxDel measureInfo = new TextboxDel();
        /// <summary>
        /// Times received through Draw for each anchor; both hold DateTime's default until set.
        /// </summary>
        private DateTime start;
        private DateTime end;

        /// <summary>
        /// Places the label 90 pixels below resultRect's top, then fills it with the elapsed time
        /// between start and end and styles it according to IsHitlabel.
        /// </summary>
        public void DrawResult(Canvas canvas)
        {

            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, (resultRect.top + 90));
            // The try block below always replaces this text, either with the elapsed time or with
            // "ILLEGAL".
            measureInfo.Content = Properties.Resources.MeasureHeartRate2 + ":\r\n" + ((calcHeartbeat()).ToString("0bpm"));
            try
            {
                // The time is shown only when a start has been received and both times fall in the
                // same calendar year. An end still at its default, year 1, fails the year test,
                // and so does a span that crosses New Year.
                if (end.Year == start.Year && start != default(DateTime))
                {
                    var time = end.Subtract(start);
                    // Abs makes the order of the anchors irrelevant; the one-decimal format rounds.
                    // Example: 1.23 s is shown as "1.2S".
                    double timeD = Math.Abs(time.TotalMilliseconds / 1000);
                    measureInfo.Content = Properties.Resources.Time + ":" + timeD.ToString("0.0S");
                }
                else
                {
                    measureInfo.Content = "ILLEGAL";
                }

            }
            catch (Exception e)
            {
                // A failure anywhere in the calculation also shows "ILLEGAL".
                measureInfo.Content = "ILLEGAL";
            }
            // ZIndex -2 keeps the label behind canvas children at the default ZIndex of 0.
            Panel.SetZIndex(measureInfo, -2);
            // A hit label turns green and shows its close button; otherwise it is transparent and
            // the button is hidden.
            if (IsHitlabel)
            {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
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
            // Added only once, so repeated calls reuse the same element.
            if (!canvas.Children.Contains(measureInfo))
                canvas.Children.Add(measureInfo);
        }

        /// <summary>
        /// Returns 0 until both anchors exist. Otherwise the pixel distance divided by timeScale
        /// gives a time, and 2 divided by that time, times 60, gives a rate. Example: 200 pixels
        /// with timeScale 100 gives 2, and 2 / 2 * 60 = 60.
        /// </summary>
        protected float calcHeartbeat()
        {
            float heart = 0;
            if (firstAnchor != null && secondAnchor != null)
            {
                float time  = (float)Math.Abs(firstAnchor.positionX - secondAnchor.positionX) / timeScale ;
                heart =(2 / time) * 60;
            }
            return heart;
        }

        bool IsHitlabel = false;
        /// <summary>
        /// Tests in a fixed order and stops at the first hit: the label, the second anchor, the
        /// first anchor, then the base class's result area. The second anchor wins when both lie
        /// under the point.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            //判断结果框命中结构
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                // A label hit leaves selectedAnchor unchanged, so a following Draw still sends its
                // time to the previous selection.
                IsHitlabel = true;
                return this;
            }

            // Cleared on any label miss, which removes the label's highlight at the next
            // DrawResult.
            IsHitlabel = false;

            if (secondAnchor != null)
            {
                // A non-null result counts as a hit and is kept as selectedAnchor, which Draw uses
                // to choose between start and end.
                selectedAnchor = secondAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    // Only the vertical and horizontal lines change colour; the arrow arms stay as
                    // they are.
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    middledashLineHorizontal.Stroke = Brushes.Yellow;
                    seconddashLineVertical.Stroke = Brushes.Lime;
                    return this;
                }
            }
            //判断是否命中起始点
            if (firstAnchor != null)
            {
                selectedAnchor = firstAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    middledashLineHorizontal.Stroke = Brushes.Yellow;
                    seconddashLineVertical.Stroke = Brushes.Lime;
                    return this;
                }
            }
            //判断是否命中结果框
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            // A miss clears every selection. Once both anchors exist, a following Draw with a time
            // then updates neither start nor end.
            resultSelected = false;
            selectedAnchor = null;
            resultSelected = false;
            return null;
        }
        /// <summary>
        /// Filled in order by AddAnchor; selectedAnchor holds the last anchor hit result from
        /// HitTest.
        /// </summary>
        protected Anchor firstAnchor;
        protected Anchor secondAnchor;
        protected Anchor selectedAnchor;
        protected string stringVelocity;

        /// <summary>
        /// The first call creates the first anchor and the second call the second; after that,
        /// calls do nothing. Each anchor gets its own 30 by 30 Image objects sharing the measure's
        /// bitmap sources, and starts unselected.
        /// </summary>
        public override void AddAnchor(Point point)
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);
                //设置改点图片信息  
                Image anchorImg = new Image();
                anchorImg.Width = 30;
                anchorImg.Height = 30;
                // The cast needs AnchorBitmap's source to be a BitmapImage and throws otherwise;
                // the same holds for SelectedAnchorBitmap below.
                BitmapImage bitmapImg = (BitmapImage)AnchorBitmap.Source;
                anchorImg.Source = bitmapImg;
                firstAnchor.AnchorBitmap = anchorImg;
                //设置选中图片信息
                Image selectedAnchorImg = new Image();
                selectedAnchorImg.Width = 30;
                selectedAnchorImg.Height = 30;
                BitmapImage selectedBitmapImg = (BitmapImage)SelectedAnchorBitmap.Source;
                selectedAnchorImg.Source = selectedBitmapImg;
                firstAnchor.SelectedAnchorBitmap = selectedAnchorImg;
                selectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);
                //设置改点图片信息
                Image anchorImg = new Image();
                anchorImg.Width = 30;
                anchorImg.Height = 30;
                BitmapImage bitmapImg = (BitmapImage)AnchorBitmap.Source;
                anchorImg.Source = bitmapImg;
                secondAnchor.AnchorBitmap = anchorImg;
                //设置选中图片信息
                Image selectedAnchorImg = new Image();
                selectedAnchorImg.Width = 30;
                selectedAnchorImg.Height = 30;
                BitmapImage selectedBitmapImg = (BitmapImage)SelectedAnchorBitmap.Source;
                selectedAnchorImg.Source = selectedBitmapImg;
                secondAnchor.SelectedAnchorBitmap = selectedAnchorImg;

                selectedAnchor = null;
            }
        }

        //重载锚图片设置函数
        public override void SetAnchorBitmap(Image bitmap, Image selectedBitmap)
        {
            // The base call runs first so that AnchorBitmap already holds the new image when the
            // anchors copy its source. Existing anchors get a new normal image only.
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

        //获取选中的锚
        public override Anchor GetSelectedAnchor()
        {
            return selectedAnchor;
        }


        public override bool IsTrace()
        {
            return false;
        }
        //判断测量是否创建完毕
        public override bool IsCreateYet()
        {
            // True once both anchors are placed, after which AddAnchor has no further effect.
            if (firstAnchor != null && secondAnchor != null)
            {
                return true;
            }
            else
                return false;
        }
        //USMark重载方法
        /*取消所有选择*/
        public override void Deselect()
        {
            // The vertical lines go white and the horizontal line goes yellow; the arrow arms are
            // left untouched.
            firstdashLineVertical.Stroke = Brushes.White;
            middledashLineHorizontal.Stroke = Brushes.Yellow;
            seconddashLineVertical.Stroke = Brushes.White;
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Removes children from index 1 onward one at a time, leaving the child at index 0. Grid
        /// children are not removed.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // With zero or one child there is nothing past index 0 to remove.
            if (canvas.Children.Count > 1)
            {
                // Walks backwards so that removing a child does not shift the indices still to be
                // visited.
                for (int i = canvas.Children.Count - 1; i >= 1; i--)
                {
                    if (!(canvas.Children[i] is Grid))
                    {
                        // Removes by index, so the element does not have to be looked up again.
                        canvas.Children.RemoveAt(i);
                    }
                }
            }
            else return;
        }
    }
}
