using System.Windows;

namespace ZalteTro_CS.View
{
    /// <summary>
    /// Shows how far a video has been saved, e.g. "30%".
    /// </summary>
    public partial class LoadingWin : Window
    {
        public LoadingWin()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)ProgressLabel.Content;
            set => ProgressLabel.Content = value;
        }
    }
}
