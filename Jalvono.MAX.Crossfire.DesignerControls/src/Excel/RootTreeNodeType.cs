/*
 * Kinds of root tree node, stored as ints: NotDefined is 0, Net 1, and so on up to Sheet at 8.
 */
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Crossfire.Data;
using Syncfusion.Windows.Forms.Tools;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Crossfire.DesignerControls.Excel
{
	internal enum RootTreeNodeType
	{
		NotDefined = 0,
		Net,
		Cell,
		Row,
		Col,
		Book,
		UserDefault,
		CrossfireLinking,
		Sheet
	}
}
