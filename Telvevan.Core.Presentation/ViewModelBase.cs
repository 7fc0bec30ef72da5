/*
 * Gives view models their shared services and wiring. The constructor resolves configuration,
 * logging, messaging and the service manager from the container, and turns the manager's connect
 * and disconnect events into changes of IsConnected. Init binds the view; on every Loaded it walks
 * up the visual and logical trees to find the IViewContainer the view is shown in, then calls
 * OnViewLoaded, which subclasses such as PopupViewModel override. UI work is queued on a
 * dispatcher and background work runs on the thread pool. Notifications go to the found container,
 * or to the message service while there is none.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Telvevan.Core.Helper;

namespace Telvevan.Core.Presentation
{
    /// <summary>
    /// Base of the view models: the program's services, property change notification, the view and the container
    /// it is shown in, busy state, the UI and background threads, and messages to the user.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IActiveAware
    {
        /// <summary>
        /// The container is kept for later resolves, as OpenChildWindow does.
        /// </summary>
        protected IServiceContainer _container;
        protected IConfiguration _configuration;
        protected ILogger _log;
        protected IServiceManager _serviceManager;
        protected IMessageService _messageService;
        protected EnumHelper _enumHelper = new EnumHelper();
        protected IView _view;

        private bool _isBusy;
        private string _busyContent;
        private bool _isActive;

        protected ViewModelBase(IServiceContainer container)
        {
            _container = container;
            _configuration = container.Resolve<IConfiguration>();
            _log = container.Resolve<ILogger>();
            _messageService = container.Resolve<IMessageService>();
            _serviceManager = container.Resolve<IServiceManager>();
            // Connect and disconnect only raise a change of IsConnected, which reads the service
            // manager's state; subclasses override these handlers to react further.
            _serviceManager.ServiceConnected += OnServiceConnected;
            _serviceManager.ServiceDisconnected += OnServiceDisconnected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string BusyContent
        {
            get => _busyContent;
            set
            {
                _busyContent = value;
                OnPropertyChanged(nameof(BusyContent));
            }
        }

        public bool IsConnected => _serviceManager.IsConnected;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Setting the same value again returns here, so OnActiveChanged runs only on a
                // real change, after the property change is raised.
                if (_isActive == value) return;
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
                OnActiveChanged(value);
            }
        }

        /// <summary>What the view is shown in; found each time the view is loaded.</summary>
        public IViewContainer ViewContainer { get; protected set; }

        /// <summary>Takes the view: becomes its DataContext, and on each load finds its container and calls OnViewLoaded.</summary>
        public virtual void Init(IView view)
        {
            _view = view;
            view.DataContext = this;
            if (view is FrameworkElement element)
            {
                element.Loaded += (s, e) => OnLoaded(element);
                // A view that is already loaded raises Loaded only when it loads again, so the
                // first lookup is done here at once. Later loads, after the view is moved or shown
                // again, find the container anew.
                if (element.IsLoaded) OnLoaded(element);
            }
        }

        private void OnLoaded(FrameworkElement element)
        {
            ViewContainer = FindViewContainer(element);
            OnViewLoaded();
        }

        protected virtual void OnViewLoaded() { }

        protected virtual void OnActiveChanged(bool isActive) { }

        protected virtual void OnServiceConnected(object sender, EventArgs e) => OnPropertyChanged(nameof(IsConnected));

        protected virtual void OnServiceDisconnected(object sender, EventArgs e) => OnPropertyChanged(nameof(IsConnected));

        /// <summary>The nearest element above the view whose DataContext is a view container.</summary>
        protected virtual IViewContainer FindViewContainer(DependencyObject obj)
        {
            // The loop starts at the parent, so the view itself, whose DataContext is this view
            // model, is never matched.
            for (var parent = Parent(obj); parent != null; parent = Parent(parent))
            {
                if (parent is FrameworkElement element && element.DataContext is IViewContainer container) return container;
            }
            return null;
        }

        /// <summary>
        /// The visual parent comes first. The logical parent is used for elements that are not
        /// Visuals, or that have no visual parent.
        /// </summary>
        private static DependencyObject Parent(DependencyObject obj) =>
            (obj is Visual ? VisualTreeHelper.GetParent(obj) : null) ?? LogicalTreeHelper.GetParent(obj);

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// The lambda's body must be a member access: () =&gt; IsBusy gives "IsBusy", while any
        /// other body fails the cast.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property) => OnPropertyChanged(((MemberExpression)property.Body).Member.Name);

        public void SetBusy(bool isBusy, string content = null)
        {
            IsBusy = isBusy;
            // A null content clears the busy text as well.
            BusyContent = content;
        }

        public void ExecuteOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Normal) => OnUIThread(action, priority);

        public void ExecuteOnUIThread<T>(Action<T> action, T arg, DispatcherPriority priority = DispatcherPriority.Normal) => OnUIThread(action, priority, arg);

        public void ExecuteOnUIThread<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2, DispatcherPriority priority = DispatcherPriority.Normal) =>
            OnUIThread(action, priority, arg1, arg2);

        /// <summary>Queues the call on the view's (else the program's) dispatcher; with neither it runs at once.</summary>
        private void OnUIThread(Delegate action, DispatcherPriority priority, params object[] args)
        {
            // The view's own dispatcher is preferred, so a view on another UI thread gets its
            // calls there.
            var dispatcher = (_view as DispatcherObject)?.Dispatcher ?? Application.Current?.Dispatcher;
            new DispatcherWrapper(dispatcher).BeginInvoke(priority, action, args);
        }

        public Task ExecuteOnBackgroudThread(Action action) => LogFault(Task.Run(action));

        /// <summary>
        /// Task.Run with a Func&lt;Task&gt; waits on the inner task, so that task's fault reaches
        /// the returned one.
        /// </summary>
        public Task ExecuteOnBackgroudThread(Func<Task> action) => LogFault(Task.Run(action));

        private Task LogFault(Task task)
        {
            // The same task is returned, so callers can still await it.
            task.Forget(_log);
            return task;
        }

        /// <summary>Shows the notification in the view's container, or as a message while the view has none.</summary>
        public void ShowNotification(NotificationType type, string title, string content)
        {
            var container = ViewContainer;
            // Without a container, the title and content are joined by a space: "Save" and
            // "failed" give "Save failed", and an empty title leaves the content alone.
            if (container != null) container.ShowNotification(type, title, content);
            else ShowMessage(string.IsNullOrEmpty(title) ? content : title + " " + content);
        }

        public void ShowNotification(NotificationType type, string content) => ShowNotification(type, string.Empty, content);

        public void ShowMessage(string message) => ExecuteOnUIThread(() => _messageService.ShowMessage(message, 2000, 80));

        public void ShowErrorMessage(Exception exception)
        {
            // The error is logged on the calling thread before the message is queued on the UI
            // thread.
            _log.Error(exception.Message, exception);
            ExecuteOnUIThread(() => _messageService.ShowExceptionMessage(exception));
        }

        public void ShowErrorNotification(Exception exception)
        {
            _log.Error(exception.Message, exception);
            ShowNotification(NotificationType.Error, string.Empty, exception.Message);
        }

        /// <summary>
        /// Only OK maps to OK; Cancel, and closing the box without choosing, map to Cancel.
        /// </summary>
        public MessageDialogResult ShowOkCancelDialog(string message, string caption, MessageBoxImage icon) =>
            CustomMessageBox.Show(message, caption, MessageBoxButton.OKCancel, icon) == MessageBoxResult.OK ? MessageDialogResult.OK : MessageDialogResult.Cancel;

        /// <summary>Opens the named view in a modal, closable child window of the given size.</summary>
        public void OpenChildWindow(string view, string title, double width, double height, Action<ChildWindowResult> callback, object payload)
        {
            // The other options keep their defaults: closable, not full screen, and no reuse of an
            // open window. A width or height of 0 leaves that size to the window, and a negative
            // one makes the Size constructor throw.
            var command = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions
            {
                View = view,
                Title = title,
                Size = new Size(width, height),
                OpenModal = true,
                Callback = callback,
            }));
            // With no CanExecute in the options, the command always runs and the service shows the
            // view. Show throws when no container is attached or no view is registered under the
            // name.
            command.Execute(payload);
        }
    }
}
