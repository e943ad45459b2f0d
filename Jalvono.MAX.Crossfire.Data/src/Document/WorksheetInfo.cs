/*
 * Holds one worksheet's design metadata as three Location-keyed lookups: header-row entries,
 * header-column entries and ordinary cell entries, each wrapping a NuggetFolioCache, plus one
 * sheet-level nugget. Addresses with row 0 are treated as column entries and those with column 0
 * as row entries; lookup, insertion and deletion all route through that split. XML serialization
 * goes through array properties that rebuild the lookups on set. A lazily built list of all
 * entries sorted by location backs GetSortedNuggets, and every mutation inside the class discards
 * it so the next read rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Data.Document
{
	[XmlRoot("ClientDesignSheetInfo")]
	public class WorksheetInfo : ClientDesignSheetInfo
	{
		[XmlElement("SCDL")]
		public SpreadsheetCellData[] SpreadsheetCellDataList {
			// The getter returns a fresh array of the current values on each read; the setter
			// replaces the whole lookup, so a null array leaves an empty one.
			get => HashCellDataCollection.Values.ToArray();
			set => HashCellDataCollection = InitializeLookup(value);
		}

		[XmlElement("SRDL")]
		public SpreadsheetCellData[] SpreadsheetRowDataList {
			get => HashRowDataCollection.Values.ToArray();
			set => HashRowDataCollection = InitializeLookup(value);
		}

		[XmlElement("SCODL")]
		public SpreadsheetCellData[] SpreadsheetColumnDataList {
			get => HashColumnDataCollection.Values.ToArray();
			set => HashColumnDataCollection = InitializeLookup(value);
		}

		/// <summary>
		/// Keyed by each entry's own Location, so one entry per location; SetSpreadSheetData
		/// overwrites any earlier entry at the same key.
		/// </summary>
		[XmlIgnore] public Dictionary<Location, SpreadsheetCellData> HashCellDataCollection { get; private set; } = new Dictionary<Location, SpreadsheetCellData>();
		[XmlIgnore] public Dictionary<Location, SpreadsheetCellData> HashRowDataCollection { get; private set; } = new Dictionary<Location, SpreadsheetCellData>();
		[XmlIgnore] public Dictionary<Location, SpreadsheetCellData> HashColumnDataCollection { get; private set; } = new Dictionary<Location, SpreadsheetCellData>();

		public NuggetFolioCache SheetLevelNuggetFolioCache { get; set; }

		public WorksheetInfo()
		{
			// The sheet-level cache sits at the sheet's key with an empty cell address, which is
			// what GetNugget matches through the sheet identity.
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(null, sheetKey, CellAddress.Empty));
		}

		// Copy constructor to create new report
		public WorksheetInfo(DesignSheetInfo serverSheet)
			: base(serverSheet)
		{
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(null, sheetKey, CellAddress.Empty));
		}

		public WorksheetInfo(string name)
			: base(name)
		{
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(null, sheetKey, CellAddress.Empty));
		}

		public WorksheetInfo(Guid sheetKey)
			: base(sheetKey)
		{
			// Uses the field rather than the parameter because the parameter shadows it.
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(null, this.sheetKey, CellAddress.Empty));
		}

		protected override void SetDirtyStatus(bool isDirty)
		{
			// The SheetLevelNuggetFolioCache will be saved with each of the row, column or cell data.
			foreach (var entry in HashRowDataCollection.Values)
				entry.IsDesignDirty = isDirty;
			foreach (var entry in HashColumnDataCollection.Values)
				entry.IsDesignDirty = isDirty;
			foreach (var entry in HashCellDataCollection.Values)
				entry.IsDesignDirty = isDirty;
		}

		/// <summary>
		/// ToDictionary throws on two entries with the same Location, so deserialized arrays must
		/// not repeat a location.
		/// </summary>
		static Dictionary<Location, SpreadsheetCellData> InitializeLookup(IEnumerable<SpreadsheetCellData> values)
		{
			if (values == null)
				return new Dictionary<Location, SpreadsheetCellData>();
			return values.ToDictionary(d => d.Location);
		}

		/// <summary>
		/// Produces an empty sheet under the new key: settings are copied, but no row, column or
		/// cell data, and the zeroed timestamp plus the folio-level dirty flag mark it as needing
		/// fresh data and a save.
		/// </summary>
		internal WorksheetInfo Copy(SheetInfo newSheetInfo)
		{
			var crossfireSheetInfo = new WorksheetInfo(newSheetInfo.SheetKey)
			{
				Name = newSheetInfo.SheetName,
				NodeLabelColumn = NodeLabelColumn,
				QueryDataTimeStamp = DateTime.MinValue,
				TaggingCrossTracksOn = TaggingCrossTracksOn,
				IsFolioLevelDirty = true
			};

			return crossfireSheetInfo;
		}

		/// <summary>
		/// Reports a change if the sheet-level cache or any single row, column or cell entry is
		/// design-dirty, stopping at the first hit.
		/// </summary>
		protected override Boolean HasChanges()
		{
			if (SheetLevelNuggetFolioCache != null && SheetLevelNuggetFolioCache.IsDesignDirty)
				return true;
			foreach (var entry in HashRowDataCollection.Values)
				if (entry.IsDesignDirty)
					return true;
			foreach (var entry in HashColumnDataCollection.Values)
				if (entry.IsDesignDirty)
					return true;
			foreach (var entry in HashCellDataCollection.Values)
				if (entry.IsDesignDirty)
					return true;
			return false;
		}

		public override NuggetFolioCache GetNugget(Location location)
		{
			if (location == null) throw new ArgumentNullException("location");
			// Sheet-level locations short-circuit to the single sheet nugget; anything else is
			// looked up by its target identity.
			if (location.LocationInfo.Identity == LocationInfo.SheetLocationInfoIdentity)
				return SheetLevelNuggetFolioCache;
			var cellData = GetSpreadsheetCellData(location);
			return cellData == null ? null : cellData.MyNuggetFolioCache;
		}

		public Boolean HasRowMetaData()
		{
			if (HashRowDataCollection != null && HashRowDataCollection.Count > 0)
				return true;
			return false;
		}

		public Boolean HasColumnMetaData()
		{
			if (HashColumnDataCollection != null && HashColumnDataCollection.Count > 0)
				return true;
			return false;
		}

		public SpreadsheetCellData GetSpreadsheetCellData(Location location)
		{
			if (location == null) throw new ArgumentNullException("location");

			SpreadsheetCellData cellData = null;
			// Only row, column and cell identities select a lookup; a null or any other identity
			// leaves the result null.
			Identity identity = LocationHelper.GetTargetLocationInfoIdentity(location);
			if (!(identity is null))
			{
				if (identity == LocationInfo.RowLocationInfoIdentity) HashRowDataCollection.TryGetValue(location, out cellData);
				else if (identity == LocationInfo.ColumnLocationInfoIdentity) HashColumnDataCollection.TryGetValue(location, out cellData);
				else if (identity == LocationInfo.CellLocationInfoIdentity) HashCellDataCollection.TryGetValue(location, out cellData);
			}

			return cellData;
		}

		/// <summary>
		/// Raises row and col to the largest row and column used by any entry that has a nugget, so
		/// the values the caller passes in act as a floor; row entries affect only row and column
		/// entries only col.
		/// </summary>
		void GetBoundary(ref int row, ref int col)
		{
			foreach (var cellData in HashCellDataCollection.Values.Where(a => a.MyNuggetFolioCache != null))
			{
				var cellAddr = LocationHelper.GetCellAddress(cellData.Location);
				row = Math.Max(row, cellAddr.Row);
				col = Math.Max(col, cellAddr.Column);
			}

			foreach (var cellData in HashRowDataCollection.Values.Where(a => a.MyNuggetFolioCache != null))
			{
				row = Math.Max(row, LocationHelper.GetCellAddress(cellData.Location).Row);
			}

			foreach (var cellData in HashColumnDataCollection.Values.Where(a => a.MyNuggetFolioCache != null))
			{
				col = Math.Max(col, LocationHelper.GetCellAddress(cellData.Location).Column);
			}
		}

		public IEnumerable<Location> DeleteSpreadsheetData(IEnumerable<Location> locations)
		{
			// The predicate deletes as it filters, and ToList runs it exactly once. A location
			// counts as deleted only when it had a nugget, the nugget was removed and no label
			// suppression depends on it; a nugget still used by a suppression is removed from its
			// lookup, but its Location is not handed to RemoveLocations.
			var deletedLocations = locations.Where(location =>
			{
				var cellData = GetSpreadsheetCellData(location);
				var nugget = cellData?.MyNuggetFolioCache;
				return nugget != null && DeleteNugget(nugget) && !IsLocationUsedInLabelSuppression(location);
			}).ToList();

			// remove any Location that no longer has a nugget
			if (deletedLocations.Count > 0)
			{
				LocationManager.Instance.RemoveLocations(deletedLocations);
			}

			// Runs even when nothing matched, so the sorted list is always rebuilt on next use.
			InvalidateSortedDataCache();
			return deletedLocations;
		}

		public void DeleteLabelSuppression(Location location)
		{
			var cellData = GetSpreadsheetCellData(location);
			var nugget = cellData?.MyNuggetFolioCache;
			DeleteLabelSuppression(nugget);
		}

		public void DeleteLabelSuppression(NuggetFolioCache nugget)
		{
			if (nugget?.HasLabelSuppression == true)
			{
				// Dependent rows that are also keys in the row lookup keep their Location; only
				// the rest are released before the suppression itself is dropped.
				var toDelete = nugget.MyLabelSuppression.DependentRows.Where(r => !IsLocationUsedInReportDefinition(r));
				if (toDelete.Any())
					LocationManager.Instance.RemoveLocations(toDelete);
				nugget.MyLabelSuppression = null;
			}
		}

		bool IsLocationUsedInLabelSuppression(Location location) => Nuggets.Any(n => n.HasLabelSuppression && n.MyLabelSuppression.ContainsDependentRow(location));
		bool IsLocationUsedInReportDefinition(Location location) => HashRowDataCollection.ContainsKey(location);

		public override int GetFirstRowWithMetaData()
		{
			// Each lookup contributes the first report-definition entry in its own enumeration
			// order; a missing match gives a null key.
			var firstRow = HashRowDataCollection.FirstOrDefault(p => p.Value.MyNuggetFolioCache != null && p.Value.MyNuggetFolioCache.MyDataType == NuggetFolioCache.DataType.REPORTDEFINITION).Key;
			var firstCell = HashCellDataCollection.FirstOrDefault(p => p.Value.MyNuggetFolioCache != null && p.Value.MyNuggetFolioCache.MyDataType == NuggetFolioCache.DataType.REPORTDEFINITION).Key;
			// For example, a row match at row 7 and a cell match at row 4 give 4; with no match in
			// either lookup the result is -1.
			if (firstRow == null && firstCell == null) return -1;
			if (firstRow == null) return LocationHelper.GetCellAddress(firstCell).Row;
			if (firstCell == null) return LocationHelper.GetCellAddress(firstRow).Row;
			return Math.Min(LocationHelper.GetCellAddress(firstCell).Row, LocationHelper.GetCellAddress(firstRow).Row);
		}

		public bool DeleteSpreadsheetData(CellAddress cellAddress)
		{
			return DeleteSpreadsheetData(LocationHelper.GetLocation(null, SheetKey, cellAddress));
		}
		
		public bool DeleteSpreadsheetData(Location location)
		{
			if (location == null) throw new ArgumentNullException("location");
			var deleted = DeleteSpreadsheetData(new[] { location });
			// Since only one location was passed, the result is true exactly when that location
			// came back as deleted.
			return deleted?.FirstOrDefault() == location;
		}

		public IEnumerable<ILocationInfo> DeleteSpreadsheetData(IEnumerable<ILocationInfo> locations)
		{
			// An empty sequence is rejected with the same exception as a null one.
			if (locations.IsNullOrEmpty()) throw new ArgumentNullException("locations");
			return DeleteSpreadsheetData(LocationManager.Instance.GetLocations(locations)).Select(l => l.LocationInfo);
		}

		/// <summary>
		/// Selects cells lying in any listed row or any listed column; for example, rows {2} and
		/// columns {5} match cells (2,3) and (7,5) but not (7,3). When both filters are null or
		/// empty nothing is returned, and as an iterator none of this runs until enumeration
		/// starts.
		/// </summary>
		public IEnumerable<SpreadsheetCellData> GetSpreadsheetCells(IEnumerable<int> rows, IEnumerable<int> columns)
		{
			var columnsSet = !columns.IsNullOrEmpty() ? new HashSet<int>(columns) : null;
			var rowsSet = !rows.IsNullOrEmpty() ? new HashSet<int>(rows) : null;
			if (columnsSet == null && rowsSet == null)
				yield break;

			foreach (var cellData in HashCellDataCollection.Values)
			{
				var cellAddr = LocationHelper.GetCellAddress(cellData.Location);
				if ((columnsSet?.Contains(cellAddr.Column) == true) || (rowsSet?.Contains(cellAddr.Row) == true))
					yield return cellData;
			}
		}

		/// <summary>
		/// Collects the distinct rows and columns of the given addresses, then yields the matching
		/// row entries followed by the matching column entries. Being an iterator, even the null
		/// check waits until enumeration.
		/// </summary>
		public IEnumerable<SpreadsheetCellData> GetSpreadsheetRowsAndColumns(IEnumerable<CellAddress> cells)
		{
			if (cells == null)
				throw new ArgumentNullException("cells");

			var columnsSet = new HashSet<Int32>();
			var rowsSet = new HashSet<Int32>();

			foreach (var cell in cells)
			{
				columnsSet.Add(cell.Column);
				rowsSet.Add(cell.Row);
			}

			if (rowsSet.Count > 0)
				foreach (var cellData in HashRowDataCollection.Values.Where(r => rowsSet.Contains(LocationHelper.GetCellAddress(r.Location).Row)))
					yield return cellData;
			if (columnsSet.Count > 0)
				foreach (var cellData in HashColumnDataCollection.Values.Where(c => columnsSet.Contains(LocationHelper.GetCellAddress(c.Location).Column)))
					yield return cellData;
		}

		public void SetSpreadSheetData(SpreadsheetCellData cellData)
		{
			var cellAddr = LocationHelper.GetCellAddress(cellData.Location);
			// Routing example: (0,4) is stored as column 4's entry, (3,0) as row 3's and (3,4) as
			// a cell; (0,0) takes the column path because the row test comes first.
			if (cellAddr.Row == 0)
				SetColumnData(cellData);
			else if (cellAddr.Column == 0)
				SetRowData(cellData);
			else
				SetCellData(cellData);
			InvalidateSortedDataCache();
		}

		public DesignSheetInfo GetServerDesignSheetInfo()
		{
			var serverSheet = new DesignSheetInfo();
			serverSheet.SheetKey = this.sheetKey;
			serverSheet.SavedName = this.savedName;
			serverSheet.NodeId = NodeId;
			serverSheet.QueryDataTimeStamp = this.QueryDataTimeStamp;

			var isSummaryOnBottom = true;
			// The flag is passed by reference and starts as true, which stays as the answer if the
			// call leaves it unchanged.
			DesignTemplate.GetSummaryRowPosInfo(serverSheet.SavedName, true, ref isSummaryOnBottom);
			serverSheet.IsSummaryRowOnBottom = isSummaryOnBottom;

			// The column query starts from the row answer, so that answer becomes its default.
			var isSummaryOnRight = isSummaryOnBottom;
			DesignTemplate.GetSummaryRowPosInfo(serverSheet.SavedName, false, ref isSummaryOnRight);
			serverSheet.IsSummaryColOnRight = isSummaryOnRight;

			serverSheet.RowsToHide = this.rowsToHide.CloneArray(typeof(int)) as int[];
			serverSheet.ColsToHide = this.colsToHide.CloneArray(typeof(int)) as int[];
			serverSheet.NodeLabelColumn = this.nodeLabelColumn;
			serverSheet.Criteria = Criteria?.DeepClone() as ReportCriteria;

			// set nuggetfoliocollection in serverSheet
			serverSheet.SheetLevelNuggetFolioCache = SheetLevelNuggetFolioCache;
			foreach (var cellData in HashRowDataCollection.Values)
			{
				var nugget = cellData.MyNuggetFolioCache;
				serverSheet.AddRowNugget(nugget);
			}

			foreach (var cellData in HashColumnDataCollection.Values)
			{
				var nugget = cellData.MyNuggetFolioCache;
				serverSheet.AddColumnNugget(nugget);
			}

			foreach (var cellData in HashCellDataCollection.Values)
			{
				var nugget = cellData.MyNuggetFolioCache;
				serverSheet.AddCellNugget(nugget);
			}

			return serverSheet;
		}

		public override NuggetFolioCache GetColumnNugget(int column)
		{
			return GetSpreadSheetColumn(column)?.MyNuggetFolioCache;
		}

		/// <summary>
		/// Enumerates row, then column, then cell nuggets in dictionary order, unsorted;
		/// GetSortedNuggets gives location order.
		/// </summary>
		public override IEnumerable<NuggetFolioCache> Nuggets {
			get {
				if (HashRowDataCollection != null)
					foreach (var cellData in HashRowDataCollection.Values)
						yield return cellData.MyNuggetFolioCache;
				if (HashColumnDataCollection != null)
					foreach (var cellData in HashColumnDataCollection.Values)
						yield return cellData.MyNuggetFolioCache;
				if (HashCellDataCollection != null)
					foreach (var cellData in HashCellDataCollection.Values)
						yield return cellData.MyNuggetFolioCache;
			}
		}

		public override void Invalidate()
		{
			InvalidateSortedDataCache();
		}

		public override void ClearParts()
		{
			ClearAllNuggets();
		}

		/// <summary>
		/// Only the row, column and cell lookups are emptied; the sheet-level nugget is kept.
		/// </summary>
		public void ClearAllNuggets()
		{
			HashRowDataCollection.Clear();
			HashColumnDataCollection.Clear();
			HashCellDataCollection.Clear();
			InvalidateSortedDataCache();
		}

		public override IEnumerable<NuggetFolioCache> SheetNuggets {
			get {
				if (SheetLevelNuggetFolioCache != null)
					yield return SheetLevelNuggetFolioCache;
			}
		}

		public bool TryGetSpreadsheetData(Int32 row, Int32 column, out SpreadsheetCellData cellData)
		{
			// Goes through the CellAddress overload, so row 0 or column 0 addresses find header
			// entries rather than cells.
			cellData = this.GetSpreadsheetCellData(new CellAddress(row, column));
			return cellData != null;
		}

		public bool TryGetSpreadsheetData(SelectionInfo si, out SpreadsheetCellData cellData)
		{
			cellData = GetSpreadsheetCellData(si.Address);
			return cellData != null;
		}

		public bool TryGetSpreadsheetData(out List<SpreadsheetCellData> retList)
		{
			// ToList always returns a list, so this reports true even when there are no cell
			// entries, and it covers cell entries only.
			retList = HashCellDataCollection.Values.ToList();
			return retList != null;
		}

		public bool TryGetCellData(CellAddress cellAddress, out SpreadsheetCellData cellData)
		{
			cellData = GetSpreadSheetCell(cellAddress);
			return cellData != null;
		}

		public bool TryGetRowData(int row, out SpreadsheetCellData rowData)
		{
			rowData = GetSpreadSheetRow(row);
			return rowData != null;
		}

		public bool TryGetColumnData(int col, out SpreadsheetCellData colData)
		{
			colData = GetSpreadSheetColumn(col);
			return colData != null;
		}

		/// <summary>
		/// True only when an entry exists at the address and its nugget has exactly the requested
		/// data type.
		/// </summary>
		public Boolean HasMetaData(int row, int col, NuggetFolioCache.DataType dataType)
		{
			SpreadsheetCellData cellData;
			if (!this.TryGetSpreadsheetData(row, col, out cellData))
				return false;
			var nfc = cellData.MyNuggetFolioCache;
			if (nfc == null || (nfc.MyDataType != dataType))
				return false;
			return true;
		}

		public override Boolean TryGetNFC(IRegionKey key, out NuggetFolioCache nfc)
		{
			nfc = null;

			SpreadsheetCellData cellData = null;
			// The key's address follows the same row 0 / column 0 routing as
			// TryGetSpreadsheetData.
			if (TryGetSpreadsheetData(key.MyCellAddress.Row, key.MyCellAddress.Column, out cellData))
				nfc = cellData.MyNuggetFolioCache;

			return (nfc != null);
		}

		public override void AddPart(IReportPart reportPart)
		{
			if (reportPart == null) throw new ArgumentNullException("reportPart");
			var nugget = reportPart as NuggetFolioCache;
			if (nugget == null) throw new ArgumentException("Invalid report part type.", "reportPart");
			// Each nugget gets a new wrapper and is filed by its location, replacing any entry
			// already there.
			SetSpreadSheetData(new SpreadsheetCellData(nugget));
		}

		/// <summary>
		/// Orders entries by LocationComparer, with a null entry sorting before any non-null one
		/// and two nulls equal.
		/// </summary>
		static readonly Comparer<SpreadsheetCellData> spreadSheetCellDataLocationComparer = Comparer<SpreadsheetCellData>.Create((x, y) => ReferenceEquals(x, y) ? 0 : x == null && y == null ? 0 : x != null && y != null ? LocationComparer.Instance.Compare(x.Location, y.Location) : x == null ? -1 : 1);
		/// <summary>
		/// Replaced rather than cleared on invalidation, so a fresh Lazy signals that the sorted
		/// list must be rebuilt.
		/// </summary>
		Lazy<List<SpreadsheetCellData>> sortedData = new Lazy<List<SpreadsheetCellData>>();

		public override IEnumerable<NuggetFolioCache> GetSortedNuggets()
		{
			// in the first call to the function, merge all the SpreadsheetCellData (that contains nuggets) and sort by location
			// subsequent calls return the same list. 
			var data = GetSortedSpreadsheetCellData();
			return data?.Select(s => s.MyNuggetFolioCache);
		}

		public override bool DeleteNugget(NuggetFolioCache nugget)
		{
			if (nugget == null) throw new ArgumentNullException("nugget");
			// Column 0 is tested first here, so a (0,0) location is removed from the row lookup.
			var cellAddress = LocationHelper.GetCellAddress(nugget.Location);
			if (cellAddress.Column == 0) return HashRowDataCollection.Remove(nugget.Location);
			if (cellAddress.Row == 0) return HashColumnDataCollection.Remove(nugget.Location);
			return HashCellDataCollection.Remove(nugget.Location);
		}

		public override NuggetFolioCache GetRowNugget(int row)
		{
			return GetSpreadSheetRow(row)?.MyNuggetFolioCache;
		}

		public override NuggetFolioCache GetCellNugget(CellAddress cell)
		{
			return GetSpreadsheetCellData(cell)?.MyNuggetFolioCache;
		}

		/// <summary>
		/// Same row-or-column selection as GetSpreadsheetCells, projected to nugget objects.
		/// </summary>
		public IEnumerable<NuggetFolioCache> GetCellNuggets(IEnumerable<int> rows, IEnumerable<int> columns)
		{
			var cellData = GetSpreadsheetCells(rows, columns);
			return cellData?.Select(d => d.MyNuggetFolioCache);
		}

		SpreadsheetCellData GetSpreadsheetCellData(CellAddress cell)
		{
			if (cell.Row == 0)
				return GetSpreadSheetColumn(cell.Column);
			if (cell.Column == 0)
				return GetSpreadSheetRow(cell.Row);
			return GetSpreadSheetCell(cell);
		}

		/// <summary>
		/// Swapping in a new Lazy makes IsValueCreated false, so the next sorted read rebuilds from
		/// all three lookups.
		/// </summary>
		void InvalidateSortedDataCache() => sortedData = new Lazy<List<SpreadsheetCellData>>();

		IEnumerable<SpreadsheetCellData> GetSortedSpreadsheetCellData()
		{
			// The first Value access creates an empty list; it is then filled from rows, columns
			// and cells and sorted once, and later calls return that same list until it is
			// invalidated.
			if (!sortedData.IsValueCreated)
			{
				sortedData.Value.AddRange(HashRowDataCollection.Values);
				sortedData.Value.AddRange(HashColumnDataCollection.Values);
				sortedData.Value.AddRange(HashCellDataCollection.Values);
				sortedData.Value.Sort(spreadSheetCellDataLocationComparer);
			}

			return sortedData.Value;
		}

		/// <summary>
		/// Keeps an already built sorted list in step without a full rebuild: inserts go at the
		/// binary-search position, where a negative result is complemented into the insertion
		/// index, and removals drop the found index. When the list has not been built yet there is
		/// nothing to update.
		/// </summary>
		void MaintainSortedNuggets(IEnumerable<SpreadsheetCellData> sheetData, bool isInsert)
		{
			if (!sortedData.IsValueCreated)
				return;
			foreach (var cellData in sheetData)
			{
				var idx = sortedData.Value.BinarySearch(cellData, spreadSheetCellDataLocationComparer);
				if (isInsert)
				{
					if (idx < 0) idx = ~idx;
					sortedData.Value.Insert(idx, cellData);
				}
				else
				{
					sortedData.Value.RemoveAt(idx);
				}
			}
		}

		SpreadsheetCellData GetSpreadSheetCell(CellAddress cellAddress)
		{
			HashCellDataCollection.TryGetValue(LocationHelper.GetLocation(null, SheetKey, cellAddress), out var retData);
			return retData;
		}

		SpreadsheetCellData GetSpreadSheetColumn(int column)
		{
			SpreadsheetCellData retData = null;
			// Column entries live at row 0 of their column, matching the routing in
			// SetSpreadSheetData.
			HashColumnDataCollection.TryGetValue(LocationHelper.GetLocation(null, SheetKey, 0, column), out retData);
			return retData;
		}

		SpreadsheetCellData GetSpreadSheetRow(int row)
		{
			// Row entries live at column 0 of their row.
			HashRowDataCollection.TryGetValue(LocationHelper.GetLocation(null, SheetKey, row, 0), out var retData);
			return retData;
		}

		void SetCellData(SpreadsheetCellData cellData)
		{
			// Each setter locks the dictionary it writes to, so concurrent writers to the same
			// lookup are serialized.
			lock (HashCellDataCollection)
				HashCellDataCollection[cellData.Location] = cellData;
		}

		void SetRowData(SpreadsheetCellData rowData)
		{
			lock (HashRowDataCollection)
				HashRowDataCollection[rowData.Location] = rowData;
		}

		void SetColumnData(SpreadsheetCellData colData)
		{
			lock (HashColumnDataCollection)
				HashColumnDataCollection[colData.Location] = colData;
		}
	}
}
