/*
 * Measures an ellipse, turns its approximate perimeter into a table-based estimate, and shows the
 * perimeter plus two derived text lines in the measure's label. DrawResult reads the ellipse size
 * and scales the perimeter. It then runs the perimeter through CalGA against AC_GA, and
 * measureGaAC fills stringGA and stringEDD before the label text is built. HitTest checks the
 * label, then the third, second and first anchors, then the result rectangle, and records which of
 * them was hit.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalteTro_CS;
using ZalteTro_CS.Properties;
using static ZalteTro_CS.USMeasure;

namespace ZalteTro_CS
{
    public class USMeasureAC : USMeasureArea
    {
        public USMeasureAC()
        {
        }

        /// <summary>
        /// CalGA matches the perimeter against the first column. measureGaAC splits the second
        /// column into whole tens and a remainder, so 170 prints as 17w+0d. The -1 rows at both
        /// ends make values nearest the table edges print as a dash.
        /// </summary>
        public static int[][] AC_GA = new int[][]{
        new int[] {86, -1},
        new int[] {96, 150},
        new int[] {104, 160},
        new int[] {118, 170},
        new int[] {128, 180},
        new int[] {139, 190},
        new int[] {150, 200},
        new int[] {164, 210},
        new int[] {174, 220},
        new int[] {184, 230},
        new int[] {194, 240},
        new int[] {208, 250},
        new int[] {218, 260},
        new int[] {228, 270},
        new int[] {238, 280},
        new int[] {248, 290},
        new int[] {258, 300},
        new int[] {268, 310},
        new int[] {278, 320},
        new int[] {288, 330},
        new int[] {298, 340},
        new int[] {308, 350},
        new int[] {318, 360},
        new int[] {328, 370},
        new int[] {338, 380},
        new int[] {348, 390},
        new int[] {358, 400},
        new int[] {368, -1}
    };


        protected string stringGA;
        protected string stringEDD;
        private bool IsHitlabel = false;

        const double r2d = 180.0 / Math.PI;

        protected void measureGaAC(float AC)
        {
            String str_ga = "-";
            long ga_week = 0;
            long ga_day;

            // A negative result sets both lines to a dash and skips the date. This covers the -1
            // edge rows and any value outside 86..368.
            int GAIndex = CalGA(AC, AC_GA);
            if (GAIndex < 0)
            {
                this.stringGA = Resources.Meas_info_GA + ":-";
                this.stringEDD = Resources.Meas_info_EDD + ":-";

                return;
            }

            // Integer division and remainder: 236 gives 23 and 6.
            ga_week = GAIndex / 10;
            ga_day = GAIndex % 10;


            str_ga = " "+ga_week + "w+" + ga_day + "d";

            DateTime showDT2 = DateTime.Now;
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan ts = showDT2.Subtract(dtStart);
            // Works in milliseconds since dtStart, adds (40 − weeks) weeks and subtracts the day
            // remainder. Appending "0000" to the decimal string multiplies the sum by 10,000,
            // which turns milliseconds into ticks. Because endTime adds these ticks back onto
            // dtStart, the result is the current time plus that offset; for example, 17w+0d lands
            // 23 weeks from now.
            long Total = long.Parse(Convert.ToString((ts.Ticks / 10000 + (40 - ga_week) * 7 * 24 * 60 * 60 * 1000 - ga_day * 24 * 60 * 60 * 1000) + "0000"));
            TimeSpan traceTime = new TimeSpan(Total);
            DateTime endTime = dtStart.Add(traceTime);

            String mm2 = endTime.ToString("yyyy-M-d");
            this.stringGA = Resources.Meas_info_GA + ":" + str_ga;
            this.stringEDD = Resources.Meas_info_EDD + ":" + mm2;
        }

        override protected void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 90);

            // update Result
            double dbA = 0;
            double dbB = 0;
            // The longer side becomes the semi-major axis a and the shorter one b, so swapping
            // width and height gives the same result.
            if (ellipse.Width >= ellipse.Height)
            {
                dbA = ellipse.Width / 2;
                dbB = ellipse.Height / 2;
            }
            else
            {
                dbB = ellipse.Width / 2;
                dbA = ellipse.Height / 2;
            }

            // Uses the perimeter approximation 2πb + 4(a − b). A 100×60 ellipse gives a = 50 and b
            // = 30, so 188.50 + 80 = 268.50 before scaling.
            double AC = 2 * Math.PI *dbB + 4*(dbA -dbB);
            
            // scale converts canvas units into the value the label prints with the mm suffix.
            AC = AC * Convert.ToDouble(scale);

            float ac1 = Convert.ToSingle(AC);
            this.measureGaAC(ac1);

            measureInfo.Content=Resources.Meas_info_AC + ":" + AC.ToString("0.00mm") + "\r\n" + stringGA + "\r\n" + stringEDD;
           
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

            // If no anchor image was set, AnchorBitmap is null and the exception is swallowed, so
            // the label keeps whatever image it had.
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

        /// <summary>
        /// A label hit selects the mark without touching selectedAnchor. Each anchor probe
        /// overwrites selectedAnchor, so a miss on one anchor clears it before the next anchor is
        /// tried.
        /// </summary>
        override public USMark HitTest(Point point)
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

        public override void Deselect()
        {
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        public void DrawPath()
        {
            PathGeometry pathGeometry = new PathGeometry();
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
            path.Stroke = Brushes.Red;
            path.StrokeThickness = 1;
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            LineSegment lineSegment = new LineSegment(new Point(10, 10), true);
            pathSegmentCollection.Add(lineSegment);
            lineSegment = new LineSegment(new Point(10, 222), true);
            pathSegmentCollection.Add(lineSegment);
            lineSegment = new LineSegment(new Point(222, 222), true);
            pathSegmentCollection.Add(lineSegment);
            lineSegment = new LineSegment(new Point(222, 10), true);
            pathSegmentCollection.Add(lineSegment);
            EllipseGeometry ellipseGeometry = new EllipseGeometry();
        }
        public override void Clear(Canvas canvas)
        {
             // Removes canvas children one at a time from the end down to index 1, skipping index 0.
             // Grids are kept in place.
             for (int i = canvas.Children.Count - 1; i >= 1; i--)
             {
                 if(!(canvas.Children[i] is Grid))
                 {
                     canvas.Children.Remove(canvas.Children[i]);
                 }
             }
        }
    }
}
