/*
 * Turns a two-anchor length from CalcLength into a label showing the length, a gestational age
 * looked up in BPD_GA and an expected date derived from that age. DrawResult places the
 * measureInfo label, calls measureGaBPD to fill stringGA and stringEDD, and then writes them into
 * the label text. HitTest records whether a point fell on the label, an anchor or the result area
 * in IsHitlabel, selectedAnchor and resultSelected. Deselect resets them, and the next DrawResult
 * reads IsHitlabel to colour the label.
 */
using ManagedWifi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace ZalteTro_CS
{
    public class USMeasureBPD : USMeasureLength
    {
        protected String stringGA;
        protected String stringEDD;
        /// <summary>
        /// Set by HitTest when the point falls on the label and cleared by HitTest misses and
        /// Deselect; DrawResult reads it to show the label green with its close button.
        /// </summary>
        private bool IsHitlabel = false;
        protected void measureGaBPD(float BPD)
        {
            String sga = "-";
            long w = 0;
            long d = 0;

            // The BPD value is passed as it is, unlike the CRL measure which scales by 10 first; a
            // negative result means no age, and the table's first and last rows carry -1 in their
            // second column.
            int gas = CalGA(BPD, BPD_GA);
            if (gas < 0)
            {
                stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":-";
                stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":-";
                return;
            }
            // The second table column packs weeks and days as weeks*10+days, so a result of 213
            // gives w = 21 and d = 3.
            w = gas / 10;
            d = gas % 10;
            sga = w.ToString() + "w" + d.ToString() + "d";
            DateTime host_time = System.DateTime.Now;
            DateTime host_new_time = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            var ticks = host_time.Subtract(host_new_time).Ticks;
            // ticks / 10000 turns ticks into milliseconds, the remaining days are (40 - w) * 7 -
            // d, and appending "0000" to the decimal text multiplies by 10000 back into ticks. For
            // w = 21, d = 3 that is 130 days, or 11,232,000,000 ms. The epoch base subtracted
            // above is added back below, so the date is now plus those days, with the
            // sub-millisecond part of now dropped.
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
            // Must run before the next line, which reads stringGA and stringEDD; otherwise the
            // label would show text from the previous draw. CalcLength is evaluated again there
            // for the length text.
            measureGaBPD(this.CalcLength());  //计算孕龄
            measureInfo.Content = ZalteTro_CS.Properties.Resources.Meas_info_GA_BPD + ":" + this.CalcLength().ToString("0.00mm") + "\r\n" + this.stringGA + "\r\n" + this.stringEDD;  //长度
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
            // Adding an element that is already in the collection throws, so the label is added on
            // the first draw and only updated afterwards.
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }

        public override USMark HitTest(System.Windows.Point point)
        {
            // Bounds are strict. Before DrawResult has placed the label, Canvas.GetLeft and GetTop
            // return NaN, so no point matches. A label hit returns without touching selectedAnchor
            // or resultSelected.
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

        public override void Clear(Canvas canvas)
        {
            // Each call removes the first non-Grid child after index 0 and then recurses, so the
            // recursion depth equals the number of children removed. It stops when one child is
            // left or when no child past index 0 is non-Grid.
            if (canvas.Children.Count > 1)
            {
                UIElement child = canvas.Children.Cast<UIElement>().Skip(1).FirstOrDefault(c => !(c is System.Windows.Controls.Grid));
                if (child != null)
                {
                    canvas.Children.Remove(child);
                    this.Clear(canvas);
                }
            }
            else
            {
                return;
            }
        }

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
    }
}
