/*
 * Measures a heart rate from two markers placed on the canvas: their horizontal distance divided
 * by timeScale gives a time span, and calcHeartbeat turns that into beats per minute. AddAnchor
 * takes the first two points as the first and second markers, and IsCreateYet reports when both
 * exist. Draw positions the markers and three dashed vertical guide lines, then calls DrawResult
 * for the label. HitTest picks the label, a marker or the result area and turns the guide lines
 * lime on a marker hit; Deselect turns them white and clears the selection that Draw and
 * DrawResult read.
 */
using ManagedWifi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Resources;

namespace ZalteTro_CS
{
    public class USMeasurePWHeartRate : USMeasure
    {
        /// <summary>
        /// This class keeps its own markers. firstAnchor and secondAnchor stay null until AddAnchor
        /// fills them, and selectedAnchor is the one Draw shows with its selected image.
        /// </summary>
        protected USMeasure.Anchor firstAnchor;
        protected USMeasure.Anchor secondAnchor;
        protected USMeasure.Anchor selectedAnchor;
        protected String stringVelocity;
        private bool IsHitlabel = false;

        /// <summary>
        /// Looks the value up in this class's own BPD_GA table and writes only stringVelocity. A
        /// negative result gives a dash; otherwise the label gets the packed weeks*10+days text, so
        /// 210 gives "21w0d".
        /// </summary>
        protected void measureGaBPD(float BPD)
        {
            String sga = "-";
            long w = 0;
            long d = 0;

            int gas = CalGA(BPD, BPD_GA);
            if (gas < 0)
            {
                stringVelocity = ZalteTro_CS.Properties.Resources.MeasureVelocity + ":-";
                return;
            }
            w = gas / 10;
            d = gas % 10;
            sga = w.ToString() + "w" + d.ToString() + "d";
            DateTime host_time = System.DateTime.Now;
            DateTime host_new_time = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            var ticks = host_time.Subtract(host_new_time).Ticks;
            long edd_ = long.Parse((ticks / 10000 + ((40L - w) * 7L - d) * 24L * 60L * 60L * 1000L).ToString() + "0000");
            var ts = new TimeSpan(edd_);
            var edd_time = host_new_time.Add(ts);
            var edd = edd_time.ToString("yyyy-M-d");

            stringVelocity = ZalteTro_CS.Properties.Resources.MeasureVelocity + ":" + sga;
        }

        /// <summary>
        /// Guide lines at the first marker, the midpoint and the second marker, each running from
        /// three fifths of the canvas height to the bottom. They start red, HitTest makes them lime
        /// and Deselect makes them white.
        /// </summary>
        private System.Windows.Shapes.Line firstdashLineVertical = new System.Windows.Shapes.Line()
        {
            StrokeDashArray = new DoubleCollection() { 1,1},
            Stroke = System.Windows.Media.Brushes.Red,
            StrokeThickness = 2,

        };
        private System.Windows.Shapes.Line middledashLineVertical = new System.Windows.Shapes.Line()
        {
            StrokeDashArray = new DoubleCollection() { 1,1},
            Stroke = System.Windows.Media.Brushes.Red,
            StrokeThickness = 2,

        };
        private System.Windows.Shapes.Line seconddashLineVertical = new System.Windows.Shapes.Line()
        {
            StrokeDashArray = new DoubleCollection() { 1,1},
            Stroke = System.Windows.Media.Brushes.Red,
            StrokeThickness = 2,

        };

