/*
 * Replace-specific alerts and prompts on top of the basic dialogs; removing a group member gets a
 * yes/no answer, and replacing a secondary group element gets a break-group response.
 */
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IReplaceUserClient : IDialogClient
    {
        void AlertFindReplaceElementNotFound();

        void AlertReplaceFailedMultipleElementsOfSameTypeNotAllowed();

        void AlertCannotReplaceMemberOfReportGroup();

        bool PromptToConfirmRemoveGroupMember();

        BreakGroupPromptResponse PromptToReplaceSecondaryElementFromReportGroup();
    }
}
