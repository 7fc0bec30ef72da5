/*
 * Draws a time scale along the bottom of a canvas for a scrolling image whose lines and timestamps
 * come from bmImage.rawBM, and keeps a capped history of image indexes with their times. Each of
 * up to 100 buffer lines takes one hundredth of the width, filled from the right edge.
 * DrawTimeScaleM rebuilds the scale on each call but keeps the reference times, the last tall-tick
 * X and the short-tick spacing in static fields, so it relies on being called in sequence as lines
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows;

using System.Windows.Media.Effects;

using ZalteTro_CS;

namespace ZalteTro_CS
{
    class USViewerTools
    {
        /// <summary>
        /// startDate is the time tall ticks are counted from, and prestartDate the time of the
        /// first tall tick after a reset. LogstartDate says that time still has to be recorded.
        /// </summary>
        static System.DateTime startDate;
        static System.DateTime prestartDate;
        static List< System.DateTime > alltimes = new List<System.DateTime>();
        static bool LogstartDate = true;
        /// <summary>
        /// lastlittletick holds the short-tick spacing measured on the previous call, and
        /// lastbigtick the X of the last tall tick, with 0 meaning none.
        /// </summary>
        static double lastlittletick = 0;
        static double lastbigtick = 0;
        public static void DrawTimeScaleM(Canvas canvas, ZalteTro.ZalteTro.USBMImage bmImage)
        {
            // Tall per-second ticks start at 0.93 of the height and short ones at 0.96. Tall ticks
            // are later found again by exact Y1 equality with this same product.
            float betweenlittleHightPos = 0.93f;
            float bigHightPos = 0.96f;

            canvas.Children.Clear();

            Line Timeaxis = new Line();
            int showlines = bmImage.rawBM.GetbmRawLines();
            // The axis covers only the filled part: with width 500 and 40 lines it starts at 500 -
            // 500 * 40 / 100 = 300.
            Timeaxis.X1 = (canvas.ActualWidth - ((canvas.ActualWidth * showlines) / 100));
            Timeaxis.X2 = canvas.ActualWidth;

            Timeaxis.Y1 = canvas.ActualHeight - 1;
            Timeaxis.Y2 = canvas.ActualHeight - 1;
            Timeaxis.Stroke = System.Windows.Media.Brushes.White;
            Timeaxis.StrokeThickness = 1;
            canvas.Children.Add(Timeaxis);

            int lines = bmImage.rawBM.GetbmRawLines();

            if (lines < 1)
            {
                return;
            }

            // While the buffer fills, startDate is taken from index 100 - lines + 1. A tall tick
            // marks the left edge of the filled part, and that X also becomes lastbigtick.
            if (lines < 100)
            {
                startDate = bmImage.rawBM.GetTime(100 - lines + 1);

                Line bigtick = new Line();
                bigtick.X1 = lastbigtick = (canvas.ActualWidth - ((canvas.ActualWidth * showlines) / 100));
                bigtick.X2 = (canvas.ActualWidth - ((canvas.ActualWidth * showlines) / 100));

                bigtick.Y1 = (canvas.ActualHeight * betweenlittleHightPos);
                bigtick.Y2 = canvas.ActualHeight;
                bigtick.Stroke = System.Windows.Media.Brushes.White;
                bigtick.StrokeThickness = 1;

                // Ticks with a negative X are not added to the canvas, here and below.
                if (bigtick.X1 < 0)
                {
                    bigtick.Visibility = Visibility.Hidden;
                }
                else
                {
                    canvas.Children.Add(bigtick);
                }
            }
            else
            {
                // Once the buffer is full, a line at index 1 that is more than 2 s earlier than
                // startDate restarts the count from that line.
                var thistime = bmImage.rawBM.GetTime(1);
                var aaa = thistime.Subtract(startDate);
                if (aaa.TotalMilliseconds < -2000)
                {
                    prestartDate = startDate = bmImage.rawBM.GetTime(1);
                }
            }

            if (lines >= 100)
            {
                var thistime = bmImage.rawBM.GetTime(1);
                var aaa = thistime.Subtract(startDate);
                // Milliseconds is only the sub-second part of the difference, so a 1.05 s gap
                // gives 50 and a 0.2 s gap gives 200. Above 100, counting falls back to
                // prestartDate and the next tall tick is recorded anew.
                if (aaa.Milliseconds > 100)
                {
                    startDate = prestartDate;
                    LogstartDate = true;
                }
            }

            System.DateTime date = startDate;
            alltimes.Clear();
            if (0 == lastbigtick)
            {
                lastbigtick = canvas.ActualWidth;
            }

            bool is100 = true;
            // Walks the shown lines from left to right; line i sits at X = width - width *
            // (showlines - i) / 100. A line at least 1000 ms after date gets a tall tick and
            // becomes the new date, so tall ticks are about one second apart in line time.
            for (int i = 0; i < showlines; i++)
            {
                var t = bmImage.rawBM.GetTime(100 - showlines + i);

                var d = t.Subtract(date);
                if (d.TotalMilliseconds >= 1000)
                {
                    date = bmImage.rawBM.GetTime(100 - showlines + i);
                    Line bigtick = new Line();
                    bigtick.X1 = (canvas.ActualWidth - ((canvas.ActualWidth * (showlines - i)) / 100));
                    bigtick.X2 = (canvas.ActualWidth - ((canvas.ActualWidth * (showlines - i)) / 100));
                    bigtick.Y1 = (canvas.ActualHeight * betweenlittleHightPos);
                    bigtick.Y2 = canvas.ActualHeight;
                    bigtick.Stroke = System.Windows.Media.Brushes.White;
                    bigtick.StrokeThickness = 1;
                    if (bigtick.X1 < 0)
                    {
                        bigtick.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        canvas.Children.Add(bigtick);
                    }

                    // After a reset, the first tall tick's time becomes prestartDate, and a tall
                    // tick is also drawn at the previous lastbigtick.
                    if (LogstartDate)
                    {
                        prestartDate = new System.DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
                        prestartDate = date;
                        alltimes.Add(bmImage.rawBM.GetTime(100 - showlines + i));
                        LogstartDate = false;

                        Line bigtick1 = new Line();
                        bigtick1.X2 = lastbigtick;
                        bigtick1.X1 = lastbigtick;
                        bigtick1.Y1 = (canvas.ActualHeight * betweenlittleHightPos);
                        bigtick1.Y2 = canvas.ActualHeight;
                        bigtick1.Stroke = System.Windows.Media.Brushes.White;
                        bigtick1.StrokeThickness = 1;
                        if (bigtick1.X1 < 0)
                        {
                            bigtick1.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            canvas.Children.Add(bigtick1);
                        }
                    }



                    // On the first tall tick of a call with a full buffer, up to 24 short ticks
                    // extend leftward at the spacing measured on the previous call.
                    if (is100 && lines >= 100)
                    {
                        is100 = false;
                        for (int j = 1; j < 25; j++)
                        {
                            Line bigtick1 = new Line();
                            bigtick1.X2 = (bigtick.X1 - Math.Abs(lastlittletick) * j);
                            bigtick1.X1 = (bigtick.X1 - Math.Abs(lastlittletick) * j);
                            bigtick1.Y1 = (canvas.ActualHeight * bigHightPos);
                            bigtick1.Y2 = canvas.ActualHeight;
                            bigtick1.Stroke = System.Windows.Media.Brushes.White;
                            bigtick1.StrokeThickness = 1;
                            if (bigtick1.X1 < 0)
                            {
                                bigtick1.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                canvas.Children.Add(bigtick1);
                            }
                        }
                    }

                    // Four short ticks split the gap from lastbigtick into fifths: a gap from 300
                    // to 350 gives ticks at 310, 320, 330 and 340. If this tick lies left of
                    // lastbigtick, none are drawn.
                    for (int j = 1; j < 5; j++)
                    {
                        Line bigtick1 = new Line();
                        if (((bigtick.X1 - lastbigtick) / 5) < 0)
                        {
                            break;
                        }

                        bigtick1.X2 = lastbigtick + ((bigtick.X1 - lastbigtick) / 5) * j;
                        bigtick1.X1 = lastbigtick + ((bigtick.X1 - lastbigtick) / 5) * j;
                        bigtick1.Y1 = (canvas.ActualHeight * bigHightPos);
                        bigtick1.Y2 = canvas.ActualHeight;
                        bigtick1.Stroke = System.Windows.Media.Brushes.White;
                        bigtick1.StrokeThickness = 1;
                        if (bigtick1.X1 < 0)
                        {
                            bigtick1.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            canvas.Children.Add(bigtick1);
                        }
                    }
                    lastbigtick = (canvas.ActualWidth - ((canvas.ActualWidth * (showlines - i)) / 100));
                }
            }

            // The two loops leave maxvalue as the smallest X of any tall tick and minvalue as the
            // next larger one, with double.MaxValue meaning none was found.
            double maxvalue = double.MaxValue;
            double minvalue = double.MaxValue;
            foreach (var item in canvas.Children)
            {
                if (item is Line)
                {
                    Line bigtick1 = (Line)item;
                    if (bigtick1.Y1 == canvas.ActualHeight * betweenlittleHightPos)
                    {
                        if (bigtick1.X1 < maxvalue)
                        {
                            maxvalue = bigtick1.X1;
                        }
                    }
                }
            }
            foreach (var item in canvas.Children)
            {
                if (item is Line)
                {
                    Line bigtick1 = (Line)item;
                    if (bigtick1.Y1 == canvas.ActualHeight * betweenlittleHightPos)
                    {
                        if (bigtick1.X1 < minvalue && bigtick1.X1 > maxvalue)
                        {
                            minvalue = bigtick1.X1;
                        }
                    }
                }
            }

            // A fifth of the gap between the two leftmost tall ticks becomes the spacing for the
            // next call's leftward fill; otherwise the old spacing stays.
            if (maxvalue != minvalue && minvalue != double.MaxValue && maxvalue != double.MaxValue)
            {
                lastlittletick = (minvalue - maxvalue) / 5;
            }

            // Mirrors that gap once more to the left: tall ticks at 120 and 170 add one at 70.
            // With a single tall tick, minvalue is still double.MaxValue, which drives X far
            // negative, so nothing is added.
            if (lines >= 100)
            {
                Line bigtick1 = new Line();
                bigtick1.X2 = maxvalue - (minvalue - maxvalue);
                bigtick1.X1 = maxvalue - (minvalue - maxvalue);
                bigtick1.Y1 = (canvas.ActualHeight * betweenlittleHightPos);
                bigtick1.Y2 = canvas.ActualHeight;
                bigtick1.Stroke = System.Windows.Media.Brushes.White;
                bigtick1.StrokeThickness = 1;
                if (bigtick1.X1 < 0)
                {
                    bigtick1.Visibility = Visibility.Hidden;
                }
                else
                {
                    canvas.Children.Add(bigtick1);
                }
            }
        }
    }

    /// <summary>
    /// Holds image indexes and their times in two parallel lists, with the earliest added first.
    /// </summary>
    class BMMoveImage
    {
        public struct CurrentImage
        {
            public int ImageIndex;
            public System.DateTime Time;
        }

        private List< int > imageIndex = new List<int>();
        private List<System.DateTime > imageTime = new List<System.DateTime >();

        /// <summary>
        /// Position 0 is the earliest added entry; an out-of-range index makes the List indexer
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public CurrentImage GetCurrentImage(int index)
        {
            CurrentImage tmpImage = new CurrentImage();
            tmpImage.ImageIndex = imageIndex[index];
            tmpImage.Time = imageTime[index];
            return tmpImage;
        }

        /// <summary>
        /// The cap is checked before appending, so the lists grow to 101 entries and then drop the
        /// earliest on each add. Each call adds one entry to both lists, so they stay in step.
        /// </summary>
        public void Add(int index, System.DateTime currentTime)
        {
            if (imageIndex.Count > 100)
            {
                imageIndex.RemoveAt(0);
                imageIndex.Add(index);
            }
            else
            {
                imageIndex.Add(index);
            }

            if (imageTime.Count > 100)
            {
                imageTime.RemoveAt(0);
                imageTime.Add(currentTime);
            }
            else
            {
                imageTime.Add(currentTime);
            }
        }

        public void Clear()
        {
            imageIndex.Clear();
            imageTime.Clear();
        }
    }
}
