/*
 * Estimates a head circumference from the ellipse of an inherited area measure and shows it with a
 * gestational age and a delivery date. DrawResult reads the ellipse's width and height as
 * semi-axes, turns them into a scaled perimeter and passes that to measureGaHC. measureGaHC looks
 * the value up in HC_GA through CalGA and fills stringGA and stringEDD, and only then is the label
 * text built from them. HitTest checks the label and three anchors and keeps IsHitlabel for the
 * next DrawResult to colour the label, while Deselect clears it. Clear strips the canvas back to
 * its first child and any Grids.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalteTro_CS
{
    /// <summary>
    /// Ellipse measure whose perimeter gives a head circumference used to look up gestational age
    /// in HC_GA.
    /// </summary>
    public class USMeasureHC : USMeasureArea
    {
        private const double r2d = 57.29577951308232;

        private double Distance = 10.0;

        /// <summary>
        /// Rows pair a circumference with an age code of weeks*10 + days, e.g. 175 maps to 200,
        /// which is 20w0d. The -1 rows bound the table.
        /// </summary>
        public static int[][] HC_GA = new int[31][]
        {
        new int[2]{70, -1},
        new int[2]{80, 130},
        new int[2]{90, 140},
        new int[2]{105, 150},
        new int[2]{121, 160},
        new int[2]{135, 170},
        new int[2]{149, 180},
        new int[2]{163, 190},
        new int[2]{175, 200},
        new int[2]{188, 210},
        new int[2]{199, 220},
        new int[2]{210, 230},
        new int[2]{221, 240},
        new int[2]{231, 250},
        new int[2]{241, 260},
        new int[2]{251, 270},
        new int[2]{261, 280},
        new int[2]{269, 290},
        new int[2]{277, 300},
        new int[2]{285, 310},
        new int[2]{293, 320},
        new int[2]{301, 330},
        new int[2]{309, 340},
        new int[2]{316, 350},
        new int[2]{323, 360},
        new int[2]{330, 370},
        new int[2]{337, 380},
        new int[2]{344, 390},
        new int[2]{350, 400},
        new int[2]{356, 410},
        new int[2]{366, -1}
        };
        /// <summary>
        /// Filled by measureGaHC and read by DrawResult right after.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;
        /// <summary>
        /// Read by DrawResult to choose the label colour; set by HitTest and cleared by Deselect.
        /// </summary>
        private bool IsHitlabel;

        /// <summary>
        /// A negative CalGA code writes "-" for both strings. Otherwise the code is split into
        /// weeks and days, and the date is the current time plus the days left to 40 weeks.
        /// </summary>
        protected void measureGaHC(float HC)
        {
            string sga = "-";
            long w = 0L;
            int gas = CalGA(HC, HC_GA);
            if (gas < 0)
            {
                stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":-";
                stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":-";
                return;
            }
            // For 200, w is 20 and d is 0, so the age reads " 20w+0d".
            w = gas / 10;
            int d = gas % 10;
            sga = " " + w + "w+" + d + "d";
            DateTime now = DateTime.Now;
            DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan timeSpan = now.Subtract(epoch);
            // Adds the days left until 40 weeks to now, in milliseconds, then appends "0000" to
            // get ticks. For 20w0d that is 140 days.
            long edd_ = long.Parse(timeSpan.Ticks / 10000 + ((40 - w) * 7 - d) * 24 * 60 * 60 * 1000 + "0000");
            // Adding back to the same epoch gives the current time moved by the remaining days,
            // less any part below a millisecond.
            TimeSpan ts = new TimeSpan(edd_);
            DateTime edd_time = epoch.Add(ts);
            // Month and day are not zero padded.
            string edd = edd_time.ToString("yyyy-M-d");
            stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":" + sga;
            stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":" + edd;
        }

        protected override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            // The label sits at the left edge of resultRect, 90 units below its top.
            Canvas.SetTop(measureInfo, resultRect.top + 90f);
            double dbA = 0.0;
            double dbB = 0.0;
            // dbA is always the larger semi-axis and dbB the smaller, whichever way the ellipse
            // is drawn.
            if (ellipse.Width >= ellipse.Height)
            {
                dbA = ellipse.Width / 2.0;
                dbB = ellipse.Height / 2.0;
            }
            else
            {
                dbB = ellipse.Width / 2.0;
                dbA = ellipse.Height / 2.0;
            }
            // Perimeter estimate 2πb + 4(a-b), then scaled. For a=50 and b=40 at scale 1: 251.33 +
            // 40 = 291.33. A circle gives exactly 2πr.
            double HC = (2.0 * Math.PI * dbB + 4.0 * (dbA - dbB)) * scale;
            // CalGA takes a float, while the label below prints the unrounded double HC.
            float hC = Convert.ToSingle(HC);
            // Must run before the label text is built, since that text reads stringGA and
            // stringEDD.
            measureGaHC(hC);
            measureInfo.Content = ZalteTro_CS.Properties.Resources.Meas_info_GA_HC + ":" + HC.ToString("0.00mm") + "\r\n" + stringGA + "\r\n" + stringEDD;
            // Z index -2 puts the label behind elements with a higher z index.
            Panel.SetZIndex(measureInfo, -2);
            // IsHitlabel comes from the last HitTest or Deselect: the label is green with a close
            // button when it was hit.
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
            // An exception from reading AnchorBitmap.Source, such as a null AnchorBitmap, is
            // dropped and the old AnchorImage stays.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }
            // Added to the canvas once; later draws only update it.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// The third anchor is tested before the second and first, and all of them after the label.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // The bounds are strict, so a point on the label's edge misses. ActualWidth and
            // ActualHeight stay 0 until layout, so an unrendered label is never hit.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            // Each anchor's result overwrites selectedAnchor, so a miss leaves it null before the
            // next anchor is tried.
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
            // Tried only after all three anchors miss.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            // Returning null sends USMeasureGroup.HitTest on to its next measure.
            selectedAnchor = null;
            resultSelected = false;
            return null;
        }

        public override void Deselect()
        {
            // The label's colour and close button change only at the next DrawResult.
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        public void DrawPath()
        {
            Path path = new Path();
            path.Stroke = Brushes.Red;
            path.StrokeThickness = 1.0;
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            pathSegmentCollection.Add(new LineSegment(new Point(10.0, 10.0), isStroked: true));
            pathSegmentCollection.Add(new LineSegment(new Point(10.0, 222.0), isStroked: true));
            pathSegmentCollection.Add(new LineSegment(new Point(222.0, 222.0), isStroked: true));
            pathSegmentCollection.Add(new LineSegment(new Point(222.0, 10.0), isStroked: true));
        }

        /// <summary>
        /// Drops the children from index 1 onward unless they are Grids; index 0 stays.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // Walks backwards so each removal shifts only children already visited; e.g. [A, B,
            // Grid, C] drops C, then B, and keeps A and the Grid. Every non-Grid child past index
            // 0 goes, not only this measure's own.
            if (canvas.Children.Count > 1)
            {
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
