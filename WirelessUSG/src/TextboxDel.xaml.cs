/*
 * A user control that shows an image and a text label on a panel, with a close button whose click
 * is republished as the control's own routed Click event. The constructor subscribes to the button
 * once, and each press raises ClickEvent with this control as its source. Outside code can then
 * attach handlers to the control instead of the inner button. The other properties read and write
 * the inner image, button, panel and label directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalteTro_CS
{
    /// <summary>
    /// TextboxDel.xaml 的交互逻辑
    /// </summary>
    public partial class TextboxDel : UserControl
    {
        /// <summary>
        /// Tunnel routing travels from the root down to this control, so ancestors see the event
        /// before handlers on the control itself.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
           EventManager.RegisterRoutedEvent("ClickEvent", RoutingStrategy.Tunnel,
               typeof(RoutedPropertyChangedEventArgs<object>), typeof(TextboxDel));
        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }
        public TextboxDel()
        {
            InitializeComponent();
            btnClose.Click += ExtButton_Click;
        }

        private void ExtButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs arg = new RoutedEventArgs(TextboxDel.ClickEvent, this);
            RaiseEvent(arg);
        }

        public ImageSource AnchorImage
        {
            get
            {
                return imgAnchor.Source;
            }
            set
            {
                imgAnchor.Source = value;
            }
        }
        public Boolean IsShowClose
        {
            get
            {
                if (btnClose.Visibility == System.Windows.Visibility.Visible)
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
                    btnClose.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Hidden, not Collapsed, keeps the button's layout space, so the label does
                    // not shift when the close button is toggled.
                    btnClose.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Redirects to the inner panel, so setting it colours the panel rather than the control's
        /// own background.
        /// </summary>
        public Brush Background
        {
            get
            {
                return stackpanel.Background;
            }
            set
            {
                stackpanel.Background = value;
            }
        }

        public String Content
        {
            get
            {
                return lblContent.Content.ToString();
            }
            set
            {
                lblContent.Content = value;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            btnClose.Visibility = Visibility.Hidden;
        }
    }
}
