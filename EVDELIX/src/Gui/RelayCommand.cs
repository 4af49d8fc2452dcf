/*
 * Wraps delegates as a WPF ICommand: Execute forwards to the action, and CanExecute asks the
 * predicate or returns true when none was given.
 */
using System;
using System.Windows.Input;

namespace EVDELIX.Gui
{
    /// <summary>
    /// A command that runs the given action, where the optional predicate allows it.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are passed on to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// on its own cues, such as focus or input changes; WPF holds these handlers weakly.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
