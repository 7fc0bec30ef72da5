/*
 * Lets the user place a single anchor on a canvas and shows the anchor's height above a baseline,
 * times scale, in a velocity-labelled text. AddAnchor creates the one anchor. Draw adds a dashed
 * horizontal guide once, moves it to the anchor's Y, and then calls DrawResult to place and refill
 * the label. HitTest checks the label, then the anchor, then the result area, and sets the flags
 * that DrawResult and the guide's visibility follow. Deselect resets those flags. measureGaBPD
 * turns a CalGA result into a weeks-and-days string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using static ZalteTro_CS.USMeasureBPD;


namespace ZalteTro_CS
{
    public class USMeasurePWSpeed : USMeasure
    {
        /// <summary>
        /// Set only by the first AddAnchor call; Draw, DrawResult and IsCreateYet all depend on it.
        /// </summary>
        protected Anchor firstAnchor;
        protected Anchor selectedAnchor;

        /// <summary>
        /// Written only by measureGaBPD.
        /// </summary>
        protected string stringVelocity;

        /// <summary>
        /// The stroke stays lime; only the visibility changes, through HitTest and Deselect.
        /// </summary>
        private Line dashLineHorizontal = new Line { StrokeDashArray = new DoubleCollection { 1, 1 }, Stroke = Brushes.Lime, StrokeThickness = 2 };

        /// <summary>
        /// Result label. DrawResult places it 90 units below resultRect's top, and HitTest checks
        /// clicks against its bounds.
        /// </summary>
        public TextboxDel measureInfo = new TextboxDel();

        /// <summary>
        /// Set by HitTest on a label click; DrawResult then shows the label green with its close
        /// button.
        /// </summary>
        bool IsHitlabel = false;

        /// <summary>
        /// Lookup rows passed to CalGA together with the measured value.
        /// </summary>
        public static Int32[][] BPD_GA = new Int32[][]
        {
           new[]{   23, -1},
           new[]{   26, 130},
           new[]{   29, 140},
           new[]{   32, 150},
           new[]{   36, 160},
           new[]{   39, 170},
           new[]{   43, 180},
           new[]{   46, 190},
           new[]{   49, 200},
           new[]{   52, 210},
           new[]{   55, 220},
           new[]{   58, 230},
           new[]{   61, 240},
           new[]{   64, 250},
           new[]{   67, 260},
           new[]{   70, 270},
           new[]{   72, 280},
           new[]{   75, 290},
           new[]{   78, 300},
           new[]{   80, 310},
           new[]{   82, 320},
           new[]{   84, 330},
           new[]{   86, 340},
           new[]{   87, 350},
           new[]{   88, 360},
           new[]{   89, 370},
           new[]{   90, 380},
           new[]{   91, 390},
           new[]{   92, 400},          
           new[]{   93, -1},         
       };

        /// <summary>
        /// Reads CalGA's result as weeks times ten plus days, so 182 gives "18w2d". A negative
        /// result leaves the label followed by ":-".
        /// </summary>
        protected void measureGaBPD(float BPD) {
            String strGA = "-";
            Int64 productionWeek = 0;
            Int64 productionDay = 0;

            int pTotalDay = CalGA(BPD,BPD_GA);
            if (pTotalDay < 0)
            {
                this.stringVelocity = ZalteTro_CS.Properties.Resources.MeasureVelocity + ":-";
                return;
            }

            productionWeek = pTotalDay / 10;  //整周
            productionDay = pTotalDay % 10;  //余数（天）

            strGA = productionWeek + "w" + productionDay + "d";

            DateTime time = DateTime.Now;
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan toNow = time.Subtract(dtStart);

            long date = long.Parse(((long)((toNow.Ticks / 10000) + ((40 - productionWeek) * 7 - productionDay) * 24 * 60 * 60 * 1000)).ToString() + "0000");
            TimeSpan timeSpan = new TimeSpan(date);
            DateTime dtbirth = dtStart.Add(timeSpan);
            String birth = dtbirth.ToString("yyyy-M-d");

            this.stringVelocity = ZalteTro_CS.Properties.Resources.MeasureVelocity + ":" + strGA;
        }


        public override void Draw(Canvas canvas, object obj = null)
        {
            

            // Added once, so repeated Draw calls only reposition the line.
            if (!canvas.Children.Contains(dashLineHorizontal)){
                canvas.Children.Add(dashLineHorizontal);
            }
            

            // The guide spans the full canvas width at the anchor's Y.
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);

                dashLineHorizontal.X1 = 0;
                dashLineHorizontal.Y1 = firstAnchor.positionY;
                dashLineHorizontal.X2 = canvas.ActualWidth;
                dashLineHorizontal.Y2 = firstAnchor.positionY;
            }

            // DrawResult dereferences firstAnchor, so it runs only after the anchor exists; until
            // then the label is neither placed nor added.
            if (firstAnchor != null)
            {
                DrawResult(canvas);
            }

        }

        /// <summary>
        /// 绘制测距结果的方法
        /// </summary>
        /// <param name="canvas">标记面板</param>
        public void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top+90);

            //实时测量和显示测量值
            double resultSpeed = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - firstAnchor.positionY) * scale;
            
            // Example: height 500 and BaseLineIndex 1 put the baseline at 350, and an anchor at Y
            // 250 with scale 0.2 gives "20.0cm/s". The value is shown to one decimal place.
            measureInfo.Content = Properties.Resources.MeasureVelocity + ":" + resultSpeed.ToString("0.0cm/s");

            // A Z-index of -2 keeps the label behind children at the default index 0.
            Panel.SetZIndex(measureInfo, -2);
            if (IsHitlabel) {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else {
                measureInfo.Background = Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }
            try
                {
                    measureInfo.AnchorImage = AnchorBitmap.Source;
                }
                catch (Exception e)
                {

                }
                // The label is added once; later calls only update its text and position.
                if (!canvas.Children.Contains(measureInfo))
                {
                    canvas.Children.Add(measureInfo);
                }
        }

        public override USMark HitTest(Point point)
        {
            // The label is tested first and returns before selectedAnchor is touched, so the
            // current anchor selection survives a click on the label.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth) && point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;

            // An anchor hit makes the guide visible; with only one anchor there is no other guide
            // to hide.
            if (firstAnchor != null)
            {
                selectedAnchor = firstAnchor.HitTest(point);
                if (selectedAnchor != null)
                {
                    dashLineHorizontal.Visibility = Visibility.Visible;
                    return this;
                }
            }
            // Any anchor test that ran has left selectedAnchor null, so a hit on the result area
            // selects the mark with no anchor.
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

        /// <summary>
        /// Only the first call creates an anchor, and later calls are ignored. The anchor gets its
        /// own 30x30 Image elements on the mark's bitmap sources, and the casts require those
        /// sources to be BitmapImage instances.
        /// </summary>
        public override void AddAnchor(Point point)
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor((float)point.X, (float)point.Y, anchorType);
                Image newAnchorImage = new Image();
                newAnchorImage.Width = 30;
                newAnchorImage.Height = 30;
                BitmapImage imageAnchorSource = (BitmapImage)AnchorBitmap.Source;
                newAnchorImage.Source = (ImageSource)imageAnchorSource;
                firstAnchor.AnchorBitmap = newAnchorImage;

                Image newSelectedAnchorImage = new Image();
                newSelectedAnchorImage.Width = 30;
                newSelectedAnchorImage.Height = 30;
                BitmapImage imageSelectedAnchorSource = (BitmapImage)SelectedAnchorBitmap.Source;
                newSelectedAnchorImage.Source = (ImageSource)imageSelectedAnchorSource;
                firstAnchor.SelectedAnchorBitmap = newSelectedAnchorImage;
                selectedAnchor = null;
            }           
        }

        public override void SetAnchorBitmap(Image bitmap, Image selectedBitmap)
        {
            base.SetAnchorBitmap(bitmap, selectedBitmap);

            if (firstAnchor != null)
            {
                // The anchor receives the mark's AnchorBitmap element itself rather than a new
                // Image on its source; the selected image is left unchanged.
                firstAnchor.AnchorBitmap = AnchorBitmap;
            }
        }

        public override Anchor GetSelectedAnchor()
        {
            return selectedAnchor;
        }

        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Complete as soon as the single anchor exists.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (firstAnchor != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides the guide and clears the label, anchor and result selections.
        /// </summary>
        public override void Deselect()
        {
            dashLineHorizontal.Visibility = Visibility.Hidden;
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        public override void Clear(Canvas canvas)
        {
            // Index 0 is kept. Every later child is removed unless it is a Grid.
            if (canvas.Children.Count > 1)
            {
                // Walking backwards keeps the indices of children not yet visited stable while
                // RemoveAt shifts later ones down.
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
    }

}
