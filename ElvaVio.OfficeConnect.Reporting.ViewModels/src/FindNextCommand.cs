/*
 * Finds the next occurrence of the chosen report elements and selects it in the workbook.
 * FindReplaceCommandUtilitites unpacks the parameter, an array of a find-in-workbook flag and tree
 * items, into a scope and element identities for the find and replace service. The scope is either
 * the whole book or the selected sheets. A found location goes to the workbook client; otherwise
 * the dialog client shows a not-found message.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class FindNextCommand : BaseCommand
	{
		private readonly IFindReplaceService findReplaceService;
		private readonly IWorkbookClient workbookClient;
		private readonly IDialogClient dialogClient;

		public FindNextCommand(IFindReplaceService findReplaceService,
			IWorkbookClient workbookClient,
			IDialogClient dialogClient)
		{
			this.findReplaceService = findReplaceService ?? throw new ArgumentNullException(nameof(findReplaceService));
			this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
			this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return false;
			}

			// CastFindParameter throws on a malformed array. BaseCommand catches that, logs it and
			// returns false, so the command simply shows as disabled.
			var (_, items) = FindReplaceCommandUtilitites.CastFindParameter(parameter);

			return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(items);
		}

		protected override void ExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return;
			}

			var (findInWorkbook, items) = FindReplaceCommandUtilitites.CastFindParameter(parameter);

			var scope = FindReplaceCommandUtilitites.GetFindReplaceScope(findInWorkbook);
			var elementIdentities = FindReplaceCommandUtilitites.GetElementIdentities(items);

			// Timing covers only the search, not selecting the location or showing the message.
			TimingEventSource.Log.EventStarted(EventType.Find, string.Empty);
			var location = findReplaceService.FindNext(scope, elementIdentities);
			TimingEventSource.Log.EventCompleted(EventType.Find, string.Empty);

			if (location != null)
			{
				workbookClient.SelectLocation(location.LocationInfo);
				return;
			}

			dialogClient.ShowMessage(Strings.FindReplaceElementNotFound);
		}
	}
}
