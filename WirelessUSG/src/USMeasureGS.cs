/*
 * Turns the distance between the two anchors of an inherited line measure into a gestational-age
 * label. DrawResult takes CalcLength and passes it to measureGS, which looks it up in GS_GA
 * through CalGA and stores the age and delivery-date text in stringGA and stringEDD. DrawResult
 * then builds the label from those fields, so measureGS must run first on each draw. HitTest
 * records in IsHitlabel whether the label was hit, the next DrawResult reads it to colour the
 * label and show its close button, and Deselect clears it. Clear strips the canvas back to its
 * first child and any Grids.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalteTro_CS
{
    /// <summary>
    /// A length measure whose label adds gestational age and delivery date looked up from GS_GA.
    /// </summary>
    public class USMeasureGS : USMeasureLength
    {
        /// <summary>
        /// Rows pair a length with an age code of weeks*10 + days, e.g. 41 is 4w1d. The days run
        /// 0..6 before the weeks go up. Rows with -1 bound the table.
        /// </summary>
        public static int[][] GS_GA = new int[46][]
        {
        new int[2]
        {
            3,
            -1
        },
        new int[2]
        {
            4,
            41
        },
        new int[2]
        {
            5,
            42
        },
        new int[2]
        {
            6,
            43
        },
        new int[2]
        {
            7,
            44
        },
        new int[2]
        {
            8,
            45
        },
        new int[2]
        {
            9,
            46
        },
        new int[2]
        {
            10,
            50
        },
        new int[2]
        {
            11,
            51
        },
        new int[2]
        {
            12,
            52
        },
        new int[2]
        {
            13,
            53
        },
        new int[2]
        {
            14,
            54
        },
        new int[2]
        {
            15,
            55
        },
        new int[2]
        {
            16,
            56
        },
        new int[2]
        {
            17,
            60
        },
        new int[2]
        {
            18,
            61
        },
        new int[2]
        {
            19,
            62
        },
        new int[2]
        {
            20,
            63
        },
        new int[2]
        {
            21,
            64
        },
        new int[2]
        {
            22,
            65
        },
        new int[2]
        {
            23,
            66
        },
        new int[2]
        {
            24,
            70
        },
        new int[2]
        {
            25,
            71
        },
        new int[2]
        {
            26,
            72
        },
        new int[2]
        {
            27,
            73
        },
        new int[2]
        {
            28,
            74
        },
        new int[2]
        {
            29,
            75
        },
        new int[2]
        {
            30,
            76
        },
        new int[2]
        {
            31,
            80
        },
        new int[2]
        {
            32,
            81
        },
        new int[2]
        {
            33,
            82
        },
        new int[2]
        {
            34,
            83
        },
        new int[2]
        {
            35,
            84
        },
        new int[2]
        {
            36,
            85
        },
        new int[2]
        {
            37,
            86
        },
        new int[2]
        {
            38,
            90
        },
        new int[2]
        {
            39,
            91
        },
        new int[2]
        {
            40,
            92
        },
        new int[2]
        {
            41,
            93
        },
        new int[2]
        {
            42,
            94
        },
        new int[2]
        {
            43,
            95
        },
        new int[2]
        {
            44,
            96
        },
        new int[2]
        {
            45,
            100
        },
        new int[2]
        {
            46,
            101
        },
        new int[2]
        {
            47,
            102
        },
        new int[2]
        {
            48,
            -1
        }
        };
        /// <summary>
        /// Written by measureGS and read by DrawResult just after, so the label text matches the
        /// length it was computed from.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;
        /// <summary>
        /// Separate from the private IsHitlabel of USMeasureLength, which this class cannot see.
        /// HitTest, Deselect and DrawResult here all use this field, so overriding only some of
        /// them would split the state between two fields.
        /// </summary>
        private bool IsHitlabel;

        /// <summary>
        /// Same age and delivery-date computation as the femur measure, using GS_GA. A negative
        /// CalGA result gives "-" for both strings.
        /// </summary>
        protected void measureGS(float GS)
        {
            string sga = "-";
            long w = 0L;
            long d = 0L;
            int gas = CalGA(GS, GS_GA);
            if (gas < 0)
            {
                stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":-";
                stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":-";
                return;
            }
            // Integer division splits the code; for 102, w is 10 and d is 2.
            w = gas / 10;
            d = gas % 10;
            // Unlike the femur label, this one has a leading space and "w+", e.g. " 5w3d" becomes
            // " 5w+3d".
            sga = " " + w + "w+" + d + "d";
            // The current time is taken as a span from the local-time epoch so that days can be
            // added to it in milliseconds.
            DateTime now = DateTime.Now;
            DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan timeSpan = now.Subtract(epoch);
            // Milliseconds since the epoch plus the days left to 40 weeks, turned back into ticks
            // by the appended "0000". For 5w3d: (40-5)*7-3 = 242 days.
            long edd_ = long.Parse(timeSpan.Ticks / 10000 + ((40 - w) * 7 - d) * 24 * 60 * 60 * 1000 + "0000");
            // Adding the span back to the same epoch cancels the subtraction. edd_time is then the
            // current time moved forward by the remaining days, with any part below a millisecond
            // dropped by the division.
            TimeSpan ts = new TimeSpan(edd_);
            DateTime edd_time = epoch.Add(ts);
            // Month and day are not zero padded.
            string edd = edd_time.ToString("yyyy-M-d");
            stringGA = ZalteTro_CS.Properties.Resources.Meas_info_GA + ":" + sga;
            stringEDD = ZalteTro_CS.Properties.Resources.Meas_info_EDD + ":" + edd;
        }

        public override void DrawResult(Canvas canvas)
        {
            // The label sits at the left edge of resultRect, 90 units below its top. When drawn
            // through USMeasureGroup, resultRect is set just before this call.
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 90f);
            // Must run before the label text is built, since the text uses stringGA and stringEDD.
            measureGS(CalcLength());
            // CalcLength is read again here, and nothing moves the anchors in between, so it
            // matches the value just passed to measureGS. The three lines are the length with two
            // decimals, then the age, then the date.
            measureInfo.Content = ZalteTro_CS.Properties.Resources.Meas_info_GA_GS + ":" + CalcLength().ToString("0.00mm") + "\r\n" + stringGA + "\r\n" + stringEDD;
            // Z index -2 keeps the label below the line, which the base Draw puts at -1.
            Panel.SetZIndex(measureInfo, -2);
            // IsHitlabel reflects the last HitTest or Deselect call.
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
            // Any exception from reading AnchorBitmap.Source, such as a null AnchorBitmap, is
            // dropped, so AnchorImage keeps its old value and drawing goes on.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }
            // The label is added once; later draws only move it and change its text.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Label first, then second anchor, then first anchor, then the result area. The first
        /// match decides what is selected.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // The bounds are strict, so a point on the edge misses. ActualWidth and ActualHeight
            // are 0 until the label has been laid out, so it cannot be hit before it is rendered.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                // A label hit leaves selectedAnchor and resultSelected as they were.
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            // selectedAnchor takes the anchor's own result, so a miss on the second anchor sets it
            // to null before the first is tried.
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
            // Reached only when neither anchor is hit.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            // Returning null lets USMeasureGroup.HitTest go on to its next measure.
            resultSelected = false;
            selectedAnchor = null;
            resultSelected = false;
            return null;
        }

        public override void Deselect()
        {
            // The label turns transparent and hides its close button only at the next DrawResult.
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }


        /// <summary>
        /// Removes non-Grid children from index 1 onward; the child at index 0 is never removed.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // Starts at 1 so the first child is kept. i moves forward only past Grids, since each
            // removal shifts the next child into slot i; e.g. [A, B, Grid, C] loses B, steps over
            // the Grid and loses C, leaving [A, Grid]. Every other non-Grid child goes as well,
            // not only this measure's line and label.
            int i = 1;
            while (canvas.Children.Count > i)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
                else
                    i++;
            }
            return;
        }
    }
}
