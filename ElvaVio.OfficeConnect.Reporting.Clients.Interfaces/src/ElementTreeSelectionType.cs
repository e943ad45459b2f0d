/*
 * Tree selection modes; ToggledOn is another name for Checked.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public enum ElementTreeSelectionType
    {
        Selected = 0,
        Checked,
        Hierarchy,
        ParentAndChildren,

        ToggledOn = Checked
    }
}
