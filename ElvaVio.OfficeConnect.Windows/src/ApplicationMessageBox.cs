using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Shows message boxes owned by the application's main window and captioned with the
	/// application's name, so callers need not pass either each time.
	/// </summary>
	public static class ApplicationMessageBox
	{
		/// <summary>
		/// Gets or sets the window that owns the message boxes and the dialogs shown through it.
		/// Null shows them without an owner.
		/// </summary>
		public static IWin32Window DefaultOwner { get; set; }

		/// <summary>
		/// Gets or sets the application name used as the caption when none is given.
		/// </summary>
		public static string ApplicationName { get; set; }

		public static DialogResult Show(string text)
		{
			return Show(text, ApplicationName);
		}

		public static DialogResult Show(string text, string caption)
		{
			return MessageBox.Show(DefaultOwner, text, caption ?? string.Empty);
		}

		public static DialogResult Show(string text, MessageBoxButtons buttons)
		{
			return Show(text, buttons, MessageBoxIcon.None);
		}

		public static DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return Show(text, buttons, icon, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			return MessageBox.Show(DefaultOwner, text, ApplicationName ?? string.Empty, buttons, icon, defaultButton);
		}
	}
}
