/*
 * Immutable answer from the selection properties dialog; it keeps the three nullable suppression
 * settings exactly as they were passed in.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class SelectionPropertiesDialogResponse
    {
        public bool? SuppressRounding { get; }

        public bool? SuppressNull { get; }

        public bool? SuppressZero { get; }

        public SelectionPropertiesDialogResponse(bool? suppressRounding, bool? suppressNull, bool? suppressZero)
        {
            SuppressRounding = suppressRounding;

            SuppressNull = suppressNull;

            SuppressZero = suppressZero;
        }
    }
}
