/*
 * Supplies in-memory workbook, worksheet and application clients for the reporting actions to work
 * on. The workbook owns one cell-reference store and a location manager built on it, and installs
 * that manager as the global one, so locations resolved anywhere go through this workbook. Its
 * document id and each sheet's id start empty; the actions under test set them, and the reporting
 * flags follow from them. Row inserts from a sheet go through the workbook's reference store under
 * the workbook name and the sheet id. The application client is a remoting proxy whose every call
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Locations.Tests;

namespace Actions.Tests
{
    /// <summary>
    /// Test workbook for the actions: keeps the document id and the sheets' ids in memory, and
    /// inserts rows by moving the cell references of the in-memory reference sheet, as Excel does.
    /// Members no action of these tests uses throw.
    /// </summary>
    internal sealed class MemoryWorkbookClient : IWorkbookClient
    {
        /// <summary>
        /// Guid.Empty until SetDocumentId is called; IsReportingWorkbook reads it.
        /// </summary>
        private Guid documentId;

        public MemoryWorkbookClient(string fullName, params string[] sheetNames)
        {
            FullName = fullName;
            // Built before the location manager, which reads its references from it.
            References = new MemoryCellReferenceDataSource();
            LocationManager = new CellReferenceLocationManager(References);
            // Overwrites the process-wide instance, so the last workbook built wins and code using
            // the static resolves locations through it.
            ElvaVio.OfficeConnect.Locations.LocationManager.Instance = LocationManager;
            // Built last; each sheet keeps this workbook to reach the reference store and the full
            // name.
            Sheets = sheetNames.Select(n => new MemoryWorksheetClient(this, n)).ToList();
        }

        public MemoryCellReferenceDataSource References { get; }

        public List<MemoryWorksheetClient> Sheets { get; }

        /// <summary>
        /// Always the first list entry, so reversing Sheets changes which sheet is active.
        /// </summary>
        public MemoryWorksheetClient ActiveSheet => Sheets[0];

        public string FullName { get; }

        public ILocationManager LocationManager { get; }

        public Guid GetDocumentId() => documentId;

        public void SetDocumentId(Guid value) => documentId = value;

        public bool IsReportingWorkbook => documentId != Guid.Empty;

        /// <summary>
        /// A no-op.
        /// </summary>
        public void StoreVersion()
        {
        }

        public IWorksheetClient GetActiveWorksheetClient() => ActiveSheet;

        /// <summary>
        /// Sheets whose id was never set all match Guid.Empty, so a lookup by the empty id returns
        /// the first of them; an unknown id gives null.
        /// </summary>
        public IWorksheetClient GetWorksheetClient(Guid sheetKey) => Sheets.FirstOrDefault(s => s.GetSheetId() == sheetKey);

        public IWorksheetClient GetWorksheetClient(string sheetName) => Sheets.FirstOrDefault(s => s.SheetName == sheetName);

        public IEnumerable<IWorksheetClient> WorksheetClients => Sheets;

        public bool ContainsWorksheet(Guid sheetKey) => GetWorksheetClient(sheetKey) != null;

        public Identity Identity => throw new NotSupportedException();
        public object TopLevelWindow => throw new NotSupportedException();
        public IntPtr WindowHandle => throw new NotSupportedException();
        public bool IsLatestVersion => throw new NotSupportedException();
        public int CurrentVersion => throw new NotSupportedException();
        public int CurrentRevision => throw new NotSupportedException();
        public void UpdateVersion() => throw new NotSupportedException();
        public void SelectLocation(string sheet) => throw new NotSupportedException();
        public void SelectLocation(string sheet, CellAddress address) => throw new NotSupportedException();
        public void SelectLocation(Guid sheetKey, CellAddress address) => throw new NotSupportedException();
        public IDialogClient DialogClient => throw new NotSupportedException();
        public IXmlDataStoreClient<T> GetXmlDataStoreClient<T>() where T : class, IXmlSerializable, new() => throw new NotSupportedException();
        public IXmlDataStoreClient<T> GetXmlDataStoreClient<T>(Guid sheetKey) where T : class, IXmlSerializable, new() => throw new NotSupportedException();
        public IElementSelectionClient GetPartElementSelectionClient(DataSession dataSession, string viewTitle, DateTime reportDate, IEnumerable<ILocationInfo> locationsInfo, IEnumerable<EntityIdentity> orderedSelectedEntities) => throw new NotSupportedException();
        public Task<IWorksheetClient> TryGetWorksheetClient(Guid sheetKey, TimeSpan timeout) => throw new NotSupportedException();
        public bool IsEditable => throw new NotSupportedException();
        public bool IsStructureProtected => throw new NotSupportedException();
        public bool IsAnyLocationMapProtected => throw new NotSupportedException();
        public IEnumerable<LocationCategory> LocationCategories => throw new NotSupportedException();
        public bool IsDirty => throw new NotSupportedException();
        public IEnumerable<string> SelectedSheetNames => throw new NotSupportedException();
        public IEnumerable<IWorksheetClient> SelectedWorksheetClients => throw new NotSupportedException();
        public IEnumerable<string> AllVisibleWorksheetNames => throw new NotSupportedException();
        public IEnumerable<string> AllVisibleSheetNames => throw new NotSupportedException();
        public int CountOfSheetsSelected => throw new NotSupportedException();
        public string GetDocumentPropertyValue(string propertyName) => throw new NotSupportedException();
        public string GetXmlPropertyValue(string propertyName) => throw new NotSupportedException();
        public bool ContainsXmlProperty(string propertyName) => throw new NotSupportedException();
        public void SetDocumentProperty(string propertyName, string value) => throw new NotSupportedException();
        public void InitializeLocationMap() => throw new NotSupportedException();
        public void DeleteLocationMap(LocationCategory category) => throw new NotSupportedException();
        public void ClearDirtyFlag() => throw new NotSupportedException();
        public void SelectLocation(ILocationInfo locationInfo) => throw new NotSupportedException();
        public void SelectRegion(ILocationInfo firstLocation, ILocationInfo lastLocation) => throw new NotSupportedException();
        public void Activate() => throw new NotSupportedException();
        public WorkbookRuntimeInfo RetrieveWorkbookInfo() => throw new NotSupportedException();
        public string GetColumnName(int column) => throw new NotSupportedException();
        public string GetUniqueSheetName(string proposedName) => throw new NotSupportedException();
        public void CreateLocationMaps() => throw new NotSupportedException();
        public void InitializeForContentLoading() => throw new NotSupportedException();
    }

    /// <summary>
    /// Test worksheet of <see cref="MemoryWorkbookClient"/>: a sheet becomes a reporting sheet when
    /// its id is set; rows inserted after row r move the references below r down.
    /// </summary>
    internal sealed class MemoryWorksheetClient : IWorksheetClient
    {
        private readonly MemoryWorkbookClient workbook;
        /// <summary>
        /// Guid.Empty until set; it also keys this sheet's references in the store.
        /// </summary>
        private Guid sheetId;

        public MemoryWorksheetClient(MemoryWorkbookClient workbook, string sheetName)
        {
            this.workbook = workbook;
            SheetName = sheetName;
        }

        public string SheetName { get; set; }

        public bool IsReportingSheet => sheetId != Guid.Empty;

        public Guid GetSheetId() => sheetId;

        public void SetSheetId(Guid value) => sheetId = value;

        /// <summary>
        /// Adds one to the base row before passing it on: for baseRow 2 and count 1 the store gets
        /// row 3 and count 1, under this sheet's current id.
        /// </summary>
        public void InsertRows(int baseRow, int count) => workbook.References.InsertRows(workbook.FullName, sheetId, baseRow + 1, count);

        /// <summary>Inserts rows at the location's row, moving it and the rows below down.</summary>
        public bool InsertRowsOrColumns(ILocationInfo location, int count, bool fillFormulas)
        {
            // Subtracting one undoes the shift in InsertRows: a location at row 2 calls
            // InsertRows(1, count), and the store gets row 2, so the insert happens at the
            // location's own row.
            InsertRows(LocationHelper.GetCellAddress(location).Row - 1, count);
            // Returns true for every call; fillFormulas is not used.
            return true;
        }

        /// <summary>
        /// Reports the sheet as never protected.
        /// </summary>
        public bool IsProtected => false;

        /// <summary>
        /// Handlers are accepted and dropped, so subscribing works but the event is never raised.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged { add { } remove { } }
        public int Index => throw new NotSupportedException();
        public int MaximumNumberOfRows => throw new NotSupportedException();
        public int MaximumNumberOfColumns => throw new NotSupportedException();
        public int LastUsedRow => throw new NotSupportedException();
        public int LastUsedColumn => throw new NotSupportedException();
        public IFilterClient GetExcelFilterClient() => throw new NotSupportedException();
        public IGridPresenter GetExcelGridPresenter() => throw new NotSupportedException();
        public IGridValueProvider GetGridValueProvider(RangeInfo rangeInfo) => throw new NotSupportedException();
        public ILocationProvider WorksheetLocationProvider => throw new NotSupportedException();
        public string GetWorksheetProperty(string propertyName) => throw new NotSupportedException();
        public void Focus() => throw new NotSupportedException();
        public void SelectCell(int row, int column) => throw new NotSupportedException();
        public void SelectLocation(ILocationInfo locationInfo) => throw new NotSupportedException();
        public void SelectRegion(ILocationInfo first, ILocationInfo second) => throw new NotSupportedException();
        public void InsertColumns(int baseColumn, int count) => throw new NotSupportedException();
        public void Delete(IEnumerable<ILocationInfo> locations) => throw new NotSupportedException();
        public bool InsertRowsOrColumnsAfter(ILocationInfo location, int count, bool fillFormulas) => throw new NotSupportedException();
        public bool InsertRowsOrColumnsAfter(ILocationInfo location, int count) => throw new NotSupportedException();
        public void SetVisibility(IEnumerable<CellAddress> address, bool visible) => throw new NotSupportedException();
        public SheetType SheetType => throw new NotSupportedException();
        public IEnumerable<CellAddress> GetFormulaCells(IEnumerable<CellAddress> cellAddresses) => throw new NotSupportedException();
        public IEnumerable<CellAddress> GetFormulaCells(IEnumerable<CellAddress> cellAddresses, CancellationTokenSource cancellationTokenSource) => throw new NotSupportedException();
        public void SetWorksheetProperty(string propertyName, object value) => throw new NotSupportedException();
        public RowColumnRangeCollection<T> Sort<T>(RowColumnRangeCollection<T> ranges) where T : IEquatable<T> => throw new NotSupportedException();
        public int GetIndentLevel(CellAddress address) => throw new NotSupportedException();
        public void SetIndentLevel(IEnumerable<CellAddress> addresses, int indentLevel) => throw new NotSupportedException();
    }

    /// <summary>
    /// Test application client: every call returns null, so an action asking it for a worksheet
    /// client falls back to the workbook's.
    /// </summary>
    internal sealed class NullApplicationClient : RealProxy
    {
        /// <summary>
        /// Passing the interface type lets the transparent proxy be cast to
        /// ISpreadsheetApplicationClient.
        /// </summary>
        public NullApplicationClient() : base(typeof(ISpreadsheetApplicationClient))
        {
        }

        /// <summary>
        /// Each call gets a return message with a null return value, no out arguments and the
        /// caller's call context.
        /// </summary>
        public override IMessage Invoke(IMessage msg) =>
            new ReturnMessage(null, null, 0, ((IMethodCallMessage)msg).LogicalCallContext, (IMethodCallMessage)msg);
    }
}
