/*
 * Runs a find-all search over report element identities. The parameter is an array of a
 * find-in-workbook flag and tree items, which FindReplaceCommandUtilitites unpacks. The flag
 * becomes a search scope and the items become identities, and both go to the find and replace
 * service. The resulting locations are handed to Action, and an empty result shows a not-found
 * message.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class FindAllCommand: RelayCommand
	{
		private readonly IFindReplaceService findReplaceService;
		private readonly IDialogClient dialogClient;

		public FindAllCommand(IFindReplaceService findReplaceService, IDialogClient dialogClient, Action<object> execute)
			: base(execute)
		{
			this.findReplaceService = findReplaceService ?? throw new ArgumentNullException(nameof(findReplaceService));
			this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return false;
			}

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

			TimingEventSource.Log.EventStarted(EventType.FindAll, string.Empty);
			var locations = findReplaceService.FindAll(scope, elementIdentities);
			Action(locations);
			TimingEventSource.Log.EventCompleted(EventType.FindAll, string.Empty);

			// The message comes after Action has received the locations, so Action is called even
			// when the result is empty.
			if (!locations.Any())
			{
				dialogClient.ShowMessage(Strings.FindReplaceElementNotFound);
			}
		}
	}
}
