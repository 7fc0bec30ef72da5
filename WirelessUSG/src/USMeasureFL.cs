/*
 * Extends the two-anchor length measure so its label also shows values derived from the measured
 * length. DrawResult passes the length to measureFL, which looks it up through CalGA against the
 * FL_GA table and fills stringGA and stringEDD. DrawResult then builds the label text from those
 * strings. HitTest and Deselect are overridden so they set this class's own IsHitlabel flag, which
 * is the flag DrawResult reads to colour the label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalteTro_CS
{
    public class USMeasureFL : USMeasureLength
    {
       
        /// <summary>
        /// Thirty rows of two values. The first column rises from 11 to 75 and the second from 130
        /// to 400 in steps of 10, with -1 in the second column of the first and last rows. It is
        /// used only as the second argument to CalGA.
        /// </summary>
        public static int[][] FL_GA = new int[30][]
        {
        new int[2]{11, -1},
        new int[2]{12, 130},
        new int[2]{14, 140},
        new int[2]{17, 150},
        new int[2]{21, 160},
        new int[2]{25, 170},
        new int[2]{27, 180},
        new int[2]{30, 190},
        new int[2]{33, 200},
        new int[2]{36, 210},
        new int[2]{39, 220},
        new int[2]{41, 230},
        new int[2]{44, 240},
        new int[2]{46, 250},
        new int[2]{48, 260},
        new int[2]{51, 270},
        new int[2]{53, 280},
        new int[2]{55, 290},
        new int[2]{57, 300},
        new int[2]{59, 310},
        new int[2]{61, 320},
        new int[2]{63, 330},
        new int[2]{65, 340},
        new int[2]{67, 350},
        new int[2]{69, 360},
        new int[2]{71, 370},
        new int[2]{72, 380},
        new int[2]{73, 390},
        new int[2]{74, 400},
        new int[2]{75, -1}
        };
        protected string stringGA;
        protected string stringEDD;
        /// <summary>
        /// Separate from the base class's private flag of the same name; set by this class's
        /// HitTest and cleared by its Deselect.
        /// </summary>
        private bool IsHitlabel;

        protected void measureFL(float FL)
        {
            string sga = "-";
            long w = 0L;
            long d = 0L;
            int gas = CalGA(FL, FL_GA);
            // A negative CalGA result leaves both lines ending in ":-" and skips the date
            // calculation.
            if (gas < 0)
            {
                stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":-";
                stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":-";
                return;
            }
            // The result is split into tens and units, e.g. 254 gives w = 25, d = 4 and the text
            // "25w4d".
            w = gas / 10;
            d = gas % 10;
            sga = w + "w" + d + "d";
            DateTime now = DateTime.Now;
            DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan timeSpan = now.Subtract(epoch);
            // Adds ((40 - w) * 7 - d) days, in milliseconds, to the milliseconds since the local
            // epoch. Appending "0000" and parsing then multiplies by 10000 to get ticks. For w =
            // 25, d = 4 that is 101 days after now; sub-millisecond ticks are dropped by the
            // division.
            long edd_ = long.Parse(timeSpan.Ticks / 10000 + ((40 - w) * 7 - d) * 24 * 60 * 60 * 1000 + "0000");
            TimeSpan ts = new TimeSpan(edd_);
            DateTime edd_time = epoch.Add(ts);
            string edd = edd_time.ToString("yyyy-M-d");
            stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":" + sga;
            stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":" + edd;
        }

        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 90f);
            // measureFL must run before Content is built, because the text reads the stringGA and
            // stringEDD it has just set.
            measureFL(CalcLength());
            measureInfo.Content = ZalteTro_CS.Properties.Resources.Meas_info_GA_FL + ":" + CalcLength().ToString("0.00mm") + "\r\n" + stringGA + "\r\n" + stringEDD;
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
            // If reading AnchorBitmap throws, the exception is swallowed and the label keeps its
            // previous anchor image.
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

    
        public override USMark HitTest(Point point)
        {
            // The label is tested first, then the second anchor before the first, then the result
            // area. The first hit returns this measure.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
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


        /// <summary>
        /// Removes the canvas children from index 1 onward unless they are Grids; child 0 is always
        /// kept.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                // Walking backwards keeps the indices of children not yet visited stable as items
                // are removed. Every non-Grid child after the first goes, whichever measure added
                // it.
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
