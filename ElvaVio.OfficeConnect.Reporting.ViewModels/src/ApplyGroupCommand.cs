/*
 * Groups tree items chosen in the UI. The command parameter is turned into tree items by
 * CastItemsParameter. The ApplyGroupSelection fixed at construction then decides whether the tree
 * actions manager groups those items as siblings or groups their immediate descendants.
 * CanExecuteInternal and ExecuteInternal choose the same pair of manager calls, so the command is
 * only enabled for the action it will actually perform.
 */
using System;
using System.Windows.Threading;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class ApplyGroupCommand : BaseCommand
	{
		public enum ApplyGroupSelection
		{
			Selection = 0,
			Children = 1
		}

		private readonly ITreeActionsManager treeActionsManager;
		private readonly ApplyGroupSelection applyGroupSelection;

		public ApplyGroupCommand(ITreeActionsManager treeActionsManager, ApplyGroupSelection applyGroupSelection)
		{
			this.treeActionsManager = treeActionsManager ?? throw new ArgumentNullException(nameof(treeActionsManager));

			this.applyGroupSelection = applyGroupSelection;
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return false;
			}

			var items = CastItemsParameter(parameter);

			if (items == null)
			{
				return false;
			}

			// Any value other than Selection takes the descendants branch, including an undefined
			// enum value cast in.
			return applyGroupSelection == ApplyGroupSelection.Selection ? treeActionsManager.CanApplySiblingsAsGroup(items) : treeActionsManager.CanApplyImmediateDescendantsAsGroup(items);
		}


		protected override void ExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return;
			}
			using (new WpfOverrideCursor(Dispatcher.CurrentDispatcher))
			{
				var items = CastItemsParameter(parameter);

				if (items != null)
				{
					if (applyGroupSelection == ApplyGroupSelection.Selection)
					{
						treeActionsManager.ApplySiblingsAsGroup(items);
					}
					else
					{
						treeActionsManager.ApplyImmediateDescendantsAsGroup(items);
					}
				}
			}
		}
	}
}
