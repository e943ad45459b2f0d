using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Wraps a native window handle so it can own WinForms and WPF dialogs.
	/// </summary>
	public class Win32Window : IWin32Window
	{
		public Win32Window(IntPtr handle)
		{
			this.Handle = handle;
		}

		/// <summary>
		/// Gets the main window of the process the code runs in (the host application).
		/// </summary>
		public static Win32Window CurrentProcessWindow
		{
			get
			{
				using (var process = Process.GetCurrentProcess())
				{
					return new Win32Window(process.MainWindowHandle);
				}
			}
		}

		public IntPtr Handle { get; }
	}
}
