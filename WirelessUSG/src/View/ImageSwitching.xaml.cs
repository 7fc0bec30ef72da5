/*
 * Code-behind for a WPF window whose constructor only loads its XAML-defined content.
 */
using System.Windows;

namespace ZalteTro_CS.View
{
    /// <summary>
    /// ImageSwitchView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageSwitching : Window
    {
        public ImageSwitching()
        {
            InitializeComponent();
        }
    }
}
