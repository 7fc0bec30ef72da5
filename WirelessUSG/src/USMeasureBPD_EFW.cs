/*
 * Labels a two-anchor length with its value and an estimated fetal weight from a straight-line
 * formula in calcEFW. DrawResult places the measureInfo label, has measureGaBPD_EFW fill stringBPD
 * and stringEFW, and joins them into the label text. HitTest, Deselect and IsHitlabel drive the
 * label's highlight in the same way as the other length measures here.
 */
using ManagedWifi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace ZalteTro_CS
{
    public class USMeasureBPD_EFW : USMeasureLength
    {
        protected String stringBPD;
        protected String stringEFW;
        private bool IsHitlabel = false;
        protected void measureGaBPD_EFW(float BPD)
        {
            // The CalcLength value comes straight in. It is shown with one decimal and an mm
            // suffix, while the age measures show two decimals.
            String efw = this.calcEFW(BPD);
            stringBPD = ZalteTro_CS.Properties.Resources.Meas_info_GA_BPD + ":" + BPD.ToString("0.0mm");
            stringEFW = ZalteTro_CS.Properties.Resources.MeasureEFW + ":" + efw;
        }

        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(this.measureInfo, this.resultRect.left);
            Canvas.SetTop(this.measureInfo, this.resultRect.top + 90);
            measureGaBPD_EFW(this.CalcLength());
            measureInfo.Content = this.stringBPD + "\r\n" + this.stringEFW ;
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
            // Adding an element that is already a child of the canvas throws, so the label is
            // added once and then only repositioned and refilled.
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }
        public override USMark HitTest(System.Windows.Point point)
        {
            // Checked before the anchors, so a point on the label selects the whole measure even
            // when an anchor lies under it.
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

        /// <summary>
        /// Removes children from index 1 onward. Child 0 and any Grid are kept.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                // Walks from the last index down so that a removal never shifts a child that has
                // not been checked yet.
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

        private String calcEFW(float BPD)
        {
           // Example: 80 gives 8 * 900 - 5200 = 2000. Any input up to about 57.8 (5200 / 90) gives
           // zero or less and so the "--" text.
           float  efw =(BPD / 10) * 900f - 5200f;
            if (efw <= 0)
            {
                return "--";
            }
            else
            {
                // The g is not a format specifier and is copied as is, so 2000 is shown as
                // "2000.0g".
                return (efw).ToString("0.0g");
            }

        }
    }
}
