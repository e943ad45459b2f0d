using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Word
{
    /// <summary>
    /// The Word client's messages, questions and the about and user settings dialogs, owned by the
    /// application's default owner window.
    /// </summary>
    public class DialogClient : IDialogClient
    {
        public void ShowAboutForm()
        {
            using (var aboutForm = new AboutForm())
            {
                // Modal to the default owner; the using block disposes the form once it closes.
                aboutForm.ShowDialog(ApplicationMessageBox.DefaultOwner);
            }
        }

        public void ShowMessage(string message)
        {
            ApplicationMessageBox.Show(message, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowError(string message)
        {
            ApplicationMessageBox.Show(message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowUserSettingsDialog(bool areGroupsSupported)
        {
            using (var userSettingsDialog = new UserSettingsDialog(areGroupsSupported))
            {
                userSettingsDialog.ShowDialog(ApplicationMessageBox.DefaultOwner);
            }
        }

        public bool GetYesNoInput(string message)
        {
            // Anything but Yes counts as No.
            return ApplicationMessageBox.Show(message, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        public bool? GetYesNoCancelInput(string message)
        {
            switch (ApplicationMessageBox.Show(message, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                case DialogResult.Yes:
                    return true;
                case DialogResult.No:
                    return false;
                // Cancel, or any other result, gives null.
                default:
                    return null;
            }
        }

        public bool GetOkCancelInput(string message)
        {
            // Anything but OK counts as false.
            return ApplicationMessageBox.Show(message, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }
    }
}
