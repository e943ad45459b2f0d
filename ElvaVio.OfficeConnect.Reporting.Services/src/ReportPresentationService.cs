/*
 * Writes a sheet's refreshed cell results into its worksheet. Update looks up the worksheet client
 * when none is given. It stops early for an empty result, a missing worksheet, a protected sheet
 * or a cancelled request. Otherwise it turns each cell result into a CellValueItem through an
 * aggregator and hands the aggregated values to the worksheet's grid presenter. The batching flag
 * set at construction chooses both the aggregator type and whether the whole aggregator or only
 * its first value set goes to the presenter. Once the upload's started timing event is logged, the
 * finally block logs the matching completed event even if presenting throws.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    public class ReportPresentationService : IReportPresentationService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly bool autofitColumns;
        private readonly bool isPresentationBatchingEnabled;
        /// <summary>
        /// Cell limit handed to the batch aggregator; it is not read when batching is off.
        /// </summary>
        private readonly int presentationBatchCellCount;


        public ReportPresentationService(IWorkbookClient workbookClient, bool autoFitColumns, bool isPresentationBatchingEnabled, int presentationBatchCellCount)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.autofitColumns = autoFitColumns;
            this.isPresentationBatchingEnabled = isPresentationBatchingEnabled;
            this.presentationBatchCellCount = presentationBatchCellCount;
        }

        public void Update(SheetResult sheetRefreshResult)
        {
            // A null worksheet client makes the main overload look the client up by the result's
            // sheet id.
            this.Update(sheetRefreshResult, null, CancellationToken.None);
        }

        public void Update(SheetResult sheetRefreshResult, IWorksheetClient worksheetClient, CancellationToken cancellationToken)
        {
            if (sheetRefreshResult == null)
            {
                throw new ArgumentNullException(nameof(sheetRefreshResult));
            }

            // An empty result returns before any worksheet lookup, so nothing is written and no
            // timing events are logged.
            if (!sheetRefreshResult.CellResults.Any())
            {
                return;
            }

            if (worksheetClient == null)
            {
                worksheetClient = this.workbookClient.GetWorksheetClient(sheetRefreshResult.SheetId);
            }

            if (worksheetClient == null)
            {
                Logger.WriteVerbose(string.Format(CultureInfo.CurrentCulture, "Sheet with id, '{0}' couldn't be updated because worksheet client couldn't be retreived.", sheetRefreshResult.SheetId));
                return;
            }

            // A protected sheet is left unchanged without a log entry.
            if (worksheetClient.IsProtected)
            {
                return;
            }

            // Cancellation is checked only here, before writing starts; cancelling later does not
            // stop the presenter.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                TimingEventSource.Log.SubEventStarted(EventType.ReportPresentation, EventType.UploadReportCells, worksheetClient.SheetName);

                // Set the contents into the Excel sheet
                var rangeValues = GetCellValueItemAggregator(sheetRefreshResult, this.isPresentationBatchingEnabled, this.presentationBatchCellCount);
                var excelGridPresenter = worksheetClient.GetExcelGridPresenter();

                if (this.isPresentationBatchingEnabled)
                {
                    excelGridPresenter.Update(rangeValues, true, this.autofitColumns);
                }
                else
                {
                    // Only the first aggregated set is written; if GetCellValueItems returns null
                    // or no sets, or that set is empty, nothing is written.
                    var firstAggregatedValueSet = rangeValues.GetCellValueItems()?.FirstOrDefault();
                    if (!firstAggregatedValueSet.IsNullOrEmpty())
                    {
                        excelGridPresenter.Update(firstAggregatedValueSet, true, this.autofitColumns);
                    }
                }
            }
            finally
            {
                TimingEventSource.Log.SubEventCompleted(EventType.ReportPresentation, EventType.UploadReportCells, worksheetClient.SheetName);
            }
        }


        private static ICellValueItemAggregator GetCellValueItemAggregator(SheetResult sheetResult, bool isGridBatchingEnabled, int batchCellCount)
        {
            ICellValueItemAggregator aggregator = null;
            if (isGridBatchingEnabled)
            {
                // The batch aggregator gets the sheet's minimum and maximum rows and columns along
                // with the cell limit.
                aggregator = new CellValueItemBatchAggregator(sheetResult.MinRow, sheetResult.MinColumn, sheetResult.MaxRow, sheetResult.MaxColumn, batchCellCount);
            }
            else
            {
                aggregator = new CellValueItemAggregator();
            }

            foreach (var cellResult in sheetResult.CellResults)
            {
                CellFormatting cellFormatting = CellFormatting.None;

                // Label cells get Label formatting; every other cell gets None.
                if (cellResult.IsLabel)
                {
                    cellFormatting = CellFormatting.Label;
                }

                aggregator.AddItem(new CellValueItem(cellResult.CellAddress, GetCellValue(cellResult), cellFormatting));
            }

            return aggregator;
        }

        private static CellValue GetCellValue(CellResult cellResult)
        {
            // A decimal value takes precedence over the string value; for example, a cell with
            // DecimalValue 5 and StringValue "x" writes 5. Without a decimal, an empty cell writes
            // a null string even if StringValue holds text.
            if (!cellResult.DecimalValue.HasValue)
            {
                return new CellValue<string>(cellResult.IsEmpty ? null : cellResult.StringValue);
            }
            else
            {
                return new CellValue<decimal>(cellResult.DecimalValue.Value);
            }
        }
    }
}
