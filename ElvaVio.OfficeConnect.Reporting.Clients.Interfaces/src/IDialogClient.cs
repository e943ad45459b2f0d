/*
 * Basic message and input dialogs; the yes/no/cancel prompt returns a nullable bool, which gives
 * three outcomes.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDialogClient
    {
        void ShowAboutForm();

        void ShowMessage(string message);

        void ShowError(string message);

        void ShowUserSettingsDialog(bool areGroupsSupported);

        bool GetYesNoInput(string message);

        bool? GetYesNoCancelInput(string message);

        bool GetOkCancelInput(string message);
    }
}
