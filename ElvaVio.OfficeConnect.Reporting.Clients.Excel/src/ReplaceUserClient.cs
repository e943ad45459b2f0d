/*
 * Supplies the user-facing alerts and prompts of the element replace flow, each passing a resource
 * string to a dialog method inherited through ReportGroupUserClient.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	public class ReplaceUserClient : ReportGroupUserClient, IReplaceUserClient
	{
		#region Public Methods

		public void AlertCannotReplaceMemberOfReportGroup()
		{
			// Group membership blocking a replacement is reported through ShowError rather than a
			// plain message.
			this.ShowError(Strings.CannotReplaceElementInGroupMessage);
		}

		public void AlertFindReplaceElementNotFound()
		{
			this.ShowMessage(OfficeConnect.Reporting.Common.Strings.FindReplaceElementNotFound);
		}

		public void AlertReplaceFailedMultipleElementsOfSameTypeNotAllowed()
		{
			this.ShowMessage(OfficeConnect.Reporting.Common.Strings.ReplaceFailedMultipleElementsOfSameTypeNotAllowed);
		}

		public void AlertNoReplacementMadeDueToBreakingGroup()
		{
			this.ShowMessage(OfficeConnect.Reporting.Common.Strings.NoReplacementMadeBecauseItWouldBreakGroupMessage);
		}

		public bool PromptToConfirmRemoveGroupMember()
		{
			return this.GetOkCancelInput(Strings.RemovePrimaryElementFromGroupPrompt);
		}

		/// <summary>
		/// Goes through the base class's yes/no/cancel mapping, so Yes gives BreakGroup, No gives
		/// NoBreakGroup and a null answer gives Cancel.
		/// </summary>
		public BreakGroupPromptResponse PromptToReplaceSecondaryElementFromReportGroup()
		{
			return this.GetBreakGroupPromptResponse(Strings.ReplaceSecondaryElementWithinGroupPrompt);
		}
		#endregion
	}
}
