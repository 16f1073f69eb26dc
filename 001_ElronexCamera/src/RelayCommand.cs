/*
 * Wraps a delegate as an ICommand for WPF binding: Execute passes the parameter to the stored
 * action, and CanExecute returns true when no predicate was given. CanExecuteChanged subscriptions
 * go to CommandManager.RequerySuggested.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Input;


namespace Elronex.Camera
{
	[ComVisible(false)]
	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;

		private readonly Predicate<object> canExecute;

		public event EventHandler CanExecuteChanged
		{
			add
			{
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}

		public RelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}

		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			// An action is required, so a null execute throws at construction.
			if (execute == null)
			{
				throw new ArgumentNullException();
			}
			this.execute = execute;
			this.canExecute = canExecute;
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
