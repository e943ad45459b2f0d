/*
 * Builds the refreshed cell values for one workbook's report from a data session and a document
 * model. A public GetReportResult call fetches the last retrieved report elements and runs a
 * report processor. When the run is not cancelled, it maps the processor's per-sheet values onto
 * cell results in parallel and then fills in label cells. The shared ReportRefreshResult is
 * written to from several parallel loops. Per-sheet criteria caches are enabled before processing
 * and always cleared afterwards, including when an exception or early return cuts the run short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;


namespace ElvaVio.OfficeConnect.Reporting.Services
{

    public class ReportResultService : IReportResultService
    {
        private readonly Controller.DataSession session;
        private readonly OfficeConnect.DocumentModel.Document document;
        private readonly string bookName;
        private readonly ILabelRefreshService labelRefreshService;
        /// <summary>
        /// Passed to the report processor and to every timing event so that the events of one
        /// refresh can be grouped together; the shorter constructor supplies a new Guid.
        /// </summary>
        private readonly Guid eventCorrelationId;

        public ReportResultService(string bookName, Controller.DataSession session, OfficeConnect.DocumentModel.Document document, ILabelRefreshService labelRefreshService) : this(bookName, session, document, labelRefreshService, Guid.NewGuid()){}

        public ReportResultService(string bookName, Controller.DataSession session, OfficeConnect.DocumentModel.Document document, ILabelRefreshService labelRefreshService, Guid eventCorrelationId)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            // A null or empty book name is rejected here, unlike the other arguments, which are
            // only checked for null.
            this.bookName = string.IsNullOrEmpty(bookName)
                ? throw new ArgumentException(Strings.ParameterNullOrEmptyMessage, nameof(bookName))
                : bookName;
            this.labelRefreshService = labelRefreshService ?? throw new ArgumentNullException(nameof(labelRefreshService));
            this.eventCorrelationId = eventCorrelationId;
        }

        public async Task<ReportRefreshResult> GetReportResult(Controller.ReportScope reportScope)
        {
            // Each shorter overload forwards to the next one, so all of them end in the
            // four-argument version, with null as the default progress reporter and location
            // caches.
            return await GetReportResult(reportScope, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<ReportRefreshResult> GetReportResult(Controller.ReportScope reportScope, CancellationToken cancellationToken)
        {
            return await GetReportResult(reportScope, cancellationToken, null).ConfigureAwait(false);
        }

        public async Task<ReportRefreshResult> GetReportResult(Controller.ReportScope reportScope, CancellationToken cancellationToken, IProgress<ProgressStatus> progressReporter)
        {
            return await GetReportResult(reportScope, cancellationToken, progressReporter, null).ConfigureAwait(false);
        }

        public async Task<ReportRefreshResult> GetReportResult(Controller.ReportScope reportScope, CancellationToken cancellationToken, IProgress<ProgressStatus> progressReporter, Locations.LocationCacheCollection locationCaches)
        {
            var result = new ReportRefreshResult();
            // If cancellation was already requested, the session is never queried and an empty
            // result is returned.
            if (!cancellationToken.IsCancellationRequested)
            {
                var reportElements = await session.GetElementsAsync(Controller.GetElementsOption.LastRetrieved, cancellationToken).ConfigureAwait(false);
                // Progress is reported only after the elements have been fetched, just before
                // processing starts.
                UpdateProgress(progressReporter, Strings.RefreshRetrievingDataText);
                result = await GetReportResultInternal(reportScope, reportElements, cancellationToken, locationCaches).ConfigureAwait(false);
            }
            return result;
        }

        private static void UpdateProgress(IProgress<ProgressStatus> progressReporter, string message)
        {
            // Without a reporter, nothing is reported.
            progressReporter?.Report(new ProgressStatus(message));
        }

        private async Task<ReportRefreshResult> GetReportResultInternal(Controller.ReportScope reportScope, ReportElementResult reportElements, CancellationToken cancellationToken, Locations.LocationCacheCollection locationCaches)
        {
            var reportRefreshResult = new ReportRefreshResult();
            // The context reads element results from the same session the elements came from; its
            // criteria options start as None and are set back to None after mapping.
            var context = new Controller.ReportContext(session.DataInstance, new Controller.ReportElementResultProvider(session))
            {
                CriteriaProviderOptions = Controller.CriteriaProviderOptions.None
            };
            var criteriaProvider = new Controller.CriteriaProvider(bookName, document.GetDefinition<DocumentModel.ReportDocumentDefinition>(),
                session.CalendarManager, context, session.DataInstance.DataAdapterId);
            try
            {
                // With a null scope, no rows or columns are set and no sheet caching is enabled,
                // so the finally block has no sheet caches to clear.
                if (reportScope != null)
                {
                    context.Rows = reportScope.Rows;
                    context.Columns = reportScope.Columns;

                    foreach (var sheetId in reportScope.SheetIds)
                    {
                        // A supplied cache for the sheet is reused; otherwise the provider enables
                        // caching for that sheet without one.
                        var cache = locationCaches?.GetCache(sheetId);
                        if (cache != null)
                        {
                            criteriaProvider.EnableCaching(sheetId, cache);
                        }
                        else
                        { 
                            criteriaProvider.EnableCaching(sheetId);
                        }
                    }
                }

                var elementHelper =
                    new Controller.ReportElementHelper(reportElements, session.DataInstance, session.CalendarManager);

                var reportProcessor = new Controller.ReportProcessor(session, document, criteriaProvider,
                    session.CalendarManager, elementHelper, reportScope, bookName, eventCorrelationId);
                await reportProcessor.Execute(cancellationToken).ConfigureAwait(false);
                // hasMessages is false when the processor produced no result, so a null result is
                // never dereferenced below.
                var hasMessages = reportProcessor.ReportResult?.Messages.Any() ?? false;
                if (reportProcessor.ReportResult != null && hasMessages)
                {
                    // Only sheet-level messages are copied here; cell messages are attached per
                    // cell later by ProcessCellErrors during mapping.
                    foreach (var message in reportProcessor.ReportResult.Messages.Where(message => !message.IsCellMessage))
                    {
                        reportRefreshResult.GetOrAddSheetResult(message.SheetKey).AddMessage(message);
                    }
                }

                // A missing or empty processor result returns the messages gathered so far without
                // setting Succeeded; the finally block still clears the caches.
                if (reportProcessor.ReportResult?.IsEmpty ?? true)
                {
                    return reportRefreshResult;
                }

                reportRefreshResult.Succeeded = reportProcessor.Success;

                // A failed run that produced messages is not stopped here and still goes on to
                // mapping. When cancelled, neither branch runs, so nothing is mapped and Succeeded
                // keeps the processor's value.
                if (!cancellationToken.IsCancellationRequested && !reportProcessor.Success && !hasMessages)
                {
                    reportRefreshResult.Succeeded = false;
                }
                else if (!cancellationToken.IsCancellationRequested)
                {
                    await MapResults(reportProcessor.ReportResult, criteriaProvider, elementHelper,
                        reportRefreshResult, cancellationToken).ConfigureAwait(false);

                    context.CriteriaProviderOptions = Controller.CriteriaProviderOptions.None;
                    // Labels are resolved after values so that ResolveLabels can skip any address
                    // that already holds a value or error.
                    reportRefreshResult = ResolveLabels(reportRefreshResult, reportScope, criteriaProvider);
                   
                }
            }
            catch (DataAdapterException ex)
            {
                // Only DataAdapterException is caught and turned into a failed result; any other
                // exception reaches the caller after the finally block has run.
                Logger.LogException(ex);

                reportRefreshResult.Succeeded = false;
            }
            finally
            {
                // The supplied location caches are emptied after every run, so a caller cannot
                // reuse them for a later refresh.
                locationCaches?.Clear();
                if (reportScope?.SheetIds != null)
                {
                    foreach (var sheetId in reportScope.SheetIds)
                    {
                        criteriaProvider.ClearCache(sheetId);
                    }
                }
            }
            return reportRefreshResult;
        }

        private async Task MapResults(Controller.ReportResult reportResult, Controller.CriteriaProvider criteriaProvider, Controller.ReportElementHelper elementHelper, ReportRefreshResult reportRefreshResult, CancellationToken cancellationToken)
        {
            // The same cancellation token is passed to the loop options and to StartNew, so
            // cancellation can stop both the scheduling and the iteration.
            var parallelOptions = new ParallelOptions()
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = AppThreading.GeneralMaxThreadCount
            };
            // The parallel loop runs inside a started task, so awaiting it does not block the
            // calling thread while sheets are mapped.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Each result key is used as a sheet id. Sheets run concurrently, and the
                    // cells within each sheet are parallelised again in MapCells.
                    Parallel.ForEach(reportResult.ResultKeys, parallelOptions, (sheetId, state) =>
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // Break stops further sheets from starting but does not return, so the
                            // current sheet is still mapped in full.
                            state.Break();
                        }
                        var sheet = document.GetSheet(sheetId);
                        // Sheets no longer in the document, or without criteria, produce no cell
                        // results.
                        if (sheet == null || !criteriaProvider.HasCriteria(sheet))
                        {
                            return;
                        }
                        TimingEventSource.Log.SheetMappingStarted(sheet.Name, bookName, eventCorrelationId);
                        var reportSheetResult = reportResult.GetResult(sheet.Id);
                        IEnumerable<Controller.CombinedProperties> cellProperties;
                        // When the request restricted some element types, the cell properties are
                        // built from the user's default criteria limited to those types, not from
                        // the sheet's own criteria.
                        if (reportSheetResult.ValueResult.RequestProperties.RestrictedTypes.Any())
                        {
                            var reportCriteria = criteriaProvider.GetUserDefaultCriteriaWithRestrictedElements(
                                new Controller.ReportElementResultProvider(session),
                                reportSheetResult.ValueResult.RequestProperties.RestrictedTypes);
                            cellProperties = criteriaProvider.CombinedProperties(sheet, reportCriteria);
                        }
                        else
                        {
                            cellProperties = criteriaProvider.CombinedProperties(sheet);
                        }
                        MapCells(document, reportSheetResult, cellProperties, elementHelper, reportRefreshResult, cancellationToken);
                        TimingEventSource.Log.SheetMappingCompleted(sheet.Name, bookName, eventCorrelationId);
                    });
                }
                catch (OperationCanceledException)
                {
                    // Ignore - processing was cancelled
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private static void MapCells(OfficeConnect.DocumentModel.Document document, Controller.ReportSheetResult reportSheetResult, IEnumerable<Controller.CombinedProperties> cellProperties, Controller.ReportElementHelper elementHelper, ReportRefreshResult reportRefreshResult, CancellationToken cancellationToken)
        {
            var parallelOptions = new ParallelOptions()
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = AppThreading.GeneralMaxThreadCount
            };
            // Every mapped sheet gets a sheet result, even if none of its cells produce one.
            var sheetResult = reportRefreshResult.GetOrAddSheetResult(reportSheetResult.ResultKey);
            var report = document.GetDefinition<DocumentModel.ReportDocumentDefinition>();
            try
            {
                // Label cells are skipped here; ResolveLabels fills them in later.
                Parallel.ForEach(cellProperties.Where(c => c.CellProperties?.Label == null), parallelOptions, (cell, loopState) =>
                { 
                    if (cancellationToken.IsCancellationRequested)
                    {
                        loopState.Break();
                    }      
                    var elementCriteria = elementHelper.GetFilteredElementCriteria(cell.Properties,
                        report.ReportDate);
                    // A cell whose filtered criteria resolve to no element identities gets no cell
                    // result at all.
                    if (elementCriteria == null || !elementCriteria.ElementIdentities.Any())
                    {
                        return;
                    }
                    // When ProcessCellErrors returns true, it has already written the error cell
                    // result, so no value is added.
                    if (ProcessCellErrors(cell, reportSheetResult, sheetResult))
                    {
                        return;
                    }
                    var value = reportSheetResult.ValueResult.GetValue(elementCriteria);
                    // A missing value with a missing-required-type message gives a warning and no
                    // cell result; without such a message, the null value falls through and shows
                    // as blank or zero.
                    if (value == null)
                    {
                        var missingRequiredTypeMessage = elementHelper.GetMissingRequiredTypeMessage(elementCriteria);
                        if (!string.IsNullOrEmpty(missingRequiredTypeMessage))
                        {
                            sheetResult.AddMessage(new ReportMessage(missingRequiredTypeMessage, ResultMessageType.Warning, reportSheetResult.ResultKey, cell.CellAddress.Row, cell.CellAddress.Column));
                            return;
                        }
                    }
                    // The rounding options come from the report definition, but a cell-level
                    // suppression can switch rounding off for that cell.
                    sheetResult.AddCellResult(GetCellResult(cell.CellAddress, value, report.Options.DisplayZeroForBlank, cell.Properties.Suppressions.SuppressRounding, report.Options.Rounding));
                });
            }
            catch (OperationCanceledException)
            {
                // Ignore - processing was cancelled
            }
        }

        private static bool ProcessCellErrors(Controller.CombinedProperties cell, Controller.ReportSheetResult reportSheetResult, SheetResult sheetRefreshResult)
        {
            var cellHasError = false;
            var errorMessageAdded = false;
            // Every message for the cell is copied to the sheet result, whatever its type; the
            // flag records whether any of them is an error.
            foreach (var message in reportSheetResult.GetMessages(cell.CellAddress.Row, cell.CellAddress.Column))
            {
                if (!errorMessageAdded && message.MessageType == ResultMessageType.Error)
                {
                    errorMessageAdded = true;
                }
                sheetRefreshResult.AddMessage(message);
            }

            // A cell with its own criteria is marked as an error only if it has an error message;
            // row-level errors are not checked for it.
            if (cell.CellProperties?.HasCriteria == true)
            {
                if (errorMessageAdded)
                {
                    cellHasError = true;
                    sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
                }
            } 
            else if (cell.HasRowOverrides && !errorMessageAdded)
            {
                if (reportSheetResult.HasError(cell.CellAddress.Row))
                {
                    cellHasError = true;
                    sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
                }
            }
            else if (errorMessageAdded || reportSheetResult.HasError(cell.CellAddress, false))
            {
                cellHasError = true;
                sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
            }

            return cellHasError;
        }

        private static CellResult GetErrorCellResult(OfficeConnect.Common.CellAddress address)
        {
            // The true argument flags the result as an error; the cell shows the error text, not a
            // number.
            return new CellResult(address, Strings.DataRefreshCellErrorText, true);
        }

        private static CellResult GetCellResult(OfficeConnect.Common.CellAddress address, ReportValue value, bool showZeroForNoData, bool? suppressRounding, Rounding rounding)
        {
            if (value == null) // No Data
            {
                // With no value, DisplayZeroForBlank decides between an empty string and a zero.
                return !showZeroForNoData 
                    ? new CellResult(address, string.Empty) 
                    : new CellResult(address, decimal.Zero);
            }

            // Valid values are rounded. Invalid ones show the invalid-value text and are flagged
            // as errors.
            return value.IsValid
                ? new CellResult(address, GetRoundedValue(value.Value, suppressRounding, rounding))
                : new CellResult(address, Strings.DataRefreshCellInvalidValueText, true);
        }

        private static decimal GetRoundedValue(decimal value, bool? suppressRounding, Rounding rounding)
        {
            // The integer value of the rounding enum is used as a power of ten to divide by. For
            // example, if that integer is 3, then 1234567 becomes 1234.567. A rounding of None, or
            // suppression set to true, leaves the value unchanged, while a null suppression still
            // allows scaling.
            return suppressRounding == true || rounding == Rounding.None ? value : value / Convert.ToDecimal(Math.Pow(10, (int)rounding));
        }

        private ReportRefreshResult ResolveLabels(ReportRefreshResult result, Controller.ReportScope reportScope, Controller.ICriteriaProvider criteriaProvider)
        {
            TimingEventSource.Log.LabelRefreshStarted(bookName, eventCorrelationId);
            var labelResults = new System.Collections.Concurrent.ConcurrentDictionary<Guid, IEnumerable<CellResult>>();
            // Labels are resolved only for sheets whose result reports success, one sheet per
            // parallel iteration. The concurrent dictionary collects the results from all threads.
            Parallel.ForEach(
                result.SheetResults.Where(r => r.Success).Select(r => r.SheetId), id =>
                {
                    // A null reportScope, which GetReportResultInternal accepts, passes no rows
                    // or columns.
                    labelResults[id] = labelRefreshService
                        .ResolveLabelDefinitions(
                            document.GetSheet(id),
                            criteriaProvider,
                            reportScope?.Rows,
                            reportScope?.Columns).ToList();
                });		    

            foreach (var r in result.SheetResults)
            {
                if (labelResults.TryGetValue(r.SheetId, out var labels))
                {
                    // A label is added only where no cell result exists yet, so mapped values and
                    // error cells take priority over labels at the same address.
                    foreach (var l in labels.Where(l => !r.ContainsCellResultAtCellAddress(l.CellAddress)))
                    {
                        r.AddCellResult(l);
                    }
                }
            }
            TimingEventSource.Log.LabelRefreshCompleted(bookName, eventCorrelationId);
            // The same instance passed in is returned, now with the label cell results added.
            return result;
        }
    }

}
