/*
 * Holds a list of annotations and forwards Draw, HitTest, Deselect, Clear and the creation check
 * to each one in insertion order. The first addAnnotate call creates the list, and every method
 * treats a null list as empty. The class derives from USAnnotate but overrides the members it
 * forwards, so its own rectangle and edit control play no part in these calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZalteTro_CS
{
    public class USAnnotateGroup : USAnnotate
    {
        public USAnnotateGroup()
        {
        }

        protected List<USAnnotate> annotateList;

        /// <summary>
        /// A null argument is ignored, although the list is still created; the same annotation can
        /// be added more than once.
        /// </summary>
        public void addAnnotate(USAnnotate annotate)
        {
            if(annotateList==null)
            {
                annotateList = new List<USAnnotate>();
            }

            if(annotate!=null)
            {
                annotateList.Add(annotate);
            }
        }

        /// <summary>
        /// Matches by reference and removes only the first match, then takes that annotation's
        /// control off the canvas. A null or unknown annotation is a no-op.
        /// </summary>
        public void RemoveAnnotate(USAnnotate annotate, Canvas canvas)
        {
            if(annotate==null)
            {
                return;
            }

            if (annotateList == null)
            {
                return;
            }

            for (int i = 0; i < annotateList.Count; i++)
            {
                USAnnotate item = annotateList[i];
                if (item == annotate)
                {
                    annotateList.RemoveAt(i);
                    item.Clear(canvas);
                    return;
                }
            }
        }

        /// <summary>
        /// Each annotation removes its own control before the list is emptied, so AnnotateCount
        /// returns 0 afterwards.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (annotateList != null)
            {
                foreach (USAnnotate annotate in annotateList)
                {
                    annotate.Clear(canvas);
                }

                annotateList.Clear();
            }
        }

        public int AnnotateCount()
        {
            if (annotateList != null)
            {
                return annotateList.Count;
            }
            return 0;
        }

        public override void Draw(Canvas canvas, Object obj = null)
        {
            if (annotateList != null)
            {
                for (int i = 0; i < annotateList.Count; i++)
                {
                    annotateList[i].Draw(canvas);
                }
            }
        }

        /// <summary>
        /// The first annotation that reports a hit wins. Later ones are not asked, so their enabled
        /// state and placeholder text stay as the previous HitTest left them.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (annotateList != null)
            {
                for (int i = 0; i < annotateList.Count; i++)
                {
                    USMark mark = annotateList[i].HitTest(point);
                    if (mark != null)
                    {
                        return mark;
                    }
                }
            }

            return null;
        }

        public override void Deselect()
        {
            if (annotateList != null)
            {
                for (int i = 0; i < annotateList.Count; i++)
                {
                    annotateList[i].Deselect();
                }
            }
         }

        /// <summary>
        /// An empty or missing list counts as complete; a single annotation without a rectangle
        /// makes the whole group incomplete.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (annotateList != null)
            {
                for (int i = 0; i < annotateList.Count; i++)
                {
                    if (annotateList[i].IsCreateYet() == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
