/*
 * Declares presenter operations the link tree calls: applying a linked range, and adding a link
 * source, reporting failure through an out error message.
 */
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	public interface ILinkCreatorPresenter
	{
		bool ApplyRangeName(LibraryObjectHeader header, Managers.DataProviders.LinkManagementProvider.ExcelRangeInfo rangeInfo, bool dragDrop, CrossfireLinkingDragDropPath path, string password, bool isFromTaggingParagraph);

		bool TryAddLink(LibraryObjectHeader header, out string errorMessage);
	}
}
