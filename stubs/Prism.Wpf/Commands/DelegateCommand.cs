// Small working replacement for Prism: a command without parameter that runs an action, asks an
// optional predicate for CanExecute and re-asks it when an observed property changes.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecuteMethod();
        }

        public void Execute(object parameter)
        {
            _executeMethod();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises CanExecuteChanged whenever the owner of the property (the object the lambda
        /// captures, e.g. <c>() => IsEnabled</c> inside a view model) reports it changed.
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression member = (MemberExpression)propertyExpression.Body;
            INotifyPropertyChanged owner = (INotifyPropertyChanged)((ConstantExpression)member.Expression).Value;
            string propertyName = member.Member.Name;
            owner.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == propertyName)
                {
                    RaiseCanExecuteChanged();
                }
            };
            return this;
        }
    }
}
