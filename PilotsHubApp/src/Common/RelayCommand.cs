/*
 * Wraps an execute action and an optional predicate as an ICommand. With no predicate the command
 * can always execute. CanExecuteChanged fires only when a caller invokes RaiseCanExecuteChanged,
 * never on its own.
 */
namespace PilotsHubApp.Common
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command that hands Execute and CanExecute to the delegates it was made with.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null action fails here at construction instead of at the first Execute.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // With no predicate this is true for every parameter, including null.
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a NullReferenceException.
            var handler = this.CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
