using System.Windows.Forms;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	/// <summary>
	/// Presenter of the link manager dialog: shows its view owned by a window, and lets go of the view's events.
	/// </summary>
	public interface ILinkManagerPresenter
	{
		void ShowView(IWin32Window parentWindow);

		void Release();
	}
}
