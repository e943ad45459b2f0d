/*
 * Lets a presenter push one link source's item tree into the view for display.
 */
using System.Windows.Forms;
using Jalvono.MAX.Common.DataModel;
using ElvaVio.OfficeConnect.Common;
using Syncfusion.Windows.Forms.Tools;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	public interface IUCCrossfireLinksView
	{
		void AddToTree(CrossfireLinkTreeItem treeItem);
    }
}
