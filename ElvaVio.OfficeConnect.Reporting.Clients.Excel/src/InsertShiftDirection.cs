/*
 * Direction for shifting existing cells when inserting: down, to the right, or the application's
 * choice.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
   public enum InsertShiftDirection
   {
      Down = -4121,
      ToRight = -4161,
      ApplicationDecision = 0,
   }
}
