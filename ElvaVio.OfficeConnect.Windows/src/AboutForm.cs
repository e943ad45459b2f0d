using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Defines the 'About' dialog for a product.
	/// </summary>
	public class AboutForm : Form
	{
		/// <summary>
		/// Stays null until the Version property is set; About_Load then fills it from the
		/// executing assembly's product version.
		/// </summary>
		private Version version;

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="AboutForm" /> class.
		/// </summary>
		public AboutForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Show an 'About' dialog for a product.
		/// </summary>
		/// <param name="owner">Owner for the dialog.</param>
		/// <param name="productName">Product name to display.</param>
		/// <param name="copyrightText">Copyright text to display.</param>
		/// <param name="userName">User name text to display.</param>
		public static void Show(IWin32Window owner, string productName, string copyrightText, string userName) => Show(owner, productName, copyrightText, userName, serverUrlText: null);

		/// <summary>
		/// Show an 'About' dialog for a product.
		/// </summary>
		/// <param name="owner">Owner for the dialog.</param>
		/// <param name="productName">Product name to display.</param>
		/// <param name="copyrightText">Copyright text to display.</param>
		/// <param name="userName">User name text to display.</param>
		/// <param name="serverUrlText">Server url text to display, can be null or empty.</param>
		public static void Show(IWin32Window owner, string productName, string copyrightText, string userName, string serverUrlText)
		{
			using (var aboutDialog = new AboutForm())
			{
				aboutDialog.CopyrightText = copyrightText;
				aboutDialog.UserName = userName;
				aboutDialog.ProductDisplayName = productName;
				aboutDialog.ServerUrlText = serverUrlText;
				// ShowDialog blocks until the dialog closes. A form shown modally is not disposed
				// when it closes, so the using block disposes it. Version is not set here, so
				// About_Load supplies it.
				aboutDialog.ShowDialog(owner);
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the text to display for the copyright.
		/// </summary>
		public string CopyrightText
		{
			get => this.copyrightLabel.Text;
			set => this.copyrightLabel.Text = value;
		}

		/// <summary>
		/// Gets or sets the text to display for the user.
		/// </summary>
		public string UserName
		{
			get => this.userNameLabel.Text;
			set
			{
				this.userNameLabel.Text = value;
				// The "licensed to" caption is hidden for a null or empty user name, so no caption
				// appears without a name.
				this.productLicensedToLabel.Visible = !string.IsNullOrEmpty(value);
			}
		}

		/// <summary>
		/// Gets or sets the display name of the product.
		/// </summary>
		public string ProductDisplayName
		{
			get => this.productNameLabel.Text;
			set
			{
				this.productNameLabel.Text = value;
				// The window caption is built from the AboutProductText resource, with the product
				// name as its format argument.
				this.Text = string.Format(CultureInfo.CurrentCulture, Strings.AboutProductText, value);
			}
		}

		/// <summary>
		/// Gets or sets the version of the product.
		/// </summary>
		public Version Version
		{
			get => this.version;
			set
			{
				this.version = value;

				// A null version leaves the previous label text unchanged rather than clearing it.
				if (value != null)
				{
					this.versionLabel.Text = string.Format(CultureInfo.CurrentCulture, Strings.AboutVersionText, value.ToString());
				}
			}
		}

		/// <summary>
		/// Gets or sets the server url to display.
		/// </summary>
		public string ServerUrlText
		{
			get => this.serverUrlLabel.Text;
			set
			{
				this.serverUrlLabel.Text = value;
				// Hidden for null or empty text, which the Show overload without a server URL
				// relies on.
				this.serverUrlLabel.Visible = !string.IsNullOrEmpty(value);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Load runs after ShowDialog starts, so a Version set before showing is kept and not
		/// overwritten.
		/// </summary>
		private void About_Load(object sender, EventArgs e)
		{
			if (this.version == null)
			{
				// If the Version property was not specified, the Version becomes the Version from the
				// executable.
				var fileName = Assembly.GetExecutingAssembly().Location;
				var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName);
				this.Version = Version.TryParse(versionInfo.ProductVersion, out var parsedVersion)
					? parsedVersion
					: new Version(versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart, versionInfo.ProductPrivatePart);
			}
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// True if managed resources should be disposed; otherwise, false.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components is not null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer generated method. Do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.userNameLabel = new System.Windows.Forms.Label();
			this.productLicensedToLabel = new System.Windows.Forms.Label();
			this.copyrightLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.productNameLabel = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.lineLabel = new System.Windows.Forms.Label();
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			this.serverUrlLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.logoPictureBox).BeginInit();
			this.SuspendLayout();
			// 
			// userNameLabel
			// 
			resources.ApplyResources(this.userNameLabel, "userNameLabel");
			this.userNameLabel.Name = "userNameLabel";
			// 
			// productLicensedToLabel
			// 
			resources.ApplyResources(this.productLicensedToLabel, "productLicensedToLabel");
			this.productLicensedToLabel.Name = "productLicensedToLabel";
			// 
			// copyrightLabel
			// 
			resources.ApplyResources(this.copyrightLabel, "copyrightLabel");
			this.copyrightLabel.Name = "copyrightLabel";
			// 
			// versionLabel
			// 
			resources.ApplyResources(this.versionLabel, "versionLabel");
			this.versionLabel.Name = "versionLabel";
			// 
			// productNameLabel
			// 
			resources.ApplyResources(this.productNameLabel, "productNameLabel");
			this.productNameLabel.Name = "productNameLabel";
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.BackColor = System.Drawing.SystemColors.Control;
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.userNameLabel, 0, 7);
			this.tableLayoutPanel1.Controls.Add(this.productNameLabel, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.versionLabel, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.productLicensedToLabel, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.copyrightLabel, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.button1, 0, 9);
			this.tableLayoutPanel1.Controls.Add(this.lineLabel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.logoPictureBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.serverUrlLabel, 0, 8);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// lineLabel
			// 
			resources.ApplyResources(this.lineLabel, "lineLabel");
			this.lineLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lineLabel.Name = "lineLabel";
			// 
			// logoPictureBox
			// 
			resources.ApplyResources(this.logoPictureBox, "logoPictureBox");
			this.logoPictureBox.Image = (System.Drawing.Image)Images.CompanyLogo;
			this.logoPictureBox.Name = "logoPictureBox";
			this.logoPictureBox.TabStop = false;
			// 
			// serverUrlLabel
			// 
			resources.ApplyResources(this.serverUrlLabel, "serverUrlLabel");
			this.serverUrlLabel.Name = "serverUrlLabel";
			// 
			// AboutForm
			// 
			this.AcceptButton = this.button1;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.button1;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.About_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.logoPictureBox).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label productNameLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label copyrightLabel;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.Label productLicensedToLabel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label lineLabel;
		private System.Windows.Forms.PictureBox logoPictureBox;
		private System.Windows.Forms.Label serverUrlLabel;
		private System.ComponentModel.Container components;

		#endregion
	}
}
