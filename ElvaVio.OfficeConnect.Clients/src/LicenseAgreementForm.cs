using System;
using System.Globalization;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Shows the end user license agreement; accepting it closes the form with <see cref="DialogResult.Yes"/>,
	/// declining it with <see cref="DialogResult.No"/>.
	/// </summary>
	public partial class LicenseAgreementForm : Form
	{
		private string productDisplayName;

		public LicenseAgreementForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the product name shown in the title.
		/// </summary>
		public string ProductDisplayName
		{
			get
			{
				return this.productDisplayName;
			}

			set
			{
				this.productDisplayName = value;
				this.Text = string.Format(CultureInfo.CurrentCulture, "{0} License Agreement", value).Trim();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			this.agreementTextBox.Rtf = Content.EndUserLicenseAgreement;
		}
	}
}
