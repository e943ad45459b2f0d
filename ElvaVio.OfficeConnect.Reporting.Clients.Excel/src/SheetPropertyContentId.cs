/*
 * Stores a sheet's content id as a Guid in a worksheet custom property under one fixed name, and
 * reads, writes and removes it through a WorksheetPropertiesClient built from the given properties
 * collection.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal class SheetPropertyContentId : ISheetContentId
    {
        private const string CustomXmlPartIdPropertyName = "AdaptiveCustomXmlPartId";

        private readonly ICustomPropertiesClient worksheetPropertiesClient;

        /// <summary>
        /// Always writable, so callers may use Set and Remove.
        /// </summary>
        public bool IsReadOnly => false;

        public SheetPropertyContentId(Excel.CustomProperties customProperties)
        {
            if (customProperties == null)
                throw new ArgumentNullException(nameof(customProperties));

            worksheetPropertiesClient = new WorksheetPropertiesClient(customProperties);
        }

        public Guid Get() { return worksheetPropertiesClient.GetValue<Guid>(CustomXmlPartIdPropertyName); }

        public void Remove() { worksheetPropertiesClient.RemoveProperty(CustomXmlPartIdPropertyName); }

        public void Set(Guid id) { worksheetPropertiesClient.SetValue(CustomXmlPartIdPropertyName, id); }
    }
}