        public override void Draw(Canvas canvas, object obj = null)
        {
            // The midpoint line is moved only when both markers exist; until then it keeps its
            // default zero coordinates.
            if (firstAnchor != null && secondAnchor != null)
            {
                try
                {
                    middledashLineVertical.X1 = (firstAnchor.positionX + secondAnchor.positionX) / 2;
                    middledashLineVertical.Y1 = canvas.ActualHeight*3/5 ;
                    middledashLineVertical.X2 = (firstAnchor.positionX + secondAnchor.positionX) / 2;
                    middledashLineVertical.Y2 = canvas.ActualHeight;
                }
                catch (Exception)
                {
                }
            }
            // Each line is added once, because adding an element that is already in the collection
            // throws.
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }
            if(!canvas.Children.Contains(middledashLineVertical))
            {
                canvas.Children.Add(middledashLineVertical);
            }
            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }
            if (firstAnchor != null)
            {
                // Passes whether this marker is the selected one, so it is drawn with the matching
                // image.
                firstAnchor.Draw(canvas, firstAnchor == this.selectedAnchor);
                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 =canvas.ActualHeight*3 /5 ;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == this.selectedAnchor);
                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5 ;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;
            }

            // Runs on every Draw, so the rate in the label follows the current marker positions.
            DrawResult(canvas);
        }

        /// <summary>
        /// Not an override here, unlike in the length measures. The label text is rebuilt from
        /// calcHeartbeat on each call, so it reads 0bpm until both markers exist.
        /// </summary>
        public void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(this.measureInfo, this.resultRect.left);
            Canvas.SetTop(this.measureInfo, this.resultRect.top + 90);
            measureInfo.Content = ZalteTro_CS.Properties.Resources.MeasureHeartRate2 + ":\r\n" + calcHeartbeat().ToString("0bpm");
            // Z-index -2 keeps the label behind canvas children that use the default of 0.
            System.Windows.Controls.Panel.SetZIndex(measureInfo, -2);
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

            // Any exception from reading or casting AnchorBitmap.Source is ignored, so the label
            // is still added below.
            try
            {
                measureInfo.AnchorImage = (System.Windows.Media.ImageSource)AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }

        /// <summary>
        /// Returns 0 unless both markers exist. The order of the markers does not matter because of
        /// Math.Abs.
        /// </summary>
        protected float calcHeartbeat()
        {
            float heartBeat = 0.0f;
            if (firstAnchor != null && secondAnchor != null)
            {
                float time = (float)(Math.Abs(firstAnchor.positionX - secondAnchor.positionX) /
                                        timeScale);
                // Example: a span of 0.8 gives 2 / 0.8 * 60 = 150; the "0bpm" format rounds. When
                // both markers share an X, time is 0 and float division gives Infinity rather than
                // throwing.
                heartBeat = ((2.0f/1.0f) / time) * 60.0f;
            }
            return heartBeat;
        }

        public override USMark HitTest(System.Windows.Point point)
        {
            // Tested before the markers, with strict bounds. A label hit returns without changing
            // the guide line colours or selectedAnchor.
            if (point.X > Canvas.GetLeft(this.measureInfo) && point.X < Canvas.GetLeft(this.measureInfo) + this.measureInfo.ActualWidth && point.Y > Canvas.GetTop(this.measureInfo) && point.Y < Canvas.GetTop(this.measureInfo) + this.measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
            }
            // The second marker is tested first, so where the two overlap it wins. A hit on either
            // marker turns all three guide lines lime.
            if (secondAnchor != null)
            {
                selectedAnchor = secondAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    firstdashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    middledashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    seconddashLineVertical .Stroke = System.Windows.Media.Brushes.Lime;

                    return this;
                }
            }

           
            if (firstAnchor != null)
            {
                selectedAnchor =firstAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    firstdashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    middledashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    seconddashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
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

        public override void AddAnchor(System.Windows.Point point)
        {
            // The first call creates firstAnchor, the second creates secondAnchor, and later calls
            // change nothing. Each marker gets its own 30x30 Image elements wrapping the shared
            // normal and selected sources. Both sources must be BitmapImage, or the casts throw.
            if (firstAnchor == null)
            {
                firstAnchor = new USMeasure.Anchor((float)point.X, (float)point.Y, anchorType);
                var bCopy = new System.Windows.Controls.Image();
                bCopy.Width = 30;
                bCopy.Height = 30;
                BitmapImage bitmp = (BitmapImage)AnchorBitmap.Source;
                bCopy.Source = bitmp;
                firstAnchor.AnchorBitmap = bCopy;
                var sbCopy = new System.Windows.Controls.Image();
                sbCopy.Width = 30;
                sbCopy.Height = 30;
                BitmapImage sbitmp = (BitmapImage)SelectedAnchorBitmap.Source;
                sbCopy.Source = sbitmp;
                firstAnchor.SelectedAnchorBitmap = sbCopy;
                selectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new USMeasure.Anchor((float)point.X, (float)point.Y, anchorType);
                var bCopy = new System.Windows.Controls.Image();
                bCopy.Width = 30;
                bCopy.Height = 30;
                BitmapImage bitmp = (BitmapImage)AnchorBitmap.Source;
                bCopy.Source = bitmp;
                secondAnchor.AnchorBitmap = bCopy;
                var sbCopy = new System.Windows.Controls.Image();
                sbCopy.Width = 30;
                sbCopy.Height = 30;
                BitmapImage sbitmp = (BitmapImage)SelectedAnchorBitmap.Source;
                sbCopy.Source = sbitmp;
                secondAnchor.SelectedAnchorBitmap = sbCopy;
                selectedAnchor = null;
            }
        }

        public override void SetAnchorBitmap(System.Windows.Controls.Image bitmap, System.Windows.Controls.Image selectedBitmap)
        {
            // AnchorBitmap is read after the base call, so existing markers get fresh 30x30 images
            // built from whatever source the base stored.
            base.SetAnchorBitmap(bitmap, selectedBitmap);
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = new System.Windows.Controls.Image { Width = 30, Height = 30, Source = AnchorBitmap.Source };
            }
            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = new System.Windows.Controls.Image { Width = 30, Height = 30, Source = AnchorBitmap.Source };
            }
        }

        public override USMeasure.Anchor GetSelectedAnchor()
        {
            return this.selectedAnchor;
        }

        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// True once both markers are placed; from then on AddAnchor ignores further points.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Besides clearing the selection fields, this restores the guide lines to white.
        /// </summary>
        public override void Deselect()
        {
            firstdashLineVertical.Stroke = System.Windows.Media.Brushes.White;
            middledashLineVertical.Stroke = System.Windows.Media.Brushes.White;
            seconddashLineVertical.Stroke = System.Windows.Media.Brushes.White;
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Removes the canvas children from index 1 onward. Child 0 is always kept. Grids are not
        /// removed.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                // Counts down from the last child so that RemoveAt does not shift children that
                // are still to be checked.
                for (int i = canvas.Children.Count - 1; i >= 1; i--)
                {
                    if (!(canvas.Children[i] is System.Windows.Controls.Grid))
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

        /// <summary>
        /// Uses the same packing that measureGaBPD reads: the second column is weeks*10+days, from
        /// 130 (13w0d) to 400 (40w0d), with -1 in the first and last rows.
        /// </summary>
        public static int[][] BPD_GA = new int[][]
        {
            new int[] {23,-1},
            new int[] {26,130 },
            new int[] {29,140 },
            new int[] {32,150 },
            new int[] {36,160 },
            new int[] {39,170 },
            new int[] {43,180 },
            new int[] {46,190 },
            new int[] {49,200 },
            new int[] {52,210 },
            new int[] {55,220 },
            new int[] {58,230 },
            new int[] {61,240 },
            new int[] {64,250 },
            new int[] {67,260 },
            new int[] {70,270 },
            new int[] {72,280 },
            new int[] {75,290 },
            new int[] {78,300 },
            new int[] {80,310 },
            new int[] {82 , 320},
            new int[] {84 , 330},
            new int[] {86 , 340},
            new int[] {87 , 350},
            new int[] {88 , 360},
            new int[] {89 , 370},
            new int[] {90 , 380},
            new int[] {91 , 390},
            new int[] {92 , 400},
            new int[] {93,-1}
        };
        /// <summary>
        /// Created with the instance. DrawResult places, fills and adds it to the canvas, and
        /// HitTest tests points against its bounds.
        /// </summary>
        public TextboxDel measureInfo=new TextboxDel();
    }
}
