using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
	/// <summary>
	/// Provides access to the criteria associated with rows, columns, and individual cells in a report.
	/// </summary>
	public class CriteriaProvider : ICriteriaProvider
	{
		/// <summary>
		/// The backing field for the <see cref="UserDefaultCriteria"/> property.
		/// </summary>
		private readonly Lazy<ReportCriteria> userDefaultCriteria;

		/// <summary>
		/// The backing field for the <see cref="BookCriteria"/> property.
		/// </summary>
		private readonly Lazy<ReportCriteria> bookCriteria;

		/// <summary>
		/// The backing field for the <see cref="GetSheetCriteria"/> method.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, ReportCriteria> sheetCriteriaLookup = new ConcurrentDictionary<Guid, ReportCriteria>();

		/// <summary>
		/// A dictionary of caches, indexed by sheetKey. These caches are generally populated with locations already parsed out by the formatting engine,
		/// to avoid this costly operation in subsystems like the <see cref="CriteriaProvider"/>
		/// </summary>
		private readonly Lazy<ConcurrentDictionary<Guid, ILocationCache>> sheetLocationsCache =
			new Lazy<ConcurrentDictionary<Guid, ILocationCache>>();

		/// <summary>
		/// The <see cref="ReportDocumentDefinition"/> that a <see cref="CriteriaProvider"/> has access to.
		/// </summary>
		private readonly ReportDocumentDefinition report;

		/// <summary>
		/// A helper for criteria creation, filtering and settings check
		/// </summary>
		private readonly CriteriaHelper criteriaHelper;

		/// <summary>
		/// Name of the book e.g. 'Budget.XLSX'
		/// </summary>
		private readonly string bookName;

		/// <summary>
		/// The context from which to obtain a <see cref="ReportCriteria"/> implementation.
		/// </summary>
		private readonly ReportContext reportContext;

		/// <summary>
		/// A service for working with locations in a manner which is aware of Excel syntax.
		/// </summary>
		private readonly ILocationManager locationManager;

		/// <summary>
		/// The calendar provider, calendar information is scoped to a given report and does not change exepect in
		/// some rare cases where the criteria provider is expected to go through a displayable refresh process.
		/// </summary>
		private readonly ICalendarProvider calendarProvider;
		#region Public Properties

		/// <summary>
		/// The user's "default" report-level criteria, those specified in OfficeConnect preferences.
		/// These are always merged as the last step in criteria construction.
		/// </summary>
		public ReportCriteria UserDefaultCriteria => userDefaultCriteria?.Value;

		/// <summary>
		/// The book-level criteria, those specified by the report writer.
		/// These are always merged as the first step in criteria construction
		/// </summary>
		public ReportCriteria BookCriteria => bookCriteria.Value;

		#endregion Public Properties

		#region Public methods

		/// <summary>
		/// Check row is valid within report contenxt
		/// </summary>
		/// <param name="row">Row number</param>
		/// <returns>Row belongs to the report context</returns>
		public bool DoesContextContainRow(int row)
		{
			// With no report context every row counts as inside the report, so callers skip no
			// rows.
			return reportContext?.ContainsRow(row) ?? true;
		}

		/// <summary>
		/// Check column is valid within report contenxt
		/// </summary>
		/// <param name="column">Column number</param>
		/// <returns>Column belongs to the report context</returns>
		public bool DoesContextContainsColumn(int column)
		{
			// With no report context every column counts as inside the report, so callers skip no
			// columns.
			return reportContext?.ContainsColumn(column) ?? true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CriteriaProvider"/> class.
		/// </summary>
		/// <param name="bookName">Name of the book e.g. 'Book.Xlsx'</param>
		/// <param name="report">The <see cref="ReportDocumentDefinition"/>.</param>
		/// <param name="reportContext">The <see cref="ReportContext"/> context from which to obtain a <see cref="ReportCriteria"/> implementation.</param>
		/// <param name="calendarProvider">The <see cref="ICalendarProvider"/> the provider to use to translate the report context.</param>
		/// <param name="currentAdapterId">The id of the current report adapter</param>
		public CriteriaProvider(string bookName, ReportDocumentDefinition report, ICalendarProvider calendarProvider, ReportContext reportContext, int currentAdapterId)
			: this(bookName, report, LocationManager.Instance, calendarProvider, reportContext, currentAdapterId)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CriteriaProvider"/> class.
		/// </summary>
		/// <param name="bookName">Name of the book e.g. 'Book.Xlsx'</param>
		/// <param name="report">The <see cref="ReportDocumentDefinition"/>.</param>
		/// <param name="locationManager">The location manager to use to parse sheet locations.</param>
		/// <param name="calendarProvider">The <see cref="ICalendarProvider"/> the provider to use to translate the report context.</param>
		/// <param name="reportContext">The <see cref="ReportContext"/> context from which to obtain a <see cref="ReportCriteria"/> implementation.</param>
		/// <param name="currentAdapterId">The id of the current report adapter</param>
		public CriteriaProvider(string bookName, ReportDocumentDefinition report, ILocationManager locationManager, ICalendarProvider calendarProvider, ReportContext reportContext, int currentAdapterId)
			: this(calendarProvider)
		{

			// A null or empty book name is rejected because every location lookup is built from
			// it.
			this.bookName = string.IsNullOrEmpty(bookName) ? throw new ArgumentException("Value can't be null or empty.", nameof(bookName)) : bookName;
			this.report = report ?? throw new ArgumentNullException(nameof(report));
			// This must run before the context is stored and before the CriteriaHelper is built,
			// so both see the context with its report date already filled in.
			InitializeContext(reportContext, report.ReportDate);
			this.reportContext = reportContext;

			// Only settings for the current adapter apply. If no entry matches, settings is null
			// and the flag passed below is false.
			var settings = report.ReportSettings.FirstOrDefault(s => s.AdapterId == currentAdapterId)?.ReportSettings;
			// this.calendarProvider is already set here, because the private constructor runs
			// first and has null-checked it. The flag is the inverse of UseLevelCurrency:
			// UseLevelCurrency = false gives true, and both true and missing settings give false.
			criteriaHelper = new CriteriaHelper(reportContext, this.calendarProvider, !settings?.UseLevelCurrency ?? false);

			// This is checked last, so a null location manager throws only after the other
			// arguments have passed.
			this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
		}

		/// <summary>
		/// This runs first in the chained public constructor, so the calendar provider is in place
		/// before anything in that body uses it.
		/// </summary>
		private CriteriaProvider(ICalendarProvider calendarProvider)
		{
			this.calendarProvider = calendarProvider ?? throw new ArgumentNullException(nameof(calendarProvider));
			// This is lazy so it runs on first access, after the constructor has set
			// criteriaHelper and reportContext. Building it here would read them while they are
			// still null. The default Lazy mode runs the factory once even under concurrent
			// access.
			userDefaultCriteria = new Lazy<ReportCriteria>(GetUserDefaultCriteria);
			// This is lazy for the same reason: GetBookCriteria needs report and criteriaHelper,
			// and these are assigned only after this constructor returns.
			bookCriteria = new Lazy<ReportCriteria>(GetBookCriteria);
		}

		/// <summary>
		/// Initialize the criteria context, if required, using the report date
		/// </summary>
		/// <param name="context">The <see cref="ReportContext"/> context</param>
		/// <param name="reportDate">The report date</param>
		private static void InitializeContext(ReportContext context, DateTime reportDate)
		{
			// The report should always have a report date but it's technically optional in the model.
			if (context != null && context.ReportDate == DateTime.MinValue)
			{
				// When initializing, the report date is defaulted to the report's date (i.e. the book's date)
				context.ReportDate = reportDate;
			}
		}

		#endregion Public methods

		#region ICriteriaProvider Members

		/// <summary>
		/// Gets the <see cref="CombinedProperties"/> for a specified cell.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>.</param>
		/// <param name="row">The cell's row.</param>
		/// <param name="column">
		/// The cell's column.
		/// </param>
		/// <returns>The combined properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="row"/> or <paramref name="column"/> are less than or equal to zero.
		/// </exception>
		public CombinedProperties GetCellProperties(Sheet sheet, int row, int column)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			if (row <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(row), "Value must be greater than zero.");
			}
			if (column <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(column), "Value must be greater than zero.");
			}

			// Column 0 addresses the whole row and row 0 the whole column, so these three lookups
			// give the row, column and cell parts for one coordinate.
			var rowPart = GetPart(sheet, row, 0);
			var columnPart = GetPart(sheet, 0, column);
			var cellPart = GetPart(sheet, row, column);

			// If there is no instance of a report part here, then we don't need to continue.
			if (rowPart == null && columnPart == null && cellPart == null)
			{
				// A coordinate with no row, column or cell part has no criteria at all, so null is
				// returned rather than an empty result.
				return null;
			}

			var coordinateParts = new CoordinateParts(new CellAddress(row, column), cellPart, rowPart, columnPart);
			if (coordinateParts == null)
			{
				return null;
			}

			// The resolver gets every level (sheet, user default, book) and applies their
			// precedence itself. This provider only gathers the inputs.
			return new CombinedPropertiesResolver(bookName, coordinateParts, GetSheetCriteria(sheet), UserDefaultCriteria, BookCriteria, report.Suppressions, criteriaHelper).GetCombinedProperties();
		}

		/// <summary>
		/// Gets the <see cref="CombinedProperties"/> for a specified cell.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>.</param>
		/// <param name="row">The cell's row.</param>
		/// <param name="column">The cell's column.</param>
		/// <param name="getGroupProperties">Specifies whether to get group properties for row and column.</param>
		/// <param name="getHierarchyInfo">Specifies whether to get hierarchy info for row and column.</param>
		/// <returns>The combined properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="row"/> or <paramref name="column"/> are less than or equal to zero.
		/// </exception>
		public CombinedProperties GetCellProperties(Sheet sheet, int row, int column, bool getGroupProperties, bool getHierarchyInfo)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			if (row <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(row), "Value must be greater than zero.");
			}
			if (column <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(column), "Value must be greater than zero.");
			}

			var rowDefinition = GetDefinition(sheet, row, 0, getGroupProperties, getHierarchyInfo);
			// Group element and hierarchy flag are filled only when requested; otherwise they stay
			// null and false.
			var (rowPart, rowGroupElement, rowIsInHierarchy) = rowDefinition;

			var columnDefinition = GetDefinition(sheet, 0, column, getGroupProperties, getHierarchyInfo);
			var (columnPart, columnGroupElement, columnIsInHierarchy) = columnDefinition;

			var cellPart = GetPart(sheet, row, column);

			return GetCellProperties(
				sheet, new CellAddress(row, column),
				rowPart, rowGroupElement, rowIsInHierarchy,
				columnPart, columnGroupElement, columnIsInHierarchy,
				cellPart);
		}

		/// <summary>
		/// Gets the <see cref="CombinedProperties"/> for a specified cell.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>.</param>
		/// <param name="location">The location of the <see cref="Cell"/>.</param>
		/// <param name="getGroupProperties">Specifies whether to get group properties for row and column.</param>
		/// <param name="getHierarchyInfo">Specifies whether to get hierarchy info for row and column.</param>
		/// <returns>The combined properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="location"/> is null.</exception>
		public CombinedProperties GetCellProperties(Sheet sheet, Location location, bool getGroupProperties, bool getHierarchyInfo)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			// Row and column are taken from the location's own info, so this overload works on
			// locations that are not plain row/column numbers.
			var rowDefinition = GetDefinition(sheet, LocationHelper.GetRowFromCell(bookName, new SheetInfo(sheet.Id), location.LocationInfo), getGroupProperties, getHierarchyInfo);
			var (rowPart, rowGroupElement, rowIsInHierarchy) = rowDefinition;

			var columnDefinition = GetDefinition(sheet, LocationHelper.GetColumnFromCell(bookName, new SheetInfo(sheet.Id), location.LocationInfo), getGroupProperties, getHierarchyInfo);
			var (columnPart, columnGroupElement, columnIsInHierarchy) = columnDefinition;

			var cellPart = GetPart(sheet, location);

			return GetCellProperties(
				sheet, LocationHelper.GetCellAddress(location),
				rowPart, rowGroupElement, rowIsInHierarchy,
				columnPart, columnGroupElement, columnIsInHierarchy,
				cellPart);
		}

		/// <summary>
		/// Gets an enumeration of <see cref="CombinedProperties"/> for the sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <returns><see cref="IEnumerable<CombinedProperties>"/>.</returns>
		public IEnumerable<CombinedProperties> CombinedProperties(Sheet sheet)
		{
			// Passing the property keeps the single-sheet and per-row enumerations resolving
			// against the same defaults.
			return CombinedProperties(sheet, userDefaultCriteria: UserDefaultCriteria);
		}

		/// <summary>
		/// Gets an enumeration of <see cref="CombinedProperties"/> for the sheet
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="userDefaultCriteria">The user default criteria.</param>
		/// <returns>An enumeration of <see cref="CombinedProperties"/>.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is <see langword="null" />.</exception>
		public IEnumerable<CombinedProperties> CombinedProperties(Sheet sheet, ReportCriteria userDefaultCriteria)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			// Only criteria rows are returned, limited to the context rows when the context lists
			// any.
			var rowParts = GetParts(sheet, LocationInfo.RowLocationInfoIdentity);

			foreach (var rowPart in rowParts)
			{
				// This yields one result for each pair of a criteria row and a criteria column.
				foreach (var combinedProperties in this.RowColumnProperties(sheet, rowPart, userDefaultCriteria))
				{
					yield return combinedProperties;
				}
			}

			// Cell parts are yielded after all row/column pairs. A null row part makes
			// CellProperties look up each cell's own row. Cells lying where a criteria row meets a
			// criteria column are skipped there, because the loop above already produced them.
			foreach (var cellProperty in this.CellProperties(sheet, currentRowPart: null, userDefaults: userDefaultCriteria))
			{
				yield return cellProperty;
			}
		}

		/// <summary>
		/// Gets an enumeration of <see cref="CombinedProperties"/> for the row
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="row">id of row</param>
		/// <returns>An enumeration of <see cref="CombinedProperties"/>.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is <see langword="null" />.</exception>
		public IEnumerable<CombinedProperties> CombinedProperties(Sheet sheet, int row)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			// Column 0 selects the whole-row part. A row without one yields nothing, even if it
			// has cell parts.
			var rowPart = this.GetPart(sheet, row, column: 0);

			if (rowPart == null)
			{
				yield break;
			}

			foreach (var combinedProperties in this.RowColumnProperties(sheet, rowPart))
			{
				yield return combinedProperties;
			}

			// Passing this row's part makes CellProperties drop every cell part whose row is not
			// the row part's own row. Null defaults fall back to UserDefaultCriteria.
			foreach (var cellProperty in this.CellProperties(sheet, currentRowPart: rowPart, userDefaults: null))
			{
				yield return cellProperty;
			}
		}

		/// <summary>
		/// Gets the <see cref="CoordinateProperties"/> for a specified cell.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>.</param>
		/// <param name="row">The cell's row.</param>
		/// <param name="column">The cell's column.</param>
		/// <returns>The coordinate properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		/// <exception cref="ArgumentException">Both <paramref name="row"/> and <paramref name="column"/> are zero.</exception>
		public CoordinateProperties GetCoordinateProperties(Sheet sheet, int row, int column)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			else if (row == 0 && column == 0)
			{
				// Both being zero would address neither a row nor a column nor a cell.
				throw new ArgumentException("Invalid coordinate");
			}
			else if (row <= 0 || column <= 0)
			{
				// One or the other is specified
				if (row <= 0)
				{
					return GetColumnProperties(sheet, column);
				}

				// Column must be specified
				return GetRowProperties(sheet, row);
			}

			// Both cell-points are specified
			return GetCellCoordinateProperties(sheet, row, column);
		}

		/// <summary>
		/// Gets the <see cref="CoordinateProperties"/> for a specified location.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>, <see cref="Row"/>, or <see cref="Column"/> in question.</param>
		/// <param name="location">The location.</param>
		/// <returns>The coordinate properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="location"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="location"/> is not on a cell.</exception>
		public CoordinateProperties GetCoordinateProperties(Sheet sheet, Location location)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			var cellAddress = LocationHelper.GetCellAddress(location);
			// An empty address means the location is not on a cell, and Create needs a real
			// coordinate.
			if (cellAddress.IsEmpty)
			{
				throw new ArgumentException("Invalid coordinate. Cell address can't be empty.", nameof(location));
			}

			return CoordinateProperties.Create(sheet.GetReportPart(location), cellAddress, criteriaHelper);
		}

		/// <summary>
		/// Gets an enumeration of <see cref="CoordinateProperties"/> for the rows in the specified sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <returns><see cref="IEnumerable{CoordinateProperties}"/></returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		public IEnumerable<CoordinateProperties> RowProperties(Sheet sheet)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			foreach (var rowPart in GetParts(sheet, LocationInfo.RowLocationInfoIdentity))
			{
				// One result per criteria row. When the context lists rows, only rows in that list
				// appear.
				yield return CoordinateProperties.Create(rowPart, LocationHelper.GetCellAddress(rowPart.Location), criteriaHelper);
			}
		}

		/// <summary>
		/// Gets an enumeration of <see cref="CoordinateProperties"/> for the columns in the specified sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <returns><see cref="IEnumerable{CoordinateProperties}"/></returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		public IEnumerable<CoordinateProperties> ColumnProperties(Sheet sheet)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			foreach (var columnPart in GetParts(sheet, LocationInfo.ColumnLocationInfoIdentity))
			{
				yield return CoordinateProperties.Create(columnPart, LocationHelper.GetCellAddress(columnPart.Location), criteriaHelper);
			}
		}

		/// <summary>
		/// Gets an enumeration of <see cref="CoordinateProperties"/> for the cells in the specified sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <returns><see cref="IEnumerable{CoordinateProperties}"/></returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		public IEnumerable<CoordinateProperties> CellProperties(Sheet sheet)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			foreach (var cellPart in GetParts(sheet, LocationInfo.CellLocationInfoIdentity))
			{
				yield return CoordinateProperties.Create(cellPart, LocationHelper.GetCellAddress(cellPart.Location), criteriaHelper);
			}
		}

		/// <summary>
		/// Gets the <see cref="CoordinateProperties"/> for a specified row.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Row"/>.</param>
		/// <param name="row">The row.</param>
		/// <returns>The coordinate properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="row"/> is less than or equal to zero.</exception>
		public CoordinateProperties GetRowProperties(Sheet sheet, int row)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			else if (row <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(row), "Value must be greater than zero.");
			}

			// Column 0 makes this the whole-row address.
			CellAddress rowAddress = new CellAddress(row, 0);
			ReportPart rowDefinition = GetPart(sheet, rowAddress.Row, 0);
			return CoordinateProperties.Create(rowDefinition, rowAddress, criteriaHelper);
		}

		/// <summary>
		/// Gets the KEPXLCache properties for a given cell
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>, <see cref="Row"/>, or <see cref="Column"/> in question.</param>
		/// <param name="cellAddress">The cell address</param>
		/// <returns>
		/// The coordinate properties.
		/// </returns>
		public CoordinateProperties GetProperties(Sheet sheet, CellAddress cellAddress)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			// Row or column may be 0 here to address a whole row or column. Group and hierarchy
			// information are always fetched for this path.
			var (reportPart, groupElement, isInHierarchy) = GetDefinition(sheet, row: cellAddress.Row, column: cellAddress.Column, getGroupElement: true, getHierarchyInfo: true);
			return CoordinateProperties.Create(reportPart, cellAddress, criteriaHelper, groupElement, isInHierarchy);
		}

		/// <summary>
		/// Gets the KEPXLCache properties for a given location
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>, <see cref="Row"/>, or <see cref="Column"/> in question.</param>
		/// <param name="location">The location</param>
		/// <returns>
		/// The coordinate properties.
		/// </returns>
		public CoordinateProperties GetProperties(Sheet sheet, Location location)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			var (reportPart, groupElement, isInHierarchy) = GetDefinition(sheet, location: location, getGroupElement: true, getHierarchyInfo: true);
			return CoordinateProperties.Create(reportPart, LocationHelper.GetCellAddress(location), criteriaHelper, groupElement, isInHierarchy);
		}

		/// <summary>
		/// Gets a value indicating whether or not any cells in the specified sheet have criteria.
		/// </summary>
		/// <param name="sheet">The <see cref="sheet">Sheet</see> to check.</param>
		/// <returns>
		///   <c>true</c> if any cells in the specified sheet have criteria; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		public bool HasCriteria(Sheet sheet)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			// This short-circuits, so column and cell parts are scanned only when no criteria row
			// exists.
			return GetParts(sheet, LocationInfo.RowLocationInfoIdentity).Any() ||
				GetParts(sheet, LocationInfo.ColumnLocationInfoIdentity).Any() ||
				GetParts(sheet, LocationInfo.CellLocationInfoIdentity).Any();
		}

		/// <summary>
		/// Gets the <see cref="CoordinateProperties"/> for a specified column.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Column"/>.</param>
		/// <param name="column">The column.</param>
		/// <returns>The coordinate properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="column"/> is less than or equal to zero.</exception>
		public CoordinateProperties GetColumnProperties(Sheet sheet, int column)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			else if (column <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(column), "Value must be greater than zero.");
			}

			// Row 0 makes this the whole-column address.
			CellAddress columnAddress = new CellAddress(0, column);
			ReportPart columnDefinition = GetPart(sheet, 0, columnAddress.Column);
			return CoordinateProperties.Create(columnDefinition, columnAddress, criteriaHelper);
		}

		/// <summary>
		/// Gets a sheet definition indexed by the sheet key.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <returns><see cref="ReportCriteria"/></returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		public ReportCriteria GetSheetCriteria(Sheet sheet)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			// A sheet that is not a report sheet has no definition, and so no criteria.
			var definition = sheet.GetDefinition<ReportSheetDefinition>();

			if (definition == null)
			{
				return null;
			}

			// Disabled or missing criteria return null without touching the cache, so enabling
			// them later is seen on the next call.
			if (!definition.IsCriteriaEnabled || definition.Criteria == null)
			{
				return null;
			}

			// Filtered criteria are cached per sheet id for the life of this provider. Later edits
			// to the sheet's criteria are not picked up while an entry exists.
			if (sheetCriteriaLookup.TryGetValue(sheet.Id, out var result))
			{
				return result;
			}
			else
			{
				// Without a helper the raw definition criteria are cached as they are.
				result = definition.Criteria;
				if (criteriaHelper != null)
				{
					// This takes time. Cache the result
					result = criteriaHelper.UpdateFilteredCriteria(definition.Criteria);
				}

				// Two threads can both miss and both compute. TryAdd keeps the first value, and
				// the second caller returns its own equal copy.
				sheetCriteriaLookup.TryAdd(sheet.Id, result);
				return result;
			}
		}

		/// <summary>
		/// Turns on sheet locations aggressive caching feature.
		/// </summary>
		/// <param name="sheetKey">The sheet key.</param>
		public void EnableCaching(Guid sheetKey)
		{
			// This creates a fresh, empty cache from the shared LocationManager, not from the
			// injected location manager.
			EnableCaching(sheetKey, LocationManager.Instance.CreateCache());
		}

		/// <summary>
		/// Turns on sheet locations aggressive caching feature.
		/// </summary>
		/// <param name="sheetKey">The sheet key.</param>
		/// <param name="locationCache">locations to cache against sheet key</param>
		public void EnableCaching(Guid sheetKey, ILocationCache locationCache)
		{
			if (sheetKey == Guid.Empty)
			{
				throw new ArgumentException("Value can't be empty.", nameof(sheetKey));
			}

			if (locationCache == null)
			{
				throw new ArgumentNullException(nameof(locationCache));
			}

			// TryAdd keeps an existing cache, so enabling a sheet twice leaves the first cache in
			// place and the new one unused.
			sheetLocationsCache.Value.TryAdd(sheetKey, locationCache);
		}

		/// <summary>
		/// Deletes a cache.
		/// </summary>
		/// <param name="sheetKey">The sheet key.</param>
		public void ClearCache(Guid sheetKey)
		{
			// Checking IsValueCreated avoids building the dictionary just to clear something that
			// was never added.
			if (!sheetLocationsCache.IsValueCreated)
			{
				return;
			}

			// The cache is cleared only after it leaves the dictionary, so lookups cannot find it
			// while it is being emptied.
			if (sheetLocationsCache.Value.TryRemove(sheetKey, out var locationCache))
			{
				locationCache.Clear();
			}
		}

		/// <summary>
		/// Resolves the user's default criteria
		/// </summary>
		/// <param name="reportElementResultProvider">ReportElementResultProvider</param>
		/// <param name="restrictedTypes">Restricted types</param>
		/// <returns>The user's default report level criteria</returns>
		public ReportCriteria GetUserDefaultCriteriaWithRestrictedElements(IReportElementResultProvider reportElementResultProvider, IEnumerable<ReportElementType> restrictedTypes)
		{
			// If there are no restrictions, then we can simply reuse the report context
			var context = restrictedTypes.IsNullOrEmpty() ? reportContext : new ReportContext(dataInstance: reportContext.DataInstance, reportElementResultProvider, restrictedTypes);
			// The restricted context is used only for this call. The lazily cached
			// UserDefaultCriteria stays built from the original context.
			return GetUserDefaultCriteria(criteriaHelper, context);
		}

		/// <summary>
		/// Get criteria with ElementTypes restricted to override child elements with type based elements
		/// </summary>
		/// <param name="reportElementResultProvider">ReportElementResultProvider</param>
		/// <returns>The user's default report level criteria</returns>
		public ReportCriteria GetUserDefaultCriteriaWithRestrictedTypeElements(IReportElementResultProvider reportElementResultProvider)
		{
			// Rather than specifying types, we restrict all child elements so that any type based elements are used
			var context = new ReportContext(dataInstance: reportContext.DataInstance, reportElementResultProvider, includeAllRestrictedAsDefault: true);
			// This builds a fresh context each call, so the result is never cached.
			return GetUserDefaultCriteria(criteriaHelper, context);
		}

		#endregion ICriteriaProvider Members

		#region Private methods

		private CoordinateProperties GetCellCoordinateProperties(Sheet sheet, int row, int column)
		{
			CellAddress cellAddress = new CellAddress(row, column);
			ReportPart cellDefinition = GetPart(sheet, row, column);
			return CoordinateProperties.Create(cellDefinition, cellAddress, criteriaHelper);
		}

		/// <summary>
		/// Key is the sheet id that EnableCaching stored the cache under.
		/// </summary>
		private ILocationCache GetCache(Guid Key)
		{
			// Checking IsValueCreated first stops a lookup from creating the dictionary. With no
			// cache, callers fall back to uncached location parsing.
			return sheetLocationsCache.IsValueCreated && sheetLocationsCache.Value.Count > 0 && sheetLocationsCache.Value.TryGetValue(Key, out var locationCache) ? locationCache : null;
		}

		/// <summary>
		/// Gets an enumeration of cell properties with criteria resolved in a specific sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="currentRowPart">Row Part for which cell criteria are being resolved</param>
		/// <param name="userDefaults">User defaults</param>
		/// <returns>An enumeration of <see cref="CombinedProperties">combined properties</see> for the sheet.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		private IEnumerable<CombinedProperties> CellProperties(Sheet sheet, ReportPart currentRowPart, ReportCriteria userDefaults = null)
		{
			// Sheet criteria and defaults are read once, before the loop, and shared by every cell
			// of the sheet.
			var sheetCriteria = this.GetSheetCriteria(sheet);
			var defaults = userDefaults ?? this.UserDefaultCriteria;

			foreach (var cellPart in GetParts(sheet, LocationInfo.CellLocationInfoIdentity))
			{
				var cellAddress = LocationHelper.GetCellAddress(cellPart.Location);
				// The caller's row part, when given, is used for every cell instead of each cell's
				// own row.
				var rowPart = currentRowPart ?? this.GetPart(sheet, cellAddress.Row, column: 0);
				var columnPart = this.GetPart(sheet, row: 0, cellAddress.Column);

				// We know cell is criteria so also the criteria will be checked in resolver.
				// This is required to preserve the precedence.
				// However the row/column are not affected BUT we need to avoid the case where a CELL is part of a CRITERIA RANGE
				if (rowPart?.IsCriteria == true && columnPart?.IsCriteria == true)
				{
					continue;
				}

				// Offset the cell criteria of cells in from a rng criteria which are not applicable for this cell.
				if (rowPart != null && (LocationHelper.GetCellAddress(rowPart.Location).Row != cellAddress.Row))
				{
					continue;
				}

				yield return new CombinedPropertiesResolver(bookName, new CoordinateParts(cellAddress, cellPart, rowPart, columnPart), sheetCriteria, defaults, this.BookCriteria, report.Suppressions, criteriaHelper).GetCombinedProperties();
			}
		}

		/// <summary>
		/// Gets an enumeration of <see cref="CombinedProperties">combined properties</see> with criteria resolved the Row/Column parts for a specific sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="rowPart">The row report part.</param>
		/// <param name="userDefaults">User defaults</param>
		/// <returns>An enumeration of <see cref="CombinedProperties">combined properties</see> for the Row/Column parts of the sheet.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		private IEnumerable<CombinedProperties> RowColumnProperties(Sheet sheet, ReportPart rowPart, ReportCriteria userDefaults = null)
		{
			var sheetCriteria = this.GetSheetCriteria(sheet);
			var defaults = userDefaults ?? this.UserDefaultCriteria;

			// rowPart must be non-null here. Callers pass only parts returned by GetParts or
			// checked against null.
			var rowAddress = LocationHelper.GetCellAddress(rowPart.Location);

			foreach (var columnPart in this.GetParts(sheet, LocationInfo.ColumnLocationInfoIdentity))
			{
				var columnAddress = LocationHelper.GetCellAddress(columnPart.Location);
				// A cell part at the crossing is optional. The resolver gets null when the cell
				// has no part of its own.
				var cellPart = GetPart(sheet, rowAddress.Row, columnAddress.Column);

				var coordinateParts = new CoordinateParts(
					new CellAddress(rowAddress.Row, columnAddress.Column),
					cellPart,
					rowPart,
					columnPart);

				// With no criteria columns nothing is yielded for this row, even though the row
				// itself has criteria.
				yield return new CombinedPropertiesResolver(bookName, coordinateParts, sheetCriteria, defaults, this.BookCriteria, report.Suppressions, criteriaHelper).GetCombinedProperties();
			}
		}

		/// <summary>
		/// Gets an enumeration of <see cref="ReportPart"/> instances in the specified sheet.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Row"/> or <see cref="Column"/> instances.</param>
		/// <param name="locationInfoIdentity">The criteria type</param>
		/// <returns>An enumeration of <see cref="ReportPart"/> instances.</returns>
		private IEnumerable<ReportPart> GetParts(Sheet sheet, LocationInfoIdentity locationInfoIdentity)
		{
			// An empty Rows list means the same as a null one: the row filter does not apply.
			var hasContextRows = reportContext?.Rows?.Any() == true;
			var hasContextColumns = reportContext?.Columns?.Any() == true;

			if ((locationInfoIdentity == LocationInfo.RowLocationInfoIdentity) && hasContextRows)
			{
				// Rows are looked up one by one from the context list, so parts appear in context
				// order, and a row listed twice yields its part twice.
				foreach (var row in reportContext.Rows)
				{
					var rowPart = this.GetPart(sheet, row, 0);
					if (rowPart != null && rowPart.IsCriteria)
					{
						yield return rowPart;
					}
				}
			}
			else if ((locationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity) && hasContextColumns)
			{
				foreach (var column in reportContext.Columns)
				{
					var columnPart = this.GetPart(sheet, 0, column);
					if (columnPart != null && columnPart.IsCriteria)
					{
						yield return columnPart;
					}
				}
			}
			else
			{
				// This branch handles cell parts, and also rows or columns when the context lists
				// none of that kind.
				var definition = sheet.GetDefinition<ReportSheetDefinition>();

				if (definition == null)
				{
					yield break;
				}

				foreach (var part in definition.GetParts(locationInfoIdentity).Where(p => p.IsCriteria))
				{
					// Cell parts are limited to the rows (or else the columns) of the report context
					if (part.Location.LocationInfo.TargetIdentity == LocationInfo.CellLocationInfoIdentity && (hasContextRows || hasContextColumns))
					{
						var address = LocationHelper.GetCellAddress(part.Location);
						var isInContext = hasContextRows
							? reportContext.ContainsRow(address.Row)
							: reportContext.ContainsColumn(address.Column);
						if (!isInContext)
						{
							continue;
						}

						yield return part;
					}
					else
					{
						yield return part;
					}
				}
			}
		}

		/// <summary>
		/// Gets the row/column/cell report part instance associated with the supplied row and column.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the row/column/cell report part.</param>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <returns>The specific row/column/cell report part, or null if not defined.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		private ReportPart GetPart(Sheet sheet, int row, int column)
		{
			return GetDefinition(sheet, row: row, column: column, getGroupElement: false, getHierarchyInfo: false).reportPart;
		}

		/// <summary>
		/// Gets the row/column/cell report part instance associated with the supplied row and column.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the row/column/cell report part.</param>
		/// <param name="location">The location</param>
		/// <returns>The specific row/column/cell report part, or null if not defined.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		private static ReportPart GetPart(Sheet sheet, Location location)
		{
			return GetDefinition(sheet, location: location, getGroupElement: false, getHierarchyInfo: false).reportPart;
		}

		/// <summary>
		/// Gets a row/column/cell report part instance and if requested an associated group element associated with the supplied row and column (if the part can be further scoped).
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="getGroupElement">Specifies whether to get group element.</param>
		/// <param name="getHierarchyInfo">Specifies whether to get hierarchy info.</param>
		/// <returns><see cref="ReportPart"/> and <see cref="ReportElementIdentity"/></returns>
		private (ReportPart reportPart, ReportElementIdentity groupElement, bool isInHierarchy) GetDefinition(Sheet sheet, int row, int column, bool getGroupElement, bool getHierarchyInfo)
		{
			// A zero row or column produces whole-column or whole-row location info, which is how
			// the row and column parts are found.
			return GetDefinition(sheet, LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheet.Id), new CellAddress(row, column)), getGroupElement, getHierarchyInfo);
		}

		private (ReportPart reportPart, ReportElementIdentity groupElement, bool isInHierarchy) GetDefinition(Sheet sheet, ILocationInfo locationInfo, bool getGroupElement, bool getHierarchyInfo)
		{
			// if there is locations cache associated with the sheet key
			var cache = GetCache(sheet.Id);
			// The sheet's location cache, when enabled, saves re-parsing the location. Otherwise
			// the location manager parses it each time.
			var location = cache != null ? locationManager.GetLocation(locationInfo: locationInfo, locationCache: cache) : locationManager.GetLocation(locationInfo);

			return GetDefinition(sheet: sheet, location: location, getGroupElement: getGroupElement, getHierarchyInfo: getHierarchyInfo);
		}

		private static (ReportPart reportPart, ReportElementIdentity groupElement, bool isInHierarchy) GetDefinition(Sheet sheet, Location location, bool getGroupElement, bool getHierarchyInfo)
		{
			var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

			// A sheet with no report definition yields no part, no group and false rather than
			// throwing.
			if (sheetDefinition == null)
			{
				return (null, null, false);
			}

			var reportPart = sheetDefinition.GetPart(location);
			ReportElementIdentity groupElement = null;

			if (getGroupElement)
			{
				// Only the first element of the group's primary set is taken. A missing group or
				// an empty set leaves null.
				groupElement = sheetDefinition.GetGroup(location)?.GetPrimaryElementSet(location)?.FirstOrDefault();
			}
			bool isInHierarchy = false;
			if (getHierarchyInfo)
			{
				// This is asked even when reportPart is null, so the sheet definition must accept
				// a null part.
				isInHierarchy = sheetDefinition.IsPartInHierarchy(reportPart);
			}
			return (reportPart, groupElement, isInHierarchy);
		}
		#endregion Private methods

		/// <summary>
		/// Gets the user's default report level criteria.
		/// </summary>
		/// <returns>The user's default report level criteria</returns>
		private ReportCriteria GetUserDefaultCriteria()
		{
			return GetUserDefaultCriteria(criteriaHelper, reportContext);
		}

		/// <summary>
		/// Gets the user's default report level criteria.
		/// </summary>
		/// <param name="criteriaHelper">Criteria helper</param>
		/// <param name="reportContext">Report context</param>
		/// <returns>The user's default report level criteria</returns>
		private static ReportCriteria GetUserDefaultCriteria(CriteriaHelper criteriaHelper, ReportContext reportContext)
		{
			// Without defaults in the context there is nothing to merge, so the user-default level
			// is left out entirely.
			if (criteriaHelper == null || reportContext == null || !reportContext.Defaults.Any())
			{
				return null;
			}

			var emptyCriteria = new ReportCriteria();
			// All defaults go into one element set under the helper's data instance.
			var newSet = emptyCriteria.AddElementSet(criteriaHelper.DataInstance);

			foreach (var element in reportContext.Defaults)
			{
				newSet.AddElementIdentity(element);
			}

			// This always turns on SuppressOrganizationHierarchyCurrencyInjection and keeps every
			// other option bit. Options A alone become A | Suppress, and options already holding
			// Suppress are unchanged.
			var organizationHierarchyFlag = (reportContext.CriteriaProviderOptions & CriteriaProviderOptions.SuppressOrganizationHierarchyCurrencyInjection) == 0
				? reportContext.CriteriaProviderOptions | CriteriaProviderOptions.SuppressOrganizationHierarchyCurrencyInjection
				: reportContext.CriteriaProviderOptions;

			return criteriaHelper == null ? emptyCriteria : criteriaHelper.UpdateCriteria(emptyCriteria, organizationHierarchyFlag);
		}

		/// <summary>
		/// Gets the book's report level criteria.
		/// </summary>
		/// <returns>The book's report level criteria</returns>
		private ReportCriteria GetBookCriteria()
		{
			var criteria = report?.Criteria;

			// A null report also gives null criteria, so it returns null here without throwing.
			if (report?.IsCriteriaEnabled == false || criteria == null)
			{
				return null;
			}
			else
			{
				// Book criteria get the same filtering as sheet criteria, and Lazy caches the
				// result for this provider's lifetime.
				return criteriaHelper == null ? criteria : criteriaHelper.UpdateFilteredCriteria(criteria);
			}
		}

		/// <summary>
		/// Gets the <see cref="CombinedProperties"/> for a specified cell.
		/// </summary>
		/// <param name="sheet">The <see cref="Sheet"/> containing the <see cref="Cell"/>.</param>
		/// <param name="cellAddress">The cell's address.</param>
		/// <param name="rowPart">The cell's row report part.</param>
		/// <param name="rowGroupElement">The cell's row report element type.</param>
		/// <param name="rowIsInHierarchy">The cell's row is within a hierarchy.</param>
		/// <param name="columnPart">The cell's column report part.</param>
		/// <param name="columnGroupElement">The cell's column report element type.</param>
		/// <param name="columnIsInHierarchy">The cell's column is within a hierarchy.</param>
		/// <param name="cellPart">The cell's cell report part</param>
		/// <returns>The combined properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
		private CombinedProperties GetCellProperties(Sheet sheet, CellAddress cellAddress,
			ReportPart rowPart, ReportElementIdentity rowGroupElement, bool rowIsInHierarchy,
			ReportPart columnPart, ReportElementIdentity columnGroupElement, bool columnIsInHierarchy,
			ReportPart cellPart)
		{
			// If there is no instance of a report part here, then we don't need to continue.
			if (rowPart == null && columnPart == null && cellPart == null)
			{
				return null;
			}

			// This constructor carries group and hierarchy information, unlike the one used by the
			// simpler overload.
			var coordinateParts = new CoordinateParts(
				cellAddress, cellPart, rowPart, rowGroupElement, rowIsInHierarchy, columnPart, columnGroupElement,
				columnIsInHierarchy);

			if (coordinateParts == null)
			{
				return null;
			}

			// Sheet criteria come from the per-sheet cache, and user default and book criteria
			// from their lazy values, so repeated cells reuse them.
			return new CombinedPropertiesResolver(bookName, coordinateParts, GetSheetCriteria(sheet), UserDefaultCriteria, BookCriteria, report.Suppressions, criteriaHelper).GetCombinedProperties();
		}
	}
}
