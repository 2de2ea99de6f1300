// Stand-in for DevExpress.Mvvm.DelegateCommand, DelegateCommand<T>, AsyncCommand and UICommand
// (DevExpress MVVM framework). Execute does nothing while CanExecute is false; the parameter is
// converted to T (null gives default(T), strings become enums, IConvertible values are converted).
// As with DevExpress's default, DelegateCommand's CanExecuteChanged is WPF's
// CommandManager.RequerySuggested (the program calls CommandManager.InvalidateRequerySuggested and
// asks for the command manager); only a WPF binding subscribes to it, so the commands also run
// under Mono.
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public abstract class DelegateCommandBase<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        protected DelegateCommandBase(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;
            return _canExecute(TryConvert(parameter, out var value) ? value : default);
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            if (!TryConvert(parameter, out var value))
                throw new InvalidCastException($"Cannot convert {parameter.GetType()} to {typeof(T)}.");
            _execute(value);
        }

        private static bool TryConvert(object parameter, out T value)
        {
            value = default;
            if (parameter is T typed)
            {
                value = typed;
                return true;
            }
            if (parameter == null)
                return true;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum && parameter is string text)
                    value = (T)Enum.Parse(target, text);
                else if (parameter is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
                    value = (T)Convert.ChangeType(parameter, target, CultureInfo.InvariantCulture);
                else
                    return false;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                return false;
            }
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase<T>
    {
        public DelegateCommand(Action<T> executeMethod) : base(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : base(executeMethod, canExecuteMethod)
        {
        }

        /// <summary>The command manager is always used, as the callers ask.</summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool? useCommandManager) : base(executeMethod, canExecuteMethod)
        {
        }
    }

    public class DelegateCommand : DelegateCommandBase<object>
    {
        public DelegateCommand(Action executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(p => executeMethod(), canExecuteMethod == null ? null : p => canExecuteMethod())
        {
        }
    }

    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private bool _isExecuting;

        public AsyncCommand(Func<Task> executeMethod)
        {
            _execute = executeMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => !_isExecuting;

        public void Execute(object parameter) => _ = ExecuteAsync(parameter);

        private async Task ExecuteAsync(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            _isExecuting = true;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                await _execute();
            }
            finally
            {
                _isExecuting = false;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class UICommand
    {
        public object Caption { get; set; }
        public bool IsDefault { get; set; }
        public ICommand Command { get; set; }
    }
}
