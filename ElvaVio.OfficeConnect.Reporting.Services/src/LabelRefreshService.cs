/*
 * Turns the dynamic label definitions stored on a report sheet into cell texts for a refresh,
 * yielding one CellResult per target cell. Cell-level labels are resolved first, then labels
 * placed on whole rows (written at each qualifying column), then labels on whole columns (written
 * at each qualifying row). Each label value is built by filling element values and system values
 * into the label's tokenized text. Element values are looked up in a fixed order of criteria
 * sources: coordinate, sheet, book, then user default. A shared set of cell addresses keeps a cell
 * that an earlier stage has filled from being emitted again by a later stage.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using ElvaVio.Common;
    using Controller;
    using OfficeConnect.DocumentModel;
    using Properties;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;
    using Reporting.DocumentModel;
    using Reporting.DocumentModel.Actions;

    /// <summary>
    /// Lives for one refresh: the element cache, report date and rounding are read once in the
    /// constructor and reused by every call.
    /// </summary>
    public class LabelRefreshService : ILabelRefreshService
    {
        /// <summary>
        /// Used both for the element provider and for reading element identities and calendar
        /// elements while labels are resolved.
        /// </summary>
        private readonly DataSession session;
        private readonly IReportElementResultProvider elementsProvider;

        private readonly ReportDocumentDefinition documentDefinition;
        private readonly Rounding rounding;
        /// <summary>
        /// Element snapshot taken from the session at construction; used to map label element type
        /// ids to types and identities to element nodes.
        /// </summary>
        private readonly ReportElementResult cache;
        /// <summary>
        /// Deferred so the workbook client is called at most once per instance, and only when a
        /// system label is resolved.
        /// </summary>
        private readonly Lazy<Clients.Interfaces.WorkbookRuntimeInfo> workbookRuntimeInfo;
        /// <summary>
        /// Report date from the document definition; used for reporting-date labels and to fetch
        /// calendar elements that are not in the cache.
        /// </summary>
        private readonly DateTime reportDate;
        /// <summary>
        /// Refresh time for a full refresh; partial refreshes use the sheet's stored time instead.
        /// </summary>
        private readonly DateTime currentRefreshDate;

        /// <summary>
        /// Throws ArgumentNullException for a null document, workbook client or session. The
        /// document must carry a ReportDocumentDefinition, which supplies the report date and
        /// rounding.
        /// </summary>
        public LabelRefreshService(DataSession session, Document document, Clients.Interfaces.IWorkbookClient workbookClient, DateTime currentRefreshDate)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }
            
            this.currentRefreshDate = currentRefreshDate;
            this.session = session ?? throw new ArgumentNullException("session");

            this.elementsProvider = new ReportElementResultProvider(session);
            // Taken once here, so elements added to the session later are not seen by this
            // instance.
            this.cache = this.session.GetElements();

            // Only the lambda is stored; RetrieveWorkbookInfo runs on the first access to Value.
            this.workbookRuntimeInfo = new Lazy<Clients.Interfaces.WorkbookRuntimeInfo>(() => workbookClient.RetrieveWorkbookInfo());
            this.documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            this.reportDate = this.documentDefinition.ReportDate;
            this.rounding = this.documentDefinition.Options.Rounding;
        }

        /// <summary>
        /// Full-sheet resolve; passing null rows and columns makes the refresh time the one given
        /// to the constructor.
        /// </summary>
        public IEnumerable<CellResult> ResolveLabelDefinitions(Sheet sheet, ICriteriaProvider criteriaProvider)
        {
            return this.ResolveLabelDefinitions(sheet, criteriaProvider, null, null);
        }

        /// <summary>
        /// Lazily yields results, so nothing is resolved until the caller enumerates. Order
        /// matters: cell labels fill existingCellValues before row labels run, and row labels add
        /// to it before column labels run, so at a shared address the cell label wins, then the row
        /// label.
        /// </summary>
        public IEnumerable<CellResult> ResolveLabelDefinitions(Sheet sheet, ICriteriaProvider criteriaProvider, IEnumerable<int> rows, IEnumerable<int> columns)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (criteriaProvider == null)
            {
                throw new ArgumentNullException("criteriaProvider");
            }

            ReportSheetDefinition definition = sheet.GetDefinition<ReportSheetDefinition>();

            // Any non-null rows or columns marks a partial refresh, so refresh-time labels show
            // the sheet's last stored refresh time rather than the current one.
            DateTime lastRefreshDate = (rows != null || columns != null) ? definition.LastRefreshTime : this.currentRefreshDate;

            // Collect Dynamic Label information.
            IEnumerable<ReportPart> rowParts = definition.GetParts(OfficeConnect.Spreadsheet.LocationInfo.RowLocationInfoIdentity);
            IEnumerable<ReportPart> columnParts = definition.GetParts(OfficeConnect.Spreadsheet.LocationInfo.ColumnLocationInfoIdentity);
            IEnumerable<ReportPart> cellParts = definition.GetParts(OfficeConnect.Spreadsheet.LocationInfo.CellLocationInfoIdentity);
            // Addresses already produced in this pass; shared by all three stages to keep a cell
            // from being written twice.
            HashSet<OfficeConnect.Common.CellAddress> existingCellValues = new HashSet<OfficeConnect.Common.CellAddress>();
            
            // Cell labels must be enumerated fully before the row stage starts, because only then
            // are all their addresses in existingCellValues.
            foreach (CellResult label in this.GetCellLabels(criteriaProvider, sheet, lastRefreshDate, cellParts, rowParts, columnParts, existingCellValues))
            {
                yield return label;
            }

            // Only row parts holding a ReportLabel whose row is inside the criteria context
            // produce row labels.
            IEnumerable<ReportPart> filteredRowParts = rowParts.Where(part => part.Content != null && part.Content is ReportLabel && criteriaProvider.DoesContextContainRow(OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(part.Location).Row));
            foreach (ReportPart rowLabelPart in filteredRowParts)
            {
                foreach (CellResult label in this.ResolveRowLabelDefinition(lastRefreshDate, rowLabelPart, columnParts, criteriaProvider, sheet, existingCellValues))
                {
                    yield return label;
                }
            }

            // Same filter for column label parts, checked against the column context.
            IEnumerable<ReportPart> filteredColPart = columnParts.Where(part => part.Content != null && part.Content is ReportLabel && criteriaProvider.DoesContextContainsColumn(OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(part.Location).Column));
            foreach (ReportPart colLabelPart in filteredColPart)
            {
                foreach (CellResult label in this.ResolveColLabelDefinition(lastRefreshDate, colLabelPart, rowParts, criteriaProvider, sheet, existingCellValues))
                {
                    yield return label;
                }
            }
        }

        /// <summary>
        /// Yields a result for each label cell inside the row and column context, pairing it with
        /// the row part and column part sharing its row and column, and records each yielded
        /// address in existingCellValues.
        /// </summary>
        private IEnumerable<CellResult> GetCellLabels(ICriteriaProvider criteriaProvider, Sheet sheet, DateTime lastRefreshDate, IEnumerable<ReportPart> cellParts, IEnumerable<ReportPart> rowParts, IEnumerable<ReportPart> columnParts, HashSet<OfficeConnect.Common.CellAddress> existingCellValues)
        {
            // Keyed by row number; ToDictionary throws if two row parts share a row. Because of
            // the Lazy the dictionary is built, and could throw, only when the first valid cell
            // part is reached.
            Lazy<Dictionary<int, ReportPart>> rowPartsLookup = new Lazy<Dictionary<int, ReportPart>>(() => rowParts.ToDictionary(n => OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(n.Location).Row), false);
            Lazy<Dictionary<int, ReportPart>> columnPartsLookup = new Lazy<Dictionary<int, ReportPart>>(() => columnParts.ToDictionary(n => OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(n.Location).Column), false);

            // Drops parts without a ReportLabel and parts outside the row or column context.
            IEnumerable<ReportPart> filteredCellParts = cellParts.Where(part => IsValidPart(part, criteriaProvider));
            
            foreach (ReportPart part in filteredCellParts)
            {
                // A missing row or column part leaves rowPart or colPart null, which decides which
                // coordinate criteria are used.
                rowPartsLookup.Value.TryGetValue(OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(part.Location).Row, out ReportPart rowPart);
                columnPartsLookup.Value.TryGetValue(OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(part.Location).Column, out ReportPart colPart);

                CellResult result = this.ResolveCellLabelDefinition(part, rowPart, colPart, criteriaProvider, sheet, lastRefreshDate);

                // A null result means no label definition produced a value; such cells are neither
                // yielded nor recorded.
                if (result != null)
                {
                    existingCellValues.Add(result.CellAddress);
                    yield return result;
                }
            }
        }

        /// <summary>
        /// True only for a ReportLabel part whose row and column are both in the criteria context;
        /// the column is checked only after the row passes.
        /// </summary>
        private static bool IsValidPart(ReportPart part, ICriteriaProvider criteriaProvider)
        {
            if (part.Content != null && part.Content is ReportLabel)
            {
                if (criteriaProvider.DoesContextContainRow(OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(part.Location).Row))
                {
                    return criteriaProvider.DoesContextContainsColumn(OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(part.Location).Column);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a CellResult at the part's own address, or null when GetDynamicLabelValue
        /// returns null.
        /// </summary>
        private CellResult ResolveCellLabelDefinition(ReportPart labelPart, ReportPart rowPart, ReportPart colPart, ICriteriaProvider criteriaProvider, Sheet sheet, DateTime lastRefreshDate)
        {
            int rowNumber = OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(labelPart.Location).Row;
            int colNumber = OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(labelPart.Location).Column;
            ReportLabel dynamicLabelDefinition = labelPart.Content as ReportLabel;
            string cellLabelDefinition = this.ResolveCellLabelValue(dynamicLabelDefinition, rowPart, colPart, criteriaProvider, sheet, lastRefreshDate);

            if (cellLabelDefinition == null)
            {
                return null;
            }

            return new CellResult(new OfficeConnect.Common.CellAddress(rowNumber, colNumber), cellLabelDefinition, true, true);
        }

        /// <summary>
        /// Picks the coordinate parts whose criteria apply to a cell label: both, one, or none.
        /// </summary>
        private String ResolveCellLabelValue(ReportLabel dynamicLabelDefinition, ReportPart rowPart, ReportPart colPart, ICriteriaProvider criteriaProvider, Sheet sheet, DateTime lastRefreshDate)
        {
            // Column comes before row in the array, so for an element type found in both, the
            // column criteria win: ResolveElementLabels stops at the first criteria that resolves
            // a label.
            if (rowPart != null && colPart != null)
            {
                return this.GetDynamicLabelValue(criteriaProvider, sheet, lastRefreshDate, dynamicLabelDefinition, new[] { colPart, rowPart });
            }
            
            // With only one of the two present, that part alone supplies coordinate criteria.
            if (rowPart != null || colPart != null)
            {
                return this.GetDynamicLabelValue(criteriaProvider, sheet, lastRefreshDate, dynamicLabelDefinition, new[] { rowPart ?? colPart });
            }

            // No row or column part: only sheet, book and user default criteria apply.
            return this.GetDynamicLabelValue(criteriaProvider, sheet, lastRefreshDate, dynamicLabelDefinition, Array.Empty<ReportPart>());
        }

        /// <summary>
        /// Builds the text for one label. Element definitions are resolved against criteria sources
        /// in priority order, each definition is then turned into a string, and the strings fill
        /// the label's tokenized text. Returns null only when no definition produced a non-null
        /// value.
        /// </summary>
        private string GetDynamicLabelValue(ICriteriaProvider criteriaProvider, Sheet sheet, DateTime lastRefreshDate, ReportLabel label, params ReportPart[] parts)
        {
            // An empty definition list gives an empty string rather than null, so the caller still
            // emits a cell.
            if (label.LabelDefinitions.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // The HashSet removes duplicate element definitions before each gets a result holder,
            // which keeps the later ToDictionary free of duplicate keys.
            var elementLabels = new HashSet<ReportElementLabelDefinition>(label.LabelDefinitions
                .OfType<ReportElementLabelDefinition>())
                .Select(l => new ElementLabelResult { LabelDefinition = l })
                .ToList();

            // Highest priority: criteria of the given coordinate parts, in array order. A part
            // with no coordinate properties contributes null criteria, which ResolveElementLabels
            // skips.
            ResolveElementLabels(
                elementLabels,
                parts.Where(n => n != null).Select(
                   part => criteriaProvider.GetCoordinateProperties(sheet, part.Location)?.Criteria));

            // Each later call only touches definitions still unresolved, so sheet criteria fill in
            // what the coordinates left open.
            ResolveElementLabels(
                elementLabels,
                new ReportCriteria[] { criteriaProvider.GetSheetCriteria(sheet) });

            ResolveElementLabels(
                elementLabels,
                new ReportCriteria[] { criteriaProvider.BookCriteria });

            // Last fallback, after book criteria: the user's default criteria limited to
            // restricted element types.
            ReportCriteria userDefaultCriteria = criteriaProvider.GetUserDefaultCriteriaWithRestrictedTypeElements(this.elementsProvider);
            ResolveElementLabels(
                elementLabels,
                new ReportCriteria[] { userDefaultCriteria });

            // Lets the per-definition pass below find the resolved values of each element
            // definition.
            Dictionary<ReportElementLabelDefinition, ElementLabelResult> labelResultsLookup = elementLabels.ToDictionary(l => l.LabelDefinition);

            // Set from inside the Select lambda; valid only after ToArray has forced the
            // evaluation.
            bool hasValues = false;
            bool hasNonEmptyValues = false;

            string[] labelValues = label.LabelDefinitions
                .Select(l =>
                {
                    string resolvedValue;

                    switch (l.LabelType)
                    {
                        case LabelType.Element:
                            // Several matching elements are joined with the resource separator; an
                            // element definition with no values becomes an empty string, not null.
                            resolvedValue = string.Join(Resources.LabelValueSeparator, labelResultsLookup[l as ReportElementLabelDefinition]?.Values ?? Enumerable.Empty<string>());
                            break;
                        case LabelType.System:
                            resolvedValue = this.ResolveSystemVariable(l as SystemLabelDefinition, lastRefreshDate);
                            break;
                        default:
                            resolvedValue = string.Empty;
                            break;
                    }

                    // An empty string still counts as a value; only null does not.
                    if (resolvedValue != null)
                    {
                        hasValues = true;
                    }

                    if (!resolvedValue.IsNullOrEmpty())
                    {
                        hasNonEmptyValues = true;
                    }

                    return resolvedValue;
                })
                .ToArray();

            // Reached only when every definition resolved to null, which the caller treats as no
            // label for the cell.
            if (!hasValues)
            {
                return null;
            }

            // Prepend non-empty label value with a tick so that it is always read as a string not a number
            string prefix = hasNonEmptyValues ? "'" : "";
            // The values fill the tokenized text by position; for example "{0} - {1}" with "North"
            // and "Q1" gives 'North - Q1, with the tick because a value is non-empty.
            return prefix + string.Format(System.Globalization.CultureInfo.CurrentCulture, label.TokenizedText, labelValues);
        }

        /// <summary>
        /// Fills Values for each unresolved result from the first criteria in the sequence that has
        /// an identity of the matching element type. A result counts as resolved once a matching
        /// identity is found, even if no element exists for it, which stops later, lower-priority
        /// sources from supplying a value.
        /// </summary>
        private void ResolveElementLabels(IEnumerable<ElementLabelResult> labelResults, IEnumerable<ReportCriteria> reportCriteria)
        {
            foreach (ElementLabelResult result in labelResults)
            {
                // Set by an earlier call with higher-priority criteria.
                if (result.IsResolved)
                {
                    continue;
                }

                // TakeWhile is evaluated lazily, so the criteria loop stops as soon as this result
                // is resolved and later criteria are never read.
                foreach (ReportCriteria criteria in reportCriteria.TakeWhile(c => !result.IsResolved))
                {
                    // Null criteria give null identities, which the next check skips.
                    IEnumerable<ReportElementIdentity> identities = criteria?.GetElementIdentities(this.session.DataInstance);

                    if (identities.IsNullOrEmpty())
                    {
                        continue;
                    }

                    // An identity matches when its type equals the cached type for the label's
                    // element type id, or when it is a wrapped type whose wrapped id equals that
                    // id.
                    IEnumerable<ReportElementIdentity> matchingIdentities = identities.Where(identity => identity.ElementType.Equals(this.cache.GetElementType(result.LabelDefinition.ElementTypeId)) || (identity.ElementType as WrappedReportElementType)?.WrappedTypeId.Equals(result.LabelDefinition.ElementTypeId) == true);
                    foreach (ReportElementIdentity identity in matchingIdentities)
                    {
                        // Looks the element up in the cache snapshot first.
                        ReportElement element = this.cache.GetElementNode(identity)?.Value as ReportElement;

                        // Calendar elements not in the cache are fetched from the calendar manager
                        // for the report date.
                        if (element == null && identity is CalendarElementIdentity calendarIdentity)
                        {
                            element = this.session.CalendarManager.GetElement(calendarIdentity, this.reportDate);
                        }

                        if (element != null)
                        {
                            result.Values.Add(element.GetLabelValue(result.LabelDefinition.Id));
                        }

                        // All matching identities of this criteria are still processed after this
                        // flag is set, so one source can add several values.
                        if (!result.IsResolved)
                        {
                            result.IsResolved = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-call holder pairing an element label definition with the values found for it.
        /// </summary>
        private class ElementLabelResult
        {
            public ReportElementLabelDefinition LabelDefinition
            {
                get;
                set;
            }

            /// <summary>
            /// Set once a criteria source had a matching identity; later sources then skip the
            /// definition.
            /// </summary>
            public bool IsResolved
            {
                get;
                set;
            }

            /// <summary>
            /// Values in the order identities were met; joined later with the label value
            /// separator.
            /// </summary>
            public ICollection<string> Values
            {
                get;
            } = new List<string>();
        }

        /// <summary>
        /// Returns the text of one system label, or an empty string when the source date is out of
        /// range or the label kind is not handled. Dates use en-US pattern layouts, while the
        /// current culture supplies separators and names.
        /// </summary>
        private string ResolveSystemVariable(SystemLabelDefinition systemLabelDefinition, DateTime lastRefreshDate)
        {
            string resolvedValue = string.Empty;
            // Read for every system label, so any system label triggers the workbook info
            // retrieval. A missing modified date becomes MinValue and fails the range checks
            // below.
            DateTime fileModifiedDate = this.workbookRuntimeInfo.Value.ModifiedDate.HasValue ? this.workbookRuntimeInfo.Value.ModifiedDate.Value : DateTime.MinValue;
            // Culture 1033 supplies only the short date and short time patterns; formatting itself
            // uses the current culture.
            System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo(1033);
            System.Globalization.DateTimeFormatInfo dateFormat = enUS.DateTimeFormat;

            // Resolve the value of the System Variable based on its label type.
            switch (systemLabelDefinition.Label)
            {
                case SystemLabel.SystemDate:
                    // Uses the machine's current local time, not the refresh time.
                    resolvedValue = DateTime.Now.ToString(dateFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture);
                    break;

                case SystemLabel.SystemTime:
                    resolvedValue = DateTime.Now.ToString(dateFormat.ShortTimePattern, System.Globalization.CultureInfo.CurrentCulture);
                    break;

                case SystemLabel.CreationDate:
                    // The range checks exclude exactly MinValue and MaxValue, so an unset creation
                    // date leaves the label empty.
                    if (this.workbookRuntimeInfo.Value.CreatedDate > DateTime.MinValue && this.workbookRuntimeInfo.Value.CreatedDate < DateTime.MaxValue)
                    {
                        resolvedValue = this.workbookRuntimeInfo.Value.CreatedDate.ToLocalTime().ToString(dateFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.CreationTime:
                    if (this.workbookRuntimeInfo.Value.CreatedDate > DateTime.MinValue && this.workbookRuntimeInfo.Value.CreatedDate < DateTime.MaxValue)
                    {
                        resolvedValue = this.workbookRuntimeInfo.Value.CreatedDate.ToLocalTime().ToString(dateFormat.ShortTimePattern, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.LastModifiedDate:
                    // A missing modified date was mapped to MinValue above, so it leaves these
                    // labels empty.
                    if (fileModifiedDate > DateTime.MinValue && fileModifiedDate < DateTime.MaxValue)
                    {
                        resolvedValue = fileModifiedDate.ToLocalTime().ToString(dateFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.LastModifiedTime:
                    if (fileModifiedDate > DateTime.MinValue && fileModifiedDate < DateTime.MaxValue)
                    {
                        resolvedValue = fileModifiedDate.ToLocalTime().ToString(dateFormat.ShortTimePattern, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.LastRefreshDate:
                    // The date label checks only the date part, while the time label below checks
                    // the full value; both format after converting to local time.
                    if (lastRefreshDate.Date > DateTime.MinValue && lastRefreshDate.Date < DateTime.MaxValue)
                    {
                        resolvedValue = lastRefreshDate.ToLocalTime().ToString(dateFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.LastRefreshTime:
                    if (lastRefreshDate > DateTime.MinValue && lastRefreshDate < DateTime.MaxValue)
                    {
                        resolvedValue = lastRefreshDate.ToLocalTime().ToString(dateFormat.ShortTimePattern, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.BookName:
                    // Workbook name with any folder and extension removed.
                    resolvedValue = System.IO.Path.GetFileNameWithoutExtension(this.workbookRuntimeInfo.Value.Name);
                    break;

                case SystemLabel.Rounding:
                    {
                        // Maps the document's rounding option to its resource text; unmapped
                        // values log an error and leave the label empty.
                        switch (this.rounding)
                        {
                            case Rounding.Ones:
                                resolvedValue = Strings.OnesLabel;
                                break;
                            case Rounding.Hundreds:
                                resolvedValue = Strings.HundredsLabel;
                                break;
                            case Rounding.Thousands:
                                resolvedValue = Strings.ThousandsLabel;
                                break;
                            case Rounding.TenThousands:
                                resolvedValue = Strings.TenThousandsLabel;
                                break;
                            case Rounding.HundredThousands:
                                resolvedValue = Strings.HundredThousandsLabel;
                                break;
                            case Rounding.Millions:
                                resolvedValue = Strings.MillionsLabel;
                                break;
                            case Rounding.TenMillions:
                                resolvedValue = Strings.TenMillionsLabel;
                                break;
                            case Rounding.HundredMillions:
                                resolvedValue = Strings.HundredMillionsLabel;
                                break;
                            case Rounding.Billions:
                                resolvedValue = Strings.BillionsLabel;
                                break;
                            default:
                                Logger.WriteError("Can't resolve rounding system label.");
                                resolvedValue = string.Empty;
                                break;
                        }
                    }

                    break;

                case SystemLabel.ReportingDate:
                    if (this.reportDate > DateTime.MinValue && this.reportDate < DateTime.MaxValue)
                    {
                        // Reporting dates are formatted as stored, with no local-time conversion.
                        resolvedValue = this.reportDate.Date.ToString(dateFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.ReportingDateShort:
                    if (this.reportDate > DateTime.MinValue && this.reportDate < DateTime.MaxValue)
                    {
                        // Month name and year, with the month name taken from the current culture.
                        resolvedValue = this.reportDate.ToString("MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;

                case SystemLabel.ReportingDateLong:
                    if (this.reportDate > DateTime.MinValue && this.reportDate < DateTime.MaxValue)
                    {
                        resolvedValue = this.reportDate.Date.ToString("MMMM dd, yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;
            }

            return resolvedValue;
        }

        /// <summary>
        /// Writes a row label at each column that has a column part, is in the context and has
        /// column criteria. Only that column part's coordinate criteria apply. Addresses already
        /// taken by cell labels are skipped; new ones are added to existingCellValues so column
        /// labels skip them.
        /// </summary>
        private List<CellResult> ResolveRowLabelDefinition(DateTime lastRefreshDate, ReportPart labelPart, IEnumerable<ReportPart> columnParts, ICriteriaProvider criteriaProvider, Sheet sheet, HashSet<OfficeConnect.Common.CellAddress> existingCellValues)
        {
            List<CellResult> rowLabels = new List<CellResult>();

            int rowNumber = OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(labelPart.Location).Row;
            ReportLabel dynamicLabelDefinition = labelPart.Content as ReportLabel;

            foreach (ReportPart colPart in columnParts)
            {
                int columnNumber = OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(colPart.Location).Column;
                if (!criteriaProvider.DoesContextContainsColumn(columnNumber))
                {
                    continue;
                }

                // Columns without properties or without criteria get no row label.
                if (criteriaProvider.GetColumnProperties(sheet, columnNumber)?.HasCriteria != true)
                {
                    continue;
                }

                string resolvedLabelDefinition = this.ResolveRowOrColLabelDefinition(criteriaProvider, sheet, lastRefreshDate, dynamicLabelDefinition, colPart);
                if (resolvedLabelDefinition != null)
                {
                    OfficeConnect.Common.CellAddress address = new OfficeConnect.Common.CellAddress(rowNumber, OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(colPart.Location).Column);
                    // A cell label resolved earlier at this address takes precedence.
                    if (!existingCellValues.Contains(address))
                    {
                        rowLabels.Add(new CellResult(address, resolvedLabelDefinition, true, true));
                        existingCellValues.Add(address);
                    }
                }
            }

            return rowLabels;
        }

        /// <summary>
        /// Column counterpart of ResolveRowLabelDefinition: writes the label at each row that has a
        /// row part, is in the context and has row criteria, using that row part's criteria and
        /// skipping any address already taken by cell or row labels.
        /// </summary>
        private List<CellResult> ResolveColLabelDefinition(DateTime lastRefreshDate, ReportPart labelPart, IEnumerable<ReportPart> rowParts, ICriteriaProvider criteriaProvider, Sheet sheet, HashSet<OfficeConnect.Common.CellAddress> existingCellValues)
        {
            List<CellResult> colLabels = new List<CellResult>();

            int columnNumber = OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(labelPart.Location).Column;
            ReportLabel dynamicLabelDefinition = labelPart.Content as ReportLabel;

            foreach (ReportPart rowPart in rowParts)
            {
                int rowNumber = OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(rowPart.Location).Row;
                if (!criteriaProvider.DoesContextContainRow(rowNumber))
                {
                    continue;
                }

                if (criteriaProvider.GetRowProperties(sheet, rowNumber)?.HasCriteria != true)
                {
                    continue;
                }

                string resolvedLabelDefinition = this.ResolveRowOrColLabelDefinition(criteriaProvider, sheet, lastRefreshDate, dynamicLabelDefinition, rowPart);
                if (resolvedLabelDefinition != null)
                {
                    // The address joins the row part's row with this label's column.
                    OfficeConnect.Common.CellAddress address = new OfficeConnect.Common.CellAddress(OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress(rowPart.Location).Row, columnNumber);

                    // The cell has already been resolved, ignore it.
                    if (!existingCellValues.Contains(address))
                    {
                        colLabels.Add(new CellResult(address, resolvedLabelDefinition, true, true));
                    }
                }
            }

            return colLabels;
        }

        /// <summary>
        /// Row and column labels pass exactly one coordinate part, so only that part's criteria
        /// come before sheet, book and user default criteria.
        /// </summary>
        private string ResolveRowOrColLabelDefinition(ICriteriaProvider criteriaProvider, Sheet sheet, DateTime lastRefreshDate, ReportLabel dynamicLabelDefinition, ReportPart part)
        {
            return this.GetDynamicLabelValue(criteriaProvider, sheet, lastRefreshDate, dynamicLabelDefinition, new[] { part });
        }
    }
}
