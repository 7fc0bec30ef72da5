using System.ComponentModel;
using System.Windows;
using ZalteTro.ZalteTro;

namespace ZalteTro_CS.Model
{
    /// <summary>
    /// The biopsy guide over the B image. In-plane: a needle line entering at the image edge at an
    /// angle, adjusted with five buttons. Out-of-plane: a target circle, adjusted with seven
    /// buttons. The mode (BIOPSY_MODE 0 none, 1 in-plane, 2 out-of-plane) and the guide positions
    /// are kept in the preferences.
    /// </summary>
    public class Biopsy : INotifyPropertyChanged
    {
        public const string KEY_MODE = "BIOPSY_MODE";
        public const string KEY_ANGLE = "BIOPSY_ANGLE";
        public const string KEY_OFFSET = "BIOPSY_OFFSET";
        public const string KEY_TARGET_X = "BIOPSY_TARGET_X";
        public const string KEY_TARGET_Y = "BIOPSY_TARGET_Y";
        public const string KEY_TARGET_SIZE = "BIOPSY_TARGET_SIZE";

        private static Biopsy instance;

        private Visibility inPlaneVisible = Visibility.Hidden;
        private Visibility inPlaneFivebuttonsVisible = Visibility.Hidden;
        private Visibility outPlaneVisible = Visibility.Hidden;
        private Visibility outPlaneSevenbuttonsVisible = Visibility.Hidden;
        private bool horizontalRevert;
        private bool verticalRevert;

        public event PropertyChangedEventHandler PropertyChanged;

        public static Biopsy GetInstance()
        {
            if (instance == null)
            {
                instance = new Biopsy();
            }
            return instance;
        }

        /// <summary>
        /// Restores the guide that was shown last; its adjusting buttons stay hidden.
        /// </summary>
        public static void LoadBiopsy()
        {
            Biopsy biopsy = GetInstance();
            USPreferences preferences = USPreferences.GetInstance();
            int mode = preferences.GetInt(KEY_MODE, 0);
            biopsy.Angle = preferences.GetInt(KEY_ANGLE, 45);
            biopsy.Offset = preferences.GetInt(KEY_OFFSET, 0);
            biopsy.TargetX = preferences.GetInt(KEY_TARGET_X, 50);
            biopsy.TargetY = preferences.GetInt(KEY_TARGET_Y, 50);
            biopsy.TargetSize = preferences.GetInt(KEY_TARGET_SIZE, 20);
            biopsy.InPlaneVisible = mode == 1 ? Visibility.Visible : Visibility.Hidden;
            biopsy.OutPlaneVisible = mode == 2 ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// In-plane needle angle to the skin in degrees, 10..80.
        /// </summary>
        public int Angle { get; private set; } = 45;
        /// <summary>
        /// In-plane entry point, pixels from the image edge.
        /// </summary>
        public int Offset { get; private set; }
        /// <summary>
        /// Out-of-plane target centre in percent of the image width and height.
        /// </summary>
        public int TargetX { get; private set; } = 50;
        public int TargetY { get; private set; } = 50;
        /// <summary>
        /// Out-of-plane target diameter in pixels, 10..100.
        /// </summary>
        public int TargetSize { get; private set; } = 20;

        /// <summary>
        /// One step of a guide button: the named value moves by delta within its range and is
        /// stored.
        /// </summary>
        public void Adjust(string key, int delta)
        {
            switch (key)
            {
                case KEY_ANGLE:
                    Angle = Clamp(Angle + delta, 10, 80);
                    break;
                case KEY_OFFSET:
                    Offset = Clamp(Offset + delta, 0, 400);
                    break;
                case KEY_TARGET_X:
                    TargetX = Clamp(TargetX + delta, 0, 100);
                    break;
                case KEY_TARGET_Y:
                    TargetY = Clamp(TargetY + delta, 0, 100);
                    break;
                case KEY_TARGET_SIZE:
                    TargetSize = Clamp(TargetSize + delta, 10, 100);
                    break;
                default:
                    return;
            }
            USPreferences.GetInstance().PutInt(KEY_ANGLE, Angle);
            USPreferences.GetInstance().PutInt(KEY_OFFSET, Offset);
            USPreferences.GetInstance().PutInt(KEY_TARGET_X, TargetX);
            USPreferences.GetInstance().PutInt(KEY_TARGET_Y, TargetY);
            USPreferences.GetInstance().PutInt(KEY_TARGET_SIZE, TargetSize);
            OnPropertyChanged(key);
        }

        private static int Clamp(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Visibility InPlaneVisible
        {
            get => inPlaneVisible;
            set { inPlaneVisible = value; OnPropertyChanged("InPlaneVisible"); }
        }

        public Visibility InPlaneFivebuttonsVisible
        {
            get => inPlaneFivebuttonsVisible;
            set { inPlaneFivebuttonsVisible = value; OnPropertyChanged("InPlaneFivebuttonsVisible"); }
        }

        public Visibility OutPlaneVisible
        {
            get => outPlaneVisible;
            set { outPlaneVisible = value; OnPropertyChanged("OutPlaneVisible"); }
        }

        public Visibility OutPlaneSevenbuttonsVisible
        {
            get => outPlaneSevenbuttonsVisible;
            set { outPlaneSevenbuttonsVisible = value; OnPropertyChanged("OutPlaneSevenbuttonsVisible"); }
        }

        /// <summary>
        /// The needle enters from the right edge instead of the left.
        /// </summary>
        public bool HorizontalRevert
        {
            get => horizontalRevert;
            set { horizontalRevert = value; OnPropertyChanged("HorizontalRevert"); }
        }

        /// <summary>
        /// The guide is mirrored top to bottom (image shown upside down).
        /// </summary>
        public bool VerticalRevert
        {
            get => verticalRevert;
            set { verticalRevert = value; OnPropertyChanged("VerticalRevert"); }
        }
    }
}
