/*
 * Stores a sheet's nuggets in three lists, one each for row, column and cell positions, and keeps
 * them sorted so that lookups and inserts can use BinarySearch. AddPart and GetNugget pick the
 * list from the location's identity, and a sheet-level nugget is kept outside the lists. Row
 * nuggets sit at column 0 and column nuggets at row 0, which DeleteNugget relies on. The two Build
 * methods cross metadata row nuggets with column nuggets to derive cell sets, then apply cell
 * nuggets as overrides. Clone goes through the copy constructor, and CompareTo orders sheets by
 * key.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Location = ElvaVio.OfficeConnect.Locations.Location;

#endregion

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class DesignSheetInfo : BaseDesignSheetInfo, IComparable, ICloneable
    {
        #region Member Variables

        /// <summary>
        /// Each list must stay sorted by NuggetFolioCache's own comparison, because every
        /// BinarySearch here depends on it. Lists assigned through the public setters must already
        /// be in that order.
        /// </summary>
        private List<NuggetFolioCache> columnNuggets = new List<NuggetFolioCache>();

        private List<NuggetFolioCache> rowNuggets = new List<NuggetFolioCache>();
        private List<NuggetFolioCache> cellNuggets = new List<NuggetFolioCache>();

        /// <summary>
        /// Defaults to true; it is copied and compared with the other fields.
        /// </summary>
        private bool isSummaryRowOnBottom = true;
        private bool isSummaryColOnRight = true;

        #endregion

        #region Properties

        [System.Xml.Serialization.XmlArrayItem(typeof(NuggetFolioCache))]
        public List<NuggetFolioCache> ColumnNuggets
        {
            get { return columnNuggets; }
            set { columnNuggets = value; }
        }

        [System.Xml.Serialization.XmlArrayItem(typeof(NuggetFolioCache))]
        public List<NuggetFolioCache> RowNuggets
        {
            get { return rowNuggets; }
            set { rowNuggets = value; }
        }

        [System.Xml.Serialization.XmlArrayItem(typeof(NuggetFolioCache))]
        public List<NuggetFolioCache> CellNuggets
        {
            get { return cellNuggets; }
            set { cellNuggets = value; }
        }

        public bool IsSummaryRowOnBottom
        {
            get { return isSummaryRowOnBottom; }
            set { isSummaryRowOnBottom = value; }
        }

        public bool IsSummaryColOnRight
        {
            get { return isSummaryColOnRight; }
            set { isSummaryColOnRight = value; }
        }

        /// <summary>
        /// Kept outside the three lists. Only GetNugget, for a sheet location, and GetAllNfcs
        /// return it, and Nuggets, ClearParts and Equals ignore it.
        /// </summary>
        public NuggetFolioCache SheetLevelNuggetFolioCache { get; set; }

        #endregion

        #region Constructors

        public DesignSheetInfo()
            : base()
        {
        }

        public DesignSheetInfo(string name)
            : this()
        {
            savedName = name;
        }

        public DesignSheetInfo(Guid sheetKey)
            : this()
        {
            this.sheetKey = sheetKey;
        }

        /// <summary>
        /// The base constructor has already copied the shared fields; this one adds the three lists
        /// and the two summary flags.
        /// </summary>
        protected DesignSheetInfo(DesignSheetInfo copy)
            : base(copy)
        {
            RowNuggets = Utilities.CloneArrayList<NuggetFolioCache>(copy.RowNuggets);
            ColumnNuggets = Utilities.CloneArrayList<NuggetFolioCache>(copy.ColumnNuggets);
            CellNuggets = Utilities.CloneArrayList<NuggetFolioCache>(copy.CellNuggets);
            Criteria = copy.Criteria == null ? null : copy.Criteria.DeepClone() as ReportCriteria;
            isSummaryRowOnBottom = copy.isSummaryRowOnBottom;
            isSummaryColOnRight = copy.isSummaryColOnRight;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// BinarySearch returns the match index, or the bitwise complement of the insertion point.
        /// Example: with nuggets at rows 2, 5 and 9, adding row 7 returns -3, and ~(-3) = 2 inserts
        /// it before row 9. A match is replaced, so each position holds at most one nugget. The
        /// lock is on the list object, the same one GetNugget and GetFirstRowWithMetaData lock.
        /// </summary>
        private void AddNugget(List<NuggetFolioCache> nuggets, NuggetFolioCache nugget)
        {
            lock (nuggets)
            {
                int index = nuggets.BinarySearch(nugget);
                if (index < 0)
                {
                    // indicates nugget is not found.
                    nuggets.Insert(~index, nugget);
                }
                else
                {
                    nuggets[index] = nugget;
                }
            }
        }

        /// <summary>
        /// Always returns an empty sequence.
        /// </summary>
        public override IEnumerable<NuggetFolioCache> GetSortedNuggets()
        {
            return Enumerable.Empty<NuggetFolioCache>();
        }

        /// <summary>
        /// Takes the first metadata row nugget in list order, then scans the cell nuggets in list
        /// order for a metadata cell that comes before that row. Example: a metadata row nugget at
        /// row 10 and a metadata cell at row 4 give 4, but if the first metadata cell is at row 12
        /// the scan stops and 10 is returned.
        /// </summary>
        public override int GetFirstRowWithMetaData()
        {
            // Find the first row nugget in the CR with meta data
            Location firstNuggetLocation = null;
            lock (RowNuggets)
            {
                foreach (NuggetFolioCache nfc in RowNuggets)
                {
                    if (nfc.MyDataType == NuggetFolioCache.DataType.MetaData)
                    {
                        firstNuggetLocation = nfc.Location;
                        break;
                    }
                }
            }

            lock (CellNuggets)
            {
                // Find a cell nugget that's above the row nugget with meta data
                foreach (NuggetFolioCache nfc in CellNuggets)
                {
                    // The scan stops once it reaches the row of the metadata row nugget; a cell
                    // there or lower cannot come first.
                    if (firstNuggetLocation != null &&
                        nfc.Row >= LocationHelper.GetCellAddress(firstNuggetLocation).Row)
                    {
                        break;
                    }

                    if (nfc.MyDataType == NuggetFolioCache.DataType.MetaData)
                    {
                        firstNuggetLocation = nfc.Location;
                        break;
                    }
                }
            }

            return LocationHelper.GetCellAddress(firstNuggetLocation).Row;
        }

        /// <summary>
        /// Checks IsCell, then IsRow, then IsColumn. A row lookup uses only the address's Row, and
        /// a column lookup only its Column. Returns false when the key is none of the three or
        /// nothing is stored there.
        /// </summary>
        public override bool TryGetNFC(IRegionKey key, out NuggetFolioCache nfc)
        {
            nfc = null;

            if (key.IsCell)
            {
                nfc = GetCellNugget(key.MyCellAddress);
            }
            else if (key.IsRow)
            {
                nfc = GetRowNugget(key.MyCellAddress.Row);
            }
            else if (key.IsColumn)
            {
                nfc = GetColumnNugget(key.MyCellAddress.Column);
            }

            return nfc != null;
        }

        /// <summary>
        /// Throws on a null location. A sheet identity returns SheetLevelNuggetFolioCache, which
        /// may be null. A row, column or cell target searches its own list, and any other identity
        /// returns null.
        /// </summary>
        public override NuggetFolioCache GetNugget(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (location.LocationInfo.Identity == LocationInfo.SheetLocationInfoIdentity)
            {
                return SheetLevelNuggetFolioCache;
            }

            LocationInfoIdentity targetIdentity = LocationHelper.GetTargetLocationInfoIdentity(location);
            if (targetIdentity != null)
            {
                if (targetIdentity == LocationInfo.RowLocationInfoIdentity)
                {
                    return GetNugget(rowNuggets, location);
                }
                else if (targetIdentity == LocationInfo.ColumnLocationInfoIdentity)
                {
                    return GetNugget(columnNuggets, location);
                }
                else if (targetIdentity == LocationInfo.CellLocationInfoIdentity)
                {
                    return GetNugget(cellNuggets, location);
                }
            }

            return null;
        }

        #endregion

        #region Nugget Counts

        /// <summary>
        /// Derived from the lists, so it is not written to XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int ColumnNuggetCount
        {
            get { return ColumnNuggets.Count; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int RowNuggetCount
        {
            get { return RowNuggets.Count; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int CellNuggetCount
        {
            get { return CellNuggets.Count; }
        }

        #endregion

        public override NuggetFolioCache GetCellNugget(CellAddress cell)
        {
            return GetNugget(CellNuggets, cell);
        }

        /// <summary>
        /// Turns the address into a Location on this sheet's key, so the search compares the same
        /// way as the stored nuggets.
        /// </summary>
        private NuggetFolioCache GetNugget(List<NuggetFolioCache> nuggets, CellAddress cellAddress)
        {
            return GetNugget(nuggets, LocationHelper.GetLocation(null, this.SheetKey, cellAddress));
        }

        /// <summary>
        /// Builds a probe nugget for the location so BinarySearch can use the list's comparison. It
        /// returns the stored instance, never the probe, and null when nothing matches.
        /// </summary>
        private static NuggetFolioCache GetNugget(List<NuggetFolioCache> nuggets, Location location)
        {
            lock (nuggets)
            {
                var nfcToSearch = new NuggetFolioCache(location);
                int index = nuggets.BinarySearch(nfcToSearch);
                if (index >= 0)
                {
                    return nuggets[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Column nuggets are addressed with row 0, and row nuggets (GetRowNugget) with column 0.
        /// </summary>
        public override NuggetFolioCache GetColumnNugget(int column)
        {
            return GetNugget(ColumnNuggets, new CellAddress(0, column));
        }

        /// <summary>
        /// Yields lazily in cell, row, column order. Changing a list while the sequence is being
        /// enumerated makes the List enumerator throw InvalidOperationException.
        /// </summary>
        public override IEnumerable<NuggetFolioCache> Nuggets
        {
            get
            {
                if (cellNuggets != null)
                {
                    foreach (var n in cellNuggets)
                    {
                        yield return n;
                    }
                }

                if (rowNuggets != null)
                {
                    foreach (var n in rowNuggets)
                    {
                        yield return n;
                    }
                }

                if (columnNuggets != null)
                {
                    foreach (var n in columnNuggets)
                    {
                        yield return n;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the list from the address: column 0 means the row list, row 0 means the column
        /// list, anything else the cell list. An address with both at 0 goes to the row list.
        /// Remove matches with NuggetFolioCache.Equals and returns false if nothing was there.
        /// </summary>
        public override bool DeleteNugget(NuggetFolioCache nugget)
        {
            if (nugget == null)
            {
                throw new ArgumentNullException(nameof(nugget));
            }

            CellAddress cellAddress = LocationHelper.GetCellAddress(nugget.Location);
            if (cellAddress.Column == 0)
            {
                return rowNuggets.Remove(nugget);
            }
            else if (cellAddress.Row == 0)
            {
                return columnNuggets.Remove(nugget);
            }

            return cellNuggets.Remove(nugget);
        }

        public override NuggetFolioCache GetRowNugget(int row)
        {
            return GetNugget(RowNuggets, new CellAddress(row, 0));
        }

        public void AddColumnNugget(NuggetFolioCache nugget)
        {
            AddNugget(columnNuggets, nugget);
        }

        public void AddRowNugget(NuggetFolioCache nugget)
        {
            AddNugget(rowNuggets, nugget);
        }

        public void AddCellNugget(NuggetFolioCache nugget)
        {
            AddNugget(cellNuggets, nugget);
        }

        /// <summary>
        /// First, each metadata row nugget is paired with each metadata column nugget. The row's
        /// SuppressRounding wins unless it is Undefined, in which case the column's is used, and
        /// Yes adds the cell at (row, column). Then metadata cell nuggets override: Yes adds, No
        /// removes, other values leave the cell alone. Example: row 5 Undefined and column 3 Yes
        /// add (5,3), and a cell nugget at (5,3) with No removes it again. The HashSet drops
        /// duplicates, and the result replaces what SuppressRoundingForLocation reads.
        /// </summary>
        public void BuildAdditionalPropertiesCellAddressList()
        {
            var cellAddresses = new HashSet<CellAddress>();

            //Set Cross product nuggets
            foreach (NuggetFolioCache rowNfc in RowNuggets)
            {
                if (rowNfc.MyDataType != NuggetFolioCache.DataType.MetaData)
                {
                    continue;
                }

                foreach (NuggetFolioCache colNfc in ColumnNuggets)
                {
                    if (colNfc.MyDataType != NuggetFolioCache.DataType.MetaData)
                    {
                        continue;
                    }

                    AttributeValueType suppressRoundingAttributeValueType = AttributeValueType.Undefined;

                    if (rowNfc.MySuppressionAttributes != null)
                    {
                        suppressRoundingAttributeValueType = rowNfc.MySuppressionAttributes.SuppressRounding;
                    }
                    // The column is consulted only while the row value is still Undefined, so a
                    // row No blocks a column Yes.
                    if ((colNfc.MySuppressionAttributes != null) && (suppressRoundingAttributeValueType == AttributeValueType.Undefined))
                    {
                        suppressRoundingAttributeValueType = colNfc.MySuppressionAttributes.SuppressRounding;
                    }

                    if (suppressRoundingAttributeValueType == AttributeValueType.Yes)
                    {
                        var cellAddress =
                            new CellAddress(LocationHelper.GetCellAddress(rowNfc.Location).Row,
                                LocationHelper.GetCellAddress(colNfc.Location).Column);

                        cellAddresses.Add(cellAddress);
                    }
                }
            }

            // then override cell nuggets.
            foreach (NuggetFolioCache cellNfc in CellNuggets)
            {
                if (cellNfc.MyDataType != NuggetFolioCache.DataType.MetaData)
                {
                    continue;
                }

                if (cellNfc.MySuppressionAttributes == null)
                {
                    continue;
                }

                CellAddress cellAddress = LocationHelper.GetCellAddress(cellNfc.Location);

                switch (cellNfc.MySuppressionAttributes.SuppressRounding)
                {
                    case AttributeValueType.Yes:
                        {
                            cellAddresses.Add(cellAddress);
                            break;
                        }
                    case AttributeValueType.No:
                        {
                            cellAddresses.Remove(cellAddress);
                            break;
                        }
                }
            }

            SuppressRoundingCellAddresses = cellAddresses;
        }

        /// <summary>
        /// Crosses every row and column nugget whose type is not Value, a wider filter than the
        /// MetaData-only one above. It then lets cell nuggets add their position if it is not
        /// Value, or remove it if it is. The result is a sorted array of CellResult.
        /// </summary>
        public CellResult[] BuildMetaDataCellAddressList()
        {
            var arrayList = new ArrayList();
            // First get the cross product for the row and column meta data
            foreach (NuggetFolioCache rowNfc in RowNuggets.Where(n => n.MyDataType != NuggetFolioCache.DataType.Value))
            {
                foreach (NuggetFolioCache colNfc in ColumnNuggets.Where(n => n.MyDataType != NuggetFolioCache.DataType.Value))
                {
                    var cellResult = new CellResult(colNfc.Column, rowNfc.Row, 0, true);
                    arrayList.Add(cellResult);
                }
            }

            // Sort the results before inserting or removing cell nuggets
            arrayList.Sort();

            // BinarySearch needs the list sorted first, and inserting at the complement of a
            // missed index keeps it sorted. Example: a Value cell nugget at a crossed position
            // removes that entry.
            foreach (NuggetFolioCache cellNfc in CellNuggets)
            {
                if (cellNfc.MyDataType != NuggetFolioCache.DataType.Value)
                {
                    // Make sure the result exists
                    var cellResult = new CellResult(cellNfc.Column, cellNfc.Row, 0, true);

                    int index = arrayList.BinarySearch(cellResult);
                    if (index < 0)
                    {
                        // indicates cellResult is not found.
                        arrayList.Insert(~index, cellResult);
                    }
                }
                else
                {
                    // remove cell result if it exists
                    var cellResult = new CellResult(cellNfc.Column, cellNfc.Row, 0, true);

                    int index = arrayList.BinarySearch(cellResult);
                    if (index >= 0)
                    {
                        arrayList.RemoveAt(index);
                    }
                }
            }

            // ToArray with the element type builds a typed CellResult array rather than object[].
            return arrayList.ToArray(typeof (CellResult)) as CellResult[];
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Empties the three lists but leaves SheetLevelNuggetFolioCache as it is.
        /// </summary>
        public override void ClearParts()
        {
            rowNuggets.Clear();
            columnNuggets.Clear();
            cellNuggets.Clear();
        }

        /// <summary>
        /// The part must be a NuggetFolioCache, otherwise ArgumentException is thrown. Row, column
        /// and cell targets go to the matching sorted list, and any other or null identity throws
        /// InvalidOperationException.
        /// </summary>
        public override void AddPart(IReportPart reportPart)
        {
            if (reportPart == null)
            {
                throw new ArgumentNullException(nameof(reportPart));
            }

            var nugget = reportPart as NuggetFolioCache;
            if (nugget == null)
            {
                throw new ArgumentException("Invalid report definition type.", nameof(reportPart));
            }

            LocationInfoIdentity targetIdentity = LocationHelper.GetTargetLocationInfoIdentity(reportPart.Location);
            if (targetIdentity != null)
            {
                if (targetIdentity == LocationInfo.RowLocationInfoIdentity)
                {
                    AddRowNugget(nugget);
                    return;
                }
                else if (targetIdentity == LocationInfo.ColumnLocationInfoIdentity)
                {
                    AddColumnNugget(nugget);
                    return;
                }
                else if (targetIdentity == LocationInfo.CellLocationInfoIdentity)
                {
                    AddCellNugget(nugget);
                    return;
                }
            }

            throw new InvalidOperationException("Invalid location type.");
        }

        /// <summary>
        /// Runs the base comparison first, then the three lists and the summary flags;
        /// SheetLevelNuggetFolioCache is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var copy = obj as DesignSheetInfo;
            if (copy == null)
                return false;

            if (!Utilities.CheckEquals(ColumnNuggets, copy.ColumnNuggets))
                return false;
            if (!Utilities.CheckEquals(RowNuggets, copy.RowNuggets))
                return false;
            if (!Utilities.CheckEquals(CellNuggets, copy.CellNuggets))
                return false;
            if (isSummaryRowOnBottom != copy.isSummaryRowOnBottom)
                return false;
            if (isSummaryColOnRight != copy.isSummaryColOnRight)
                return false;

            return true;
        }

        #region IComparable Members

        /// <summary>
        /// Orders by SheetKey only, and throws ArgumentException for null or any other type. Two
        /// sheets with the same key compare as 0 even when Equals is false.
        /// </summary>
        public int CompareTo(object obj)
        {
            var dsi = obj as DesignSheetInfo;
            if (dsi == null)
            {
                throw new ArgumentException("Must have a DesignSheetInfo object type.");
            }

            return sheetKey.CompareTo(dsi.sheetKey);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The clone keeps the same SheetKey, so CompareTo between it and the source returns 0.
        /// </summary>
        public object Clone()
        {
            return new DesignSheetInfo(this);
        }

        #endregion

        /// <summary>
        /// Yields the sheet-level nugget first when it is set, then every list nugget in Nuggets
        /// order.
        /// </summary>
        public IEnumerable<NuggetFolioCache> GetAllNfcs()
        {
            if (SheetLevelNuggetFolioCache != null)
            {
                yield return SheetLevelNuggetFolioCache;
            }
            foreach (var n in Nuggets)
            {
                yield return n;
            }
        }
    }
}
