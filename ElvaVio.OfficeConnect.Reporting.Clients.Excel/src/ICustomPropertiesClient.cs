/*
 * Contract for reading, writing and removing named typed values.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
   internal interface ICustomPropertiesClient
   {
      T GetValue<T>(string propertyName);
      void SetValue<T>(string name, T value);
      void RemoveProperty(string name);
   }
}
