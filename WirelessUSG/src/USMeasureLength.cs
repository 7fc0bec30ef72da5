/*
 * Measures the straight distance between two anchors placed by successive AddAnchor calls and
 * draws it on a WPF Canvas. Draw puts a red line between the anchors once both exist, draws each
 * anchor in its selected or normal state, then calls the virtual DrawResult. DrawResult positions
 * a label 90 units below the top of resultRect and fills it with the scaled length from
 * CalcLength. HitTest records whether the label, an anchor or the result area was hit, and that
 * state steers the next Draw: selectedAnchor picks which anchor draws as selected, and IsHitlabel
 * colours the label and shows its close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ZalteTro_CS
{
    public class USMeasureLength : USMeasure
    {
        /// <summary>
        /// One Line and one label per measure, reused across draws and added to the canvas only if
        /// absent.
        /// </summary>
        public Line line = new Line();

        public TextboxDel measureInfo = new TextboxDel();

        protected Anchor firstAnchor = null;

        protected Anchor secondAnchor = null;

        /// <summary>
        /// Set by HitTest to whatever an anchor's HitTest returned, and cleared by AddAnchor,
        /// Deselect and a complete miss.
        /// </summary>
        protected Anchor selectedAnchor = null;

        /// <summary>
        /// Private, so a subclass that overrides DrawResult cannot read it and must keep its own
        /// flag.
        /// </summary>
        private bool IsHitlabel;

        public override void Draw(Canvas canvas, object obj = null)
        {
            if(firstAnchor != null && secondAnchor != null)
            {
                // Any exception while setting up the line is swallowed; the anchors and the label
                // are still drawn.
                try
                {
                    line.X1 = firstAnchor.positionX;
                    line.Y1 = firstAnchor.positionY;
                    line.X2 = secondAnchor.positionX;
                    line.Y2 = secondAnchor.positionY;
                    // Z-index -1 places the line above the label, which uses -2.
                    Panel.SetZIndex(line, -1);
                    line.Stroke = Brushes.Red;
                    line.StrokeThickness = 2.0;
                    if (!canvas.Children.Contains(line))
                    {
                        canvas.Children.Add(line);
                    }
                }
                catch (Exception) { }
                
            }
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == selectedAnchor);
            }
            DrawResult(canvas);
        }

        public virtual void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 90f);
            measureInfo.Content = ZalteTro_CS.Properties.Resources.Meas_info_LENGTH + "：" + CalcLength().ToString("0.00mm");
            Panel.SetZIndex(measureInfo, -2);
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
            catch (Exception)
            {
            }
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }

        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a Label whose Parent is a Canvas or null; any other parent type
            // makes the cast throw.
            Canvas canvas = (Canvas)((Label)sender).Parent;
            if (canvas == null)
            {
                return;
            }
            Clear(canvas);
        }

        public override void AddAnchor(Point point)
        {
            // The first call fills firstAnchor and the second fills secondAnchor; later calls do
            // nothing.
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);
                Image anchorImg = new Image();
                anchorImg.Width = 30.0;
                anchorImg.Height = 30.0;
                // Each anchor gets its own 30×30 Image pair sharing the measure's current bitmap
                // sources. The cast throws InvalidCastException if a source is not a BitmapImage.
                BitmapImage bitmapImg = (BitmapImage)AnchorBitmap.Source;
                anchorImg.Source = bitmapImg;
                firstAnchor.AnchorBitmap = anchorImg;
                Image selectedAnchorImg = new Image();
                selectedAnchorImg.Width = 30.0;
                selectedAnchorImg.Height = 30.0;
                BitmapImage selectedBitmapImg = (BitmapImage)SelectedAnchorBitmap.Source;
                selectedAnchorImg.Source = selectedBitmapImg;
                firstAnchor.SelectedAnchorBitmap = selectedAnchorImg;
                selectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);
                Image anchorImg = new Image();
                anchorImg.Width = 30.0;
                anchorImg.Height = 30.0;
                BitmapImage bitmapImg = (BitmapImage)AnchorBitmap.Source;
                anchorImg.Source = bitmapImg;
                secondAnchor.AnchorBitmap = anchorImg;
                Image selectedAnchorImg = new Image();
                selectedAnchorImg.Width = 30.0;
                selectedAnchorImg.Height = 30.0;
                BitmapImage selectedBitmapImg = (BitmapImage)SelectedAnchorBitmap.Source;
                selectedAnchorImg.Source = selectedBitmapImg;
                secondAnchor.SelectedAnchorBitmap = selectedAnchorImg;
                selectedAnchor = null;
            }
        }

        public override bool IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                return true;
            }
            return false;
        }

        public override USMark HitTest(Point point)
        {
            // Bounds come from the label's canvas position and rendered size. Before the label has
            // been laid out, ActualWidth and ActualHeight are 0 and it cannot be hit.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            // The second anchor is tested before the first, so where the two overlap the second
            // one is selected.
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
            resultSelected = false;
            selectedAnchor = null;
            resultSelected = false;
            return null;
        }

        public override void Deselect()
        {
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        public override void SetAnchorBitmap( Image bitmap, Image selectedBitmap)
        {
            // Only the normal image of existing anchors is replaced; their SelectedAnchorBitmap
            // keeps the image set when they were added.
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

        protected float CalcLength()
        {
            float result = 0f;
            if (firstAnchor != null && secondAnchor != null)
            {
                float dx = firstAnchor.positionX - secondAnchor.positionX;
                float dy = firstAnchor.positionY - secondAnchor.positionY;
                // Euclidean distance in canvas units times scale. For example, anchors at (0,0)
                // and (30,40) are 50 apart, and with scale 0.2 the label shows 10.00mm. The result
                // is 0 until both anchors exist.
                result = (float)Math.Sqrt(dx * dx + dy * dy) * scale;
            }
            return result;
        }

        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Removes canvas children from index 1 onward, skipping any Grid.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                // Iterating from the end keeps the remaining indices valid during removal. Every
                // non-Grid child after index 0 is removed, not just this measure's line and label.
                for (int i = canvas.Children.Count - 1; i >= 1; i--)
                {
                    if (!(canvas.Children[i] is Grid))
                    {
                        canvas.Children.RemoveAt(i);
                    }
                }
                return;
            }
            else
                return;
        }
     
    }
}
