/*
 * Turns one sheet's report criteria into the value requests and report messages needed to refresh
 * that sheet. GetSheetValueRequestData creates a SheetValueRequestData and fills it only when the
 * sheet has criteria, in a fixed order. BuildMainRequest builds the main row-by-column request
 * and, along the way, registers defaults, column types, override rows and postponed rows.
 * BuildRowOverrideRequests and BuildCellOverrideRequests then read that registered state to add
 * extra requests for rows and cells whose criteria cannot share the main axes. Messages about
 * eliminated elements and unresolved calendar elements collect on the same data object as each
 * coordinate is examined.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides reporting information about report criteria and value
    /// requests based on a supplied document and calendar provider.
    /// </summary>
    internal class ValueRequestDataProvider
    {
        #region Private Fields

        /// <summary>
        /// The document supplies the id placed on override requests. The definition is read once in
        /// the constructor and supplies the report date and the zero-display option.
        /// </summary>
        private readonly Document document;
        private readonly ReportDocumentDefinition reportDefinition;

        /// <summary>
        /// The calendar provider resolves duration types and calendars, both for criteria
        /// conversion and for choosing message text.
        /// </summary>
        private readonly ICalendarProvider calendarProvider;
        /// <summary>
        /// Supplies the sheet, book and user default criteria and the per-column, per-row and
        /// per-cell properties read by every pass below.
        /// </summary>
        private readonly CriteriaProvider criteriaProvider;
        private readonly ReportElementHelper elementHelper;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="ValueRequestDataProvider"/>.
        /// </summary>
        public ValueRequestDataProvider(Document document, ICalendarProvider calendarProvider, CriteriaProvider criteriaProvider, ReportElementHelper elementHelper)
        {
            // The checks run in this order: null document, document with no sheets, missing report
            // definition, then the three collaborators. A document problem is therefore reported
            // before a null provider.
            this.document = document ?? throw new ArgumentNullException(nameof(document));

            var sheetCount = this.document.Sheets.Count;
            if (sheetCount == 0)
                throw new ArgumentException("The document must have at least one sheet to process.");

            reportDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (reportDefinition == null)
                throw new ArgumentException("The document must have a report definition to process.");

            this.criteriaProvider = criteriaProvider ?? throw new ArgumentNullException(nameof(criteriaProvider));
            this.calendarProvider = calendarProvider ?? throw new ArgumentNullException(nameof(calendarProvider));
            this.elementHelper = elementHelper ?? throw new ArgumentNullException(nameof(elementHelper));
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Gathers up all the data necessary for the specified <see cref="Sheet"/> to be able to 
        /// construct its value requests.
        /// </summary>
        /// <param name="sheet">Sheet to gather request data for.</param>
        /// <param name="instance">Data instance used to refresh the sheet.</param>
        /// <exception cref="ArgumentNullException">Sheet is null.</exception>
        public SheetValueRequestData GetSheetValueRequestData(Sheet sheet, DataInstance instance)
        {
            if (sheet == null)
                throw new ArgumentNullException(nameof(sheet));

            // Zero results are requested only when blanks are not shown as zero. For example,
            // DisplayZeroForBlank true gives IncludeZeroResults false. This value is copied into
            // every request built for the sheet.
            var requestBuildData = new SheetValueRequestData(document.Id, instance, reportDefinition.ReportDate, sheet, elementHelper)
            {
                IncludeZeroResults = !reportDefinition.Options.DisplayZeroForBlank,
                SheetHasCriteria = criteriaProvider.HasCriteria(sheet)
            };

            // A sheet without criteria is returned with its messages and defaults empty and no
            // value requests added here.
            if (requestBuildData.SheetHasCriteria)
            {
                // The order matters. The main pass registers the column types, defaults, override
                // rows and postponed rows that the row override pass and the cell override pass
                // both read.
                BuildMainRequest(requestBuildData);
                BuildRowOverrideRequests(requestBuildData);
                BuildCellOverrideRequests(requestBuildData);
            }

            return requestBuildData;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Builds the main value request for a sheet.  The main value request uses the sheet's default criteria
        /// and combines them with all column and row criteria.  Row and cell criteria are used to build
        /// override requests later in the value request building process.
        /// </summary>
        private void BuildMainRequest(SheetValueRequestData requestBuildData)
        {
            // The defaults are attached to this request directly. Its row axis is added before its
            // column axis.
            var valueRequest = new ReportValueRequest
            {
                IncludeZeroResults = requestBuildData.IncludeZeroResults
            };

            var rowAxis = valueRequest.AddAxis();
            var columnAxis = valueRequest.AddAxis();

            var sheet = requestBuildData.Sheet;

            // columnNumbers receives only the columns actually placed on the column axis.
            // unresolvedDatePartColumns receives the columns that have unresolved date parts and
            // no resolved calendar identity. ProcessRows reads both lists.
            var columnNumbers = new List<int>();
            var unresolvedDatePartColumns = new List<int>();

            // The merged default criteria are expanded to identities, keeping only those that pass
            // the AllEnabled and StandardElements filter options.
            var defaultCriteria = ReportCriteria.Combine(criteriaProvider.GetSheetCriteria(sheet),
                criteriaProvider.BookCriteria, criteriaProvider.UserDefaultCriteria);

            foreach (var identity in defaultCriteria.GetElementIdentities(requestBuildData.Instance, ReportElementFilterOptions.AllEnabled | ReportElementFilterOptions.StandardElements))
            {
                // Each default goes on the request and also into requestBuildData.Defaults. That
                // collection later fills empty axes in override requests and answers
                // IsDefaultType.
                valueRequest.AddDefault(identity);
                requestBuildData.AddDefault(identity);
            }

            // Columns must be processed before rows. ProcessRows relies on the column types
            // registered through AddColumnTypes and on the two column lists filled here.
            ProcessColumns(requestBuildData, columnAxis, columnNumbers, unresolvedDatePartColumns);

            ProcessRows(requestBuildData, rowAxis, columnNumbers, unresolvedDatePartColumns);

            requestBuildData.AddValueRequest(valueRequest);
        }

        /// <summary>
        /// Adds one tagged coordinate to the column axis for each column that is neither eliminated
        /// nor left empty. It also records every column's element types and notes columns whose
        /// date parts cannot be resolved.
        /// </summary>
        private void ProcessColumns(SheetValueRequestData requestBuildData, ReportAxis columnAxis, List<int> columnNumbers, List<int> unresolvedDatePartColumns)
        {
            var sheet = requestBuildData.Sheet;
            foreach (var column in criteriaProvider.ColumnProperties(sheet))
            {
                var identities = elementHelper.GetFilteredElementIdentities(column, requestBuildData.ReportDate, requestBuildData.HasCalendarDefaults);
                var eliminated = HandleEliminatedElements(requestBuildData, identities, column);

                // When no calendar identity resolved and date parts are excluded, the sheet's
                // calendar defaults take the place of the column's time selection. Otherwise
                // calendar problems are reported at row 0 of this column.
                if (!identities.HasResolvedCalendarIdentities && identities.AreDatePartsExcluded)
                {
                    identities.FilteredIdentities.AddRange(requestBuildData.CalendarDefaults);
                }
                else
                {
                    CheckUnresolvedCalendarElements(requestBuildData, calendarProvider, identities, sheet.Id, 0, column.CoordinateAddress.Column);
                    if (identities.HasUnresolvedDateParts && !identities.HasResolvedCalendarIdentities)
                        unresolvedDatePartColumns.Add(column.CoordinateAddress.Column);    // Note: postponed rows will also include time date parts in the element ids
                }

                // Types are registered from AllIdentities before the skip below. An eliminated or
                // empty column therefore still makes its types count as column types in the row
                // and cell passes.
                requestBuildData.AddColumnTypes(identities.AllIdentities.Select(i => i.ElementType));

                if (eliminated || identities.FilteredIdentities.Count == 0)
                    continue;

                // Skipped columns never reach this list, so rows are never required to have cell
                // entries for them.
                columnNumbers.Add(column.CoordinateAddress.Column);
                var columnCriteria = new ReportElementCriteria(identities.FilteredIdentities);
                AddRestrictedTypes(requestBuildData, identities.RestrictedTypes);

                // Each column has a registered tag object that is used to identify
                // it during processing when the request is assembled or result is applied.
                // Ultimately this information is used to map requests to objects in the model.
                columnCriteria.Tag = new LocationTag(sheet.Id, column.CoordinateAddress);
                columnAxis.AddCoordinate(columnCriteria);
            }
        }

        /// <summary>
        /// Each row ends up in exactly one of four states: registered as an override row,
        /// registered as postponed, added to the main row axis, or left out. Columns must already
        /// have been processed.
        /// </summary>
        private void ProcessRows(SheetValueRequestData requestBuildData, ReportAxis axis, List<int> columnNumbers, List<int> unresolvedCalendarColumns)
        {
            var sheet = requestBuildData.Sheet;
            // cellAddressSet holds the address of every cell that has its own properties.
            // rowNumberSet holds their row numbers for a quick per-row test.
            var cellAddressSet = new HashSet<CellAddress>();
            var rowNumberSet = new HashSet<int>();
            GatherCellOverrideLocationData(sheet, cellAddressSet, rowNumberSet);

            foreach (var row in criteriaProvider.RowProperties(sheet))
            {
                var isOverrideRow = false;
                HashSet<EntityIdentity> rowOverrideTypes = null;
                var identities = elementHelper.GetFilteredElementIdentities(row, requestBuildData.ReportDate, requestBuildData.HasCalendarDefaults);
                var eliminated = HandleEliminatedElements(requestBuildData, identities, row);

                if (!identities.HasResolvedCalendarIdentities && identities.AreDatePartsExcluded)
                {
                    identities.FilteredIdentities.AddRange(requestBuildData.CalendarDefaults);
                }

                // A row that selects a type already used by a column conflicts with the column
                // axis. For example, if a column selects type T and the row also selects T, the
                // row is sent to an override request keyed by the set of shared type ids.
                foreach (var identity in identities.AllIdentities)
                {
                    if (requestBuildData.IsColumnType(identity.ElementType))
                    {
                        isOverrideRow = true;
                        if (rowOverrideTypes == null)
                            rowOverrideTypes = new HashSet<EntityIdentity>();

                        rowOverrideTypes.Add(identity.ElementType.Id);
                    }
                }

                if (isOverrideRow)
                {
                    // Override rows skip the calendar messages and the main axis. Their
                    // eliminated-element messages were already added above.
                    requestBuildData.AddOverrideRow(rowOverrideTypes, row, identities.AllIdentities.Select(i => i.ElementType));
                    continue;
                }
                
                // For ordinary rows, calendar messages are anchored at column 0 of the row.
                CheckUnresolvedCalendarElements(requestBuildData, calendarProvider, identities, sheet.Id, row.CoordinateAddress.Row, 0);
                if (eliminated)
                    continue;

                // A row with no filtered identity and no unresolved date part contributes nothing
                // to any request.
                if (identities.FilteredIdentities.Count == 0 && identities.UnresolvedDateParts.Count == 0)
                    continue;

                var hasCellOverrides = rowNumberSet.Contains(row.CoordinateAddress.Row);
                // Each column with unresolved date parts gets a warning at its intersection with
                // this row, unless that cell has its own properties and is left to the cell pass.
                foreach (var column in unresolvedCalendarColumns)
                {
                    if (hasCellOverrides && cellAddressSet.Contains(new CellAddress(row.CoordinateAddress.Row, column)))
                        continue;
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshSegmentDateIntersectionMissingYear, ResultMessageType.Warning,
                        sheet.Id, row.CoordinateAddress.Row, column));
                }

                if (identities.HasUnresolvedDateParts || hasCellOverrides)
                {
                    // A row with unresolved dates and column priorities must be post-processed if there's
                    // a value in every column.  This may result in an additional request if the row
                    // is empty in every column.  It's important to create report messages for the cells
                    // that will be processed identically to a cell level override.
                    isOverrideRow = true;
                    // The flag survives only if every column on the axis has a cell entry in this
                    // row. Example: columns 2, 3 and 4, with cell entries at (5,2) and (5,3) only.
                    // Cell (5,4) is missing, so row 5 is not an override row, and if it has
                    // unresolved date parts it gets a warning at (5,4). With no columns on the
                    // axis the flag stays true.
                    foreach (var column in columnNumbers)
                    {
                        var cellAddress = new CellAddress(row.CoordinateAddress.Row, column);
                        if (!cellAddressSet.Contains(cellAddress))
                        {
                            isOverrideRow = false;
                            if (identities.HasUnresolvedDateParts)
                            {
                                requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshSegmentDateIntersectionMissingYear, ResultMessageType.Warning,
                                    sheet.Id, cellAddress.Row, cellAddress.Column));
                            }
                        }
                    }

                    // A postponed row stays off the main axis. BuildCellOverrideRequests then
                    // treats every cell in that row as an override.
                    if (isOverrideRow && hasCellOverrides)
                    {
                        requestBuildData.AddPostponedRow(row.CoordinateAddress.Row);
                        continue;
                    }
                }

                // Unless the row is eliminated or empty in all columns (or is part of a row override);
                // Rows are included in final row axis.
                if (identities.FilteredIdentities.Count != 0 && !isOverrideRow)
                {
                    // This also excludes a row whose flag stayed true without cell overrides,
                    // which happens only with unresolved date parts and no columns on the axis.
                    var rowCriteria = new ReportElementCriteria(identities.FilteredIdentities);
                    AddRestrictedTypes(requestBuildData, identities.RestrictedTypes);
                    rowCriteria.Tag = new LocationTag(sheet.Id, row.CoordinateAddress);
                    axis.AddCoordinate(rowCriteria);
                }
            }
        }

        /// <summary>
        /// Fills both sets from the addresses of all cells that have properties on the sheet.
        /// </summary>
        private void GatherCellOverrideLocationData(Sheet sheet, HashSet<CellAddress> cellAddressSet, HashSet<int> rowNumberSet)
        {
            foreach (var cell in criteriaProvider.CellProperties(sheet).Select(c => c.CoordinateAddress))
            {
                cellAddressSet.Add(cell);
                rowNumberSet.Add(cell.Row);
            }
        }

        /// <summary>
        /// For each cell with its own properties that is not in an override row, decides whether
        /// the cell needs an override. Cells that do are grouped by the set of element type ids
        /// their criteria mention, with one RequestInfo per distinct set. Each grouped request is
        /// added with defaults after all cells have been processed.
        /// </summary>
        private void BuildCellOverrideRequests(SheetValueRequestData requestBuildData)
        {
            var sheet = requestBuildData.Sheet;
            var reportDate = requestBuildData.ReportDate;
            var instance = requestBuildData.Instance;
            var overrideRequests = new Dictionary<IdentitySet, RequestInfo>();

            foreach (var cell in criteriaProvider.CellProperties(sheet).Select(c => c.CoordinateAddress))
            {
                // If a cell is in an override row, it should be handled by that row
                if (requestBuildData.IsOverrideRow(cell.Row))
                    continue;

                var cellProperties = criteriaProvider.GetCellProperties(sheet, cell.Row, cell.Column);
                // The row and column criteria are null when the cell has no row or column
                // properties. The checks below then treat them as not containing any type.
                var rowElementCriteria = cellProperties.RowProperties?.ToElementCriteria(instance, calendarProvider, reportDate, requestBuildData.HasCalendarDefaults);
                var colElementCriteria = cellProperties.ColumnProperties?.ToElementCriteria(instance, calendarProvider, reportDate, requestBuildData.HasCalendarDefaults);
                var cellTypes = new HashSet<EntityIdentity>();
                var hasCellOverride = false;
                var cellElementCriteria = cellProperties.CellProperties
                    .ToElementCriteria(instance, calendarProvider, reportDate, requestBuildData.HasCalendarDefaults);
                foreach (var elementType in cellElementCriteria.ElementTypes)
                {
                    var overrideRowContains = rowElementCriteria?.ContainsType(elementType) ?? false;
                    // The column is consulted only when the row does not select the type, so the
                    // row's selection takes priority. Example: the cell selects member A of type T
                    // and the row selects B. The row contains T, the sequences differ, and the
                    // cell overrides. If neither the row nor the column selects T, the cell also
                    // overrides. SequenceEqual is order-sensitive, so the same members in another
                    // order also count as a difference.
                    var overrideColumnContains = !overrideRowContains && (colElementCriteria?.ContainsType(elementType) ?? false);
                    // Any one of the checks below triggers a cell override
                    hasCellOverride = hasCellOverride || requestBuildData.IsPostponedRow(cell.Row)
                        || (!overrideRowContains && !overrideColumnContains)   // Neither row nor column selects this type
                        || (overrideRowContains && !rowElementCriteria.OfType(elementType).SequenceEqual(cellElementCriteria.OfType(elementType)))  // Cell inherits rows scenario selection
                        || (overrideColumnContains && !colElementCriteria.OfType(elementType).SequenceEqual(cellElementCriteria.OfType(elementType)));   // Cell inherits column scenario selection
                    // Every type of the cell goes into the grouping key, whether or not that type
                    // triggered the override.
                    cellTypes.Add(elementType.Id);
                }

                // A cell whose every type matches the row or column selection, in a row that is
                // not postponed, stays covered by the main request.
                if (!hasCellOverride)
                    continue;

                var cellRequestSetIdentities = new IdentitySet(cellTypes);

                // Cells whose type sets are equal under the dictionary's comparison of IdentitySet
                // share one RequestInfo and its axes.
                if (!overrideRequests.TryGetValue(cellRequestSetIdentities, out RequestInfo cellRequestInfo))
                {
                    cellRequestInfo = new RequestInfo(document.Id, sheet.Name, requestBuildData.IncludeZeroResults);
                    overrideRequests.Add(cellRequestSetIdentities, cellRequestInfo);
                }

                BuildCellRequestCriteria(requestBuildData, cellProperties, rowElementCriteria, cellTypes, cellRequestInfo);
            }

            foreach (var overrideSet in overrideRequests.Values)
                requestBuildData.AddValueRequest(overrideSet.Request, addDefaults: true);
        }

        /// <summary>
        /// Splits one cell's combined identities between the two axes. Time identities and
        /// column-type identities go to columns; identities whose type the row criteria or the
        /// cell's key set contains go to rows; all others are dropped. Nothing is added when an
        /// element is eliminated, when no calendar identity resolved, or when no TimeDimension
        /// identity is present.
        /// </summary>
        private void BuildCellRequestCriteria(SheetValueRequestData requestBuildData, CombinedProperties cellProperties,
            ReportElementCriteria rowElementCriteria, HashSet<EntityIdentity> cellTypes, RequestInfo cellRequestInfo)
        {
            var rowCriteria = new ReportElementIdentityCollection();
            var columnCriteria = new ReportElementIdentityCollection();
            var filteredIdentities = elementHelper.GetFilteredElementIdentities(cellProperties.Properties, requestBuildData.ReportDate);
            // Restricted types are registered before the elimination check, so they are recorded
            // even when the cell returns early.
            AddRestrictedTypes(requestBuildData, filteredIdentities.RestrictedTypes);
            if (HandleEliminatedElements(requestBuildData, filteredIdentities, cellProperties.Properties))
            {
                return;
            }

            // Calendar messages are always written here. The cell is abandoned only when nothing
            // on the calendar side resolved.
            if (filteredIdentities.HasAnyUnresolvedOrUnknownCalendarIdentity)
            {
                AddUnresolvedCalendarMessages(requestBuildData, calendarProvider, requestBuildData.Sheet, cellProperties.CellAddress, filteredIdentities);
                if (!filteredIdentities.HasResolvedCalendarIdentities)
                {
                    return;
                }
            }

            bool hasTimeOverides = false;
            foreach (var identity in filteredIdentities.FilteredIdentities)
            {
                var isTimeType = identity.ElementType.KnownElementType == KnownElementType.TimeDimension;
                if (isTimeType || identity.ElementType.KnownElementType == KnownElementType.TimeMember || requestBuildData.IsColumnType(identity.ElementType))
                {
                    // The flag is set only by a TimeDimension identity and, once set, stays set. A
                    // TimeMember still goes to the column side but does not set the flag by
                    // itself.
                    if (!hasTimeOverides) { hasTimeOverides = isTimeType; }
                    columnCriteria.Add(identity);
                }
                else if (rowElementCriteria?.ContainsType(identity.ElementType) == true || cellTypes.Contains(identity.ElementType.Id))
                {
                    rowCriteria.Add(identity);
                }
            }

            // Without a TimeDimension identity the cell adds no coordinates, although its group's
            // request is still added later.
            if (!hasTimeOverides)
                return;

            FixEmptyCellRequestCriteria(requestBuildData, rowCriteria, columnCriteria);

            AddCellRequestCoordinates(requestBuildData.Sheet, cellProperties.CellAddress, cellRequestInfo, rowCriteria, columnCriteria);
        }

        /// <summary>
        /// Fills whichever side is empty from the sheet defaults, skipping types the other side
        /// already holds. The row side is checked first and only one side is filled. If both sides
        /// are empty, rows receive all defaults and columns stay empty, so
        /// AddCellRequestCoordinates then adds nothing.
        /// </summary>
        private static void FixEmptyCellRequestCriteria(SheetValueRequestData requestBuildData, ReportElementIdentityCollection rowCriteria,
            ReportElementIdentityCollection columnCriteria)
        {
            if (rowCriteria.Count == 0)
            {
                rowCriteria.AddRange(requestBuildData.Defaults.Where(t => !columnCriteria.Contains(t.ElementType)));
            }
            else if (columnCriteria.Count == 0)
            {
                columnCriteria.AddRange(requestBuildData.Defaults.Where(t => !rowCriteria.Contains(t.ElementType)));
            }
        }

        /// <summary>
        /// Coordinates are added only when both sides are non-empty. Both share a tag carrying the
        /// full cell address. A criteria already in the Rows or Columns set is not added to the
        /// axis again, so the existing coordinate keeps the tag of the cell that added it first.
        /// </summary>
        private static void AddCellRequestCoordinates(Sheet sheet, CellAddress cellAddress, RequestInfo cellRequestInfo, ReportElementIdentityCollection rowCriteria, ReportElementIdentityCollection columnCriteria)
        {
            if (rowCriteria.Count > 0 && columnCriteria.Count > 0)
            {
                var tag = new LocationTag(sheet.Id, cellAddress);

                var ac = new ReportElementCriteria(rowCriteria) { Tag = tag };
                if (cellRequestInfo.Rows.Add(ac))
                    cellRequestInfo.RowAxis.AddCoordinate(ac);

                var bc = new ReportElementCriteria(columnCriteria) { Tag = tag };
                if (cellRequestInfo.Columns.Add(bc))
                    cellRequestInfo.ColumnAxis.AddCoordinate(bc);
            }
        }

        /// <summary>
        /// Builds one request per OverrideRows entry. Every cell with combined properties in every
        /// row of that entry is fed to ProcessCellForRowOverrides against that request.
        /// </summary>
        private void BuildRowOverrideRequests(SheetValueRequestData requestBuildData)
        {
            foreach (var overrideRow in requestBuildData.OverrideRows)
            {
                var requestInfo = new RequestInfo(document.Id, requestBuildData.Sheet.Name, requestBuildData.IncludeZeroResults);
                // Time counts as an override type when the entry's types include TimeDimension or
                // TimeMember. This decides which side each time identity is placed on.
                var timeIsOverrideType = overrideRow.Value.Types.Any(t => t.KnownElementType == KnownElementType.TimeDimension || t.KnownElementType == KnownElementType.TimeMember);
                foreach (var rowAttributes in overrideRow.Value.Coordinates)
                {
                    var rowElementCriteria = GetElementCriteria(rowAttributes, requestBuildData);

                    // For each cell in the override row, determine if its local criteria and potential
                    // override criteria (restricted types) require a row override request instead of
                    // including its properties in the original request.
                    foreach (var cell in criteriaProvider.CombinedProperties(requestBuildData.Sheet, rowAttributes.CoordinateAddress.Row))
                    {
                        ProcessCellForRowOverrides(cell, rowElementCriteria, overrideRow, requestBuildData, requestInfo, timeIsOverrideType);
                    }
                }

                // Each entry's request is added once, after all of its rows, with defaults.
                requestBuildData.AddValueRequest(requestInfo.Request, addDefaults: true);
            }
        }

        /// <summary>
        /// Sorts one cell's combined identities into two collections. Time identities go by
        /// timeIsOverrideType. Types in the override set go to columnCriteria. Other column types
        /// go to localCriteria. Remaining identities go to columnCriteria only if the row or column
        /// criteria select them or their type is never a default; otherwise they are dropped.
        /// </summary>
        private void ProcessCellForRowOverrides(CombinedProperties cell, ReportElementCriteria rowElementCriteria,
            KeyValuePair<IdentitySet, RequestOverrideRowSet> overrideRow, SheetValueRequestData requestBuildData,
            RequestInfo requestInfo, bool timeIsOverrideType)
        {
            var columnCriteria = new ReportElementIdentityCollection();
            var localCriteria = new ReportElementIdentityCollection();

            FilteredElementIdentitySet rowFilteredIdentities = null;
            // The cell's own properties are used only for the elimination check. Their filtered
            // set is not used again.
            if (cell.CellProperties != null)
            {
                rowFilteredIdentities = elementHelper.GetFilteredElementIdentities(cell.CellProperties, requestBuildData.ReportDate);
                if (HandleEliminatedElements(requestBuildData, rowFilteredIdentities, cell.CellProperties))
                    return;
            }

            var filteredIdentities = elementHelper.GetFilteredElementIdentities(cell.Properties, requestBuildData.ReportDate);
            AddRestrictedTypes(requestBuildData, filteredIdentities.RestrictedTypes);

            if (filteredIdentities.HasAnyUnresolvedOrUnknownCalendarIdentity)
            {
                AddUnresolvedCalendarMessages(requestBuildData, calendarProvider, requestBuildData.Sheet, cell.CellAddress, filteredIdentities);
                if (!filteredIdentities.HasResolvedCalendarIdentities)
                {
                    return;
                }
            }

            // A cell left with no filtered identity adds nothing to the override request.
            if (filteredIdentities.FilteredIdentities.Count == 0)
                return;

            var colElementCriteria = GetElementCriteria(cell.ColumnProperties, requestBuildData);

            foreach (var identity in filteredIdentities.FilteredIdentities)
            {
                if (identity.ElementType.KnownElementType == KnownElementType.TimeDimension
                    || identity.ElementType.KnownElementType == KnownElementType.TimeMember)
                {
                    var collection = timeIsOverrideType ? columnCriteria : localCriteria;
                    collection.Add(identity);
                }
                else if (overrideRow.Key.Identities.Contains(identity.ElementType.Id))
                {
                    // Override rows processing should used any identities on cell that are in the override set.
                    columnCriteria.Add(identity);
                }
                else if (requestBuildData.IsColumnType(identity.ElementType))
                {
                    // Column priority types use the override row data
                    localCriteria.Add(identity);
                }
                else if (rowElementCriteria.Contains(identity) || (colElementCriteria?.Contains(identity) == true) ||
                    !requestBuildData.IsDefaultType(identity.ElementType))
                {
                    // If the row criteria or column criteria under default properties, or never a default value, must be included in the row override processing.
                    columnCriteria.Add(identity);
                }
            }

            // The arguments are positional. localCriteria fills the parameter named columnCriteria
            // and columnCriteria fills rowCriteria. As a result, override-set identities land on
            // the row axis tagged with the row number, and local identities land on the column
            // axis tagged with the column number.
            AddRowRequestCriteria(requestBuildData, overrideRow.Value, requestInfo, cell, localCriteria, columnCriteria, filteredIdentities.RestrictedTypes);
        }

        /// <summary>
        /// Returns null when the coordinate has no properties.
        /// </summary>
        private ReportElementCriteria GetElementCriteria(CoordinateProperties coordinateProperties, SheetValueRequestData requestBuildData)
        {
            return coordinateProperties?.ToElementCriteria(requestBuildData.Instance, calendarProvider, requestBuildData.ReportDate,
                requestBuildData.HasCalendarDefaults);
        }

        /// <summary>
        /// When FixEmptyRowRequestCriteria returns false, a separate rebalanced request has already
        /// been added, and this cell puts nothing on the shared request.
        /// </summary>
        private static void AddRowRequestCriteria(SheetValueRequestData requestBuildData, RequestOverrideRowSet requestOverrideRowSet, RequestInfo requestInfo,
            CombinedProperties cell, ReportElementIdentityCollection columnCriteria, ReportElementIdentityCollection rowCriteria, IEnumerable<ReportElementType> restrictedTypes)
        {
            var sheet = requestBuildData.Sheet;
            if (!FixEmptyRowRequestCriteria(requestBuildData, requestOverrideRowSet, columnCriteria, rowCriteria, restrictedTypes))
                return; // Rebalanced axes added instead

            AddRequestCoordinate(requestInfo, columnCriteria, sheet, false, cell.CellAddress.Column);
            AddRequestCoordinate(requestInfo, rowCriteria, sheet, true, cell.CellAddress.Row);
        }

        /// <summary>
        /// Empty criteria add nothing. The tag is set only when the criteria is new to its set, and
        /// its address zeroes the other index. For example, isRow true with index 7 gives
        /// CellAddress(7, 0), and isRow false with index 3 gives CellAddress(0, 3).
        /// </summary>
        private static void AddRequestCoordinate(RequestInfo requestInfo, ReportElementIdentityCollection criteria, Sheet sheet,
            bool isRow, int rowOrColumnIndex)
        {
            if (criteria.Count > 0)
            {
                var criteriaData = new ReportElementCriteria(criteria);
                var targetRequestSet = isRow ? requestInfo.Rows : requestInfo.Columns;
                var axis = isRow ? requestInfo.RowAxis : requestInfo.ColumnAxis;

                if (targetRequestSet.Add(criteriaData))
                {
                    criteriaData.Tag = new LocationTag(sheet.Id, new CellAddress(isRow ? rowOrColumnIndex : 0,
                        !isRow ? rowOrColumnIndex : 0));
                    axis.AddCoordinate(criteriaData);
                }
            }
        }

        /// <summary>
        /// Returns true when neither side was empty on entry or when the empty side could be
        /// filled. Returns false after adding a rebalanced request. Example: columns are empty,
        /// every default's type is in the override set, and rows hold no time identity. The
        /// fallback is then empty, columns stay empty, and the method rebalances.
        /// </summary>
        private static bool FixEmptyRowRequestCriteria(SheetValueRequestData requestBuildData, RequestOverrideRowSet requestOverrideRowSet,
            ReportElementIdentityCollection columnCriteria, ReportElementIdentityCollection rowCriteria, IEnumerable<ReportElementType> restrictedTypes)
        {
            ReportElementIdentityCollection potentiallyEmptyCriteria = null;
            if (rowCriteria.Count == 0)
            {
                potentiallyEmptyCriteria = rowCriteria;
                // Rows are filled with the defaults whose types are not column types.
                rowCriteria.AddRange(requestBuildData.Defaults.Where(t => !requestBuildData.IsColumnType(t.ElementType)));
            }
            else if (columnCriteria.Count == 0)
            {
                potentiallyEmptyCriteria = columnCriteria;
                // Columns take the defaults whose type is neither an override type of the row set
                // nor already present in rows.
                var potentialDefaultType = requestBuildData.Defaults.Where(t => !requestOverrideRowSet.Types.Contains(t.ElementType) && !rowCriteria.Contains(t.ElementType));
                if (potentialDefaultType.IsNullOrEmpty())
                {
                    // When no default qualifies, the time identities are moved from rows to
                    // columns instead.
                    potentialDefaultType = rowCriteria.Where(identity => identity.ElementType.KnownElementType == KnownElementType.TimeDimension || identity.ElementType.KnownElementType == KnownElementType.TimeMember)
                        .ToArray();
                    foreach (var identity in potentialDefaultType)
                        rowCriteria.Remove(identity);
                }
                columnCriteria.AddRange(potentialDefaultType);
            }

            // potentiallyEmptyCriteria refers to the collection just filled, so its Count reflects
            // the fill.
            if (potentiallyEmptyCriteria == null || potentiallyEmptyCriteria.Count > 0)
            {
                return true;
            }

            AddRebalancedAxesRequest(requestBuildData, columnCriteria, rowCriteria, potentiallyEmptyCriteria, restrictedTypes);
            return false;
        }

        /// <summary>
        /// Builds a standalone request with no location tags. The non-empty side loses its
        /// default-type identities. The empty side receives those removed identities plus the
        /// defaults of every other type.
        /// </summary>
        private static void AddRebalancedAxesRequest(SheetValueRequestData requestBuildData, ReportElementIdentityCollection columnCriteria,
            ReportElementIdentityCollection rowCriteria, ReportElementIdentityCollection potentiallyEmptyCriteria,
            IEnumerable<ReportElementType> restrictedTypes)
        {
            var request = new ReportValueRequest(requestBuildData.ReportId, requestBuildData.Sheet.Name)
            {
                IncludeZeroResults = requestBuildData.IncludeZeroResults
            };

            // ReferenceEquals identifies which argument is the empty collection, since two
            // collections could hold equal content.
            var targetCriteria = ReferenceEquals(potentiallyEmptyCriteria, rowCriteria) ? columnCriteria : rowCriteria;
            var identitiesToRemove = targetCriteria.Where(i => requestBuildData.IsDefaultType(i.ElementType)).ToList();
            // Example: the target holds X=a and Y=b, and Y is a default type whose default is Y=d.
            // Y=b is removed and becomes the new default for Y, while defaults of other types are
            // kept. The target's own selection therefore replaces the default of its type.
            var newDefaults = identitiesToRemove.Union(requestBuildData.Defaults.Where(d => !identitiesToRemove.Any(i => i.ElementType.Equals(d.ElementType))));
            foreach (var identity in identitiesToRemove.Select(i => i.ElementType))
                targetCriteria.Remove(identity);

            // If only default types were present, nothing is added, not even the restricted types.
            if (targetCriteria.IsNullOrEmpty())
                return;

            potentiallyEmptyCriteria.AddRange(newDefaults);
            // The non-empty side's axis comes first.
            request.AddAxis(new ReportCoordinate(targetCriteria));
            request.AddAxis(new ReportCoordinate(potentiallyEmptyCriteria));

            AddRestrictedTypes(requestBuildData, restrictedTypes);
            requestBuildData.AddValueRequest(request);
        }

        /// <summary>
        /// Checks the identity set for eliminated identities and adds report messages for them.
        /// </summary>
        /// <returns>True if any identity type was eliminated, false otherwise.</returns>
        private bool HandleEliminatedElements(SheetValueRequestData requestBuildData, FilteredElementIdentitySet identitySet, CoordinateProperties properties)
        {
            // Each unknown identity gets a message at the coordinate of the properties. If its
            // type still has a filtered identity, the message is informational. If its type
            // disappeared from the filtered set, the message is a warning and the result becomes
            // true.
            var allEliminated = false;
            foreach (var unknownIdentity in identitySet.UnknownIdentities)
            {
                var eliminatedType = !identitySet.FilteredIdentities.Contains(unknownIdentity.ElementType);
                allEliminated |= eliminatedType;
                var messageType = eliminatedType ? ResultMessageType.Warning : ResultMessageType.Info;
                requestBuildData.Messages.Add(new ReportMessage(string.Format(CultureInfo.CurrentCulture, Strings.DataRefreshRestrictedOrUnknownElementExcluded,
                    elementHelper.GetElementTypeName(unknownIdentity.ElementType)), messageType, requestBuildData.Sheet.Id,
                    properties.CoordinateAddress.Row, properties.CoordinateAddress.Column));
            }

            return allEliminated;
        }

        /// <summary>
        /// Writes at most one message per call. Unknown date parts are checked before unknown
        /// relative calendar identities. Within each case, the duration-type message wins when any
        /// referenced duration type id is not found by the calendar provider.
        /// </summary>
        private static void CheckUnresolvedCalendarElements(SheetValueRequestData requestBuildData, ICalendarProvider calendarProvider, FilteredElementIdentitySet identitySet, Guid sheetKey, int row, int column)
        {
            // The level is Info when some calendar identity resolved and Warning otherwise.
            var messageLevel = identitySet.HasResolvedCalendarIdentities
                ? ResultMessageType.Info : ResultMessageType.Warning;  // if we have a value, it's an informational message
            if (identitySet.HasUnknownDateParts)
            {
                if (identitySet.UnknownDateParts.Any(i => calendarProvider.GetDurationType(i.DurationTypeId) == null))
                {
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshUnknownDurationType, messageLevel, sheetKey, row, column));
                }
                else
                {
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshUnknownDatePart, messageLevel, sheetKey, row, column));
                }
            }
            else if (identitySet.HasUnknownRelativeCalendarIdentities)
            {
                if (identitySet.UnknownRelativeCalendarIdentities.Any(i => calendarProvider.GetDurationType(i.DurationTypeId) == null))
                {
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshUnknownDurationType, messageLevel, sheetKey, row, column));
                }
                else
                {
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshUnresolvedRelativeCalendarElement, messageLevel, sheetKey, row, column));
                }
            }
        }

        /// <summary>
        /// Adds the general calendar message, then a warning for unresolved date parts. The
        /// missing-year text is used unless some unresolved date part uses its calendar's year
        /// duration. A calendar without a year duration is compared against a fixed fallback id.
        /// </summary>
        private static void AddUnresolvedCalendarMessages(SheetValueRequestData requestBuildData, ICalendarProvider calendarProvider, Sheet sheet, CellAddress cellAddress, FilteredElementIdentitySet identitySet)
        {
            CheckUnresolvedCalendarElements(requestBuildData, calendarProvider, identitySet, sheet.Id, cellAddress.Row, cellAddress.Column);
            if (identitySet.HasUnresolvedDateParts)
            {
                var message = !identitySet.UnresolvedDateParts.Any(dp => dp.DurationTypeId == (calendarProvider.GetCalendar(dp.CalendarId).YearDuration?.Id ?? "0"))
                    ? Strings.DataRefreshSegmentDateIntersectionMissingYear : Strings.DataRefreshSegmentDateIntersectionDoesntResolve;
                requestBuildData.Messages.Add(new ReportMessage(message, ResultMessageType.Warning, sheet.Id, cellAddress.Row, cellAddress.Column));
            }
        }

        /// <summary>
        /// Registers each restricted type on the sheet data, one at a time.
        /// </summary>
        private static void AddRestrictedTypes(SheetValueRequestData requestBuildData, IEnumerable<ReportElementType> restrictedTypes)
        {
            foreach (var restrictedType in restrictedTypes)
            {
                requestBuildData.AddRestrictedType(restrictedType);
            }
        }

        /// <summary>
        /// Holds an override request, its two axes, and the criteria already placed on each axis,
        /// so that equal criteria are not added twice. The column axis is added before the row
        /// axis.
        /// </summary>
        private class RequestInfo
        {
            public ReportValueRequest Request { get; }
            public ReportAxis RowAxis { get; }
            public ReportAxis ColumnAxis { get; }
            public HashSet<ReportElementCriteria> Columns { get; } = new HashSet<ReportElementCriteria>();
            public HashSet<ReportElementCriteria> Rows { get; } = new HashSet<ReportElementCriteria>();

            public RequestInfo(Guid reportId, string sheetName, bool includeZeroResults)
            {
                Request = new ReportValueRequest(reportId, sheetName) { IncludeZeroResults = includeZeroResults };
                ColumnAxis = Request.AddAxis();
                RowAxis = Request.AddAxis();
            }
        }
    }
        #endregion
}
