/*
 * Replaces or removes every occurrence of report elements through IFindReplaceService, then
 * reports the outcome. FindReplaceCommandUtilitites unpacks the command parameter into existing
 * elements, new elements, an isRemove flag and a search-all flag. CanExecuteInternal checks the
 * element identities, and ExecuteInternal turns them into a scope and identity lists.
 * GetTotalsFromResults counts the results. GetReplacementMessage builds the dialog text and also
 * hands results to the execute callback given to the constructor.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Represents a command to find and replace all occurrences of a specified report elemetn.
    /// </summary>
    public class ReplaceAllCommand : RelayCommand
    {
        /// <summary>
        /// One shared empty sequence, passed to the callback after a full success or when nothing
        /// was found.
        /// </summary>
        private static readonly IEnumerable<ReportPartReplaceResult> emptyReplaceResults = Enumerable.Empty<ReportPartReplaceResult>();

        private readonly IFindReplaceService findReplaceService;

        private readonly IDialogClient dialogClient;

        /// <summary>
        /// execute is the callback that GetReplacementMessage invokes with replace results;
        /// ExecuteInternal is overridden here, so executing the command does not call it directly.
        /// </summary>
        public ReplaceAllCommand(IFindReplaceService findReplaceService,
                                IDialogClient dialogClient,
                                Action<object> execute) : base(execute)
        {
            this.findReplaceService = findReplaceService ?? throw new ArgumentNullException(nameof(findReplaceService));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // A null parameter disables the command.
            if (parameter == null)
            {
                return false;
            }
            var replaceParameter = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);
            var isRemove = replaceParameter.isRemove;
            var existingElements = replaceParameter.existingElements;
            var newElements = replaceParameter.newElements;
            // Replacing needs identities on both existing and new elements; removing needs them
            // only on the existing ones.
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
            if (parameter == null)
            {
                return;
            }

            var replaceParameter = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);
            var scope = FindReplaceCommandUtilitites.GetFindReplaceScope(replaceParameter.searchAll);
            var existingIdentities = FindReplaceCommandUtilitites.GetElementIdentities(replaceParameter.existingElements);
            // Removal passes null new identities, which ReplaceOrRemove treats as a remove.
            var newIdentities = replaceParameter.isRemove ? null : FindReplaceCommandUtilitites.GetElementIdentities(replaceParameter.newElements);
            var replaceResults = ReplaceOrRemove(scope, existingIdentities, newIdentities);
            var totalsFromResults = GetTotalsFromResults(replaceResults);
            var totalPossibleReplacements = totalsFromResults.totalPossibleReplacements;
            var successfulReplacements = totalsFromResults.successfulReplacements;
            // The message names the first existing element; First throws if the parameter holds no
            // existing elements.
            var replaceMessage = GetReplacementMessage(totalPossibleReplacements, successfulReplacements, replaceResults, replaceParameter.existingElements.First().Name);

            if (!string.IsNullOrEmpty(replaceMessage))
            {
                dialogClient.ShowMessage(replaceMessage);
            }
        }

        private IEnumerable<ReportPartReplaceResult> ReplaceOrRemove(FindReplaceScope scope,
                                        IEnumerable<ReportElementIdentity> existingIdentities,
                                        IEnumerable<ReportElementIdentity> newIdentities)
        {
            // The start and completion events bracket the service call; the finally block logs
            // completion even if the service throws.
            TimingEventSource.Log.EventStarted(EventType.ReplaceAll, string.Empty);
            try
            {
                // Null or empty new identities select RemoveAll, so an empty new list removes as
                // well.
                if (newIdentities != null && newIdentities.Any())
                {
                    return findReplaceService.ReplaceAll(scope, existingIdentities, newIdentities);
                }
                else
                {
                    return findReplaceService.RemoveAll(scope, existingIdentities);
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.ReplaceAll, string.Empty);
            }
        }

        private static (int totalPossibleReplacements, int successfulReplacements) GetTotalsFromResults(IEnumerable<ReportPartReplaceResult> replaceResults)

        {
            // A null or empty result sequence counts as nothing found.
            if (replaceResults.IsNullOrEmpty())
            {
                return (0, 0);
            }

            int totalPossibleReplacements = 0;
            int successfulReplacements = 0;
            foreach (var result in replaceResults)
            {
                // Every result counts as a possible replacement, but only those with
                // ReplaceResult.Success count as done; e.g. three results with two successes give
                // (3, 2).
                totalPossibleReplacements++;
                if (result.ReplaceResult == DocumentModel.ReplaceResult.Success)
                {
                    successfulReplacements++;
                }
            }
            return (totalPossibleReplacements, successfulReplacements);
        }

        private string GetReplacementMessage(int totalPossibleReplacements,
                                       int successfulReplacements,
                                       IEnumerable<ReportPartReplaceResult> replaceResults,
                                       string elementName)
        {
            string message = null;

            // No results give the not-found text and all successes give the success text. With
            // some failures no message is built and the callback receives the full results, e.g.
            // (3, 2) passes all three.
            if (totalPossibleReplacements > 0)
            {
                if (totalPossibleReplacements == successfulReplacements)
                {
                    // One success uses the singular text; more the plural one; both name the
                    // replaced element, and the plural one the count.
                    message = string.Format(CultureInfo.CurrentCulture, successfulReplacements == 1 ? Strings.ReplaceAllSuccessMessageSingleOccurrenceSingleElement : Strings.ReplaceAllSuccessMessageMultipleOccurrencesSingleElement, elementName, successfulReplacements);
                    this.Action(emptyReplaceResults);
                }
                else
                {
                    this.Action(replaceResults);
                }
            }
            else
            {
                message = Strings.FindReplaceElementNotFound;
                this.Action(emptyReplaceResults);
            }
            return message;
        }
    }
}
