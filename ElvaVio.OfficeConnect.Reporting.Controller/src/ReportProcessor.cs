using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Handles the business logic to process <see cref="Sheet"/> templates into <see cref="ReportResult"/>'s.
    /// </summary>
    public class ReportProcessor
    {
        /// <summary>
        /// Marks results from sheets without criteria so they can be dropped later when any sheet
        /// does have criteria.
        /// </summary>
        private static readonly Guid emptyRequestId = Guid.Empty;

        private readonly Document document;
        private readonly ConcurrentDictionary<Guid, List<ReportMessage>> validationMessages;
        private readonly DataSession session;
        private readonly ValueRequestDataProvider valueRequestProvider;
        private readonly ReportScope reportScope;
        private readonly string bookName;
        private readonly Guid logKey;

        /// <summary>
        /// Contains the results of the generated report.
        /// </summary>
        public ReportResult ReportResult { get; private set; }

        /// <summary>
        /// Whether generating the report was successful.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Constructs an instance of a report processor.
        /// </summary>
        /// <param name="session">The data session to use to retrieve data to generate the report.</param>
        /// <param name="document">The template to generate a report from.</param>
        /// <param name="criteriaProvider">The provider for the filter criteria.</param>
        /// <param name="calendarProvider">The provider for the current calendar state.</param>
        /// <param name="elementHelper">Helper methods for regular and style <see cref="ReportElement"/> objects.</param>
        /// <param name="reportScope">Specifies the scope the report should be generated for.</param>
        /// <param name="bookName">The name of the spreadsheet.  May be the full path to an open or closed spreadsheet.</param>
        /// <param name="logKey">A activity Id for logging.</param>
        public ReportProcessor(
            DataSession session,
            Document document,
            CriteriaProvider criteriaProvider,
            ICalendarProvider calendarProvider,
            ReportElementHelper elementHelper,
            ReportScope reportScope,
            string bookName,
            Guid logKey)
        {
            if (criteriaProvider == null)
            {
                throw new ArgumentNullException(nameof(criteriaProvider));
            }
            if (calendarProvider == null)
            {
                throw new ArgumentNullException(nameof(calendarProvider));
            }
            if (elementHelper == null)
            {
                throw new ArgumentNullException(nameof(elementHelper));
            }

            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.bookName = bookName ?? throw new ArgumentNullException(nameof(bookName));

            // The sheet count sizes the message dictionary, and an empty document is rejected
            // because there would be nothing to generate.
            int sheetCount = this.document.Sheets.Count;
            if (sheetCount == 0)
            {
                throw new ArgumentException("The document must have at least one sheet to process.");
            }

            // Concurrency level matches the web request limit, since messages are added from
            // parallel sheet workers.
            this.validationMessages = new ConcurrentDictionary<Guid, List<ReportMessage>>(
                AppThreading.MaxParallelWebRequests, sheetCount);
            this.valueRequestProvider = new ValueRequestDataProvider(
                this.document, calendarProvider, criteriaProvider, elementHelper);
            this.reportScope = reportScope;
            this.logKey = logKey;
        }

        /// <summary>
        /// Executes the processor asynchronously to generate the report.
        /// </summary>
        /// <param name="cancellationToken">The token to signal cancellation of the operation.</param>
        public async Task Execute(CancellationToken cancellationToken)
        {
            ReportResult = await this.GenerateReport(cancellationToken).ConfigureAwait(false);
            Success = ReportResult.Succeeded;
        }

        private async Task<ReportResult> GenerateReport(CancellationToken cancellationToken)
        {
            var reportResult = new ReportResult();
            var sheetReportData = new ConcurrentBag<SheetReportData>();
            var keyedResults = new ConcurrentBag<(Guid, ReportValueResult)>();
            var exceptions = new ConcurrentQueue<DataAdapterException>();
            bool isAnyResultValid = false;

            // Cancellation stops the loops through OperationCanceledException, which is swallowed
            // below, so a cancelled run returns a partial or empty result rather than throwing.
            var parallelOptions = new ParallelOptions {CancellationToken = cancellationToken };
            await Task.Run(() =>
            {
                try
                {
                    // Sheets outside the scope are skipped; a null scope includes every sheet.
                    Parallel.ForEach(
                        this.document.Sheets.Where(s => this.reportScope?.ContainsSheet(s.Id) ?? true),
                        parallelOptions, (sheet) =>
                        {
                            TimingEventSource.Log.SheetGenerateStarted(sheet.Name, bookName, logKey);

                            // Retrieve the data to generate the report for this sheet
                            SheetValueRequestData sheetData
                                = this.valueRequestProvider.GetSheetValueRequestData(sheet, this.session.DataInstance);
                            AddMessages(sheet, sheetData.Messages);

                            // Determine the response key
                            Guid requestId = emptyRequestId;
                            if (sheetData.SheetHasCriteria)
                            {
                                // Written from several threads, but it only ever changes from
                                // false to true, so the order of the writes does not matter.
                                isAnyResultValid = true;
                                // need to set the correlation id to the document id so that the web
                                // request does not fail on multiple threads
                                requestId = document.Id;
                            }

                            // If there is nothing to render, generate an empty result and proceed
                            if (sheetData.ValueRequests.Count == 0)
                            {
                                // A sheet with no requests still gets a failed entry, so it is
                                // present in the result and counts toward the failure total.
                                keyedResults.Add((sheet.Id, CreateFailedResult(sheet, requestId)));
                                return;
                            }

                            // Otherwise store off the sheet and its requests for later processing
                            sheetReportData.Add(
                                new SheetReportData(sheet.Id, sheetData.ValueRequests));

                            TimingEventSource.Log.SheetGenerateCompleted(
                                sheet.Name, bookName, logKey, sheetData.ValueRequests.Count);
                        });

                    // Store the initial list of requests with empty result bags
                    var initialResults = sheetReportData.SelectMany(
                        (s) => s.Requests.Select((r) => new { Request = r, s.Results }));

                    // The session is checked only when there is more than one request; a failed
                    // check returns with whatever keyed results already exist and makes no
                    // callouts.
                    if (initialResults.HasMoreThanOneItem())
                    {

                        if (!this.session.CheckSession())
                        {
                            return;
                        }
                    }

                    // One token is shared by every callout in this run.
                    var operationToken = new DataAdapterOperationToken();

                    // Perform the callouts to the server to retrieve the data
                    var calloutOptions = new ParallelOptions
                    {
                        CancellationToken = cancellationToken,
                        MaxDegreeOfParallelism = AppThreading.MaxParallelWebRequests
                    };
                    // Requests run independently, capped at the web request limit; a failure is
                    // queued and does not stop the other requests.
                    Parallel.ForEach(initialResults, calloutOptions, (sheetData) =>
                    {
                        try
                        {
                            ReportValueResult dataResult = this.session.GetValues(
                                            sheetData.Request,
                                            cancellationToken,
                                            operationToken);
                            sheetData.Results.Add(dataResult);
                        }
                        catch (DataAdapterException ex)
                        {
                            exceptions.Enqueue(ex);
                        }
                    });

                    // For each sheet, combine the results into a single rendered value result
                    Parallel.ForEach(sheetReportData, parallelOptions, (sheetData) =>
                    {
                        // Sheets whose combine returns null are left out of the report entirely.
                        ReportValueResult combinedResult = ReportValueResult.Combine(sheetData.Results);
                        if (combinedResult is object)
                        {
                            keyedResults.Add((sheetData.SheetId, combinedResult));
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                }
            }, cancellationToken).ConfigureAwait(false);

            // Any callout failure fails the whole report, even when other requests succeeded.
            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }

            // Add the results to the result object
            foreach ((Guid id, ReportValueResult result) in keyedResults)
            {
                // skip over any sheets which have no criteria as they don't contribute to the result
                if (isAnyResultValid && result.RequestProperties.CorrelationId == emptyRequestId)
                {
                    continue;
                }
                // handle null case results returned from the lookup
                validationMessages.TryGetValue(id, out List<ReportMessage> messages);
                reportResult.AddResult(id, result, messages);
            }

            return reportResult;
        }

        private ReportValueResult CreateFailedResult(Sheet sheet, Guid correlationId)
        {
            var builder =
                new ReportValueResultBuilder(new RequestProperties(correlationId, null));

            // The generic no-requests warning is added only when the sheet has no validation
            // messages of its own, so it never duplicates a more specific message.
            if (!this.validationMessages.ContainsKey(sheet.Id))
            {
                builder.AddMessage(ResultMessageType.Warning, Strings.DataRefreshSheetHasNoRequests);
            }

            builder.SetRequestFailed();

            return builder.Result;
        }

        private void AddMessages(Sheet sheet, IEnumerable<ReportMessage> messages)
        {
            if (!messages.Any())
            {
                return;
            }

            // Only the first message set per sheet is stored; if an entry already exists, later
            // messages for that sheet are not added.
            if (!this.validationMessages.TryGetValue(sheet.Id, out List<ReportMessage> sheetMessages))
            {
                sheetMessages = new List<ReportMessage>(messages);
                this.validationMessages.TryAdd(sheet.Id, sheetMessages);
            }
        }

        /// <summary>
        /// Internal class for storing the results associated with a single sheet being processed to handle the limit
        /// on the number of requests allowed per callout.
        /// </summary>
        private class SheetReportData
        {
            public Guid SheetId { get; }
            public Collection<ReportValueRequest> Requests { get; }

            /// <summary>
            /// Filled concurrently by the callout loop, one result per request.
            /// </summary>
            public ConcurrentBag<ReportValueResult> Results { get; } = new ConcurrentBag<ReportValueResult>();

            public SheetReportData(Guid sheetId, Collection<ReportValueRequest> requests)
            {
                this.SheetId = sheetId;
                this.Requests = requests;
            }
        }
    }
}
