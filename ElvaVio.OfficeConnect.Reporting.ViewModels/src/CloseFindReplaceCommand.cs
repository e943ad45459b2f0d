/*
 * Closes the find and replace task pane for one workbook. The pane client and the workbook
 * identity are fixed at construction, and the command parameter is ignored. The command is enabled
 * only while that workbook's pane reports visible, so executing it removes a pane that is showing.
 */
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class CloseFindReplaceCommand : BaseCommand
	{
		private readonly ITaskPaneContainerClient<FindReplaceViewModel> taskPaneContainerClient;
		private readonly Identity workbookIdentity;

		public CloseFindReplaceCommand(ITaskPaneContainerClient<FindReplaceViewModel> taskPaneContainerClient, Identity workbookIdentity)
		{
			this.taskPaneContainerClient = taskPaneContainerClient ?? throw new ArgumentNullException(nameof(taskPaneContainerClient));
			this.workbookIdentity = workbookIdentity ?? throw new ArgumentNullException(nameof(workbookIdentity));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			return this.taskPaneContainerClient.IsVisible(this.workbookIdentity);
		}

		protected override void ExecuteInternal(object parameter)
		{
			this.taskPaneContainerClient.RemoveTaskPane(this.workbookIdentity);
		}
	}
}
