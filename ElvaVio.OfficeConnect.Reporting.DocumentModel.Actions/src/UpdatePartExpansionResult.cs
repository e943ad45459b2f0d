/*
 * Holds the outcome of updating a part's expansion: an action value, and with the second
 * constructor also non-null expansion info, where the action is always Expand.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    internal class UpdatePartExpansionResult
    {
        public UpdatePartExpansionResult(UpdatePartExpansionAction action)
        {
            this.Action = action;
        }

        public UpdatePartExpansionResult(PartExpansionInfo updatedExpansionInfo) : this(UpdatePartExpansionAction.Expand)
        {
            this.UpdatedExpansionInfo = updatedExpansionInfo ?? throw new ArgumentNullException(nameof(updatedExpansionInfo));
        }

        public UpdatePartExpansionAction Action { get; }

        public PartExpansionInfo UpdatedExpansionInfo { get; }
    }
}
