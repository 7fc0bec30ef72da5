/*
 * Lets the user measure an ellipse on a WPF canvas using three anchors. The first two anchors are
 * the ends of one axis and set its tilt, and the third sets half the length of the other axis.
 * AddAnchor fills the anchor slots in order. Once all three exist, each Draw recomputes the
 * ellipse's width, rotation, height and position, then moves the third anchor onto the
 * perpendicular through the midpoint of the first two. DrawResult turns the ellipse's axes into an
 * area and an approximate circumference on a label. HitTest and Deselect keep the selection state
 * (selected anchor, label-hit flag) that Draw and DrawResult use for highlighting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


namespace ZalteTro_CS
{
    /// <summary>
    /// 椭圆面积
    /// </summary>
    public class USMeasureArea : USMeasure
    {
        #region 成员变量
        /// <summary>
        /// The first two anchors are the ends of the axis drawn along their joining line. The third
        /// anchor controls the other axis, and GetUpIconLocation repositions it on every Draw.
        /// </summary>
        protected USMeasure.Anchor firstAnchor;   //第一个锚点
        protected USMeasure.Anchor secondAnchor;  //第二个锚点
        protected USMeasure.Anchor thirdAnchor;   //第三个锚点
        protected USMeasure.Anchor selectedAnchor;   //被选中的锚点
        protected float area;                    //面积
        protected Ellipse ellipse = new Ellipse();
        /// <summary>
        /// Signed perpendicular distance in pixels from the third anchor to the line through the
        /// first two. MoveUpIcon writes it and GetUpIconLocation reads it. Its sign keeps the third
        /// anchor on the side where the user placed it.
        /// </summary>
        private double Distance = 10;
        /// <summary>
        /// HitTest sets this when the point falls on the result label, and Deselect clears it.
        /// DrawResult then paints the label green and shows its close button.
        /// </summary>
        private bool IsHitlabel;
        /// <summary>
        /// Multiplies a radian angle to get degrees, which RotateTransform.Angle expects.
        /// </summary>
        private const double r2d = 180d / Math.PI;//弧度角
        private Point backPoint;

        public TextboxDel measureInfo = new TextboxDel();
        /// <summary>
        /// A single transform reused across redraws. MoveRightIcon updates its angle and pivot and
        /// assigns it to the ellipse each time.
        /// </summary>
        private RotateTransform rotateTransform = new RotateTransform();
        #endregion

        #region 公有函数
        public override void Draw(Canvas canvas, Object obj = null)
        {
            // The helpers must run in this order because each reads what the one before wrote.
            // First come width and rotation, then Distance and height. Next is the top-left
            // position, which needs the height. Last is the third anchor, which needs Distance.
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                MoveRightIcon();
                MoveUpIcon();
                MoveLeftIcon();
                GetUpIconLocation();

                // Refreshes the ellipse's ActualHeight, which MoveRightIcon reads for the rotation
                // pivot.
                canvas.UpdateLayout();
                //画椭圆
                ellipse.Stroke = System.Windows.Media.Brushes.Red;
                ellipse.StrokeThickness = 2;
                // A z-index of -1 draws the ellipse beneath canvas children that keep the default
                // index of 0.
                Panel.SetZIndex(ellipse, -1);
                // The Contains check means repeated Draw calls add the ellipse only once.
                if (!canvas.Children.Contains(ellipse))
                {
                    canvas.Children.Add(ellipse);
                }
            }
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                MoveRightIcon();
                MoveUpIcon();
                MoveLeftIcon();
                GetUpIconLocation();

                canvas.UpdateLayout();
                //画椭圆
                ellipse.Stroke = System.Windows.Media.Brushes.Red;
                ellipse.StrokeThickness = 2;
                Panel.SetZIndex(ellipse, -1);
                if (!canvas.Children.Contains(ellipse))
                {
                    canvas.Children.Add(ellipse);
                }

            }
            // Anchors are drawn after the ellipse. Each is told whether it is the currently
            // selected anchor.
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == selectedAnchor);
            }

            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == selectedAnchor);
            }

            if (thirdAnchor != null)
            {
                thirdAnchor.Draw(canvas, thirdAnchor == selectedAnchor);
            }
            DrawResult(canvas);
        }

        /// <summary>
        /// 画出结果
        /// </summary>
        /// <param name="canvas"></param>
        protected virtual void DrawResult(Canvas canvas)
        {
            // The label sits at the left of resultRect, 90 pixels below its top.
            Canvas.SetLeft(measureInfo, (double)(resultRect.left));
            Canvas.SetTop(measureInfo, (double)(resultRect.top + 90));

            double a = 0;
            double b = 0;
            // The larger of Width and Height is taken as the semi-axis a. Rotation is applied as a
            // render transform and leaves Width and Height unchanged, so this works at any tilt.
            if (ellipse.Width >= ellipse.Height)
            {
                a = ellipse.Width / 2;
                b = ellipse.Height / 2;
            }
            else
            {
                b = ellipse.Width / 2;
                a = ellipse.Height / 2;
            }

            // Computes π·a·b in pixels, scaled twice, then divided by 100 to show the result in
            // cm², while the length is shown in mm. For example, a=50, b=30 and scale=0.1 give
            // 4712.39·0.01/100 ≈ 0.47 cm².
            double area = 3.141592653589793 * a * b * scale * scale / 100;     //面积
            // Approximate perimeter 2πb + 4(a−b). It equals 2πr exactly when a=b. For example,
            // a=50, b=30 and scale=0.1 give (188.50+80)·0.1 ≈ 26.85 mm.
            double length = (6.283185307179586 * b + 4 * (a - b)) * scale; //长度
            measureInfo.Content = Properties.Resources.Meas_info_AREA + "：" + area.ToString("0.00cm²") + "\r\n" + Properties.Resources.Meas_info_CIRCUM + "：" + length.ToString("0.00mm");
            Panel.SetZIndex(measureInfo, -2);
            // A hit label gets a green background and its close button. Otherwise it is
            // transparent with no close button.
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
            // Any exception while reading the anchor bitmap is ignored, and the label keeps
            // whatever image it had.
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
            // Fills the first, second and third slots in turn. Once all three are set, further
            // calls do nothing.
            if (firstAnchor == null)
            {
                firstAnchor = new USMeasure.Anchor((float)point.X, (float)point.Y, anchorType);
                // Each anchor gets its own 30×30 Image elements sharing the bitmap source, so no
                // two anchors share one element.
                Image AnchorBitmap1 = new Image();
                AnchorBitmap1.Width = 30;//图片的长、宽、图片源
                AnchorBitmap1.Height = 30;
                AnchorBitmap1.Source = (BitmapImage)AnchorBitmap.Source;
                firstAnchor.AnchorBitmap = AnchorBitmap1;

                Image selectedAnchor1 = new Image();
                selectedAnchor1.Width = 30;
                selectedAnchor1.Height = 30;
                selectedAnchor1.Source = (BitmapImage)SelectedAnchorBitmap.Source;
                firstAnchor.SelectedAnchorBitmap = selectedAnchor1;

                // Clearing the selection means a newly placed anchor is not drawn as selected.
                selectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new USMeasure.Anchor((float)point.X, (float)point.Y, anchorType);

                Image AnchorBitmap2 = new Image();
                AnchorBitmap2.Width = 30;
                AnchorBitmap2.Height = 30;
                AnchorBitmap2.Source = (BitmapImage)AnchorBitmap.Source;
                secondAnchor.AnchorBitmap = AnchorBitmap2;


                Image selectedAnchor2 = new Image();
                selectedAnchor2.Width = 30;
                selectedAnchor2.Height = 30;
                selectedAnchor2.Source = (BitmapImage)SelectedAnchorBitmap.Source;
                secondAnchor.SelectedAnchorBitmap = selectedAnchor2;

                selectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new USMeasure.Anchor((float)point.X, (float)point.Y, anchorType);

                Image AnchorBitmaP1 = new Image();
                AnchorBitmaP1.Width = 30;
                AnchorBitmaP1.Height = 30;
                AnchorBitmaP1.Source = (BitmapImage)AnchorBitmap.Source;
                thirdAnchor.AnchorBitmap = AnchorBitmaP1;

                Image selectedAnchor3 = new Image();
                selectedAnchor3.Width = 30;
                selectedAnchor3.Height = 30;
                selectedAnchor3.Source = (BitmapImage)SelectedAnchorBitmap.Source;
                thirdAnchor.SelectedAnchorBitmap = selectedAnchor3;

                selectedAnchor = null;
            }
        }

        /// <summary>
        /// True only when all three anchors exist. This is the same condition under which Draw
        /// builds the ellipse.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                return true;
            }
            else
                return false;
        }

        public override USMark HitTest(Point point)
        {

            // The bounds are strict and use ActualWidth and ActualHeight, so a label that has not
            // been laid out yet, with size 0, is never hit. The label is tested first so it wins
            // over anchors beneath it. A label hit leaves selectedAnchor unchanged.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth &&
                    point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
            }
            // Anchors are tested newest first, so the third anchor wins where anchors overlap.
            // Each test overwrites selectedAnchor with whatever the anchor's HitTest returns.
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
            // Falls back to the base class's result area. A miss clears both the anchor and the
            // result selection and returns null.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            else
            {
                selectedAnchor = null;
                resultSelected = false;
                return null;
            }
        }

        public override void Deselect()
        {
            IsHitlabel = false;
            selectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Rebuilds the images of each anchor already placed from the new sources, so earlier
        /// anchors take on the new look.
        /// </summary>
        public override void SetAnchorBitmap(Image bitmap, Image SelectedBitmap)
        {
            base.SetAnchorBitmap(bitmap, SelectedBitmap);
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = CopyAnchorImage(AnchorBitmap);
                firstAnchor.SelectedAnchorBitmap = CopyAnchorImage(SelectedBitmap);
            }
            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = CopyAnchorImage(AnchorBitmap);
                secondAnchor.SelectedAnchorBitmap = CopyAnchorImage(SelectedBitmap);
            }
            if (thirdAnchor != null)
            {
                thirdAnchor.AnchorBitmap = CopyAnchorImage(bitmap);
                thirdAnchor.SelectedAnchorBitmap = CopyAnchorImage(SelectedBitmap);
            }
        }

        /// <summary>
        /// Returns a new 30×30 element that shares the given element's ImageSource.
        /// </summary>
        private static Image CopyAnchorImage(Image source)
        {
            Image image = new Image();
            image.Width = 30;
            image.Height = 30;
            image.Source = source.Source;
            return image;
        }

        public override USMeasure.Anchor GetSelectedAnchor()
        {
            return selectedAnchor;
        }

        /// <summary>
        /// Always false for this measurement.
        /// </summary>
        public override bool IsTrace()
        {
            return false;
        }
        #endregion

        #region 私有函数
        /// <summary>
        /// 由前两个锚点确定椭圆长轴的端点
        /// </summary>
        private void MoveRightIcon()
        {
            // The width is the distance between the first and second anchors. The angle points
            // from the first anchor to the second. For example, (0,0)→(100,0) gives width 100 and
            // angle 0°, and (0,0)→(0,100) gives 90°.
            double x1 = secondAnchor.positionX;
            double y1 = secondAnchor.positionY;

            double x2 = firstAnchor.positionX;
            double y2 = firstAnchor.positionY;

            ellipse.Width = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
            double angle = Math.Atan2(y1 - y2, x1 - x2) * r2d;
            rotateTransform.Angle = angle;
            // The pivot is the ellipse's left-middle point, which MoveLeftIcon places on the first
            // anchor. Rotating about it keeps that end fixed and swings the other end onto the
            // second anchor.
            rotateTransform.CenterX = 0;
            rotateTransform.CenterY = ellipse.ActualHeight / 2;
            ellipse.RenderTransform = rotateTransform;
        }

        /// <summary>
        /// 由前两个锚点确定第三个锚点
        /// </summary>
        private void GetUpIconLocation()
        {
            double x1 = firstAnchor.positionX;
            double y1 = firstAnchor.positionY;
            double x2 = secondAnchor.positionX;
            double y2 = secondAnchor.positionY;
            double x0 = (x1 + x2) / 2;
            double y0 = (y1 + y2) / 2;

            //旋转之后ab还是平行于xy轴的
            double angle = 0;
            // For example, anchors at (0,0) and (100,0) with Distance = −30 give midpoint (50,0)
            // and angle 0. So a = 30 and b = 0, which puts the third anchor at (50,30).
            angle = Math.Atan2(y2 - y1, x2 - x1);
            //a为原来的y轴偏移量
            double a = (-Distance) * Math.Cos(angle);
            //b为原来的x轴的偏移量
            double b = (-Distance) * Math.Sin(angle);

            // Places the third anchor on the perpendicular through the midpoint, at the same
            // signed distance, so a sideways drag snaps back onto that perpendicular.
            thirdAnchor.positionX = (float)(x0 - b);
            thirdAnchor.positionY = (float)(y0 + a);
        }

        /// <summary>
        /// 把画椭圆左端锚点覆盖画出来
        /// </summary>
        private void MoveLeftIcon()
        {
            // Puts the unrotated ellipse's left edge at the first anchor and centres it vertically
            // on that anchor's Y. The axis therefore starts at the first anchor before rotation.
            Canvas.SetLeft(ellipse, (double)firstAnchor.positionX);
            Canvas.SetTop(ellipse, (firstAnchor.positionY - ellipse.Height / 2));
        }

        /// <summary>
        /// 根据第三个锚点确定椭圆的短半径
        /// </summary>
        private void MoveUpIcon()
        {
            //前两个锚点坐标 
            double x1 = firstAnchor.positionX;
            double y1 = firstAnchor.positionY;
            double x2 = secondAnchor.positionX;
            double y2 = secondAnchor.positionY;
            //ab的长度a:y2-y1,b:-(x2-x1)
            double a = y2 - y1;
            double b = -(x2 - x1);

            double c = -x1 * (y2 - y1) + y1 * (x2 - x1);
            double d = a * thirdAnchor.positionX + b * thirdAnchor.positionY + c;
            double e = Math.Sqrt(a * a + b * b);

            // Signed distance d/e. For example, anchors at (0,0) and (100,0) with the third at
            // (50,30) give a=0, b=−100 and c=0, so d=−3000, e=100 and Distance=−30.
            Distance = d / e;
            // The height is twice the absolute distance. In the example above it is 60.
            ellipse.Height = (Math.Abs(Distance) * 2);//短轴的长度
        }

        /// <summary>
        /// 画路径
        /// </summary>
        public void DrawPath()
        {
            PathGeometry pathData;
            pathData = new PathGeometry();

            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
            path.Stroke = System.Windows.Media.Brushes.Red;
            path.StrokeThickness = 1;

            PathFigureCollection path1 = new PathFigureCollection();
            PathSegmentCollection path2 = new PathSegmentCollection();
            path2.Add(new LineSegment(new Point(10, 10), true));
            path2.Add(new LineSegment(new Point(10, 222), true));
            path2.Add(new LineSegment(new Point(222, 222), true));
            path2.Add(new LineSegment(new Point(222, 10), true));

            EllipseGeometry myGeometry = new System.Windows.Media.EllipseGeometry();
        }

        public override void Clear(Canvas canvas)
        {
            // Removes children from index 1 on, so the child at index 0 is always kept. Grids
            // are not removed.
            if (canvas.Children.Count > 1)
            {
                // Iterates backwards so that each RemoveAt does not shift indices that have not
                // been visited yet.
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
        #endregion
    }
}
