/*
 * Places two anchors on a canvas and marks the span between them with six dashed vertical lines:
 * one under each anchor and four that split the span into five equal parts. Every line runs from
 * three fifths of the canvas height down to the bottom. AddAnchor creates the first anchor and
 * then the second, and HitTest selects one of them. A DateTime passed to a later Draw call is then
 * stored as the start or end time, depending on which anchor is selected. Draw positions the lines
 * and anchors and then calls DrawResult, whose label shows a heart rate that UpdateHBRate works
 * out from those two times. Deselect undoes the highlight colours and selection flags that HitTest
 * sets.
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
    public   class USMeasureBMHeartRate : USMeasure
    {
        /// <summary>
        /// When obj is given it must be a DateTime, or the cast throws. The rest of the layout
        /// needs both anchors, but the lines are added to the canvas on every call.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            // The time goes to start or end by comparing selectedAnchor with each anchor. While
            // selectedAnchor is null and an anchor is still missing, that comparison also holds,
            // so one time can land in start, in end, or in both.
            if (obj != null && selectedAnchor == firstAnchor)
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
                    // Splits the anchor span into five equal steps. Example: anchors at x 100 and
                    // 350 give a step of 50, so the four middle lines fall at 150, 200, 250 and
                    // 300. A second anchor to the left of the first gives a negative step, which
                    // still places the lines between the anchors.
                    var length = (secondAnchor.positionX - firstAnchor.positionX) / 5;

                    middledashLineVertical_1.X1 = middledashLineVertical_1.X2 = firstAnchor.positionX + length * 1;
                    // Each line runs from three fifths of the canvas height to its bottom; on a
                    // 500-pixel canvas that is y 300 to 500.
                    middledashLineVertical_1.Y1 = canvas.ActualHeight * 3 / 5;
                    middledashLineVertical_1.Y2 = canvas.ActualHeight;

                    middledashLineVertical_2.X1 = middledashLineVertical_2.X2 = firstAnchor.positionX + length * 2;
                    middledashLineVertical_2.Y1 = canvas.ActualHeight * 3 / 5;
                    middledashLineVertical_2.Y2 = canvas.ActualHeight;

                    middledashLineVertical_3.X1 = middledashLineVertical_3.X2 = firstAnchor.positionX + length * 3;
                    middledashLineVertical_3.Y1 = canvas.ActualHeight * 3 / 5;
                    middledashLineVertical_3.Y2 = canvas.ActualHeight;

                    middledashLineVertical_4.X1 = middledashLineVertical_4.X2 = firstAnchor.positionX + length * 4;
                    middledashLineVertical_4.Y1 = canvas.ActualHeight * 3 / 5;
                    middledashLineVertical_4.Y2 = canvas.ActualHeight;
                }
                catch (Exception e)
                {
                }
            }

            // Each line is added only when missing, so repeated Draw calls reuse the same elements
            // instead of stacking copies. Lines added before both anchors exist keep their default
            // coordinates until the layout above runs.
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }
            if (!canvas.Children.Contains(middledashLineVertical_1))
            {
                canvas.Children.Add(middledashLineVertical_1);
            }
            if (!canvas.Children.Contains(middledashLineVertical_2))
            {
                canvas.Children.Add(middledashLineVertical_2);
            }
            if (!canvas.Children.Contains(middledashLineVertical_3))
            {
                canvas.Children.Add(middledashLineVertical_3);
            }
            if (!canvas.Children.Contains(middledashLineVertical_4))
            {
                canvas.Children.Add(middledashLineVertical_4);
            }
            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }

            if (firstAnchor != null)
            {
               
                // The flag tells the anchor whether it is the selected one, so it can draw itself
                // accordingly.
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);
                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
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


            // The label is refreshed on every Draw, so it follows the latest start and end times.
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
        /// First of four divider lines between the anchors; HitTest turns them yellow and Deselect
        /// turns them white.
        /// </summary>
        Line middledashLineVertical_1 = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };
        Line middledashLineVertical_2 = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };
        Line middledashLineVertical_3 = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };
        Line middledashLineVertical_4 = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };

        Line seconddashLineVertical = new Line
        {
            StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
            Stroke = Brushes.Red,
            StrokeThickness = 2
        };
        /// <summary>
        /// Result label on the canvas; its position and size also decide label hits in HitTest.
        /// </summary>
        public TextboxDel measureInfo = new TextboxDel();
        /// <summary>
        /// Times received through Draw for the first and second anchor; both hold DateTime's
        /// default until set.
        /// </summary>
        private DateTime start;
        private DateTime end;
        /// <summary>
        /// Treats the span between the two times as five beats. A span over 25 seconds gives
        /// "overtime"; otherwise the rate is 5 divided by the span in minutes, truncated to an
        /// integer. Example: 4 seconds is 1/15 minute, so 5 * 15 = 75bpm; 3.9 seconds gives 76.9,
        /// shown as 76bpm; 25 seconds gives 12bpm, the lowest rate shown.
        /// </summary>
        protected string UpdateHBRate()
        {
            string s = Properties.Resources.Heartbeat + "--bpm";
            // Abs makes the result the same whichever time is earlier.
            double minute = Math.Abs( end.Subtract(start).TotalMinutes);
            if (Math.Abs(end.Subtract(start).TotalSeconds) > 25)
            {
                s = "overtime";
            }
            else
            {
                var a = (int)(5/minute) ;
                if (a <= 0) a = 0;
                s = Properties.Resources.Heartbeat + a + "bpm";
            }
            return s;
        }

        /// <summary>
        /// Places the label 90 pixels below the top of resultRect, fills its text, then styles it
        /// according to IsHitlabel.
        /// </summary>
        public void DrawResult(Canvas canvas)
        {

            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, (resultRect.top + 90));
            measureInfo.Content =   Properties.Resources.MeasureHeartRate2 + ":\r\n" + ((calcHeartbeat()).ToString("0bpm"));
            // The text set here, built from the two times, is what the label shows once this
            // method returns.
            measureInfo.Content = UpdateHBRate();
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
            // Added only once, so repeated calls just move and relabel the same element.
            if (!canvas.Children.Contains(measureInfo))
                canvas.Children.Add(measureInfo);
        }

        /// <summary>
        /// Rate from the pixel distance: time is the distance divided by timeScale, and the formula
        /// assumes two beats in that time; the "0bpm" format rounds. Example: 2 seconds gives
        /// 120 / 2 = 60.
        /// </summary>
        protected float calcHeartbeat()
        {
            // Stays 0 until both anchors are placed.
            float heart = 0;
            if (firstAnchor != null && secondAnchor != null)
            {
                float time = (float)Math.Abs(firstAnchor.positionX - secondAnchor.positionX) / timeScale;
                heart = 2 / time * 60;
            }
            return heart;
        }

        bool IsHitlabel = false;
        /// <summary>
        /// Tests in a fixed order and stops at the first hit: the result label, the second anchor,
        /// the first anchor, then the base class's result area. Because the second anchor is tried
        /// first, it wins when both anchors lie under the point.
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

            IsHitlabel = false;

            if (secondAnchor != null)
            {
                // A non-null result counts as a hit and is kept as selectedAnchor, which Draw then
                // uses to choose between start and end.
                selectedAnchor = secondAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    // These highlight colours stay until Deselect resets them.
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    middledashLineVertical_1.Stroke = Brushes.Yellow;
                    middledashLineVertical_2.Stroke = Brushes.Yellow;
                    middledashLineVertical_3.Stroke = Brushes.Yellow;
                    middledashLineVertical_4.Stroke = Brushes.Yellow;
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
                    middledashLineVertical_1.Stroke = Brushes.Yellow;
                    middledashLineVertical_2.Stroke = Brushes.Yellow;
                    middledashLineVertical_3.Stroke = Brushes.Yellow;
                    middledashLineVertical_4.Stroke = Brushes.Yellow;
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
        /// calls do nothing. Each anchor gets its own 30 by 30 Image objects for its normal and
        /// selected look, sharing the measure's bitmap sources, and starts unselected.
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
            // Resets the outer and divider lines to white rather than their initial red.
            firstdashLineVertical.Stroke = Brushes.White;
            middledashLineVertical_1.Stroke = Brushes.White;
            middledashLineVertical_2.Stroke = Brushes.White;
            middledashLineVertical_3.Stroke = Brushes.White;
            middledashLineVertical_4.Stroke = Brushes.White;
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
                        canvas.Children.Remove(canvas.Children[i]);
                    }
                }
            }
            else return;
        }
    }
}
