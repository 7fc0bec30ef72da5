/*
 * Places one text-edit control on a WPF canvas at a stored rectangle and treats points inside that
 * control as selecting it. Draw does nothing until setRect supplies a position. DrawResult then
 * positions the control, sets its close button from the selection flag and adds it to the canvas
 * once. HitTest enables and focuses the control on a hit and disables it on a miss, swapping a
 * placeholder text in and out, so the selection it records shows only on the next Draw.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalteTro_CS
{
    public class USAnnotate : USMark
    {
        /// <summary>
        /// The single control this mark owns; Draw and Clear add and remove this same instance, so
        /// it is reused across redraws instead of being rebuilt.
        /// </summary>
        public Controls.ANNOTATE AnnotateEdit = new Controls.ANNOTATE();


        protected USMeasure.USRect rectPos;
        protected string annotateString= "Annotate";
        private bool IsHitlabel = false;

        public USAnnotate()
        {
        }

        public void setRect(USMeasure.USRect rect)
        {
            rectPos = rect;
        }

        public USMeasure.USRect getRect()
        {
            return rectPos;
        }

        public string getString()
        {
            return annotateString;
        }

        public void setString(string str)
        {
            annotateString = str;
        }

        /// <summary>
        /// Compares against the control's canvas position and rendered size with strict bounds, so
        /// points on the edge miss. Canvas.GetLeft returns NaN before DrawResult has placed the
        /// control, which makes every comparison false.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (rectPos != null)
            {
                if (point.X > Canvas.GetLeft(AnnotateEdit)
                    && point.X < Canvas.GetLeft(AnnotateEdit) + AnnotateEdit.ActualWidth
                    && point.Y > Canvas.GetTop(AnnotateEdit)
                    && point.Y < Canvas.GetTop(AnnotateEdit) + AnnotateEdit.ActualHeight)
                {
                    // The placeholder carries a leading space. It is cleared on entry so typing
                    // starts from empty, and it is restored below when the user leaves the box
                    // blank.
                    if (AnnotateEdit.Text == " Annotate")
                    {
                        AnnotateEdit.Text = "";
                    }

                    AnnotateEdit.Focusable = true;
                    AnnotateEdit.IsEnabled = true;
                    IsHitlabel = true;
                    AnnotateEdit.txtAnnotate.Focus();
                    return this;
                }

                if (AnnotateEdit.Text == "")
                {
                    AnnotateEdit.Text = " Annotate";
                }

                // On a miss the control is disabled and unfocusable, so the text can be edited
                // only after HitTest routes a hit here.
                AnnotateEdit.IsEnabled = false;
                AnnotateEdit.Focusable = false;
                IsHitlabel = false;
            }

            return null;
        }

        public override void Deselect()
        {
            IsHitlabel = false;
        }

        public void Select() { IsHitlabel = true; }


        public override int MarkType()
        {
            return 2;
        }

        public override bool IsCreateYet()
        {
            if (rectPos != null)
            {
                return true;
            }

            return false;
        }


        public override void Draw(Canvas canvas, Object obj = null)
        {
            if(rectPos==null)
            {
                return;
            }

            DrawResult(canvas);
        }

        public virtual void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(AnnotateEdit, rectPos.left);
            Canvas.SetTop(AnnotateEdit, rectPos.top);

            // Z-index -2 keeps the box behind canvas children left at the default 0.
            Panel.SetZIndex(AnnotateEdit, -2);

            if(IsHitlabel)
            {
                AnnotateEdit.IsShowClose = true;
            }
            else
            {
                AnnotateEdit.IsShowClose = false;
            }


            // The Contains check stops repeated Draw calls from adding the control twice.
            if (!(canvas.Children.Contains(AnnotateEdit)))
            {
                canvas.Children.Add(AnnotateEdit);
            }
        }

        void TextBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The cast throws if the sender's parent is some other panel type; a null parent
            // returns without clearing anything.
            Canvas parent = (Canvas)((TextBox)sender).Parent;

              if (parent == null)
            {
                return;
            }

            Clear(parent);
        }

        public virtual void Clear(Canvas canvas)
        {
            if(canvas.Children.Contains(AnnotateEdit))
            {
                canvas.Children.Remove(AnnotateEdit);
            }
        }
    }
}
