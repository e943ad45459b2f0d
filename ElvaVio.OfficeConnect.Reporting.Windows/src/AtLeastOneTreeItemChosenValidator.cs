/*
 * Checks that a collection of tree items has at least one item that counts as chosen. A
 * constructor flag decides whether "chosen" means selected or checked. When no item qualifies, the
 * validator either shows the message and fails, or asks an OK/Cancel question and fails only on
 * Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    public class AtLeastOneTreeItemChosenValidator : Validator<IEnumerable<TreeItem>>
    {
        public AtLeastOneTreeItemChosenValidator(
            IEnumerable<TreeItem> context,
            IDialogClient dialogClient,
            string message,
            bool verifyIsSelected,
            bool showError)
            : base(context)
        {
            if (String.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Value can't be null or empty.", "message");
            }

            this.dialogClient = dialogClient ?? throw new ArgumentNullException("dialogClient");
            this.message = message;
            this.verifyIsSelected = verifyIsSelected;
            this.showMessage = showError;
        }

        private readonly IDialogClient dialogClient;
        private readonly string message;

        private readonly bool verifyIsSelected;
        private readonly bool showMessage;

        public override bool Requirement
        {
            get
            {
                // A null Context gives null rather than false, so the requirement passes. An empty
                // sequence gives false and enters the check.
                if (Context?.Any(t => verifyIsSelected ? t.IsSelected : t.IsChecked) is false)
                {
                    // When showMessage is off, pressing OK lets validation pass even though no
                    // item is chosen.
                    if (showMessage)
                    {
                        dialogClient.ShowMessage(message);
                        return false;
                    }
                    else if (!dialogClient.GetOkCancelInput(message))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public override string Message => message;
    }
}
