/*
 * Measures the angle at a vertex from three points placed in turn. AddAnchor fills the first,
 * second and third anchors in that order, giving each its own pair of Image elements built from
 * the shared anchor images. Draw then paints the anchors, a line from the first anchor to each of
 * the others, and a label with the angle at the first anchor. HitTest and Deselect maintain the
 * label flag, the selected anchor and the result-selected flag that Draw and callers read. Clear
 * empties the whole canvas apart from its first child and any Grid.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static ZalteTro_CS.USMeasure;

namespace ZalteTro_CS
{
    public class USMeasureAngle:USMeasure
    {
        /// <summary>
        /// The first anchor is the vertex: both lines and the angle calculation start from it.
        /// </summary>
        protected Anchor firstAnchor;
        protected Anchor secondAnchor;
        protected Anchor thirdAnchor;

        /// <summary>
        /// Set by HitTest and read by Draw to decide which anchor shows its selected image; it is
        /// one of the three anchors or null.
        /// </summary>
        protected Anchor selectedAnchor;
        public System.Windows.Shapes.Line line1 = new System.Windows.Shapes.Line();
        public System.Windows.Shapes.Line line2 = new System.Windows.Shapes.Line();

        /// <summary>
        /// The result label; HitTest uses its canvas position and rendered size as the label hit
        /// area.
        /// </summary>
        public TextboxDel measureInfo = new TextboxDel();
        /// <summary>
        /// Set when HitTest hits the label; on the next draw the label turns green and shows its
        /// close button.
        /// </summary>
        private Boolean IsHitlabel = false;

        /// <summary>
        /// Only the anchors placed so far are drawn, so a partly created measure shows its points
        /// before any line or angle exists.
        /// </summary>
        public override void Draw(Canvas canvas, Object obj = null)
        {
            //绘制三个锚点
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == selectedAnchor);
            }

            if (thirdAnchor != null)
            {
                thirdAnchor.Draw(canvas, thirdAnchor == selectedAnchor);
            }

            //绘制两条线
            if (firstAnchor != null && secondAnchor != null)
            {
                try
                {
                    line1.X1 = firstAnchor.positionX;
                    line1.Y1 = firstAnchor.positionY;
                    line1.X2 = secondAnchor.positionX;
                    line1.Y2 = secondAnchor.positionY;
                    // Z-index -1 keeps the lines behind default-0 children such as the anchor
                    // images, but above the label at -2.
                    Panel.SetZIndex(line1, -1);
                    line1.Stroke = System.Windows.Media.Brushes.Red;
                    line1.StrokeThickness = 2;

                    // The line objects are reused and only their endpoints change, so the Contains
                    // check stops repeated draws from adding them twice.
                    if (!(canvas.Children.Contains(line1)))
                    {
                        canvas.Children.Add(line1);
                    }
                }
                catch (Exception e)
                {
                }
            }

            if (firstAnchor != null && thirdAnchor != null)
            {
                try
                {
                    line2.X1 = firstAnchor.positionX;
                    line2.Y1 = firstAnchor.positionY;
                    line2.X2 = thirdAnchor.positionX;
                    line2.Y2 = thirdAnchor.positionY;
                    Panel.SetZIndex(line2, -1);
                    line2.Stroke = System.Windows.Media.Brushes.Red;
                    line2.StrokeThickness = 2;

                    if (!(canvas.Children.Contains(line2)))
                    {
                        canvas.Children.Add(line2);
                    }
                }
                catch (Exception e)
                {
                }
            }

            DrawResult(canvas);
        }

        /// <summary>
        /// resultRect must be set before the first draw, because a null rectangle throws a
        /// NullReferenceException here. The label is placed 90 units below the rectangle's top.
        /// </summary>
        protected void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 90);
            // CalcAngle returns 0 until all three anchors exist, so the label reads 0.0° while the
            // measure is being created.
            measureInfo.Content = ZalteTro_CS.Properties.Resources.Meas_info_ANGLE + "：" + CalcAngle().ToString("0.0°");

            Panel.SetZIndex(measureInfo, -2);

            if (IsHitlabel)
            {
                measureInfo.Background = System.Windows.Media.Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
                measureInfo.Background = System.Windows.Media.Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }

            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception e)
            {
            }

            if (!(canvas.Children.Contains(measureInfo)))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        //添加锚点
        public override void AddAnchor(Point point)
        {
            // Each call fills the first empty slot, and a fourth call changes nothing. Each anchor
            // gets fresh Image elements because a WPF element can have only one parent, so the
            // shared images cannot be placed on the canvas for several anchors. The shared
            // AnchorBitmap and SelectedAnchorBitmap must be set beforehand and hold BitmapImage
            // sources, or the reads and casts throw.
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);

                Image anchorImg = new Image();
                anchorImg.Width = 30;
                anchorImg.Height = 30;
                BitmapImage bitmapImg = (BitmapImage)AnchorBitmap.Source;
                anchorImg.Source = bitmapImg;

                firstAnchor.AnchorBitmap = anchorImg;


                Image selectedAnchorImg = new Image();
                selectedAnchorImg.Width = 30;
                selectedAnchorImg.Height = 30;
                BitmapImage selectedBitmapImg = (BitmapImage)SelectedAnchorBitmap.Source;
                selectedAnchorImg.Source = selectedBitmapImg;
                firstAnchor.SelectedAnchorBitmap = selectedAnchorImg;

                // Clearing the selection makes the newly placed anchor start out drawn unselected.
                selectedAnchor = null;

                return;
            }

            if (secondAnchor == null)
            {
                secondAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);

                Image anchorImg = new Image();
                anchorImg.Width = 30;
                anchorImg.Height = 30;
                BitmapImage bitmapImg = (BitmapImage)AnchorBitmap.Source;
                anchorImg.Source = bitmapImg;
                secondAnchor.AnchorBitmap = anchorImg;


                Image selectedAnchorImg = new Image();
                selectedAnchorImg.Width = 30;
                selectedAnchorImg.Height = 30;
                BitmapImage selectedBitmapImg = (BitmapImage)SelectedAnchorBitmap.Source;
                selectedAnchorImg.Source = selectedBitmapImg;
                secondAnchor.SelectedAnchorBitmap = selectedAnchorImg;

                selectedAnchor = null;

                return;
            }

            if (thirdAnchor == null)
            {
                thirdAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);


                Image anchorImg = new Image();
                anchorImg.Width = 30;
                anchorImg.Height = 30;
                BitmapImage bitmapImg = (BitmapImage)AnchorBitmap.Source;
                anchorImg.Source = bitmapImg;
                thirdAnchor.AnchorBitmap = anchorImg;

                Image selectedAnchorImg = new Image();
                selectedAnchorImg.Width = 30;
                selectedAnchorImg.Height = 30;
                BitmapImage selectedBitmapImg = (BitmapImage)SelectedAnchorBitmap.Source;
                selectedAnchorImg.Source = selectedBitmapImg;
                thirdAnchor.SelectedAnchorBitmap = selectedAnchorImg;

                selectedAnchor = null;

                return;
            }
        }

        /// <summary>
        /// The measure is complete only after three anchors exist; until then AddAnchor still
        /// accepts points.
        /// </summary>
        public override Boolean IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks run in this order: label, then the third, second and first anchors, then the
        /// result rectangle. Where anchors overlap, the newest one wins. A label hit leaves
        /// selectedAnchor and resultSelected as they were. Each anchor probe overwrites
        /// selectedAnchor, so a miss clears it before the next anchor is tried.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo)
                && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo)
                && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }

            IsHitlabel = false;

            if (thirdAnchor != null)
            {
                selectedAnchor = thirdAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    return this;
                }
            }

            if (secondAnchor != null)
            {
                selectedAnchor = secondAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    return this;
                }
            }

            if (firstAnchor != null)
            {
                selectedAnchor = firstAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    return this;
                }
            }

            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }

            selectedAnchor = null;
            resultSelected = false;
            return null;
        }

        /// <summary>
        /// Resets all three selection states; the label's colour and close button change only at
        /// the next Draw.
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Existing anchors get their own copies of the images given here, sharing only the
        /// bitmap source.
        /// </summary>
        public override void SetAnchorBitmap(Image bitmap, Image SelectedBitmap)
        {
            base.SetAnchorBitmap(bitmap, SelectedBitmap);

            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = CopyImage(bitmap);
                firstAnchor.SelectedAnchorBitmap = CopyImage(SelectedBitmap);
            }

            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = CopyImage(bitmap);
                secondAnchor.SelectedAnchorBitmap = CopyImage(SelectedBitmap);
            }

            if (thirdAnchor != null)
            {
                thirdAnchor.AnchorBitmap = CopyImage(bitmap);
                thirdAnchor.SelectedAnchorBitmap = CopyImage(SelectedBitmap);
            }
        }

        /// <summary>
        /// Builds a new 30×30 Image that shares the source's bitmap; null in gives null out.
        /// </summary>
        private static Image CopyImage(Image source)
        {
            if (source == null)
            {
                return null;
            }

            Image image = new Image();
            image.Width = 30;
            image.Height = 30;
            image.Source = source.Source;
            return image;
        }

        public override Anchor GetSelectedAnchor()
        {
            return selectedAnchor;
        }

        //计算Angle
        protected float CalcAngle()
        {
            // Any missing anchor gives 0 instead of an angle.
            if (firstAnchor == null | secondAnchor == null | thirdAnchor == null)
            {
                return 0;
            }

            // f1 is the side opposite the vertex, from the second anchor to the third. f2 and f3
            // run from the vertex to the second and third anchors.
            float f1 = (float)Math.Sqrt(
                Math.Pow(secondAnchor.positionX - thirdAnchor.positionX, 2)
                + Math.Pow(secondAnchor.positionY - thirdAnchor.positionY, 2));

            float f2 = (float)Math.Sqrt(
               Math.Pow(firstAnchor.positionX - secondAnchor.positionX, 2)
               + Math.Pow(firstAnchor.positionY - secondAnchor.positionY, 2));

            float f3 = (float)Math.Sqrt(
                Math.Pow(firstAnchor.positionX - thirdAnchor.positionX, 2)
                + Math.Pow(firstAnchor.positionY - thirdAnchor.positionY, 2));

            // Applies the law of cosines at the first anchor. With first (0,0), second (10,0) and
            // third (0,10), f2 = f3 = 10 and f1 ≈ 14.14, so f4 = (100 + 100 − 200) / 200 = 0 and
            // the angle is 90°.
            float f4 = (float)((Math.Pow(f2, 2) + Math.Pow(f3, 2) - Math.Pow(f1, 2)) / (2 * f2 * f3));
            // If the first anchor coincides with another one, the division is 0/0 and f4 is NaN.
            // For nearly collinear points, rounding can push f4 just outside −1..1, and Acos then
            // also returns NaN, which the label prints as NaN.
            double d5 = Math.Acos(f4);

            // Converts radians to degrees, giving a value from 0 to 180.
            return (float)(d5 * 180 / Math.PI);
        }
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Removes canvas children from index 1 onward, keeping index 0 and any Grid. This clears
        /// every mark, not just this one.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.RemoveAt(i);
                }
            }
        }
    }
}
