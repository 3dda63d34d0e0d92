/*
 * Base class for the view models. It raises PropertyChanged by property name and builds commands
 * from delegates as RelayCommand instances. RelayCommand hooks CanExecuteChanged to
 * CommandManager.RequerySuggested, so WPF checks CanExecute again when its command state is
 * requeried.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace MultiPresenter.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected ICommand CreateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            return new RelayCommand(execute, canExecute);
        }
    }

    /// <summary>
    /// Command that runs the given delegates.
    /// </summary>
    class RelayCommand : ICommand
    {
        private readonly Action<object> mExecute;
        private readonly Func<object, bool> mCanExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            mExecute = execute;
            mCanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no canExecute delegate, the command can always run.
            return mCanExecute == null || mCanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            mExecute(parameter);
        }
    }
}
