/*
 * Shows a reconnect countdown while the service is disconnected. A one-second timer counts down
 * from TIMEOUT, and the view closes and asks for a return to login when the count runs out or the
 * user asks. If the service reconnects first, the timer is dropped and the view closes without
 * returning to login. Closing unsubscribes from the service manager's events and closes the
 * container on the UI thread.
 */
using Telvevan.Core;
using Telvevan.Core.Presentation;
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class NetworkViewModel : ViewModelBase
    {
        /// <summary>
        /// Counted in seconds because the timer fires every 1000 ms.
        /// </summary>
        private const int TIMEOUT = 30;

        private bool _isConnecting;
        private int _timeTicks;
        private Timer _timer;

        public NetworkViewModel(IServiceContainer scope) : base(scope)
        {
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            Reconnecting();
        }

        protected override void OnServiceConnected(object sender, EventArgs e)
        {
            base.OnServiceConnected(sender, e);

            if (IsConnected)
            {
                TryDisposeTimer();

                Close(false);
            }
        }

        protected override void OnServiceDisconnected(object sender, EventArgs e)
        {
            base.OnServiceDisconnected(sender, e);

            Reconnecting();
        }

        public bool IsConnecting
        {
            get { return _isConnecting; }
            private set
            {
                if (_isConnecting != value)
                {
                    _isConnecting = value;
                    OnPropertyChanged("IsConnecting");
                }
            }
        }

        public int TimeTicks
        {
            get { return _timeTicks; }
            private set
            {
                if (_timeTicks != value)
                {
                    _timeTicks = value;
                    OnPropertyChanged("TimeTicks");
                }
            }
        }

        public ICommand ReturnToLoginCommand
        {
            // Each read builds a new command instance.
            get { return new RelayCommand(ReturnToLogin, false); }
        }

        /// <summary>
        /// Does nothing while connected. The timer is created once and reused. The count resets to
        /// TIMEOUT only when the timer is not already running, so a second disconnect during a
        /// countdown keeps the current count.
        /// </summary>
        private void Reconnecting()
        {
            if (!IsConnected)
            {
                IsConnecting = true;

                if (_timer == null)
                {
                    _timer = new Timer
                    {
                        Interval = 1000,
                        AutoReset = true,
                    };

                    _timer.Elapsed += _timer_Elapsed;

                    // Writes the field without notifying; the TimeTicks assignment below sets the
                    // same value with notification.
                    _timeTicks = TIMEOUT;
                }

                if (!_timer.Enabled)
                {
                    TimeTicks = TIMEOUT;
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread; Close marshals the view close to the UI thread.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Post-decrement tests the old value: ticks see 30, 29 … 0, so the close happens on
            // the 31st tick. The count is then set back from -1 to 0 for display.
            if (TimeTicks-- <= 0)
            {
                TryDisposeTimer();

                TimeTicks = 0;

                // Close the view automatically
                Close(true);
            }
        }

        private void ReturnToLogin()
        {
            TryDisposeTimer();

            // Close the network connecting view and turn back to login view
            Close(true);
        }

        /// <summary>
        /// Unsubscribing first stops later connect or disconnect events from restarting the timer
        /// or closing the view again.
        /// </summary>
        private void Close(bool returnToLogin)
        {
            _serviceManager.ServiceConnected -= this.OnServiceConnected;
            _serviceManager.ServiceDisconnected -= this.OnServiceDisconnected;
            ExecuteOnUIThread(() => ViewContainer.Close(returnToLogin), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Swallows any exception from stopping or disposing. Nulling the field lets Reconnecting
        /// build a fresh timer.
        /// </summary>
        private void TryDisposeTimer()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Elapsed -= _timer_Elapsed;

                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }
            }
            catch { }
        }
    }
}
