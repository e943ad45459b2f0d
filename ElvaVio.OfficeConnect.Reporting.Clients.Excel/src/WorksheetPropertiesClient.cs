/*
 * Stores typed values in a worksheet's custom properties as invariant-culture strings, converting
 * both ways with the TypeConverter that TypeDescriptor returns for T. Reads, writes and removals
 * all find a property by a linear, case-sensitive name scan. Setting an existing name therefore
 * overwrites its value instead of adding a duplicate.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
   using System;
   using System.Linq;
   using Interop = Microsoft.Office.Interop.Excel;

   [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Set")]
   internal class WorksheetPropertiesClient : ICustomPropertiesClient
   {
      private readonly Interop.CustomProperties customProperties;

      public WorksheetPropertiesClient(Interop.CustomProperties customProperties)
      {
         this.customProperties = customProperties ?? throw new ArgumentNullException(nameof(customProperties));
      }

      public T GetValue<T>(string propertyName)
      {
         var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
         if (converter == null)
         {
            throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
         }

         dynamic property = GetProperty(propertyName);
         // A missing property yields default(T), for example 0 for int or null for a reference
         // type; because property is dynamic, the converter overload is chosen at run time.
         return property != null ? (T)converter.ConvertFromInvariantString(property.Value) : default(T);
      }

      public void SetValue<T>(string name, T value)
      {
         var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
         if (converter == null)
         {
            throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
         }

         dynamic property = GetProperty(name);
         // Adds the property the first time a name is written, then updates it in place on later
         // writes.
         if (property == null)
         {
             customProperties.Add(name, converter.ConvertToInvariantString(value));
         }
         else
         {
             property.Value = converter.ConvertToInvariantString(value);
         }
      }

      public void RemoveProperty(string name)
      {
         // An empty name is rejected with the same exception as null.
         if (string.IsNullOrEmpty(name))
         {
            throw new ArgumentNullException(nameof(name));
         }

         var property = GetProperty(name);

         // Removing a name that is not present does nothing.
         property?.Delete();
      }

      private Interop.CustomProperty GetProperty(string propertyName)
      {
         // string.Equals here is ordinal, so names differing only in case are distinct.
         return customProperties.OfType<Interop.CustomProperty>().FirstOrDefault(prop => prop.Name.Equals(propertyName));
      }
   }
}
