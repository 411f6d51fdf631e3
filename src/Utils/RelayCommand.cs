/*
 * Wraps delegates as a WPF ICommand: both members cast the parameter to T and call the stored
 * delegates, a null predicate means always executable, and the non-generic subclass ignores the
 * parameter.
 */
using System;
using System.Windows.Input;

namespace Jalsalix.Main.Utils
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers join CommandManager.RequerySuggested, so WPF requeries on its own input
            // events instead of the command raising anything.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute((T)parameter);

        public void Execute(object parameter) => execute((T)parameter);
    }

    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(parameter => execute(), canExecute == null ? (Predicate<object>)null : parameter => canExecute())
        {
        }
    }
}
