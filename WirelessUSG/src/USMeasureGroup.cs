/*
 * Holds a list of measures that are drawn, hit-tested, deselected and cleared together, and hands
 * each added measure one of four anchor types from a small free stack. AddMeasure takes a type
 * through RentAnchorType, while RemoveMeasure and Clear give types back. Draw stacks the measures'
 * result areas vertically below the shared static topResultRect, which holds whatever
 * SetTopResultRect last stored (all zeros until then).
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZalteTro_CS
{
    public class USMeasureGroup : USMeasure
    {
        public List<USMeasure> measureList = new List<USMeasure>();

        /// <summary>
        /// Free anchor types occupy slots 0..validAnchorTypeCount-1 and are used as a stack.
        /// Starting full, successive rentals yield 3, 2, 1, 0 and then -1.
        /// </summary>
        protected int[] anchorTypeStore = new int[4] { 0, 1, 2, 3 };

        protected int validAnchorTypeCount = 4;

        protected static USRect topResultRect = new USRect(0f, 0f, 0f, 0f);

        public int RentAnchorType()
        {
            if (validAnchorTypeCount > 0)
            {
                validAnchorTypeCount--;
                return anchorTypeStore[validAnchorTypeCount];
            }
            return -1;
        }

        public void ReturnAnchorType(int anchorType)
        {
            // Out-of-range values, including the -1 handed out when none was free, are ignored. A
            // type already free is not pushed twice, so the count never exceeds 4.
            if (anchorType < 0 || anchorType > 3)
            {
                return;
            }
            if (validAnchorTypeCount > 0)
            {
                for (int i = 0; i < validAnchorTypeCount; i++)
                {
                    if (anchorType == anchorTypeStore[i])
                    {
                        return;
                    }
                }
            }
            anchorTypeStore[validAnchorTypeCount] = anchorType;
            validAnchorTypeCount++;
        }

        public void AddMeasure(USMeasure measure)
        {
            if (measureList == null)
            {
                measureList = new List<USMeasure>();
            }
            if (measure != null)
            {
                // A fifth measure added while four are held receives -1 from RentAnchorType.
                measure.SetAnchorType(RentAnchorType());
                measureList.Add(measure);
            }
        }

        public void RemoveMeasure(USMeasure measure, Canvas canvas)
        {
            if (measure != null && measureList != null)
            {
                for (int i = 0; i < measureList.Count; i++)
                {
                    USMeasure item = measureList[i];
                    // Reference equality. Only the first matching entry is removed, after its type
                    // is returned and its own Clear has run.
                    if (item == measure)
                    {
                        ReturnAnchorType(measure.GetAnchorType());
                        item.Clear(canvas);
                        measureList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public override void Clear(Canvas canvas)
        {
            if (measureList != null)
            {
                foreach (USMeasure measure in measureList)
                {
                    measure.Clear(canvas);
                }
                measureList.Clear();
                // Resetting the store and the count makes all four types free again, in order 0..3.
                anchorTypeStore = new int[4] { 0, 1, 2, 3 };
                validAnchorTypeCount = 4;
            }
        }

        public int MeasureCount()
        {
            if (measureList != null)
            {
                return measureList.Count;
            }
            return 0;
        }

        public static void SetTopResultRect(USRect rect)
        {
            topResultRect = rect;
        }

        public override void Draw(Canvas canvas, object obj = null)
        {
            if (measureList != null)
            {
                USRect topRect = topResultRect;
                float height = topResultRect.height;
                for (int i = 0; i < measureList.Count; i++)
                {
                    USMeasure measure = measureList[i];
                    // Each measure's result rect is the top rect offset down by its index times
                    // the top height, e.g. height 40 puts the third measure at 80.
                    USRect offset = topRect.Offset(0f, height * i);
                    measure.SetResultRect(offset);
                    measure.Draw(canvas);
                }
            }
        }

        public override USMark HitTest(Point point)
        {
            USMeasure hitMeasure = null;
            if (measureList != null)
            {
                for (int i = 0; i < measureList.Count; i++)
                {
                    // The first measure in list order that reports a hit wins. The cast throws if
                    // a child returns a USMark that is not a USMeasure.
                    hitMeasure = (USMeasure)measureList[i].HitTest(point);
                    if (hitMeasure != null)
                    {
                        break;
                    }
                }
            }
            if (hitMeasure != null)
            {
                return hitMeasure;
            }
            return null;
        }

        public override void Deselect()
        {
            if (measureList != null)
            {
                for (int i = 0; i < measureList.Count; i++)
                {
                    measureList[i].Deselect();
                }
            }
        }

        public override bool IsCreateYet()
        {
            if (measureList != null)
            {
                for (int i = 0; i < measureList.Count; i++)
                {
                    if (!measureList[i].IsCreateYet())
                    {
                        return false;
                    }
                }
            }
            // An empty or null list counts as created.
            return true;
        }

        public USMeasure GetTraceMeasure()
        {
            USMeasure traceMeasure = null;
            if (measureList != null)
            {
                for (int i = 0; i < measureList.Count; i++)
                {
                    USMeasure measure = measureList[i];
                    // There is no break, so when several measures are traces the last one in the
                    // list is returned; null if none.
                    if (measure.IsTrace())
                    {
                        traceMeasure = measure;
                    }
                }
            }
            return traceMeasure;
        }
    }
}
