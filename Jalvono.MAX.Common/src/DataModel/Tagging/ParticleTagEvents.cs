/*
 * Declares the detail kinds, table or paragraph, and the delegate signatures for a details-loaded
 * event and for callbacks that insert or delete cells and ranges.
 */
namespace Jalvono.MAX.Common.DataModel.Tagging
{
    public enum DetailType
    {
        Table,
        Paragraph
    }
    public delegate void DetailsLoadedEventHandler(object sender, DetailsLoadedEventArgs args);

    public delegate void DeleteCellsDelegate(DeleteCellArgs args);
    public delegate void DeleteRangeDelegate(DeleteRangeArgs args);
    public delegate void InsertCellsDelegate(InsertCellArgs args);
    public delegate void InsertRangeDelegate(InsertRangeArgs args);
}
