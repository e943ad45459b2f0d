using System;
using System.Runtime.InteropServices;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// User32 messages and calls used by the WinForms controls.
	/// </summary>
	internal static class NativeMethods
	{
		internal const int WM_KEYDOWN = 0x0100;

		// EM_SETCUEBANNER = ECM_FIRST (0x1500) + 1
		internal const int EM_SETCUEBANNER = 0x1501;

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
	}
}
