/*
 * Pastes copied report definitions, which are labels, criteria or empty parts held in a
 * CopyDefinitionInfo, onto selected worksheet locations. Paste runs the business rules, may
 * repoint copied element sets to the current data instance after asking the user, and gets or
 * creates the reporting document. It then maps the sorted source cell addresses onto destination
 * addresses through the static GetMapping helpers, confirms overwriting existing definitions, and
 * inserts or removes content on each selected sheet before refreshing grid presenters for pasted
 * criteria. Timing events bracket the whole paste and the address-mapping step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Spreadsheet;
using Properties = ElvaVio.OfficeConnect.Reporting.Services.Properties;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class PasteDefinitionService
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly IClipboardClient<CopyDefinitionInfo> clipboardClient;

        /// <summary>
        /// All four dependencies are mandatory; the document manager is read from the session once
        /// here and reused for every paste.
        /// </summary>
        public PasteDefinitionService(IWorkbookClient workbookClient, ApplicationSession applicationSession, 
            ISpreadsheetApplicationClient applicationClient, IClipboardClient<CopyDefinitionInfo> clipboardClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.clipboardClient = clipboardClient ?? throw new ArgumentNullException(nameof(clipboardClient));

            documentManager = this.applicationSession.DocumentManager;
        }

        /// <summary>
        /// Each step can end the paste silently by returning: failed validation, a declined
        /// instance change, an empty mapping or a declined overwrite. Only the last step changes
        /// cell content.
        /// </summary>
        public void Paste(CopyDefinitionInfo info, IEnumerable<ILocationInfo> locations)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // This check runs before the timing event starts, so bad arguments produce no start or
            // completion event.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            try
            {
                TimingEventSource.Log.EventStarted(EventType.PasteDefinition, string.Empty);

                DataInstance dataInstance = null;

                var session = applicationSession.GetDataSession(workbookClient.Identity);
                dataInstance = session.DataInstance;

                // OrderBy is deferred, so the sort is re-evaluated each time the locations are
                // enumerated below. Validation and destination mapping both see them in
                // cell-address order.
                locations = locations.OrderBy(LocationHelper.GetCellAddress);

                // The validation message is not shown here; a failed rule simply stops the paste.
                if (!Validate(locations, info).IsValid)
                {
                    return;
                }

                // This can rewrite instance identities in info and replace the clipboard contents.
                // It runs before the document lookup, so a refusal creates no document.
                if (!UpdateCopyDefinitionInstances(info, dataInstance))
                {
                    return;
                }

                Document document;

                if (!documentManager.TryGet(workbookClient.GetDocumentId(), out document))
                {
                    // We can't apply report date in this class because we don't know whether
                    // the destination locations contain definitions and haven't prompted the user yet.
                    DateTime validReportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, session, applicationClient);
                    document = documentManager.GetOrCreateReportingDocument(workbookClient, validReportDate, session.DataInstance.DataAdapterId);
                }

                TimingEventSource.Log.SubEventStarted(EventType.PasteDefinition, EventType.MapAddresses, string.Empty);

                // ToDictionary throws if two copied definitions resolve to the same cell address.
                // The keys become the mapping sources, and the values are looked up again in
                // ApplyData.
                var sourceAddresses = info.ReportDefinitions.ToDictionary(d => { return LocationHelper.GetCellAddress(d.LocationInfo); }, d => d);
                var destinationAddresses = locations.Select(LocationHelper.GetCellAddress);
                var result = GetMapping(sourceAddresses.Keys, destinationAddresses);

                TimingEventSource.Log.SubEventCompleted(EventType.PasteDefinition, EventType.MapAddresses, string.Empty);

                // An empty mapping returns before any overwrite prompt, although a document may
                // already have been created above.
                if (!result.Any())
                {
                    return;
                }

                // Only the destination side of each pair is checked for existing definitions.
                if (!CopyOverExistingData(workbookClient, document, documentManager, result.Select(r => r.Item2)))
                {
                    return;
                }

                ApplyPasteContent(document, sourceAddresses, result);
            }
            finally
            {
                // Runs on every early return and on exceptions, so each started paste event is
                // completed.
                TimingEventSource.Log.EventCompleted(EventType.PasteDefinition, string.Empty);
            }
        }

        /// <summary>
        /// Data is applied first and criteria descriptions afterwards, because the presenters must
        /// see the final layout. If any sheet's description comes back null, the loop stops and
        /// later sheets are not refreshed.
        /// </summary>
        private void ApplyPasteContent(Document document, Dictionary<CellAddress, ReportPartContent> sourceAddresses, IEnumerable<(CellAddress, CellAddress)> result)
        {
            var factory = new InsertRemoveReportPartContentActionFactory(documentManager, document);
            // Filled by ApplyData with the destinations that received criteria, keyed by worksheet
            // client.
            var criteriaLocations = new Dictionary<IWorksheetClient, List<Location>>();

            ApplyData(document, sourceAddresses, result, factory, criteriaLocations);

            IContentService contentService = new ContentService(applicationSession.GetDataSession(workbookClient.Identity), document);

            foreach (var locationMap in criteriaLocations)
            {
                if (locationMap.Value.Count > 0)
                {
                    var description = contentService.GetDescription(locationMap.Value);
                    if (description == null)
                    {
                        return;
                    }

                    this.applicationClient.ExecuteWithoutScreenUpdates(
                        () =>
                        // Apply Criteria content after all locations paste
                        // since applying report definition updates bottom row and cols.
                        {
                            var presenter = locationMap.Key.GetExcelGridPresenter();
                            presenter.Update(description, false);
                        });
                }
            }
        }

        /// <summary>
        /// Repeats the whole mapping for every selected worksheet. Labels take precedence over
        /// criteria, and criteria over emptiness; a part matching none of the three is skipped. The
        /// same factory is used for all sheets and is executed once at the end.
        /// </summary>
        private void ApplyData(Document document, Dictionary<CellAddress, ReportPartContent> sourceAddresses, 
            IEnumerable<(CellAddress, CellAddress)> result, 
            InsertRemoveReportPartContentActionFactory actionFactory, 
            Dictionary<IWorksheetClient, List<Location>> criteriaLocations)
        {
            var manager = workbookClient.LocationManager;
            var destinationDict = new Dictionary<CellAddress, Location>();

            foreach (var client in workbookClient.SelectedWorksheetClients)
            {
                Sheet sheet = document.GetOrCreateReportingSheet(client, documentManager);
                var pasteCriteria = new List<Location>();
                criteriaLocations[client] = pasteCriteria;
                // Reassigned for every sheet, so after the loop it holds only the last sheet's
                // locations, which are used for the group lookup below. Passing true to
                // GetLocations is required because the indexer lookups below throw if an address
                // is missing.
                destinationDict = manager.GetLocations(result.Select(r => LocationHelper.GetLocationInfo(workbookClient.FullName, sheet.Id, r.Item2)), true)
                    .ToDictionary(l => LocationHelper.GetCellAddress(l));

                foreach (var (sourceAddress, destinationAddress) in result)
                {
                    var destination = destinationDict[destinationAddress];
                    var source = sourceAddresses[sourceAddress];

                    if (source.Label != null)
                    {
                        // A deep clone is inserted because Repeat can pair one source with many
                        // destinations, and each destination needs its own copy.
                        actionFactory.Insert(sheet, destination, source.Label.DeepClone());
                    }
                    else if (source.Criteria != null)
                    {
                        actionFactory.Insert(sheet, destination, source.Criteria.DeepClone());
                        // Recorded so ApplyPasteContent can update this sheet's grid presenter
                        // after all inserts.
                        pasteCriteria.Add(destination);
                    }
                    else if (source.IsEmpty)
                    {
                        // An empty source clears whatever part is at the destination.
                        actionFactory.Remove(sheet, destination);
                    }
                }
            }

            // Group information is gathered only when the document has report groups; otherwise an
            // empty sequence is passed.
            IEnumerable<ReportGroupInfo> reportGroupInfos = document.HasReportGroups()
                ? ReportGroupInfo.GetReportGroupInfos(document, destinationDict.Values)
                : Enumerable.Empty<ReportGroupInfo>();

            var action = new PasteElementWithGroupAction(actionFactory, reportGroupInfos, documentManager, document);
            action.Execute();
        }

        /// <summary>
        /// Both sides are sorted row-major first. An address is a cell only if its row and column
        /// are both positive. Shape bounds are computed only when the destinations contain cells;
        /// otherwise all spans stay zero.
        /// </summary>
        private static IEnumerable<(CellAddress, CellAddress)> GetMapping(IEnumerable<CellAddress> sourceAddresses, IEnumerable<CellAddress> destinationAddresses)
        {
            if (sourceAddresses == null)
            {
                throw new ArgumentNullException(nameof(sourceAddresses));
            }
            if (destinationAddresses == null)
            {
                throw new ArgumentNullException(nameof(destinationAddresses));
            }

            var sorted = new List<CellAddress>(GetSortedAddresses(sourceAddresses));
            var destinations = new List<CellAddress>(GetSortedAddresses(destinationAddresses));

            bool sourceContainsCells = LocationsContainCells(sorted);
            bool destinationContainsCells = LocationsContainCells(destinations);

            int sourceRows, sourceCols, destinationRows, destinationCols;
            if (!destinationContainsCells)
            {
                (sourceRows, sourceCols) = (0, 0);
            }
            else
            {
                (sourceRows, sourceCols) = GetShapeBounds(sorted);
            }

            if (!destinationContainsCells)
            {
                (destinationRows, destinationCols) = (0, 0);
            }
            else
            {
                (destinationRows, destinationCols) = GetShapeBounds(destinations);
            }

            // True when a single-row or single-column source meets a destination of a different
            // span. For example, a source across one row of three cells and a destination of three
            // cells down one column gives sourceCols 1 and destinationCols 3.
            var rowsOrColsCopied = ((sourceCols == 1 && destinationCols != 1)
                || (sourceRows == 1 && destinationRows != 1));

            // A single source is always repeated. A multi-cell source is repeated only in the
            // row-or-column case above.
            bool shapeCopied = sorted.Count == 1 || (sourceContainsCells && destinationContainsCells && rowsOrColsCopied);

            // Without repetition and with matching kinds, destinations are regenerated from the
            // first destination. For example, source cells (1,1),(1,2),(2,1),(2,2) pasted at (5,3)
            // give (5,3),(5,4),(6,3),(6,4).
            var toAddresses = (shapeCopied || sourceContainsCells != destinationContainsCells)
                ? destinations
                : GetLocationsToApply(destinations.First(), sourceRows, sourceCols, sorted.Count);

            return shapeCopied
                ? Repeat(sorted, toAddresses, sourceRows, sourceCols)
                : CreateDirectMapping(sorted, toAddresses);
        }

        /// <summary>
        /// Uses the first destination to pick the mode. If it is not a cell, the single source is
        /// paired with every destination, and Single throws if there are several sources. If it is
        /// a cell, every destination becomes an anchor for the whole source block. If it is (0,0),
        /// nothing is produced.
        /// </summary>
        private static IEnumerable<(CellAddress, CellAddress)> Repeat(List<CellAddress> sourceAddresses,
            List<CellAddress> toAddresses, int sourceWidth, int sourceHeight)
        {
            var first = toAddresses.First();
            if ((first.Row == 0 && first.Column > 0) || (first.Column == 0 && first.Row > 0))
            {
                var sourceAddress = sourceAddresses.Single();
                for (int i = 0; i < toAddresses.Count; i++)
                {
                    yield return (sourceAddress, toAddresses[i]);
                }
            }
            else if (first.Row > 0 && first.Column > 0)
            {
                foreach (var result in toAddresses.Select(a => MapToAnchor(sourceAddresses, a, sourceWidth, sourceHeight)))
                {
                    foreach (var pair in result)
                    {
                        yield return pair;
                    }
                }
            }
        }

        /// <summary>
        /// Lays out all sources from one anchor in row-major order, using the source column span as
        /// the wrap width, and pairs them by position.
        /// </summary>
        private static IEnumerable<(CellAddress, CellAddress)> MapToAnchor(List<CellAddress> sourceAddresses,
            CellAddress toAddress, int sourceWidth, int sourceHeight)
        {
            var destinationAddresses = new List<CellAddress>();
            for (int i = 0; i < sourceAddresses.Count; i++)
            {
                destinationAddresses.Add(GetNthLocation(toAddress, i, sourceWidth, sourceHeight));
            }

            return CreateDirectMapping(sourceAddresses, destinationAddresses);
        }

        /// <summary>
        /// Generates one destination per copied item, starting at address and laid out by
        /// GetNthLocation.
        /// </summary>
        private static List<CellAddress> GetLocationsToApply(CellAddress address,
            int width, int height, int copiedDataCount)
        {
            var locations = new List<CellAddress>();
            for (int i = 0; i < copiedDataCount; i++)
            {
                var modified = GetNthLocation(address, i, width, height);
                locations.Add(modified);
            }

            return locations;
        }

        /// <summary>
        /// Computes the n-th slot from an anchor. A row-zero anchor steps across columns, and a
        /// column-zero anchor steps down rows. A 1x1 block or zero width keeps the anchor. Height
        /// is consulted only in the 1x1 check.
        /// </summary>
        private static CellAddress GetNthLocation(CellAddress address, int n, int width, int height)
        {
            if (address.Row == 0)
            {
                return new CellAddress(address.Row, address.Column + n);
            }
            if (address.Column == 0)
            {
                return new CellAddress(address.Row + n, address.Column);
            }
            if ((width == 1 && height == 1) || (width == 0))
            {
                return address;
            }

            // Row-major wrap: with anchor (3,2) and width 2, n = 0..3 gives (3,2), (3,3), (4,2),
            // (4,3).
            var row = ((n / width) + address.Row);
            var col = ((n % width) + address.Column);
            return new CellAddress(row, col);
        }

        /// <summary>
        /// Pairs by index, so destinations must have at least as many entries as sources; extra
        /// destinations are ignored.
        /// </summary>
        private static IEnumerable<(CellAddress, CellAddress)> CreateDirectMapping(List<CellAddress> sourceAddresses, List<CellAddress> destinationAddresses)
        {
            for (int i = 0; i < sourceAddresses.Count; i++)
            {
                yield return (sourceAddresses[i], destinationAddresses[i]);
            }
        }

        /// <summary>
        /// Public entry so callers can check a paste before calling Paste, which runs the same
        /// rules.
        /// </summary>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo info)
        {
            return ValidateInternal(locations, info);
        }

        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo info)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Rules run in list order, and the first failure is returned without evaluating the
            // remaining rules.
            foreach (var rule in RetrieveRules(locations, info))
            {
                var result = rule.IsValid();
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // Success is reported with an empty error message rather than null.
            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// Order matters: selection and type checks come before the sheet count, contiguity,
        /// clipboard and per-cell checks, so the earliest failing rule determines the message.
        /// </summary>
        private IEnumerable<IBusinessRule> RetrieveRules(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo info)
        {
            return new List<IBusinessRule>
            {
                new LocationSelectionRule(locations),
                new LocationTypeValidationRule(locations),
                new MultipleSheetSelectionRule(this.workbookClient.CountOfSheetsSelected),
                new ContiguousLocationsRule(locations, Strings.PastingOnNoncontiguousSelectionNotAllowed, false, false),
                new ClipboardEmptyRule(clipboardClient),
                new CellPasteRule(locations, info)
            };
        }
        
        /// <summary>
        /// Only addresses with both a positive row and a positive column count as cells.
        /// </summary>
        private static bool LocationsContainCells(IEnumerable<CellAddress> locations)
        {
            return locations.Any(a => a.Row > 0 && a.Column > 0);
        }

        /// <summary>
        /// Assumes the addresses are already sorted row-major; the first and last entries define
        /// the span. For example, (2,3) to (4,5) gives width 3 and height 3. Empty input throws.
        /// </summary>
        private static (int Width, int Height) GetShapeBounds(IEnumerable<CellAddress> addresses)
        {
            var first = addresses.First();
            var last = addresses.Last();
            return (Width: last.Column - first.Column + 1, Height: last.Row - first.Row + 1);
        }

        /// <summary>
        /// Row-major order, which GetShapeBounds, CreateDirectMapping and GetNthLocation all rely
        /// on.
        /// </summary>
        private static IEnumerable<CellAddress> GetSortedAddresses(IEnumerable<CellAddress> cellAddresses)
        {
            return cellAddresses
                .OrderBy(a => a.Row)
                .ThenBy(a => a.Column);
        }

        /// <summary>
        /// Returns false only when the user declines the instance change. When the user agrees, the
        /// rewritten info is put back on the clipboard so that later pastes of the same copy
        /// already use the current instance.
        /// </summary>
        private bool UpdateCopyDefinitionInstances(CopyDefinitionInfo info, DataInstance dataInstance)
        {
            // Only the first element set of the first definition with criteria decides whether a
            // prompt is needed.
            var definitionWithCriteria = info.ReportDefinitions.FirstOrDefault(d => d.Criteria?.HasElementSets == true);
            var copyInstance = definitionWithCriteria?.Criteria.ElementSets.First().InstanceIdentity;

            // A copy whose criteria have no element sets has a null copyInstance and passes
            // without a prompt.
            if (copyInstance != null && !dataInstance.Id.Equals(copyInstance))
            {
                var result = this.workbookClient.DialogClient.GetYesNoInput(
                    string.Format(CultureInfo.CurrentCulture, Properties.Resources.ElementsBelongToDifferentInstance, copyInstance.ToString()));
                if (result)
                {
                    foreach (var def in info.ReportDefinitions)
                    {
                        if (def.Criteria?.HasElementSets == true)
                        {
                            // Every element set of every definition with criteria is rewritten,
                            // not just the one that was checked.
                            foreach (var set in def.Criteria.ElementSets)
                            {
                                // We always paste into the new instance.
                                set.InstanceIdentity = dataInstance.Id;
                            }
                        }
                    }

                    // The clipboard is cleared before new data is set so the stored copy reflects
                    // the rewritten instances.
                    clipboardClient.Clear();
                    clipboardClient.SetData(info);
                    return true;
                }

                // abort paste.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only the active worksheet. Returns true when no definition exists at the
        /// destinations, or when the hierarchy step succeeds and the user confirms the overwrite.
        /// Otherwise it returns false.
        /// </summary>
        private static bool CopyOverExistingData(IWorkbookClient workbookClient, Document document,
            DocumentManager documentManager, IEnumerable<CellAddress> addresses)
        {
            var bookName = workbookClient.FullName;
            var sheetClient = workbookClient.GetActiveWorksheetClient();
            var sheetId = sheetClient.GetSheetId();

            // Deferred projection; it is enumerated both by the detection check and by the
            // hierarchy helper.
            var locations = addresses.Select(a => LocationHelper.GetLocationInfo(bookName, sheetId, a));

            if (ContainsReportDefinitionAtDestination(workbookClient, document, locations))
            {
                // A false result from the hierarchy helper aborts the paste before the overwrite
                // question is asked.
                if (!ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(
                    sheetClient,
                    workbookClient.DialogClient,
                    new ReportHierarchyService(documentManager, workbookClient.LocationManager),
                    locations,
                    workbookClient.LocationManager, document))
                {
                    return false;
                }

                if (workbookClient.DialogClient.GetYesNoInput(Strings.ElementsFoundAtDestination))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Without a report sheet definition for the active sheet, nothing can exist at the
        /// destinations, so false is returned.
        /// </summary>
        private static bool ContainsReportDefinitionAtDestination(IWorkbookClient workbookClient, Document document, IEnumerable<ILocationInfo> locations)
        {
            var manager = workbookClient.LocationManager;
            var sourceDefinition = document.GetReportSheetDefinition(workbookClient.GetActiveWorksheetClient());
            if (sourceDefinition != null)
            {
                foreach (var location in manager.GetLocations(locations))
                {
                    var address = LocationHelper.GetCellAddress(location.LocationInfo);
                    // Locations whose cell address is CellAddress.Empty are skipped.
                    if (address != CellAddress.Empty)
                    {
                        var part = sourceDefinition.GetPart(location);
                        if (part != null)
                        {
                            // Only criteria or label parts count as existing content; other parts
                            // are not considered.
                            if (part.HasCriteria || part.IsLabel)
                            {
                                return true;
                            }
                        }
                    }

                }
            }

            return false;
        }
    }
}
