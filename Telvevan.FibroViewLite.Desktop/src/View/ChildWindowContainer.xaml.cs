/*
 * Hosts child windows as items of contentContainer. A service assigned to the ChildWindowService
 * dependency property attaches itself to this container, and Add and Remove place and take away
 * the window view models. Each added window gets an id unique across all containers and, unless it
 * is full screen, a default size for any missing dimension. While at least one window is open the
 * container paints a semi-transparent black mask behind them.
 */
using Telvevan.Core.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telvevan.FibroViewLite.Desktop.View
{
    public partial class ChildWindowContainer : UserControl, IChildWindowContainer
    {
        /// <summary>
        /// Created lazily by the explicit Dispatcher property and reused afterwards.
        /// </summary>
        private Telvevan.Core.Presentation.IDispatcher _dispatcher;

        public ChildWindowContainer()
        {
            InitializeComponent();
        }

        public IChildWindowService ChildWindowService
        {
            get { return (IChildWindowService)GetValue(ChildWindowServiceProperty); }
            set { SetValue(ChildWindowServiceProperty, value); }
        }

        public static readonly DependencyProperty ChildWindowServiceProperty = DependencyProperty.Register(
                                                                               "ChildWindowService",
                                                                               typeof(IChildWindowService),
                                                                               typeof(ChildWindowContainer),
                                                                               new PropertyMetadata(null,
                                                                                   new PropertyChangedCallback(ChildWindowChanged)));

        /// <summary>
        /// Implemented explicitly because UserControl already has its own Dispatcher property,
        /// which this wraps.
        /// </summary>
        Telvevan.Core.Presentation.IDispatcher IChildWindowContainer.Dispatcher
        {
            get
            {
                if (_dispatcher == null)
                {
                    _dispatcher = new DispatcherWrapper(Dispatcher);
                }
                return _dispatcher;
            }
        }

        private static void ChildWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The old service is detached before the new one attaches, so swapping services leaves
            // only the new one bound; setting null just detaches.
            if (e.OldValue != null)
            {
                ((IChildWindowService)e.OldValue).Detach(d as IChildWindowContainer);
            }

            if (e.NewValue != null)
            {
                ((IChildWindowService)e.NewValue).Attach(d as IChildWindowContainer);
            }
        }

        public IViewContainer Add(ChildWindowContent content)
        {
            // Interlocked keeps ids distinct even if windows are added from several threads; the
            // first window gets 1.
            int id = Interlocked.Increment(ref windowid);

            // Full-screen content keeps its own size values; otherwise a missing side falls back
            // to the default, e.g. Width 1024 with no Height becomes 1024 by 600.
            if (!content.FullScreen)
            {
                content.Height = content.Height ?? _default.Height;
                content.Width = content.Width ?? _default.Width;
            }
            var window = new ChildWindowViewmodel(id, content, this);
            contentContainer.Items.Add(window);
            UpdateBackgroudMask();
            return window;
        }

        public void Remove(IViewContainer window)
        {
            // A window not in the list is ignored, so a second Remove of the same window does
            // nothing.
            if (contentContainer.Items.Contains(window))
            {
                contentContainer.Items.Remove(window);
                UpdateBackgroudMask();
            }
        }

        private void UpdateBackgroudMask()
        {
            int count = contentContainer.Items.Count;
            // The mask shows with one or more windows and is cleared to null when the last one is
            // removed.
            Background = count >= 1 ? maskBrush : null;
        }

        /// <summary>
        /// Static, so ids keep counting across every container instance.
        /// </summary>
        private static int windowid = 0;

        private static readonly Brush maskBrush = new SolidColorBrush(Colors.Black)
        {
            Opacity = 0.75
        };

        /// <summary>
        /// Supplies the 800 by 600 fallback size used by Add.
        /// </summary>
        private static ChildWindowContent _default = new ChildWindowContent { Width = 800, Height = 600, Title = string.Empty, Callback = null };
    }
}
