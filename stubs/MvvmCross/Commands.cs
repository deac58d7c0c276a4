// Stands in for MvvmCross.Commands: IMvxCommand, MvxCommand, MvxCommand<T>, IMvxAsyncCommand(<T>),
// MvxAsyncCommand and MvxAsyncCommand<T>. A command parameter arrives as object and is converted to T.
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Logging;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand { }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        /// <summary>
        /// Never raised in this stub, whereas MvvmCross commands raise it through
        /// RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>The parameter as T: null gives default(T); otherwise a cast, an enum parse or Convert.</summary>
        internal static T Convert<T>(object parameter)
        {
            if (parameter is T value) return value;
            if (parameter == null) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)Enum.Parse(type, parameter.ToString(), true);
            return (T)System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Starts an async command's task from ICommand.Execute; a failure is logged to the console.</summary>
        internal static async void Run(Func<Task> execute)
        {
            try { await execute(); }
            catch (Exception e) { MvxInternalLog.Instance.ErrorException("MvxAsyncCommand: the command failed", e); }
        }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(Convert<T>(parameter)) ?? true;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter)) _execute(Convert<T>(parameter));
        }
    }

    public class MvxCommand : MvxCommand<object>
    {
        public MvxCommand(Action execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute()) { }
    }

    public class MvxAsyncCommand<T> : MvxCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// This stub has no running-state check. MvvmCross's async command by default reports false
        /// while its task runs, but here a second Execute starts another run.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(Convert<T>(parameter)) ?? true;

        public void Execute(object parameter) => Run(() => ExecuteAsync(Convert<T>(parameter)));

        public Task ExecuteAsync(T parameter)
            => (_canExecute?.Invoke(parameter) ?? true) ? _execute(parameter) ?? Task.CompletedTask : Task.CompletedTask;
    }

    public class MvxAsyncCommand : MvxAsyncCommand<object>, IMvxAsyncCommand
    {
        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute()) { }
    }
}
