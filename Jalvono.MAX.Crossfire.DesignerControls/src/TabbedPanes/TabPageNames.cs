/*
 * Identifies the tabbed pane pages, each carrying a readable caption in its Description attribute.
 */
namespace Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes
{
	public enum TabPageNames
	{
		[System.ComponentModel.Description("Link Detail")]
		Review,
		[System.ComponentModel.Description("Show Results")]
		FolioReview,
		[System.ComponentModel.Description("Workbook Links")]
		CrossfireLinks
    }
}
