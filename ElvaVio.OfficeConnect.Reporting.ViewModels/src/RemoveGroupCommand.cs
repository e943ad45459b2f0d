/*
 * Removes groups picked in the manage groups view. The parameter must be a non-empty sequence of
 * ManageGroupsViewModelItem, and the workbook structure must not be protected. The view model then
 * filters the picks down to removable items and removes them.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class RemoveGroupCommand : BaseCommand
	{
		private readonly ManageGroupsViewModel viewModel;
		private readonly IWorkbookClient workbookClient;

		public RemoveGroupCommand(IWorkbookClient workbookClient, ManageGroupsViewModel viewModel)
		{
			this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
			this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			if (!(parameter is IEnumerable<ManageGroupsViewModelItem> items))
			{
				return false;
			}

			if (items.IsNullOrEmpty())
			{
				return false;
			}

			if (workbookClient.IsStructureProtected)
			{
				return false;
			}

			return true;
		}

		protected override void ExecuteInternal(object parameter)
		{
			// Execute repeats every CanExecute check because it can be invoked without a prior
			// CanExecute call, and the protection state can change in between.
			if (!(parameter is IEnumerable<ManageGroupsViewModelItem> items))
			{
				return;
			}

			if (items.IsNullOrEmpty())
			{
				return;
			}

			if (workbookClient.IsStructureProtected)
			{
				return;
			}

			var removableItems = viewModel.GetRemovableItems(items);
			if (removableItems.IsNullOrEmpty())
			{
				return;
			}

			viewModel.RemoveItems(removableItems);
		}
	}
}
