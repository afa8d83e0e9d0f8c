/*
 * Adapts two delegates to WPF's ICommand: Execute and CanExecute forward the parameter to them,
 * and a null canExecute becomes one that always returns true. CanExecuteChanged is wired to
 * CommandManager.RequerySuggested, so WPF re-queries on its own triggers, and Refresh forces a
 * re-query of every command.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZenbeDex.Models
{
    public class AnotherCommandImplementation : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public AnotherCommandImplementation(Action<object> execute) : this(execute, null)
        {
        }

        public AnotherCommandImplementation(Action<object> execute, Func<object, bool> canExecute)
        {
            // Only execute is required; a command with no action is rejected at construction.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute ?? (x => true);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Refresh()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
