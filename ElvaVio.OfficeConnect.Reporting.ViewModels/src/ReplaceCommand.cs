/*
 * Replaces or removes report elements at the current place in the workbook, then moves the
 * selection on to the next match. CanExecuteInternal allows a run only when the parameter's
 * element lists carry element identities. ExecuteInternal unpacks the parameter and turns the
 * elements into identities and a search scope. It then asks the find-replace service for a single
 * replace or removal and passes the outcome to HandleReplaceResult, which selects the next match
 * or shows a dialog. A timing event brackets the run.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// It is given no callback action, so outcomes reach the user only through the workbook
    /// selection and dialog messages.
    /// </summary>
    public class ReplaceCommand : BaseCommand
    {
        private readonly IFindReplaceService findReplaceService;
        private readonly IWorkbookClient workbookClient;
        private readonly IDialogClient dialogClient;

        /// <summary>
        /// All three dependencies are required; a null argument throws at construction rather than
        /// at the first execute.
        /// </summary>
        public ReplaceCommand(IFindReplaceService findReplaceService,
                                IWorkbookClient workbookClient,
                                IDialogClient dialogClient)
        {
            this.findReplaceService = findReplaceService ?? throw new ArgumentNullException(nameof(findReplaceService));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
        }

        /// <summary>
        /// Same rule as replace-all: removal checks only the existing elements.
        /// </summary>
        protected override bool CanExecuteInternal(object parameter)
        {
            // A null parameter disables the command before the cast helper is ever called.
            if (parameter == null)
            {
                return false;
            }
            var replaceParameter = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);
            var isRemove = replaceParameter.isRemove;
            var existingElements = replaceParameter.existingElements;
            var newElements = replaceParameter.newElements;
            if (!isRemove)
            {
                return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(existingElements)
                    && FindReplaceCommandUtilitites.DoAllHaveElementIdentity(newElements);
            }
            else
            {
                return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(existingElements);
            }
        }

        protected override void ExecuteInternal(object parameter)
        {
            // Returns for a null parameter after starting the timing event, so that event is then
            // never completed.
            TimingEventSource.Log.EventStarted(EventType.Replace, string.Empty);
            if (parameter == null)
            {
                return;
            }

            // Deconstruction is positional, so these four names take the tuple's items in order,
            // whatever the helper calls them.
            var (searchAll, existingElements, newElements, isRemove) = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);

            var scope = FindReplaceCommandUtilitites.GetFindReplaceScope(searchAll);
            var existingIdentities = FindReplaceCommandUtilitites.GetElementIdentities(existingElements);
            // New identities are read even for removal, so newElements must be accepted by
            // GetElementIdentities then too.
            var newIdentities = FindReplaceCommandUtilitites.GetElementIdentities(newElements);

            // The single replace or removal takes no scope; the scope is used only afterwards, to
            // look for the next match.
            var replaceResult = isRemove ? AttemptRemoval(existingIdentities) : AttemptReplacement(existingIdentities, newIdentities);
            // The same scope and existing identities drive the next-match search, so stepping
            // continues over the elements just searched for.
            HandleReplaceResult(replaceResult, scope, existingIdentities);
            TimingEventSource.Log.EventCompleted(EventType.Replace, string.Empty);
        }

        private DocumentModel.ReplaceResult AttemptRemoval(IEnumerable<ReportElementIdentity> existingIdentities)
        {
            // The removal acts on the existing identities alone; its ReplaceResult is returned
            // unchanged for HandleReplaceResult to interpret.
            var result = findReplaceService.Remove(existingIdentities);
            return result;
        }

        private DocumentModel.ReplaceResult AttemptReplacement(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            var result = findReplaceService.Replace(existingIdentities, newIdentities);
            return result;
        }

        private void HandleReplaceResult(DocumentModel.ReplaceResult result, 
                                        FindReplaceScope scope,
                                        IEnumerable<ReportElementIdentity> existingIdentities)
        {
            // After a replacement the next match in the scope is selected so the user can keep
            // stepping through matches.
            Location findNextLocation;
            switch (result)
            {
                case DocumentModel.ReplaceResult.Success:
                    // If no further match exists, the selection stays where it is and, unlike the
                    // no-match case below, no message is shown.
                    findNextLocation = findReplaceService.FindNext(scope, existingIdentities);
                    if (findNextLocation != null)
                    {
                        workbookClient.SelectLocation(findNextLocation.LocationInfo);
                    }
                    break;
                // Nothing replaced at the current place: move to the next match, or tell the user
                // none is left.
                case DocumentModel.ReplaceResult.NoMatchFound:
                    findNextLocation = findReplaceService.FindNext(scope, existingIdentities);
                    if (findNextLocation != null)
                    {
                        workbookClient.SelectLocation(findNextLocation.LocationInfo);
                    }
                    else
                    {
                        dialogClient.ShowMessage(Strings.FindReplaceElementNotFound);
                    }
                    break;
                // This outcome only shows a message; the selection is not moved, so it stays where
                // it was.
                case DocumentModel.ReplaceResult.MultipleElementsOfSameTypeNotAllowed:
                    dialogClient.ShowMessage(Strings.ReplaceFailedMultipleElementsOfSameTypeNotAllowed);
                    break;
                // Nothing needs no message or selection change.
                case DocumentModel.ReplaceResult.Canceled:
                    return;
                // Any new ReplaceResult value must be handled here or this throws.
                default:
                    throw new ArgumentException("An unexpected value was encountered.", nameof(result));
            }
        }
    }
}
