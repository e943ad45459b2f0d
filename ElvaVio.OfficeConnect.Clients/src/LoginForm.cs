using System;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Asks for a user name and a password and makes a credential of them with the login provider's
	/// credential factory.
	/// </summary>
	public partial class LoginForm : Form
	{
		private readonly IWin32Window owner;
		private readonly CredentialFactory credentialFactory;

		public LoginForm(IWin32Window owner, string userName, string password, CredentialFactory credentialFactory)
		{
			this.InitializeComponent();

			this.owner = owner;
			this.credentialFactory = credentialFactory ?? throw new ArgumentNullException(nameof(credentialFactory));
			this.userNameTextBox.Text = userName ?? string.Empty;
			this.passwordTextBox.Text = password ?? string.Empty;
			this.UpdateOkButton();
		}

		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		public string UserName
		{
			get { return this.userNameTextBox.Text; }
			set { this.userNameTextBox.Text = value ?? string.Empty; }
		}

		/// <summary>
		/// Sets a value indicating whether the user name is fixed.
		/// </summary>
		public bool DisableUserName
		{
			get { return this.userNameTextBox.ReadOnly; }
			set { this.userNameTextBox.ReadOnly = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the user name is remembered for the next log on.
		/// </summary>
		public bool RememberUserName
		{
			get { return this.rememberUserNameCheckBox.Checked; }
			set { this.rememberUserNameCheckBox.Checked = value; }
		}

		/// <summary>
		/// Shows the form and returns the credential made of what the user entered, or <c>null</c>
		/// when the user cancels.
		/// </summary>
		public ICredential GetCredential()
		{
			if (this.ShowDialog(this.owner) != DialogResult.OK)
			{
				return null;
			}

			using (var password = this.passwordTextBox.Text.ConvertToSecureString())
			{
				return this.credentialFactory.CreateCredential(new UserCredentialSource(this.UserName, password));
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			if (this.DisableUserName || this.userNameTextBox.TextLength > 0)
			{
				this.passwordTextBox.Focus();
			}
		}

		private void TextBoxTextChanged(object sender, EventArgs e)
		{
			this.UpdateOkButton();
		}

		private void UpdateOkButton()
		{
			this.okButton.Enabled = this.userNameTextBox.TextLength > 0 && this.passwordTextBox.TextLength > 0;
		}
	}
}
