using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalteTro_CS.wirelessusg3
{
    /// <summary>
    /// The depth ruler at the left edge of the image: a tick every 5 mm, a long one every
    /// centimetre, and a triangle at each focus depth.
    /// </summary>
    public class USScaleView
    {
        private float[] focuses = new float[0];
        private Brush focusBrush = Brushes.Lime;
        // Millimetres per screen pixel.
        private float scale = 1;

        public void SetFocus(float[] focuses, Brush brush)
        {
            this.focuses = focuses ?? new float[0];
            this.focusBrush = brush;
        }

        public void SetScale(float scale)
        {
            this.scale = scale;
        }

        public void DrawScaleFocus(Canvas canvas)
        {
            canvas.Children.Clear();
            if (scale <= 0)
            {
                return;
            }
            double height = canvas.ActualHeight;
            for (int mm = 0; mm / scale <= height; mm += 5)
            {
                double y = mm / scale;
                canvas.Children.Add(new Line { X1 = 2, X2 = mm % 10 == 0 ? 12 : 7, Y1 = y, Y2 = y, Stroke = Brushes.White, StrokeThickness = 1 });
            }
            foreach (float focus in focuses)
            {
                double y = focus / scale;
                canvas.Children.Add(new Polygon
                {
                    Points = new PointCollection { new System.Windows.Point(14, y), new System.Windows.Point(22, y - 5), new System.Windows.Point(22, y + 5) },
                    Fill = focusBrush
                });
            }
        }
    }
}
