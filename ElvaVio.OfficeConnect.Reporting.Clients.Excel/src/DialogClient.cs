using System.Windows.Forms;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Messages, questions and the about and user settings dialogs, owned by the given window or,
    /// without one, by the application's current default owner (the active Excel window).
    /// </summary>
    public class DialogClient : IDialogClient
    {
        private readonly IWin32Window owner;

        public DialogClient()
        {
        }

        public DialogClient(IWin32Window owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Read on each use, so without a fixed owner the dialogs follow the current default owner.
        /// </summary>
        protected IWin32Window Owner => this.owner ?? ApplicationMessageBox.DefaultOwner;

        public void ShowAboutForm()
        {
            // The form is disposed here because a modal form is not disposed when it closes.
            using (var aboutForm = new AboutForm())
            {
                aboutForm.ShowDialog(this.Owner);
            }
        }

        public void ShowMessage(string message)
        {
            this.Show(message, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowError(string message)
        {
            this.Show(message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowUserSettingsDialog(bool areGroupsSupported)
        {
            using (var userSettingsDialog = new UserSettingsDialog(areGroupsSupported))
            {
                userSettingsDialog.ShowDialog(this.Owner);
            }
        }

        public bool GetYesNoInput(string message)
        {
            // Only Yes counts as true; any other result is false.
            return this.Show(message, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        public bool? GetYesNoCancelInput(string message)
        {
            // Cancel, Escape or any other result maps to null.
            switch (this.Show(message, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                case DialogResult.Yes:
                    return true;
                case DialogResult.No:
                    return false;
                default:
                    return null;
            }
        }

        public bool GetOkCancelInput(string message)
        {
            return this.Show(message, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }

        private DialogResult Show(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // A null message shows as empty; the caption is always the product name.
            return MessageBox.Show(this.Owner, message ?? string.Empty, CommonStrings.ProductName, buttons, icon);
        }
    }
}
