/*
 * Measures the vertical distance between two anchors on a WPF canvas, using only their Y
 * coordinates, and shows it in millimetres on a label. Each anchor has a dashed horizontal line
 * across the canvas at its height. Draw adds both lines once and moves each to its anchor's
 * current Y. HitTest checks the label first, then the second anchor, then the first, and turns the
 * matched anchor's line lime. Deselect turns both lines white and clears the selection. AddAnchor
 * fills the two slots in order, and IsCreateYet reports when both exist.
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
    /// <summary>
    /// BMMode distance
    /// </summary>
    public class USMeasureBMDistance : USMeasure
    {
        #region 构造函数
        public USMeasureBMDistance()
        {
        }
        #endregion

        #region 成员变量
        protected USMeasure.Anchor firstAnchor;
        protected USMeasure.Anchor secondAnchor;
        protected USMeasure.Anchor selectedAnchor;   //被选中的锚点
        protected String stringVelocity;       //速度
        /// <summary>
        /// HitTest sets this when the point is on the result label, and Deselect clears it.
        /// DrawResult uses it to highlight the label.
        /// </summary>
        private bool IsHitlabel;
        public TextboxDel measureInfo = new TextboxDel();

        /// <summary>
        /// In WPF, dash array values are multiples of StrokeThickness, so {1, 1} gives 2-pixel
        /// dashes and 2-pixel gaps.
        /// </summary>
        private Line firstdashLineHorizontal = new Line{ StrokeDashArray = new DoubleCollection() { 1, 1 },
                                                 Stroke = Brushes.White, StrokeThickness = 2};
        private Line seconddashLineHorizontal = new Line{ StrokeDashArray = new DoubleCollection() { 1, 1 },
                                                 Stroke = Brushes.White, StrokeThickness = 2};
        #endregion

        #region 公有函数

        public override void Draw(Canvas canvas, Object obj = null)
        {
            // Both lines join the canvas even before any anchor exists. Until then they keep their
            // default coordinates.
            if (!canvas.Children.Contains(firstdashLineHorizontal))
            {
                canvas.Children.Add(firstdashLineHorizontal);
            }

            if (!canvas.Children.Contains(seconddashLineHorizontal))
            {
                canvas.Children.Add(seconddashLineHorizontal);
            }

            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);
                // The line runs from x=0 to the canvas's ActualWidth, which is 0 until the canvas
                // has been laid out.
                firstdashLineHorizontal.X1 = 0;
                firstdashLineHorizontal.Y1 = firstAnchor.positionY;
                firstdashLineHorizontal.X2 = canvas.ActualWidth;
                firstdashLineHorizontal.Y2 = firstAnchor.positionY;
            }

            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == selectedAnchor);
                seconddashLineHorizontal.X1 = 0;
                seconddashLineHorizontal.Y1 = secondAnchor.positionY;
                seconddashLineHorizontal.X2 = canvas.ActualWidth;
                seconddashLineHorizontal.Y2 = secondAnchor.positionY;
            }
            DrawResult(canvas);
        }

        public void DrawResult(Canvas canvas)
        {
            // The label sits at the left of resultRect, 90 pixels below its top.
            Canvas.SetLeft(measureInfo,(double)(resultRect.left));
            Canvas.SetTop(measureInfo,(double)(resultRect.top + 90));
            if (firstAnchor != null && secondAnchor != null)
            {
                // Only the vertical gap counts. For example, Y values of 120 and 80 with scale 0.2
                // give 40·0.2 = 8.0 mm. If an anchor is missing, Content is left as it was.
                double distance = Math.Abs(firstAnchor.positionY - secondAnchor.positionY) * scale;
                measureInfo.Content = Properties.Resources.Distance+":" + distance.ToString("0.0mm");
            }
            // A z-index of -2 places the label beneath children that keep the default index.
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
            // Any exception while reading the anchor bitmap is ignored, and the label keeps its
            // previous image.
            try
            {
                measureInfo.AnchorImage = this.AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }

            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        public override USMark HitTest(Point point)
        {
            // The bounds are strict and depend on the label's laid-out size. A label hit is
            // checked first and leaves selectedAnchor unchanged.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth &&
                 point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
                // The second anchor is tested before the first, so it wins where they overlap.
                // Each test overwrites selectedAnchor with the anchor's HitTest result.
                if (secondAnchor != null)
                {
                    selectedAnchor = secondAnchor.HitTest(point);
                    if (selectedAnchor != null)
                    {
                        // Highlights the matched anchor's guide line. Deselect restores it to
                        // white.
                        seconddashLineHorizontal.Visibility = Visibility.Visible;
                        seconddashLineHorizontal.Stroke = System.Windows.Media.Brushes.Lime;
                        return this;
                    }
                }
                if (firstAnchor != null)
                {
                    selectedAnchor = firstAnchor.HitTest(point);
                    if (selectedAnchor != null)
                    {
                        firstdashLineHorizontal.Visibility = Visibility.Visible;
                        firstdashLineHorizontal.Stroke = System.Windows.Media.Brushes.Lime;
                        return this;
                    }
                }
                // Falls back to the base class's result area. A miss clears the result flag and
                // the selected anchor and returns null.
                if (ResultHitTest(point))
                {
                    resultSelected = true;
                    return this;
                }
                else
                {
                    resultSelected = false;
                    selectedAnchor = null;
                    resultSelected = false;
                    return null;
                }
            }
        }

        public override void AddAnchor(Point point)
        {
            // Fills the first slot and then the second. After both are set, further calls do
            // nothing.
            if (firstAnchor == null)
            {
                firstAnchor = new USMeasure.Anchor((float)point.X, (float)point.Y, anchorType);
                // Each anchor gets its own 30×30 Image elements sharing the bitmap source, so no
                // element is shared between anchors.
                Image AnchorBitmaP1 = new Image();
                AnchorBitmaP1.Width = 30;
                AnchorBitmaP1.Height = 30;
                AnchorBitmaP1.Source = (BitmapImage)AnchorBitmap.Source;
                firstAnchor.AnchorBitmap = AnchorBitmaP1;

                Image selectedAnchor1 = new Image();
                selectedAnchor1.Width = 30;
                selectedAnchor1.Height = 30;
                selectedAnchor1.Source = (BitmapImage)SelectedAnchorBitmap.Source;
                firstAnchor.SelectedAnchorBitmap = selectedAnchor1;

                selectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new USMeasure.Anchor((float)point.X, (float)point.Y, anchorType);

                Image AnchorBitmaP2 = new Image();
                AnchorBitmaP2.Width = 30;
                AnchorBitmaP2.Height = 30;
                AnchorBitmaP2.Source = (BitmapImage)AnchorBitmap.Source;
                secondAnchor.AnchorBitmap = AnchorBitmaP2;

                Image selectedAnchor2 = new Image();
                selectedAnchor2.Width = 30;
                selectedAnchor2.Height = 30;
                selectedAnchor2.Source = (BitmapImage)SelectedAnchorBitmap.Source;
                secondAnchor.SelectedAnchorBitmap = selectedAnchor2;

                selectedAnchor = null;
            }
        }

        /// <summary>
        /// Replaces only the normal image of each placed anchor. The selected images created in
        /// AddAnchor stay as they were.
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

        public override USMeasure.Anchor GetSelectedAnchor()
        {
            return selectedAnchor;
        }

        public override bool IsTrace()
        {
            return false;
        }

        public override bool IsCreateYet()
        {
            // True only when both anchors exist.
            if (firstAnchor != null && secondAnchor != null)
            {
                return true;
            }
            else
                return false;
        }

        public override void Deselect()
        {
            // Puts both guide lines back to their unselected white colour. HitTest turns them
            // lime.
            firstdashLineHorizontal.Stroke = System.Windows.Media.Brushes.White;
            seconddashLineHorizontal.Stroke = System.Windows.Media.Brushes.White;
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Removes children from index 1 on, so the child at index 0 is always kept. Grids are not
        /// removed.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                // Iterates backwards so that each RemoveAt does not shift indices that have not
                // been visited yet.
                for (int i = canvas.Children.Count - 1; i >= 1; i--)
                {
                    if (!(canvas.Children[i] is Grid))
                    {
                        canvas.Children.RemoveAt(i);
                    }
                }
            }
            else
            {
                return;
            }
        }

        #endregion
    }
}
