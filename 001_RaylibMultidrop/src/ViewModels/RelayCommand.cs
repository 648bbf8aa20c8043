/*
 * Wraps a delegate, plus an optional predicate, as a WPF ICommand. Without a predicate, the
 * command can always execute. CanExecuteChanged is forwarded to CommandManager.RequerySuggested,
 * so bound controls re-check CanExecute whenever WPF suggests a requery, not when this class
 * raises anything. Execute calls the delegate without consulting CanExecute.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Raylib.Multidrop.ViewModels
{
    class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        #region ICommand Members

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
