namespace ElvaVio.OfficeConnect.Clients
{
	partial class LicenseAgreementForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.agreementTextBox = new System.Windows.Forms.RichTextBox();
			this.acceptButton = new System.Windows.Forms.Button();
			this.declineButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// agreementTextBox
			// 
			this.agreementTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.agreementTextBox.BackColor = System.Drawing.SystemColors.Window;
			this.agreementTextBox.Location = new System.Drawing.Point(12, 12);
			this.agreementTextBox.Name = "agreementTextBox";
			this.agreementTextBox.ReadOnly = true;
			this.agreementTextBox.Size = new System.Drawing.Size(560, 380);
			this.agreementTextBox.TabIndex = 0;
			// 
			// acceptButton
			// 
			this.acceptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.acceptButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.acceptButton.Location = new System.Drawing.Point(386, 404);
			this.acceptButton.Name = "acceptButton";
			this.acceptButton.Size = new System.Drawing.Size(90, 25);
			this.acceptButton.TabIndex = 1;
			this.acceptButton.Text = "I &Accept";
			// 
			// declineButton
			// 
			this.declineButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.declineButton.DialogResult = System.Windows.Forms.DialogResult.No;
			this.declineButton.Location = new System.Drawing.Point(482, 404);
			this.declineButton.Name = "declineButton";
			this.declineButton.Size = new System.Drawing.Size(90, 25);
			this.declineButton.TabIndex = 2;
			this.declineButton.Text = "I &Decline";
			// 
			// LicenseAgreementForm
			// 
			this.AcceptButton = this.acceptButton;
			this.CancelButton = this.declineButton;
			this.ClientSize = new System.Drawing.Size(584, 441);
			this.Controls.Add(this.agreementTextBox);
			this.Controls.Add(this.acceptButton);
			this.Controls.Add(this.declineButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "LicenseAgreementForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "License Agreement";
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.RichTextBox agreementTextBox;
		private System.Windows.Forms.Button acceptButton;
		private System.Windows.Forms.Button declineButton;
	}
}
