/*
 * Mutable holder for a workbook's name, path, category, creation date and optional modification
 * date.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class WorkbookRuntimeInfo
    {
        public DateTime CreatedDate { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Category { get; set; }
    }
}
