using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Writes the replacement text over the value cells of the reports in a workbook, or over the
    /// report cells of given locations, through the presentation service.
    /// </summary>
    public class ReportValueClearingService : IReportValueClearingService
    {
        private readonly string bookName;
        private readonly IReportPresentationService presentationService;
        private readonly IUpdateLocationsService updateLocationsService;
        private readonly IReportCellProvider reportCellProvider;
        private readonly Document document;
        private readonly string replacementText;

        public ReportValueClearingService(string bookName, IReportPresentationService presentationService,
            IUpdateLocationsService updateLocationsService, IReportCellProvider reportCellProvider, Document document,
            string replacementText)
        {
            this.bookName = string.IsNullOrEmpty(bookName)
                ? throw new ArgumentException(Strings.ParameterNullOrEmptyMessage, nameof(bookName))
                : bookName;
            this.presentationService = presentationService ?? throw new ArgumentNullException(nameof(presentationService));
            this.updateLocationsService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
            this.reportCellProvider = reportCellProvider ?? throw new ArgumentNullException(nameof(reportCellProvider));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.replacementText = replacementText ?? string.Empty;
        }

        /// <summary>
        /// Clears the value cells of every report sheet; label cells keep their text.
        /// </summary>
        public void Clear()
        {
            // Parts are brought in line with the grid before their cells are looked up.
            this.updateLocationsService.Update(this.bookName, false);

            foreach (var sheet in this.document.Sheets.Where(s => s.GetDefinition<ReportSheetDefinition>() != null))
            {
                var addresses = this.reportCellProvider.GetReportCells(sheet)
                    .Where(c => c.IntersectionType == ReportCellType.Criteria)
                    .Select(c => c.CellAddress);
                this.Present(sheet, addresses);
            }
        }

        /// <summary>
        /// Clears the report cells that the given locations cover on the sheet.
        /// </summary>
        public void Clear(Sheet sheet, IEnumerable<Location> locations)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            this.Present(sheet, this.reportCellProvider.GetReportCellAddresses(sheet, locations));
        }

        private void Present(Sheet sheet, IEnumerable<CellAddress> addresses)
        {
            var sheetResult = new SheetResult(sheet.Id);
            foreach (var address in addresses)
            {
                sheetResult.AddCellResult(new CellResult(address, this.replacementText));
            }

            this.presentationService.Update(sheetResult);
        }
    }
}
