/*
 * Find and replace view modes; FindAndReplace aliases Replace.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public enum FindReplaceViewMode
    {
        Find = 0, 
        Replace,
        Identity,

        FindAndReplace = Replace
    }
}
