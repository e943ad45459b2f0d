/*
 * Dialog over three nullable suppression settings for a location type; it returns the chosen
 * values.
 */
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ISelectionPropertiesClient
    {
        SelectionPropertiesDialogResponse ShowDialog(bool? suppressRounding, bool? suppressNull, bool? suppressZero, LocationType locationType);
    }
}
