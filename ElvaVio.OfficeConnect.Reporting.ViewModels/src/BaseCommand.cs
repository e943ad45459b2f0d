using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	/// <summary>
	/// Base for the reporting commands: any exception from the overrides is logged and swallowed,
	/// except critical ones, which are rethrown.
	/// </summary>
	public abstract class BaseCommand : ICommand
	{
		public event EventHandler CanExecuteChanged
		{
			// Enablement is requeried whenever WPF suggests it, so subclasses need not raise this
			// event themselves.
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter)
		{
			try
			{
				return CanExecuteInternal(parameter);
			}
			catch (Exception exception)
			{
				// Call Logger.LogException rather than something like HandleExceptions so that we don't 
				// always get a dialog when the datamodel is used outside Excel (since this will always be swallowed).
				Logger.LogException(exception);
				if (exception.IsCriticalException())
				{
					throw;
				}
				// A failing check disables the command instead of surfacing an error.
				return false;
			}
		}

		public void Execute(object parameter)
		{
			try
			{
				ExecuteInternal(parameter);
			}
			catch (Exception exception)
			{
				// Call Logger.LogException rather than something like HandleExceptions so that we don't 
				// always get a dialog when the datamodel is used outside Excel (since this will always be swallowed).
				Logger.LogException(exception);
				if (exception.IsCriticalException())
				{
					throw;
				}
			}
		}

		protected abstract void ExecuteInternal(object parameter);
		protected abstract bool CanExecuteInternal(object parameter);

		/// <summary>
		/// Casts the command parameter to an Enumerable of ITreeItems
		/// </summary>
		/// <param name="parameter">The command parameter</param>
		/// <returns>Returns the parameter cast as an Enumerable of ITreeItems, or null if the parameter cannot be cast</returns>
		protected static IEnumerable<ITreeItem> CastItemsParameter(object parameter)
		{
			var items = parameter as IEnumerable<TreeItem>;
			if (items == null)
			{
				return null;
			}

			// The underlying items are non-generic so copy it to a new IEnumerable to ensure compilation of subsequent code.
			return items.Select(i => i.Value).Cast<ITreeItem>();
		}
	}
}
