/*
 * A fixed dialog with Cell, Row, Column and Cancel buttons; each button handler stores its answer
 * in choice and closes the form, so the caller shows the dialog and then reads Choice.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    public partial class ApplyMasterData : BaseForm
    {
        public ApplyMasterData()
        {
            InitializeComponent();
        }

        public enum ApplyMasterDataChoice
        {
            Cell,
            Row,
            Column,
            Cancel
        }

        public ApplyMasterDataChoice Choice => choice;

        /// <summary>
        /// Starts as Cancel, so closing the dialog from the title bar, which runs none of the
        /// button handlers, still reports Cancel.
        /// </summary>
        private ApplyMasterDataChoice choice = ApplyMasterDataChoice.Cancel;

        private void buttonCell_Click(object sender, System.EventArgs e)
        {
            choice = ApplyMasterDataChoice.Cell;
            Close();
        }

        private void buttonRow_Click(object sender, EventArgs e)
        {
            choice = ApplyMasterDataChoice.Row;
            Close();
        }

        private void buttonColumn_Click(object sender, EventArgs e)
        {
            choice = ApplyMasterDataChoice.Column;
            Close();
        }

        /// <summary>
        /// Wired to the Cancel button, which the designer also makes the AcceptButton and
        /// CancelButton, so both Enter and Escape end here.
        /// </summary>
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            choice = ApplyMasterDataChoice.Cancel;
            Close();
        }
    }
}
