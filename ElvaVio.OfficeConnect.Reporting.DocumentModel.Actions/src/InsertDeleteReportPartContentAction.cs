/*
 * Combines a batch of report part removals and insertions into one reversible step that runs them
 * in order against a document. Execute runs the removals and then the insertions, and Revert walks
 * the same list backwards. When a step fails, the steps already completed are replayed in the
 * other direction; when a step is canceled, the batch stops at once. Only when every step succeeds
 * are sheet change events raised, one per sheet, grouping the locations of successful inserts and
 * of removals that actually dropped a part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;

using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class InsertDeleteReportPartContentAction : ReversibleAction
    {
        /// <summary>
        /// Ordered list with all removal actions first, then all insert actions; RollbackActions
        /// indexes into it by position.
        /// </summary>
        private readonly List<ReversibleAction> actions;
        private readonly DocumentManager documentManager;
        private readonly Document document;

        public InsertDeleteReportPartContentAction(
            DocumentManager documentManager,
            Document document, 
            IEnumerable<InsertReportPartContentAction> insertActions,
            IEnumerable<RemoveReportPartContentAction> removeActions)
        {
            if (insertActions == null)
            {
                throw new ArgumentNullException(nameof(insertActions));
            }

            if (removeActions == null)
            {
                throw new ArgumentNullException(nameof(removeActions));
            }

            // We will remove content first then insert.
            this.actions = new List<ReversibleAction>();
            this.actions.AddRange(removeActions);
            this.actions.AddRange(insertActions);

            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }
        
        protected override ActionResult ExecuteInternal()
        {
            return InterateActions(this.actions, false);
        }

        /// <summary>
        /// Reversing the list undoes the last insertion first and the first removal last, mirroring
        /// ExecuteInternal.
        /// </summary>
        protected override ActionResult RevertInternal()
        {
            // Note that we revert in reverse order.
            return InterateActions(Enumerable.Reverse(this.actions), true);
        }

        private ActionResult InterateActions(IEnumerable<ReversibleAction> reversibleActions, bool shouldRevert)
        {
            // Counts the steps that succeeded before a failure; the rollback uses it to pick which
            // entries of this.actions to replay.
            int count = 0;
            bool oChangeEventOccurred = false;
            var insertedLocationsBySheet = new Dictionary<Guid, List<Location>>();
            var removedLocationsBySheet = new Dictionary<Guid, List<Location>>();
            foreach (var action in reversibleActions)
            {
                var result = shouldRevert ? action.Revert() : action.Execute();
                switch (result.EndState)
                {
                    case ActionEndState.Success:
                        break;
                    case ActionEndState.Canceled:
                        // A cancel returns at once, with no rollback and no change events, so
                        // earlier steps stay in place.
                        return result;
                    case ActionEndState.Failed:
                        // On failure the steps already done are replayed in the opposite
                        // direction. If that rollback finishes without a cancel, the failure is
                        // returned.
                        var rollbackResult = shouldRevert ? RollbackActions(this.actions.Count - count, this.actions.Count, false) : RollbackActions(0, count, true);
                        // Example: when executing three actions and the third fails, count is 2,
                        // so actions[1] and then actions[0] are reverted. When reverting and the
                        // second step fails, count is 1, so actions[2], the one already reverted,
                        // is executed again.
                        if (string.IsNullOrEmpty(rollbackResult))
                        {
                            return result;
                        }
                        else
                        {
                            // A cancel during the rollback replaces the failure with a result
                            // built from the cancel message.
                            return new ActionResult(rollbackResult);
                        }
                }

                oChangeEventOccurred = true;
                if (action is InsertReportPartContentAction insertAction)
                {
                    if (!insertedLocationsBySheet.TryGetValue(insertAction.Sheet.Id, out var locations))
                    {
                        locations = new List<Location>();
                        insertedLocationsBySheet[insertAction.Sheet.Id] = locations;
                    }

                    locations.Add(insertAction.Location);
                }
                else if (action is RemoveReportPartContentAction removeAction)
                {
                    // A removal that left its part in place adds no location and is not reported.
                    if (removeAction.WasPartRemoved)
                    {
                        if (!removedLocationsBySheet.TryGetValue(removeAction.Sheet.Id, out var locations))
                        {
                            locations = new List<Location>();
                            removedLocationsBySheet[removeAction.Sheet.Id] = locations;
                        }

                        locations.Add(removeAction.Location);
                    }
                }

                count++;
            }

            if (oChangeEventOccurred)
            {
                foreach (var sheetIdAndParts in insertedLocationsBySheet)
                {
                    // Inserted groups are raised before removed groups, one event per sheet id,
                    // with the sheet looked up again from the document by that id.
                    this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(this.document.GetSheet(sheetIdAndParts.Key), document, ReportDefinitionChangeType.Added, sheetIdAndParts.Value));
                }
                foreach (var sheetIdAndParts in removedLocationsBySheet)
                {
                    this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(this.document.GetSheet(sheetIdAndParts.Key), document, ReportDefinitionChangeType.Removed, sheetIdAndParts.Value));
                }
            }

            return ActionResult.Success;
        }

        private string RollbackActions(int startIndex, int endIndex, bool shouldRevert)
        {
            // With shouldRevert, the index endIndex - i - 1 runs from endIndex - 1 down to 0 when
            // startIndex is 0, as the caller passes; otherwise entries startIndex to endIndex - 1
            // are executed in list order.
            for (int i = startIndex; i < endIndex; i++)
            {

                var result = shouldRevert ?
                    this.actions[endIndex - i - 1].Revert() :
                    this.actions[i].Execute();
                // Failed results during the rollback are passed over and the loop goes on; only a
                // cancel stops it and returns its message, and null means the rollback ran to the
                // end.
                if (result.EndState == ActionEndState.Canceled)
                {
                    return result.Message;
                }
            }

            return null;
        }
    }
}
