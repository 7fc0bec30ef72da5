/*
 * Turns a two-anchor length from CalcLength into a label showing the length, a gestational age
 * looked up in CRL_GA and an expected date derived from that age. DrawResult places the
 * measureInfo label, calls measureGaCRL to fill stringGA and stringEDD, and then builds the label
 * text from them. HitTest stores what a point hit in IsHitlabel, selectedAnchor and
 * resultSelected. Deselect clears these, and Clear strips the canvas back to its first child and
 * any Grids.
 */
using ManagedWifi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace ZalteTro_CS
{
    public class USMeasureCRL : USMeasureLength
    {
        /// <summary>
        /// Both strings are filled by measureGaCRL and read by DrawResult in the same call.
        /// </summary>
        protected String stringGA;
        protected String stringEDD;
        private bool IsHitlabel = false;
        protected void measureGaCRL(float CRL)
        {
            String sga = "-";
            long w = 0;
            long d = 0;

            // The length is multiplied by 10 before the lookup, so CRL_GA's first column is in
            // tenths: a 12.0 reading is looked up as 120. A negative result, as in the first and
            // last rows, gives dashes for both the age and the date.
            int gas = CalGA(CRL*10f, CRL_GA);
            if (gas < 0)
            {
                stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":-";
                stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":-";
                return;
            }
            w = gas / 10;
            d = gas % 10;
            // Unlike the BPD label, this adds a leading space and a plus sign: a result of 74
            // gives " 7w+4d".
            sga = " " + w.ToString() + "w+" + d.ToString() + "d";
            DateTime host_time = System.DateTime.Now;
            DateTime host_new_time = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            var ticks = host_time.Subtract(host_new_time).Ticks;
            // Milliseconds of now plus the remaining days ((40 - w) * 7 - d), then multiplied by
            // 10000 back into ticks through the appended "0000". For w = 7, d = 4 that is 227
            // days, or 19,612,800,000 ms. Because the epoch base is subtracted above and added
            // back below, the date is simply now plus 227 days.
            long edd_ = long.Parse((ticks / 10000 + ((40L - w) * 7L - d) * 24L * 60L * 60L * 1000L).ToString() + "0000");
            var ts = new TimeSpan(edd_);
            var edd_time = host_new_time.Add(ts);
            var edd = edd_time.ToString("yyyy-M-d");

            stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":" + sga;
            stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":" + edd;
        }

        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(this.measureInfo, this.resultRect.left); 
            Canvas.SetTop(this.measureInfo, this.resultRect.top + 90);
            // Has to precede the next line, which reads stringGA and stringEDD; CalcLength is
            // evaluated again there for the length shown with two decimals.
            measureGaCRL(this.CalcLength());  //计算孕龄
            measureInfo.Content =ZalteTro_CS.Properties.Resources.Meas_info_GA_CRL + ":" + this.CalcLength().ToString("0.00mm") + "\r\n" + this.stringGA + "\r\n" + this.stringEDD;  //长度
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
            try
            {
                measureInfo.AnchorImage = (System.Windows.Media.ImageSource)this.AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }
        public override USMark HitTest(System.Windows.Point point)
        { 
            // The label is tested first, then the second anchor, then the first anchor, then the
            // result area; the first match wins. A label hit leaves selectedAnchor and
            // resultSelected unchanged.
            if (point.X > Canvas.GetLeft(this.measureInfo) && point.X < Canvas.GetLeft(this.measureInfo) + this.measureInfo.ActualWidth && point.Y > Canvas.GetTop(this.measureInfo) && point.Y < Canvas.GetTop(this.measureInfo) + this.measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
            }
            if (this.secondAnchor != null)
            {
                this.selectedAnchor = this.secondAnchor.HitTest(point);
                if (this.selectedAnchor != null)
                {
                    return this;
                }
            }
            if (this.firstAnchor != null)
            {
                this.selectedAnchor = this.firstAnchor.HitTest(point);
                if (this.selectedAnchor != null)
                {
                    return this;
                }
            }
            if (this.ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }
            // Reached only when nothing was hit, so both selection fields are cleared before the
            // null return.
            this.resultSelected = false;
            this.selectedAnchor = null;
            this.resultSelected = false;
            return null;
        }

        public override void Deselect()
        {
            IsHitlabel = false;
            this.selectedAnchor = null;
            this.resultSelected = false;
        }

        /// <summary>
        /// Removes children from index 1 onward. Child 0 and any Grid are kept.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                // Iterates from the end so that RemoveAt never shifts a child that is still to be
                // examined.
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
        /// The second column is weeks*10+days as measureGaCRL decodes it, so days run 0 to 6 and 66
        /// is followed by 70. The values run from 62 (6w2d) to 140 (14w0d) between two rows of -1.
        /// </summary>
        public static int[][] CRL_GA = new int[][] {
            new int[] {50, -1 },
            new int[] { 55 , 62 },
            new int[] {60,63 },
            new int[] {65,64 },
            new int[] {75,65 },
            new int[] {80,66 },
            new int[] {90,70 },
            new int[] { 95 , 71 },
            new int[] { 100 , 72 },
            new int[] {110,73 },
            new int[] {120,74 },
            new int[] {130,75 },
            new int[] {140,76 },
            new int[] { 150 , 80 },
            new int[] { 160 , 81 },
            new int[] { 170 , 82 },
            new int[] {180,83 },
            new int[] {190,84 },
            new int[] {200,85 },
            new int[] {210,86 },
            new int[] { 220 , 90 },
            new int[] { 230 , 91 },
            new int[] { 240 , 92 },
            new int[] { 250 , 93 },
            new int[] {260,94 },
            new int[] {300,100 },
            new int[] {320,101 },
            new int[] {330,102 },
            new int[] {340,103 },
            new int[] { 360 , 104 },
            new int[] { 370 , 105 },
            new int[] { 390 , 106 },
            new int[] {400,110 },
            new int[] {420,111 },
            new int[] {430,112 },
            new int[] {450,113 },
            new int[] { 460 , 114 },
            new int[] { 480 , 115 },
            new int[] { 500 , 116 },
            new int[] {510,120 },
            new int[] {530,121 },
            new int[] {550,122 },
            new int[] {570,123 },
            new int[] { 590 , 124 },
            new int[] { 610 , 125 },
            new int[] { 630 , 126 },
            new int[] {640,130 },
            new int[] {660,131 },
            new int[] {680,132 },
            new int[] {700,133 },
            new int[] { 720 , 134 },
            new int[] { 740 , 135 },
            new int[] { 760 , 136 },
            new int[] { 780 , 140 },
            new int[] { 800 , -1 }
        };
    }
}
