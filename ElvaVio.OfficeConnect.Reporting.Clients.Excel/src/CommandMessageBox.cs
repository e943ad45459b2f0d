using System;
using System.Drawing;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// A message box whose three buttons carry command texts: the first answers
    /// <see cref="DialogResult.Yes"/>, the second <see cref="DialogResult.No"/> and the third
    /// (also Escape and the close box) <see cref="DialogResult.Cancel"/>.
    /// </summary>
    internal sealed class CommandMessageBox : Form
    {
        public CommandMessageBox(string caption, string message, string yesText, string noText, string cancelText)
        {
            this.Text = caption ?? string.Empty;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AutoSize = true;
            // The form fits its content and shrinks back as well as growing.
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Fill, Padding = new Padding(12) };
            // A height of 0 means no height limit: long messages wrap at 420 pixels and grow
            // downward.
            var label = new Label { AutoSize = true, MaximumSize = new Size(420, 0), Text = message ?? string.Empty, Margin = new Padding(0, 0, 0, 12) };
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };

            var cancelButton = CreateButton(cancelText, DialogResult.Cancel);
            var noButton = CreateButton(noText, DialogResult.No);
            var yesButton = CreateButton(yesText, DialogResult.Yes);
            // Right-to-left flow puts the first added button at the right, so the order on screen
            // reads yes, no, cancel.
            buttons.Controls.AddRange(new Control[] { cancelButton, noButton, yesButton });

            layout.Controls.Add(label);
            layout.Controls.Add(buttons);
            this.Controls.Add(layout);

            // Enter answers Yes; Escape presses the cancel button.
            this.AcceptButton = yesButton;
            this.CancelButton = cancelButton;
        }

        /// <summary>
        /// Shows the box owned by the application's default owner window.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            // Without a default owner, WinForms takes the active window as the owner.
            return ApplicationMessageBox.DefaultOwner != null ? base.ShowDialog(ApplicationMessageBox.DefaultOwner) : base.ShowDialog();
        }

        private static Button CreateButton(string text, DialogResult result)
        {
            // The minimum keeps short texts at the usual button size; AutoSize widens longer ones.
            return new Button { AutoSize = true, Text = text ?? string.Empty, DialogResult = result, MinimumSize = new Size(75, 23) };
        }
    }
}
