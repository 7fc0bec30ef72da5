/*
 * Base class for measurements, with two nested helpers. Anchor is a point that switches between a
 * normal and a selected image, and USRect is an axis-aligned rectangle used for result and
 * annotation positions. The class keeps shared settings that subclasses read when drawing: anchor
 * images, the result rectangle, scale factors and a baseline index. CalGA looks up a value from a
 * two-column table by nearest key. The base HitTest always returns null, so a measure becomes
 * selectable only through a subclass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ZalteTro_CS
{
    public class USMeasure:USMark
    {
        public USMeasure()
        {
        }

        public class Anchor
        {
            public const int ANCHOR_TYPE0 = 0;
            public const int ANCHOR_TYPE1 = 1;
            public const int ANCHOR_TYPE2 = 2;
            public const int ANCHOR_TYPE3 = 3;
            public const int ANCHOR_TYPE4 = 4;

            public float positionX = 0;
            public float positionY = 0;
            public int anchorType;
            public Image AnchorBitmap, SelectedAnchorBitmap;
            private BitmapImage AnchorbitmapImage = null;

            public Anchor(float x, float y, int anchorType)
            {
                this.positionX = x;
                this.positionY = y;
                this.anchorType = anchorType;
            }

            /// <summary>
            /// The hit area is a 60×60 square centred on the anchor with open bounds: a point 29.9
            /// away on both axes hits, and one exactly 30 away misses.
            /// </summary>
            public Anchor HitTest(Point point)
            {
                float fabsX = Math.Abs((float)(point.X - positionX));
                float fabsY = (float)(point.Y - positionY);
                fabsY = Math.Abs(fabsY);
                if (fabsX < 30 && fabsY < 30)
                {
                    return this;
                }

                return null;
            }

            public void Draw(Canvas canvas, bool selected)
            {
                // The first call caches the unselected source, because the selected branch
                // overwrites AnchorBitmap.Source and this cache is the only way back to the normal
                // image. The cast throws if the source is not a BitmapImage.
                if(AnchorbitmapImage==null)
                {
                    AnchorbitmapImage = (BitmapImage)AnchorBitmap.Source;
                }

                if (selected == true)
                {
                    AnchorBitmap.Width = 30;
                    AnchorBitmap.Height = 30;
                    AnchorBitmap.Source = SelectedAnchorBitmap.Source;
                    AnchorBitmap.Cursor = Cursors.Hand;
                    // Offsets of 15 centre the 30×30 image on the anchor position.
                    Canvas.SetLeft(AnchorBitmap, positionX - 15);
                    Canvas.SetTop(AnchorBitmap, positionY - 15);
                }
                else
                {
                    AnchorBitmap.Width = 30;
                    AnchorBitmap.Height = 30;
                    AnchorBitmap.Cursor = Cursors.Hand;
                    Canvas.SetLeft(AnchorBitmap, positionX-15);
                    Canvas.SetTop(AnchorBitmap, positionY-15);
                    AnchorBitmap.Source = AnchorbitmapImage;
                }

                if (!(canvas.Children.Contains(AnchorBitmap)))
                {
                    canvas.Children.Add(AnchorBitmap);
                }
            }
        }

        public class USRect
        {
            public float left;
            public float top;
            public float width;
            public float height;

            public USRect(float left, float top, float width, float height)
            {
                this.left = left;
                this.top = top;
                this.width = width;
                this.height = height;
            }

            public USRect Offset(float dx, float dy)
            {
                return new USRect(left + dx, top + dy, width, height);
            }

            /// <summary>
            /// The test is half-open: left and top edges are inside, right and bottom edges are
            /// not. With left 10 and width 20, x = 10 hits and x = 30 misses.
            /// </summary>
            public Boolean PointInRect(float x, float y)
            {
                if (x >= left && x < left + width && y >= top && y < top + height)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        protected int anchorType;
        protected Image AnchorBitmap, SelectedAnchorBitmap;
        protected USRect resultRect;
        protected Boolean resultSelected;
        protected Boolean isPad = false;
        protected float scale = 1;
        protected float timeScale = 1;
        protected int BaseLineIndex = 2;

        public override USMark HitTest(Point point)
        {
            return null;
        }

        public override int MarkType()
        {
            return 1;
        }

        public virtual void AddAnchor(Point point)
        {
           
        }

        public void SetAnchorType(int anchorType)
        {
            this.anchorType = anchorType;
        }

        public int GetAnchorType()
        {
            return anchorType;
        }

        public virtual void SetAnchorBitmap(Image bitmap, Image selectedBitmap)
        {
            SelectedAnchorBitmap = selectedBitmap;
            AnchorBitmap = bitmap;
        }
        
        public void SetResultRect(USRect rect)
        {
            resultRect = rect;
        }

        public USRect GetResultRect()
        {
            return resultRect;
        }

        public override bool IsCreateYet()
        {
            return true;
        }

        public virtual Anchor GetSelectedAnchor()
        {
            return null;
        }

        public Boolean IsResultSelected()
        {
            return resultSelected;
        }


        protected Boolean ResultHitTest(Point point)
        {
            Boolean hitted = false;

            // A missing result rectangle counts as a miss.
            if (resultRect != null && resultRect.PointInRect((float)point.X, (float)point.Y))
            {
                hitted = true;
            }

            return hitted;
        }


        public void SetScale(float scale)
        {
            this.scale = scale;
        }

        public void setTimeScale(float timeScale)
        {
            this.timeScale = timeScale;
        }

        public void setBaseLineIndex(int baseLineIndex)
        {
            this.BaseLineIndex = baseLineIndex;
        }

        public void SetIsPad(Boolean isPad)
        {
            this.isPad = isPad;
        }

		//仅对多点轨迹maesure有用，用于获取现有轨迹点。这样在添加新点的时候，会从现有点开始。
        public virtual bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Returns the second column of the row whose first column is nearest to calcLength. It
        /// returns -1 when the table is null or when the length lies outside the first and last
        /// keys. A one-row table returns its value without any range check. Keys must ascend for
        /// the range test to work. On a tie the earlier row wins, because only a strictly smaller
        /// distance replaces it. For example, with keys 96 and 104, the value 101 is 5 and 3 away,
        /// so the row for 104 is returned.
        /// </summary>
        public int CalGA(float calcLength, int[][] GAArray)
        {
            if (GAArray == null)
            {
                return -1;
            }

            if(GAArray.Length == 1)
            {
                return GAArray[0][1];
            }

            if (calcLength < GAArray[0][0] || calcLength > GAArray[GAArray.Length - 1][0])
            {
                return -1;
            }

            float disminu = Math.Abs(GAArray[0][0] - calcLength);
            int index = 0;

            for (int i = 1; i < GAArray.Length; i++)
            {
                float distance = Math.Abs(GAArray[i][0] - calcLength);
                if (distance < disminu)
                {
                    index = i;
                    disminu = distance;
                }
            }

            return GAArray[index][1];
        }

        public virtual void Clear(Canvas canvas)
        {
        }
    }
}
