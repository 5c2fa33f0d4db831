using System;
using System.Windows.Input;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// A command that runs one action of the view model; the window's buttons bind to these. It can
    /// always run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
