/*
 * Gives callers the native window handle of the implementing object.
 */
namespace ElvaVio.OfficeConnect.Windows
{
	using System;

	public interface IWindowInfoProvider
	{
		IntPtr WindowHandle { get; }
	}
}
