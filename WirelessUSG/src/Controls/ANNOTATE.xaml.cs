/*
 * Shows an annotation text box with a close button, exposing the box's text through Text and the
 * button's visibility through IsShowClose. A click on the inner button is re-raised as this
 * control's own routed event, so handlers attached through Click receive it with the control as
 * the source.
 */
using ZalteTro.ZalteTro;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace ZalteTro_CS.Controls
{
    /// <summary>
    /// Annotate.xaml 的交互逻辑
    /// </summary>
    public partial class ANNOTATE : UserControl
    {

        public ANNOTATE()
        {
            InitializeComponent();
            // This wiring is the only route from the inner button to the control's Click event,
            // through ExtButton_Click.
            this.btnClose.Click += this.ExtButton_Click;
        }

        public bool IsShowClose
        {
            get
            {
                // Only Visible counts as shown, so both Hidden and Collapsed read as false.
                if (this.btnClose.Visibility == Visibility.Visible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value == true)
                {
                    this.btnClose.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the button's layout space, so the surrounding layout does not
                    // shift when it is hidden.
                    this.btnClose.Visibility = Visibility.Hidden;
                }
            }
        }

        public new string Text
        {
            get
            {
                return this.txtAnnotate.Text.ToString();
            }
            set
            {
                this.txtAnnotate.Text = value;
            }
        }



        void ExtButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ANNOTATE.ClickEventA, this);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Handlers are stored against ClickEventA, so they run only when ExtButton_Click raises
        /// that event.
        /// </summary>
        public new event RoutedEventHandler Click
        {
            add { AddHandler(ClickEventA, value); }
            remove { RemoveHandler(ClickEventA, value); }
        }

        public static readonly RoutedEvent ClickEventA = EventManager.RegisterRoutedEvent("ClickEventA", RoutingStrategy.Tunnel, typeof(RoutedPropertyChangedEventArgs<object>), typeof(ANNOTATE));

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.btnClose.Visibility = Visibility.Hidden;
        }
    }
}
