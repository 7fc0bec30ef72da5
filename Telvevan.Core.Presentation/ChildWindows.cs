using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telvevan.Core.Presentation
{
    /// <summary>How <see cref="ChildWindowCommand"/> opens its window.</summary>
    public class OpenWindowOptions
    {
        /// <summary>The name the view is registered under in the container.</summary>
        public string View { get; set; }
        public Size Size { get; set; }
        public string Title { get; set; }
        public bool OpenModal { get; set; }
        /// <summary>Shows the window's close button (the default); false keeps the window until its view closes it.</summary>
        public bool CanClose { get; set; } = true;
        /// <summary>Fills the container instead of taking Size.</summary>
        public bool FullScreen { get; set; }
        /// <summary>A window of the same view that is still open gets the new payload instead of a second window.</summary>
        public bool ReuseWindowIfOpened { get; set; }
        public Func<bool> CanExecute { get; set; }
        /// <summary>Called when the window closes.</summary>
        public Action<ChildWindowResult> Callback { get; set; }
    }

    public class ChildWindowResult
    {
        public bool? Result { get; set; }
        public object Payload { get; set; }
    }

    /// <summary>What a child window shows: the view, its title and size.</summary>
    public class ChildWindowContent
    {
        public object View { get; set; }
        public string Title { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public bool FullScreen { get; set; }
        public bool CanClose { get; set; }
        public Action<ChildWindowResult> Callback { get; set; }
    }

    /// <summary>The place child windows are shown in (a layer over the main window).</summary>
    public interface IChildWindowContainer
    {
        IDispatcher Dispatcher { get; }
        IViewContainer Add(ChildWindowContent content);
        void Remove(IViewContainer window);
    }

    public interface IChildWindowService
    {
        /// <summary>Raised when a container is attached, that is when child windows can be shown.</summary>
        event EventHandler Ready;

        void Attach(IChildWindowContainer container);
        void Detach(IChildWindowContainer container);

        /// <summary>Shows the named view in the last attached container, with the payload.</summary>
        IViewContainer Show(OpenWindowOptions options, object payload);
    }

    public class ChildWindowService : IChildWindowService
    {
        private readonly IServiceContainer _container;
        private readonly List<IChildWindowContainer> _containers = new List<IChildWindowContainer>();
        private readonly Dictionary<string, IViewContainer> _open = new Dictionary<string, IViewContainer>();

        public ChildWindowService(IServiceContainer container)
        {
            _container = container;
        }

        public event EventHandler Ready;

        public void Attach(IChildWindowContainer container)
        {
            _containers.Add(container);
            Ready?.Invoke(this, EventArgs.Empty);
        }

        public void Detach(IChildWindowContainer container) => _containers.Remove(container);

        public IViewContainer Show(OpenWindowOptions options, object payload)
        {
            if (options.ReuseWindowIfOpened && _open.TryGetValue(options.View, out var opened))
            {
                opened.Payload = payload;
                (opened as ChildWindowViewmodel)?.OnPayloadReplaced();
                return opened;
            }
            var target = _containers.LastOrDefault() ?? throw new InvalidOperationException("No child window container is attached.");
            if (!_container.TryResolveNamed(options.View, out IView view))
            {
                throw new InvalidOperationException("No view is registered as " + options.View);
            }
            var content = new ChildWindowContent
            {
                View = view,
                Title = options.Title,
                FullScreen = options.FullScreen,
                CanClose = options.CanClose,
                Width = options.FullScreen || options.Size.IsEmpty || options.Size.Width == 0 ? (double?)null : options.Size.Width,
                Height = options.FullScreen || options.Size.IsEmpty || options.Size.Height == 0 ? (double?)null : options.Size.Height,
            };
            IViewContainer window = null;
            content.Callback = result =>
            {
                if (_open.TryGetValue(options.View, out var w) && ReferenceEquals(w, window)) _open.Remove(options.View);
                options.Callback?.Invoke(result);
            };
            window = target.Add(content);
            window.Payload = payload;
            _open[options.View] = window;
            return window;
        }
    }

    /// <summary>
    /// A child window shown by an <see cref="IChildWindowContainer"/> (see the DataTemplate in Themes/Generic.xaml):
    /// the view's container, holding its payload, its notifications and its closing.
    /// </summary>
    public class ChildWindowViewmodel : IViewContainer, INotifyPropertyChanged
    {
        private readonly ChildWindowContent _content;
        private readonly IChildWindowContainer _owner;
        private object _payload;
        private bool _closed;

        public ChildWindowViewmodel(int id, ChildWindowContent content, IChildWindowContainer owner)
        {
            Id = id;
            _content = content;
            _owner = owner;
            Title = content.Title;
            CloseCommand = new RelayCommand(() => Close(), true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when a reused window gets a new payload from its command.</summary>
        public event EventHandler PayloadReplaced;

        public int Id { get; }
        public object View => _content.View;
        public string Title { get; set; }
        public bool CanClose => _content.CanClose;
        public bool FullScreen => _content.FullScreen;
        public double Width => _content.Width ?? double.NaN;
        public double Height => _content.Height ?? double.NaN;
        public ICommand CloseCommand { get; }
        public ObservableCollection<Notification> Notifications { get; } = new ObservableCollection<Notification>();
        public IDispatcher Dispatcher => _owner.Dispatcher;

        public object Payload
        {
            get => _payload;
            set
            {
                _payload = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Payload)));
            }
        }

        internal void OnPayloadReplaced() => PayloadReplaced?.Invoke(this, EventArgs.Empty);

        /// <summary>Removes the window and then calls back with the result and the payload; only the first call counts.</summary>
        public void Close(bool? result = null)
        {
            _owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_closed) return;
                _closed = true;
                _owner.Remove(this);
                _content.Callback?.Invoke(new ChildWindowResult { Result = result, Payload = Payload });
            }));
        }

        /// <summary>Shows the notification in the window; errors stay 5 s, the others 2 s.</summary>
        public int ShowNotification(NotificationType type, string title, string content)
        {
            var notification = new Notification(this, type, title, content);
            _owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Notifications.Add(notification)));
            Task.Delay(type == NotificationType.Error ? 5000 : 2000).ContinueWith(t =>
                _owner.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => RemoveNotification(notification.ID))));
            return notification.ID;
        }

        public void RemoveNotification(int id)
        {
            var notification = Notifications.FirstOrDefault(n => n.ID == id);
            if (notification != null) Notifications.Remove(notification);
        }
    }
}
