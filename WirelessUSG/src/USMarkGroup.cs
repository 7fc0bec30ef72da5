/*
 * Top-level container that splits marks into a measure group and an annotation group by MarkType
 * and forwards drawing, hit testing, deselection, clearing and the creation check to both.
 * Annotations are hit-tested before measures, while measures are drawn first. Removing a mark
 * triggers an immediate redraw of what remains.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalteTro_CS
{
    public class USMarkGroup : USMark
    {
        public USMarkGroup()
        {

        }

        public USMeasureGroup measureGroup = new USMeasureGroup();
        protected USAnnotateGroup annotateGroup = new USAnnotateGroup();

        public bool isHaveTrace = false;

        /// <summary>
        /// An annotation under the point shadows any measure at the same spot.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            //检测annotate
            USMark mark = annotateGroup.HitTest(point);
            if (mark != null)
            {
                return mark;
            }

            //检测measure
            mark = measureGroup.HitTest(point);

            return mark;
        }

        public override void Deselect()
        {
            measureGroup.Deselect();
            annotateGroup.Deselect();
        }

        /// <summary>
        /// A mark of type 2 must be a USAnnotate and a mark of type 1 a USMeasure, or the cast
        /// throws. Any other type is dropped without notice, and a null mark throws at the MarkType
        /// call.
        /// </summary>
        public void AddMark(USMark mark)
        {
            if (mark.MarkType() == 2)
            {
                annotateGroup.addAnnotate((USAnnotate)mark);
                return;
            }

            if(mark.MarkType() == 1)
            {
                measureGroup.AddMeasure((USMeasure)mark);
            }
        }

        public void RemoveMark(USMark mark, Canvas canvas)
        {
            if(mark == null)
            {
                return;
            }

            if(mark.MarkType() == 2)
            {
                annotateGroup.RemoveAnnotate((USAnnotate)mark, canvas);
            }
            else if(mark.MarkType() == 1)
            {
                measureGroup.RemoveMeasure((USMeasure)mark, canvas);
            }

            // Redraws the remaining marks so the canvas reflects the removal.
            Draw(canvas);
        }

        public void Clear(Canvas canvas)
        {
            measureGroup.Clear(canvas);
            annotateGroup.Clear(canvas);
        }

        /// <summary>
        /// Any type other than 1 or 2 returns the sum of both counts; for example, 3 annotations
        /// and 2 measures give 5 for type 0.
        /// </summary>
        public int MarkCount(int markType)
        {
            if(markType == 2)
            {
                return annotateGroup.AnnotateCount();
            }
            else if(markType == 1)
            {
                return measureGroup.MeasureCount();
            }

            return annotateGroup.AnnotateCount() + measureGroup.MeasureCount();
        }

        public override void Draw(Canvas canvas, Object obj = null)
        {
            measureGroup.Draw(canvas);
            annotateGroup.Draw(canvas);
        }

        /// <summary>
        /// The group is complete only when both groups report complete; measures are checked first.
        /// </summary>
        public override bool IsCreateYet()
        {
            if(measureGroup.IsCreateYet() == false)
            {
                return false;
            }

            return annotateGroup.IsCreateYet();
        }

        //查找Trace measure
        public USMeasure GetTraceMeasure()
        {
            return measureGroup.GetTraceMeasure();
        }
    }
}
