using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Windows.Input;

namespace Telvevan.Core.Presentation
{
    /// <summary>
    /// Holds a delegate. Unless keepTargetAlive is set, the object whose method it calls is held weakly, so the
    /// command does not keep a view model alive; a lambda's closure, which nothing else holds, stays held.
    /// </summary>
    internal class WeakDelegate
    {
        private readonly Delegate _strong;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        public WeakDelegate(Delegate action, bool keepTargetAlive)
        {
            if (action == null) return;
            if (keepTargetAlive || action.Target == null || action.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                _strong = action;
            }
            else
            {
                _target = new WeakReference(action.Target);
                _method = action.Method;
            }
        }

        public bool IsEmpty => _strong == null && _target == null;

        /// <summary>False once the target object has been collected.</summary>
        public bool IsAlive => _strong != null || _target?.IsAlive == true;

        public object Invoke(params object[] args)
        {
            try
            {
                if (_strong != null) return _strong.DynamicInvoke(args);
                var target = _target?.Target;
                return target == null ? null : _method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly WeakDelegate _execute;
        private readonly WeakDelegate _canExecute;
        private EventHandler _canExecuteChanged;

        protected RelayCommand() { }

        public RelayCommand(Action execute, bool keepTargetAlive = false) : this(execute, null, keepTargetAlive) { }

        public RelayCommand(Action execute, Func<bool> canExecute, bool keepTargetAlive = false)
        {
            _execute = new WeakDelegate(execute ?? throw new ArgumentNullException(nameof(execute)), keepTargetAlive);
            _canExecute = new WeakDelegate(canExecute, keepTargetAlive);
        }

        /// <summary>Raised by <see cref="RaiseCanExecuteChanged"/>, and on WPF's requery for commands with a condition.</summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                if (HasCondition) CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                if (HasCondition) CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>True when CanExecute can change, so WPF's requery is passed on.</summary>
        protected virtual bool HasCondition => _canExecute?.IsEmpty == false;

        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);

        public virtual bool CanExecute(object parameter) =>
            _execute.IsAlive && (_canExecute.IsEmpty || (_canExecute.IsAlive && (bool)_canExecute.Invoke()));

        public virtual void Execute(object parameter)
        {
            if (CanExecute(parameter)) _execute.Invoke();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly WeakDelegate _execute;
        private readonly WeakDelegate _canExecute;
        private EventHandler _canExecuteChanged;

        public RelayCommand(Action<T> execute, bool keepTargetAlive = false) : this(execute, null, keepTargetAlive) { }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute, bool keepTargetAlive = false)
        {
            _execute = new WeakDelegate(execute ?? throw new ArgumentNullException(nameof(execute)), keepTargetAlive);
            _canExecute = new WeakDelegate(canExecute, keepTargetAlive);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                if (!_canExecute.IsEmpty) CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                if (!_canExecute.IsEmpty) CommandManager.RequerySuggested -= value;
            }
        }

        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>A parameter that is not a T (null for a value type included) is passed as default(T).</summary>
        private static T Cast(object parameter) => parameter is T t ? t : default(T);

        public bool CanExecute(object parameter) =>
            _execute.IsAlive && (_canExecute.IsEmpty || (_canExecute.IsAlive && (bool)_canExecute.Invoke(Cast(parameter))));

        public void Execute(object parameter)
        {
            if (CanExecute(parameter)) _execute.Invoke(Cast(parameter));
        }
    }

    /// <summary>
    /// Opens the view named in its options as a child window; the command parameter becomes the window's payload.
    /// Resolve it from the container with NamedParameter("options", OpenWindowOptions).
    /// </summary>
    public class ChildWindowCommand : RelayCommand
    {
        private readonly OpenWindowOptions _options;
        private readonly IChildWindowService _childWindowService;

        public ChildWindowCommand(OpenWindowOptions options, IChildWindowService childWindowService)
        {
            _options = options;
            _childWindowService = childWindowService;
        }

        protected override bool HasCondition => _options.CanExecute != null;

        public override bool CanExecute(object parameter) => _options.CanExecute?.Invoke() ?? true;

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter)) _childWindowService.Show(_options, parameter);
        }
    }

    /// <summary>Asks for a file to open; the callback gets the dialog's result and the chosen file.</summary>
    public class OpenFileCommand : RelayCommand
    {
        public OpenFileCommand(Action<bool?, string> callback, string filter = null) : base(() =>
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            if (filter != null) dialog.Filter = filter;
            var result = dialog.ShowDialog();
            callback(result, dialog.FileName);
        }, true)
        {
        }
    }

    /// <summary>Asks for a folder; the callback gets whether one was chosen and its path.</summary>
    public class BrowseFolderCommand : RelayCommand
    {
        public BrowseFolderCommand(Action<bool?, string> callback) : base(() =>
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var result = dialog.ShowDialog() == DialogResult.OK;
                callback(result, dialog.SelectedPath);
            }
        }, true)
        {
        }
    }
}
