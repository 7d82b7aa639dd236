/*
 * Two ICommand wrappers around delegates. The plain one ignores the command parameter, and the
 * generic one casts it to T before calling the execute and can-execute delegates. Both raise
 * CanExecuteChanged in two ways: through WPF's CommandManager requery, and through an explicit
 * OnCanExecuteChanged call that a view model makes when its own state changes, as
 * AutomationsViewModel does after a selection or reload.
 */
using System;
using System.Windows.Input;

namespace Mailroom.Helpers
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        private EventHandler _canExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            // Each handler goes both into the private delegate, for OnCanExecuteChanged, and into
            // RequerySuggested, so WPF's own requeries reach it too.
            add { _canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { _canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// With no predicate the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();

        public void OnCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        private EventHandler _canExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { _canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// A parameter of another type makes the cast throw, as does a null parameter when T is a
        /// value type.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute((T)parameter);

        public void Execute(object parameter) => _execute((T)parameter);

        public void OnCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
