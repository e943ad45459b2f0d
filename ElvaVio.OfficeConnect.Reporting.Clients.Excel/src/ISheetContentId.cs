/*
 * Contract for the Guid that links a sheet to its stored content, plus a read-only flag.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
   internal interface ISheetContentId
   {
      bool IsReadOnly { get; }
      System.Guid Get();
      void Set(System.Guid id);
      void Remove();
   }
}
