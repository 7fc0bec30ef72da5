using System;
using System.Windows.Controls;
using System.Windows.Threading;
using ZalteTro.ZalteTro;
using ZalteTro_CS.Model;

namespace ZalteTro_CS.USViewers
{
    /// <summary>
    /// Base of the image viewers. One viewer at a time is shown in the page's container; the
    /// static state (live, key probe, colour box sizing) is shared by all of them.
    /// </summary>
    public class USViewer : UserControl
    {
        public delegate void SlideEventHandler();

        /// <summary>
        /// A swipe to the left or right over a frozen image: the page steps through its clip.
        /// </summary>
        public event SlideEventHandler SlideLeftEventHandler;
        public event SlideEventHandler SlideRightEventHandler;

        public static bool IsLive = false;
        public static bool isKey = false;
        public static int keyIndex = 0;
        public static bool isSizeAdjustable = false;

        protected static USViewer currentViewer = null;

        // The image information is shown at full strength for a few seconds after a control is
        // used, then dimmed.
        private static DispatcherTimer informationTimer;

        public static USViewer GetCurrentViewer()
        {
            return currentViewer;
        }

        /// <summary>
        /// Shows the viewer in the container. Nothing changes when it is already shown.
        /// </summary>
        public static void switchViewer(ContentControl container, USViewer viewer)
        {
            if (container.Content != viewer)
            {
                container.Content = viewer;
            }
            currentViewer = viewer;
        }

        /// <summary>
        /// Shows the image information at full strength; with fade it is dimmed again three seconds
        /// after the last call, without it stays.
        /// </summary>
        public static void StartShowInformation(bool fade)
        {
            Preset.GetInstance().StackpanelOpacity = 1.0;
            if (informationTimer == null)
            {
                informationTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(3) };
                informationTimer.Tick += (sender, e) =>
                {
                    informationTimer.Stop();
                    Preset.GetInstance().StackpanelOpacity = 0.3;
                };
            }
            informationTimer.Stop();
            if (fade)
            {
                informationTimer.Start();
            }
        }

        protected void SlideLeft()
        {
            SlideLeftEventHandler?.Invoke();
        }

        protected void SlideRight()
        {
            SlideRightEventHandler?.Invoke();
        }

        /// <summary>
        /// index is zero-based.
        /// </summary>
        public virtual void UpdateCount(int index, int count)
        {
        }

        /// <summary>
        /// 0 frozen, 1 live, 2 replay.
        /// </summary>
        public virtual void UpdateState(int freeze)
        {
        }

        public virtual void SetRawImage(USRawImage rawImage)
        {
        }

        public virtual void PutMarks(USMarkGroup uSMarkGroup)
        {
        }

        public virtual void CreatMark(USMark mark)
        {
        }

        public virtual void RemoveAllMark()
        {
        }
    }
}
