/*
 * Collects clicked points into a polygon on a WPF canvas and shows the polygon's area in a label.
 * AddAnchor appends each point to both a segment collection and a point list. Once ClosePath sets
 * the closed flag, Draw builds a closed path from the segments and adds it to the canvas. Draw
 * then always calls DrawResult, which recomputes the area from the point list. HitTest records
 * whether the label was hit, and the next DrawResult highlights the label from that flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalteTro_CS
{
    public class USMeasureTrace : USMeasure
    {
        /// <summary>
        /// Holds the same points as the segment collection; only GetArea reads it.
        /// </summary>
        private List<Point> pointList = new List<Point>();
        private Path path = new Path();
        /// <summary>
        /// The first segment's point also serves as the figure's start point, so the figure begins
        /// with a zero-length line.
        /// </summary>
        private PathSegmentCollection pointpathSegmentCollection = new PathSegmentCollection();
        private bool IsHitlabel;
        /// <summary>
        /// Set only by ClosePath; until then Draw renders only the label and IsCreateYet returns
        /// false.
        /// </summary>
        private bool IsPathClosed;
        public TextboxDel measureInfo = new TextboxDel();
        public override void Draw(Canvas canvas, object obj = null)
        {
            if (IsPathClosed)
            {
                PathGeometry pg = new PathGeometry();
                path.Stroke = Brushes.Red;
                path.StrokeThickness = 1d;
                PathFigureCollection pfc = new PathFigureCollection();
                if (pointpathSegmentCollection.Count >= 1)
                {
                    // This cast holds because AddAnchor only ever adds LineSegments.
                    LineSegment ls = (LineSegment)pointpathSegmentCollection[0];
                    // Passing true closes the figure, joining the last point back to the first.
                    PathFigure pf = new PathFigure(new Point(ls.Point.X, ls.Point.Y)
                        , pointpathSegmentCollection, true);
                    pfc.Add(pf);
                    pg.Figures = pfc;
                }
                path.Data = pg;
                // The path is added once; later calls only replace its Data.
                if (!canvas.Children.Contains(path))
                {
                    canvas.Children.Add(path);
                }
            }

            DrawResult(canvas);
        }

        public void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 90);
            // The area is recomputed from pointList on every draw.
            measureInfo.Content = Properties.Resources.Meas_info_AREA + "："
                + GetArea(pointList).ToString("0.00") + "cm²";
            // A Z-index of -2 places the label behind canvas children left at the default 0.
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
            // Any exception while reading the anchor image is swallowed, so the label is still
            // added below.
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

        public override void AddAnchor(Point point)
        {
            pointpathSegmentCollection.Add(new LineSegment(new Point(point.X, point.Y), true));
            pointList.Add(new Point(point.X, point.Y));
        }

        public override bool IsCreateYet()
        {
            if ((pointpathSegmentCollection != null) && IsPathClosed)
            {
                return true;
            }

            return false;
        }

        public override USMark HitTest(Point point)
        {
            // The label test runs first, so a point over the label never reaches ResultHitTest.
            // The bounds use ActualWidth and ActualHeight, so they depend on the label having been
            // laid out.
            if ((point.X > Canvas.GetLeft(measureInfo)) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth)
                && (point.Y > Canvas.GetTop(measureInfo)) && (point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)))
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
            }
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            else
            {
                resultSelected = false;
            }
            resultSelected = false;
            return null;
        }

        public override void Deselect()
        {
            IsHitlabel = false;
            resultSelected = false;
        }

        public override void SetAnchorBitmap(System.Windows.Controls.Image bitmap, System.Windows.Controls.Image selectedBitmap)
        {
            base.SetAnchorBitmap(bitmap, selectedBitmap);
        }

        /// <summary>
        /// A trace has no selectable anchor.
        /// </summary>
        public override USMeasure.Anchor GetSelectedAnchor()
        {
            return null;
        }

        protected float CalcLength()
        {
            return 0f;
        }

        public override bool IsTrace()
        {
            return true;
        }

        /// <summary>
        /// Repeatedly removes the child at index 1 until at most one child remains or index 1 holds
        /// a Grid. For example, [A, B, C, Grid] becomes [A, Grid].
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                if (!(canvas.Children[1] is System.Windows.Controls.Grid))
                {
                    canvas.Children.Remove(canvas.Children[1]);
                    Clear(canvas);
                }
            }
        }

        public void ClosePath()
        {
            IsPathClosed = true;
        }

        //计算所圈内的面积
        public double GetArea(List<System.Windows.Point> pointList)
        {
            // Uses the shoelace sum. For (0,0), (10,0), (10,10), (0,10) the terms are 0, 100, 100
            // and 0, giving 200 and a half of 100. An empty list or a single point yields 0.
            double area = 0;
            int i = 0;
            foreach (var item in pointList)
            {
                int j = i + 1;
                // The last point pairs with the first, which closes the polygon.
                if (i == pointList.Count - 1)
                {
                    j = 0;
                }

                double pad = item.X * pointList[j].Y - pointList[j].X * item.Y;
                area = area + pad;
                i++;
            }

            // Abs makes clockwise and counter-clockwise orders give the same result, which is then
            // multiplied by scale squared and divided by 100.
            return Math.Abs(area / 2.0 * scale * scale / 100.0);
        }
    }
}
