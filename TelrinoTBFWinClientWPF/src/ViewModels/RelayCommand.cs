using System;
using System.Windows.Input;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// A command that runs an action when its condition holds; WPF asks again whenever input
    /// may have changed the condition.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute)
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
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// A command whose action and condition take the command parameter, such as the row it is
    /// bound in.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// False until the parameter is there, as while the bindings of a row are still resolving.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return parameter is T && (_canExecute == null || _canExecute((T)parameter));
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
