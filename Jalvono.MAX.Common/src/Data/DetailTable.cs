/*
 * Holds markup for a table-shaped detail block at four levels: one block-level cache in
 * myNuggetFolioCache, plus row, column and cell caches in three dictionaries keyed by CellAddress.
 * A row key is (row, 0), a column key is (0, column) and a cell key is (row, column). Lookups,
 * sets and removals route by index: both indices positive means a cell, only the row positive
 * means a row, only the column positive means a column, and anything else means the block itself.
 * Neither serializer writes the dictionaries directly; they travel as arrays and are rebuilt from
 * each cache's stored Row and Column, so the write paths call UpdateLocation to keep that stored
 * position equal to the key. Sheet edits shift or orphan entries through the insert and delete
 * handlers, which visit keys in a set order so that moved caches do not collide.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.DataModel.Tagging;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Binary serialization skips the three markup dictionaries, which are marked NonSerialized;
    /// their contents are carried by the binarySerializationOnly arrays that the serialization
    /// callbacks below fill and empty.
    /// </summary>
    [Serializable]
    public class DetailTable : DetailBlock
    {
        /// <summary>
        /// Dictionary of column markup, where the key is the column index and value is cached info for the column.
        /// </summary>
        [NonSerialized]
        protected Dictionary<CellAddress, DocumentNuggetFolioCache> Columns = new Dictionary<CellAddress, DocumentNuggetFolioCache>(0);

        /// <summary>
        /// Dictionary of row markup, where the key is the row index and value is cached info for the row.
        /// </summary>
        [NonSerialized]
        protected Dictionary<CellAddress, DocumentNuggetFolioCache> Rows = new Dictionary<CellAddress, DocumentNuggetFolioCache>(0);

        /// <summary>
        /// Dictionary of cell markup, where the key is the row/column index and value is cached info for the row/column.
        /// </summary>
        [NonSerialized]
        protected Dictionary<CellAddress, DocumentNuggetFolioCache> Cells = new Dictionary<CellAddress, DocumentNuggetFolioCache>(0);

        /// <summary>
        /// Filled only between OnSerializingMethod and OnSerializedMethod, and read once in
        /// OnDeserializedMethod; at all other times it is null. It lets the binary serializer write
        /// the row caches even though Rows itself is NonSerialized.
        /// </summary>
        DocumentNuggetFolioCache[] binarySerializationOnlyRowNFCS = null;
        /// <summary>
        /// Column counterpart of the row array above, with the same lifetime.
        /// </summary>
        DocumentNuggetFolioCache[] binarySerializationOnlyColNFCS = null;
        /// <summary>
        /// Cell counterpart of the row array above, with the same lifetime.
        /// </summary>
        DocumentNuggetFolioCache[] binarySerializationOnlyCellNFCS = null;

        /// <summary>
        /// Alias for the Columns field. Assigning through it replaces the dictionary reference
        /// itself, so the XML list property and every lookup then use the new dictionary.
        /// </summary>
        [XmlIgnore]
        protected Dictionary<CellAddress, DocumentNuggetFolioCache> ColNFCs
        {
            get
            {
                return Columns;
            }
            set
            {
                Columns = value;
            }
        }

        /// <summary>
        /// Provides a simple array of nuggetfoliocaches for column markups for serialization of this class to an xml file.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DocumentNuggetFolioCache[] XmlSerializedColumnList
        {
            // Before each cache goes into the array, UpdateLocation(ca) writes its dictionary key
            // into it, because the setter rebuilds keys only from nfc.Column. Example: a cache
            // stored under (0, 4) leaves here with Column 4 and is keyed (0, 4) again on load. The
            // array holds the same instances as the dictionary, not copies.
            get
            {
                var list = new DocumentNuggetFolioCache[Columns.Count];
                int i = 0;
                foreach (var ca in Columns.Keys)
                {
                    var nfc = Columns[ca];
                    nfc.UpdateLocation(ca);
                    list[i++] = nfc;
                }
                return list;
            }
            // Clears first, so loading replaces the current entries instead of merging with them.
            // Each key is rebuilt as (0, Column) and the cache's Row is ignored; two caches with
            // the same Column make Dictionary.Add throw.
            set
            {
                Columns.Clear();
                foreach (var nfc in value)
                {
                    Columns.Add(new CellAddress(0, nfc.Column), nfc);
                }
            }
        }

        [XmlIgnore]
        protected Dictionary<CellAddress, DocumentNuggetFolioCache> RowNFCs
        {
            get
            {
                return Rows;
            }
            set
            {
                Rows = value;
            }
        }

        /// <summary>
        /// Provides a simple array of nuggetfoliocaches for row markups for serialization of this class to an xml file. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DocumentNuggetFolioCache[] XmlSerializedRowList
        {
            // Same pattern as the column list: each cache is stamped with its key, so the stored
            // Row survives the round trip.
            get
            {
                var list = new DocumentNuggetFolioCache[Rows.Count];
                int i = 0;
                foreach (var ca in Rows.Keys)
                {
                    var nfc = Rows[ca];
                    nfc.UpdateLocation(ca);
                    list[i++] = nfc;
                }

                return list;
            }
            // Rebuilds keys as (Row, 0) from each cache's stored Row. A repeated Row makes Add
            // throw, and any stored Column plays no part in the key.
            set
            {
                Rows.Clear();
                foreach (DocumentNuggetFolioCache nfc in value)
                {
                    Rows.Add(new CellAddress(nfc.Row,0), nfc);
                }
            }
        }

        [XmlIgnore]
        protected Dictionary<CellAddress, DocumentNuggetFolioCache> CellNFCs
        {
            get
            {
                return Cells;
            }
            set
            {
                Cells = value;
            }
        }

        /// <summary>
        /// Provides a simple array of nuggetfoliocaches for cell markups for serialization of this class to an xml file. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DocumentNuggetFolioCache[] XmlSerializedCellList
        {
            // Stamps both coordinates from the key, since the setter needs Row and Column to
            // rebuild a cell key.
            get
            {
                var list = new DocumentNuggetFolioCache[Cells.Count];
                int i = 0;
                foreach (var ca in Cells.Keys)
                {
                    var nfc = Cells[ca];
                    nfc.UpdateLocation(ca);
                    list[i++] = nfc;
                }

                return list;
            }
            // Clears, then keys each cache as (Row, Column); a duplicate coordinate pair makes Add
            // throw.
            set
            {
                Cells.Clear();
                foreach (DocumentNuggetFolioCache nfc in value)
                {
                    Cells.Add(new CellAddress(nfc.Row, nfc.Column), nfc);
                }
            }
        }

        public override DocumentNuggetFolioCache MyNuggetFolioCache
        {
            // Indices (0, 0) fall through to the block branch of TryGetNuggetFolioCache, so this
            // reads myNuggetFolioCache. Only when that is null does it defer to the base property.
            get 
            { 
                DocumentNuggetFolioCache nfc = null;
                TryGetNuggetFolioCache(0, 0, out nfc);
                if (nfc != null)
                {
                    return nfc;
                }

                // This can happen when someone reverts an entire sheet and we bring over blocks that contain markup.
                // If the user doesn't enable "Show Detailed Markup", we don't know about it, so fall back to the block markup.
                return base.MyNuggetFolioCache; 
            }
            // Setting goes straight to the base property; the row, column and cell dictionaries
            // are not touched.
            set { base.MyNuggetFolioCache = value; }
        }

        // Provides a read-only collection of all NFCs stored in the cells, rows and columns collections of this DetailTable.
        [XmlIgnore]
        public ReadOnlyCollection<DocumentNuggetFolioCache> AllNFCs
        {
            // Builds a new list on each read, in the order cells, rows, columns; the block-level
            // cache is not included. The wrapper blocks adding or removing entries, but the caches
            // in it are the live instances.
            get
            {
                var all = new List<DocumentNuggetFolioCache>();

                all.AddRange(CellNFCs.Values);
                all.AddRange(RowNFCs.Values);
                all.AddRange(ColNFCs.Values);

                return new ReadOnlyCollection<DocumentNuggetFolioCache>(all);
            }
        }

        /// <summary>
        /// Runs before the binary formatter writes the object. Each cache is stamped with its key
        /// first because OnDeserializedMethod rebuilds keys from Row and Column alone.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            foreach (CellAddress ca in Rows.Keys)
            {
                var nfc = Rows[ca];
                nfc.UpdateLocation(ca);
            }
            foreach (CellAddress ca in Columns.Keys)
            {
                var nfc = Columns[ca];
                nfc.UpdateLocation(ca);
            }
            foreach (CellAddress ca in Cells.Keys)
            {
                var nfc = Cells[ca];
                nfc.UpdateLocation(ca);
            }

            // Snapshots the values into arrays; without this, the NonSerialized dictionaries would
            // be lost from the binary stream.
            binarySerializationOnlyRowNFCS = new List<DocumentNuggetFolioCache>(Rows.Values).ToArray();
            binarySerializationOnlyColNFCS = new List<DocumentNuggetFolioCache>(Columns.Values).ToArray();
            binarySerializationOnlyCellNFCS = new List<DocumentNuggetFolioCache>(Cells.Values).ToArray();
        }

        /// <summary>
        /// After writing, nulls the snapshot arrays, so they hold values only while serialization
        /// is running.
        /// </summary>
        [OnSerialized]
        internal void OnSerializedMethod(StreamingContext context)
        {
            binarySerializationOnlyRowNFCS = null;
            binarySerializationOnlyColNFCS = null;
            binarySerializationOnlyCellNFCS = null;
        }

        /// <summary>
        /// The binary formatter runs neither constructors nor field initializers, so the
        /// NonSerialized dictionaries are null at this point and must be created before they are
        /// refilled.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            Rows = new Dictionary<CellAddress, DocumentNuggetFolioCache>();
            // A null array leaves the dictionary empty instead of failing.
            if (binarySerializationOnlyRowNFCS != null)
            {
                foreach (DocumentNuggetFolioCache nfc in binarySerializationOnlyRowNFCS)
                {
                    // Keys are rebuilt from the stamped Row as (Row, 0); the column part of a row
                    // key is always 0.
                    Rows.Add(new CellAddress(nfc.Row, 0), nfc);
                }
            }

            Columns = new Dictionary<CellAddress, DocumentNuggetFolioCache>();
            if (binarySerializationOnlyColNFCS != null)
            {
                foreach (DocumentNuggetFolioCache nfc in binarySerializationOnlyColNFCS)
                {
                    Columns.Add(new CellAddress(0, nfc.Column), nfc);
                }
            }

            Cells = new Dictionary<CellAddress, DocumentNuggetFolioCache>();
            if (binarySerializationOnlyCellNFCS != null)
            {
                foreach (DocumentNuggetFolioCache nfc in binarySerializationOnlyCellNFCS)
                {
                    Cells.Add(new CellAddress(nfc.Row, nfc.Column), nfc);
                }
            }

            // The arrays are cleared once consumed, which leaves the dictionaries as the only
            // store.
            binarySerializationOnlyRowNFCS = null;
            binarySerializationOnlyColNFCS = null;
            binarySerializationOnlyCellNFCS = null;
        }

        public DetailTable()
            : base()
        {
        }

        /// <summary>
        /// Sets only the block-level cache; the row, column and cell dictionaries start empty from
        /// their initializers.
        /// </summary>
        public DetailTable(DocumentNuggetFolioCache nfc)
            : base()
        {
            myNuggetFolioCache = nfc;
        }

        /// <summary>
        /// Each cache, including the block-level one when present, is recreated through the
        /// DocumentNuggetFolioCache copy constructor. The new table therefore holds new cache
        /// objects under the same keys. Only the block cache and the three dictionaries are copied
        /// in this constructor.
        /// </summary>
        public DetailTable(DetailTable copy)
            : base()
        {
            if (copy.myNuggetFolioCache != null)
            {
                myNuggetFolioCache = new DocumentNuggetFolioCache(copy.myNuggetFolioCache);
            }

            foreach (CellAddress ca in copy.Rows.Keys)
            {

                this.Rows.Add(ca, new DocumentNuggetFolioCache(copy.Rows[ca]));
            }

            foreach (CellAddress ca in copy.Columns.Keys)
            {
                this.Columns.Add(ca, new DocumentNuggetFolioCache(copy.Columns[ca]));
            }

            foreach (CellAddress ca in copy.Cells.Keys)
            {
                this.Cells.Add(ca, new DocumentNuggetFolioCache(copy.Cells[ca]));
            }
        }

        /// <summary>
        /// Returns a new DetailTable built by the copy constructor, so its caches are separate
        /// instances from this table's.
        /// </summary>
        public override DetailBlock Clone()
        {
            return new DetailTable(this);
        }

        /// <summary>
        /// Returns false, with no change, when the key names another block. Otherwise a non-empty
        /// address is routed by index through SetNuggetFolioCache(int, int, ...), where a null
        /// cache means removal. The result is then true, even if that call removed nothing.
        /// </summary>
        public override bool SetNuggetFolioCache(DetailBlockKey blockKey, DocumentNuggetFolioCache nfc)
        {
            //if the block id is not the same, then it doesn't belong here.
            if (blockKey.DetailBlockId != this.BlockId)
            {
                return false;
            }

            if (!blockKey.DetailCellAddress.IsEmpty)
            {
                SetNuggetFolioCache(blockKey.DetailCellAddress.Row, blockKey.DetailCellAddress.Column, nfc);
            }
            else if (blockKey.DetailBlockId == BlockId)
            {
                // The block-level cache is assigned as given. Unlike the per-index path, there is
                // no clone, no Id carry-over and no UpdateLocation.
                this.myNuggetFolioCache = nfc;
            }

            return true;
        }

        public override bool TryGetNuggetFolioCache(DetailBlockKey blockKey, out DocumentNuggetFolioCache nfc)
        {
            nfc = null;

            // A non-empty address takes priority over the block id. The address is looked up
            // only when DetailBlockId matches this block.
            if (!blockKey.DetailCellAddress.IsEmpty && blockKey.DetailBlockId == BlockId)
            {
                // Routes by the address's indices; an address with neither index positive resolves
                // to myNuggetFolioCache.
                TryGetNuggetFolioCache(blockKey.DetailCellAddress, out nfc);
            }
            else if (blockKey.DetailBlockId == BlockId)
            {
                nfc = myNuggetFolioCache;
            }

            // True only when a non-null cache was found, so a key for another block and an absent
            // entry both give false.
            return nfc != null;
        }

        /// <summary>
        /// Removal classifies the address by sign: a row when only Row is positive, a column when
        /// only Column is positive, a cell when both are. Each of those branches returns true
        /// whether or not the key was present.
        /// </summary>
        public override bool TryRemoveNuggetFolioCache(DetailBlockKey blockKey)
        {
            var da = blockKey.DetailCellAddress;

            // A non-empty address with neither index positive matches no inner branch and falls
            // through to false. The block-level cache is cleared only for an empty address.
            if (!blockKey.DetailCellAddress.IsEmpty && blockKey.DetailBlockId == BlockId)
            {
                if (da.Row > 0 && da.Column <= 0)
                {
                    RowNFCs.Remove(blockKey.DetailCellAddress);
                    return true;
                }
                else if (da.Row <= 0 && da.Column > 0)
                {
                    ColNFCs.Remove(blockKey.DetailCellAddress);
                    return true;
                }
                else if (da.Row > 0 && da.Column > 0)
                {
                    CellNFCs.Remove(blockKey.DetailCellAddress);
                    return true;
                }
            }
            else if (blockKey.DetailBlockId == BlockId)
            {
                ClearMyNuggetFolioCache();
                return true;
            }

            return false;
        }

        /// <summary>
        /// If MyNuggetFolioCache is not null, adds it to the markups dictionary.
        /// Iterates through all NFCs in Rows, Columns and Cells and adds them to the markups dictionary.
        /// </summary>
        /// <param name="noteblockId"></param>
        /// <param name="markups">A new dictionary is created if the argument is null.</param>
        public override void GetAllMarkupByRegion(string noteblockId, ref Dictionary<RegionKey, DocumentNuggetFolioCache> markups)
        {
            if (markups == null)
            {
                markups = new Dictionary<RegionKey, DocumentNuggetFolioCache>();
            }

            if (myNuggetFolioCache != null)
            {
                // The block-level entry's key carries no DetailCellAddress, which sets it apart
                // from the per-index entries added below.
                var blockKey = new DetailBlockKey { NoteblockId = noteblockId, DetailBlockId = BlockId };
                var rk = new RegionKey { MyBlockKey = blockKey };

                markups[rk] = myNuggetFolioCache;
            }

            if (Rows != null)
            {
                foreach (CellAddress key in Rows.Keys)
                {
                    var nfc = Rows[key];
                    // The dictionary key becomes the region's cell address unchanged, so row
                    // regions carry (row, 0) and column regions carry (0, column).
                    var blockKey = new DetailBlockKey { NoteblockId = noteblockId, DetailBlockId = BlockId, DetailCellAddress = key };
                    var rk = new RegionKey { MyBlockKey = blockKey};
                    
                    // Writes use the indexer, so a key already in markups, for example from an
                    // earlier call, is overwritten rather than rejected.
                    markups[rk] = nfc;
                }
            }

            if (Columns != null)
            {
                foreach (CellAddress key in Columns.Keys)
                {
                    var nfc = Columns[key];
                    var blockKey = new DetailBlockKey { NoteblockId = noteblockId, DetailBlockId = BlockId, DetailCellAddress = key };
                    var rk = new RegionKey { MyBlockKey = blockKey };

                    markups[rk] = nfc;
                }
            }

            if (Cells != null)
            {
                foreach (CellAddress key in Cells.Keys)
                {
                    var nfc = Cells[key];
                    var blockKey = new DetailBlockKey { NoteblockId = noteblockId, DetailBlockId = BlockId, DetailCellAddress = key };
                    var rk = new RegionKey { MyBlockKey = blockKey };

                    markups[rk] = nfc;
                }
            }
        }

        public bool TryGetNuggetFolioCache(string id, out DocumentNuggetFolioCache nfc)
        {

            // Scans AllNFCs and compares the string form of each cache's Id with id, so a match
            // needs id in exactly the format ToString produces. Cells are searched before rows and
            // columns, and the block-level cache is never searched.
            nfc = AllNFCs.Where(z => z.Id.ToString() == id).FirstOrDefault();
            if (nfc != null)
            {
                return true;
            }
            return false;
        }

        public bool TryGetNuggetFolioCache(CellAddress ca, out DocumentNuggetFolioCache nfc)
        {
            return TryGetNuggetFolioCache(ca.Row, ca.Column, out nfc);
        }

        public bool TryGetNuggetFolioCache(int rowIndex, int columnIndex, out DocumentNuggetFolioCache nfc)
        {
            nfc = null;
            // Examples: (3, 2) reads Cells at (3, 2); (3, 0) reads Rows at (3, 0); (0, 2) reads
            // Columns at (0, 2). A negative index is treated like zero.
            if (rowIndex > 0 && columnIndex > 0)
            {
                // Cell Markup
                return TryGetCell(rowIndex, columnIndex, out nfc);
            }
            else if (rowIndex > 0)
            {
                // Row Markup
                return TryGetRow(rowIndex, out nfc);
            }
            else if (columnIndex > 0)
            {
                // Column Markup
                return TryGetCol(columnIndex, out nfc);
            }

            // The block branch returns true even when myNuggetFolioCache is null, so callers must
            // check nfc as well as the result.
            nfc = myNuggetFolioCache;
            return true;
        }

        public override bool HasMarkup()
        {
            // Markup exists if the base block reports it, or if any row, column or cell cache is
            // non-empty by IsEmpty(). Caches that are present but empty do not count, and a null
            // dictionary counts as holding none.
            if (!base.HasMarkup())
            {
                if (!(this.RowNFCs?.Values.Any(n => !n.IsEmpty()) ?? false)
                    && !(this.ColNFCs?.Values.Any(n => !n.IsEmpty()) ?? false)
                    && !(this.CellNFCs?.Values.Any(n => !n.IsEmpty()) ?? false))
                {
                    return false;
                }
            }

            return true;
        }

        public bool HasMarkup(int rowIndex, int columnIndex)
        {
            DocumentNuggetFolioCache nfc;

            // All three checks are needed because the block branch can return true with a null
            // cache.
            return TryGetNuggetFolioCache(rowIndex, columnIndex, out nfc) && nfc != null && !nfc.IsEmpty();
        }

        public DocumentNuggetFolioCache[] GetRows()
        {
            // Returns a new array on each call, holding the live caches in dictionary enumeration
            // order.
            List<DocumentNuggetFolioCache> nfcs = new List<DocumentNuggetFolioCache>(Rows.Values);
            return nfcs.ToArray();
        }

        public DocumentNuggetFolioCache[] GetColumns()
        {
            // Same as GetRows, for the column caches.
            List<DocumentNuggetFolioCache> nfcs = new List<DocumentNuggetFolioCache>(Columns.Values);
            return nfcs.ToArray();
        }

        public DocumentNuggetFolioCache[] GetCells()
        {
            // Same as GetRows, for the cell caches.
            List<DocumentNuggetFolioCache> nfcs = new List<DocumentNuggetFolioCache>(Cells.Values);
            return nfcs.ToArray();
        }

        public bool HasMarkups()
        {
            // Unlike HasMarkup, this counts entries only: an empty cache still counts, and the
            // block-level cache is ignored.
            if (Cells != null && Cells.Count > 0)
            {
                return true;
            }

            if (((Rows == null || Rows.Count == 0) && (Columns == null || Columns.Count == 0)))
            {
                return false;
            }

            return true;
        }

        public bool SelectedRowsHaveMarkups(DeleteRangeArgs args)
        {
            // Tests row keys against the half-open range [Index, Index + Count). Example: Index 4
            // and Count 2 match rows 4 and 5 but not row 6. Entries whose value is null do not
            // count.
            int index = args.Index;

            List<CellAddress> rows = new List<CellAddress>(Rows.Keys);
            rows.Sort();

            foreach (CellAddress ca in rows)
            {
                if (ca.Row >= index && ca.Row < index + args.Count && Rows[ca] != null)
                {
                    return true;
                }
            }

            return false;
        }

        public bool SelectedColsHaveMarkups(DeleteRangeArgs args)
        {
            // Column twin of SelectedRowsHaveMarkups: each key's Column is tested against the same
            // half-open range.
            int index = args.Index;

            List<CellAddress> rows = new List<CellAddress>(Columns.Keys);
            rows.Sort();

            foreach (CellAddress ca in rows)
            {
                if (ca.Column >= index && ca.Column < index + args.Count && Columns[ca] != null)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetNuggetFolioCache(int rowIndex, int columnIndex, DocumentNuggetFolioCache nfc)
        {
            // A null cache removes whatever is stored at these indices instead of storing
            // anything.
            if (nfc == null)
            {
                TryRemoveNuggetFolioCache(rowIndex, columnIndex);
                return;
            }

            DocumentNuggetFolioCache newNfc;
            // A cache whose stored position differs is cloned before UpdateLocation moves it, so
            // the caller's instance keeps its own Row and Column.
            if (nfc.Row != rowIndex || nfc.Column != columnIndex)
            {
                newNfc = nfc.Clone() as DocumentNuggetFolioCache;
            }
            else 
            {
                newNfc = nfc;
            }

            DocumentNuggetFolioCache originalNfc;
            // When an entry is replaced, its existing Id is kept, so TryGetNfcById and the string
            // overload still find it after the update. For (0, 0) the lookup reaches the block
            // branch, so a non-null block cache lends its Id the same way.
            if (this.TryGetNuggetFolioCache(rowIndex, columnIndex, out originalNfc) && originalNfc != null)
            {
                newNfc.Id = originalNfc.Id;
            }

            // Stamps the position so the stored Row and Column match the key used below, which
            // serialization and the shift handlers rely on.
            newNfc.UpdateLocation(rowIndex, columnIndex);

            CellAddress ca = new CellAddress(rowIndex, columnIndex);
            // Order of tests: cell, then column, then row. Example: (5, 0) writes Rows[(5, 0)],
            // while (0, 0) or negative indices replace the block-level cache.
            if (rowIndex > 0 && columnIndex > 0)
            {
                // Cell markup
                Cells[ca] = newNfc;
            }
            else if (columnIndex > 0)
            {
                // Column markup
                Columns[ca] = newNfc;
            }
            else if (rowIndex > 0)
            {
                // Row markup
                Rows[ca] = newNfc;
            }
            else
            {
                myNuggetFolioCache = newNfc;
            }
        }

        public bool TryRemoveNuggetFolioCache(int rowIndex, int columnIndex)
        {
            // Builds a key for this block with no NoteblockId; the blockKey overload compares only
            // DetailBlockId and the address, so that is enough.
            CellAddress ca = new CellAddress(rowIndex, columnIndex);
            DetailBlockKey blockKey = new DetailBlockKey { DetailBlockId = BlockId, DetailCellAddress = ca };

            return TryRemoveNuggetFolioCache(blockKey);
        }

        public enum TableElementType
        {
            Row, Column, Cell
        }

        /// <summary>
        /// Searches through the desired blocktype (row, column, cell)for a nuggetfoliocache comprised of the supplied nuggetfolioID.  
        /// </summary>
        /// <param name="id">the id of the DocumentNuggetFolioCache</param>
        /// <param name="foundNfc">the nugget folio cache to return</param>
        /// <returns></returns>
        public bool TryGetNfcById(Guid id, TableElementType tableElementType, out DocumentNuggetFolioCache foundNfc)
        {
            Dictionary<CellAddress, DocumentNuggetFolioCache> collection = null;
            // Cell, and any value not listed, both search the cell dictionary.
            switch (tableElementType)
            {
                case TableElementType.Row:
                    collection = Rows;
                    break;
                case TableElementType.Column:
                    collection = Columns;
                    break;
                case TableElementType.Cell:
                default:
                    collection = Cells;
                    break;
            }

            foundNfc = null;
            foreach (var nfc in collection.Values)
            {
                // Returns the first match in dictionary enumeration order; the block-level cache
                // is never searched.
                if (nfc.Id == id)
                {
                    foundNfc = nfc;
                    return foundNfc != null;
                }
            }

            return false;
        }


        protected bool TryGetRow(int rowIndex, out DocumentNuggetFolioCache rowNFC)
        {
            rowNFC = null;

            // Row caches live under (rowIndex, 0). A key stored with a null value gives false, the
            // same as a missing key.
            CellAddress rowCa = new CellAddress(rowIndex, 0);

            if (Rows.ContainsKey(rowCa))
            {
                rowNFC = Rows[rowCa];
                return rowNFC != null;
            }
            else
            {
                return false;
            }
        }

        protected bool TryGetCol(int colIndex, out DocumentNuggetFolioCache colNFC)
        {
            colNFC = null;

            // Column caches live under (0, colIndex), with the same null handling as TryGetRow.
            CellAddress rowCa = new CellAddress(0, colIndex);

            if (Columns.ContainsKey(rowCa))
            {
                colNFC = Columns[rowCa];
                return colNFC != null;
            }
            else
            {
                return false;
            }
        }

        protected bool TryGetCell(int rowIndex, int colIndex, out DocumentNuggetFolioCache cellNFC)
        {
            cellNFC = null;

            // Cell caches live under the full (rowIndex, colIndex) pair, with the same null
            // handling as TryGetRow.
            CellAddress ca = new CellAddress(rowIndex, colIndex);

            if (Cells.ContainsKey(ca))
            {
                cellNFC = Cells[ca];
                return cellNFC != null;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both tables must hold the same number of entries, and each of this table's entries
        /// must appear in the other table.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dt = obj as DetailTable;
            if (dt == null)
                return false;

            // The base comparison runs first, then the counts. Equal counts, plus every key of
            // this table being present in the other, mean both hold the same key sets; each pair
            // of caches is then compared with its own Equals.
            if (!base.Equals(dt))
                return false;

            if (Rows.Count != dt.Rows.Count || Columns.Count != dt.Columns.Count || Cells.Count != dt.Cells.Count)
                return false;

            foreach (CellAddress key in this.Rows.Keys)
            {
                if (!dt.Rows.ContainsKey(key))
                {
                    return false;
                }

                if (!Rows[key].Equals(dt.Rows[key]))
                {
                    return false;
                }
            }

            foreach (CellAddress key in this.Columns.Keys)
            {
                if (!dt.Columns.ContainsKey(key))
                {
                    return false;
                }

                if (!Columns[key].Equals(dt.Columns[key]))
                {
                    return false;
                }
            }

            foreach (CellAddress key in this.Cells.Keys)
            {
                if (!dt.Cells.ContainsKey(key))
                {
                    return false;
                }

                if (!Cells[key].Equals(dt.Cells[key]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Uses only the base state. Row, column and cell markup do not affect the hash, so
            // tables that differ only there share a hash but still compare unequal.
            return base.GetHashCode();
        }

        public void OnInsertRows(InsertRangeArgs args)
        {
            // Shifts row and cell caches past the insertion point by args.Count. Column caches are
            // keyed by column alone and stay where they are.
            int index = args.Index;
            // After this step, index is the last row that does not move. Example: Index 5 inserted
            // before gives index 4, so row 5 moves; inserted after leaves index 5, so row 5 stays
            // and row 6 moves.
            if (!args.InsertedAfter)
            {
                --index;
            }

            // The sorted keys are reversed so that higher positions move first. Otherwise, with
            // Count 2 and rows 5 and 7, moving 5 to 7 would overwrite the entry at 7 before that
            // entry shifted.
            List<CellAddress> rows = new List<CellAddress>(this.Rows.Keys);
            rows.Sort();
            rows.Reverse();
            foreach (CellAddress ca in rows)
            {
                int reportIndex = ca.Row;

                if (reportIndex > index)
                {
                    var nfc = this.Rows[ca];
                    this.Rows.Remove(ca);

                    // The new position comes from the cache's stored Row. The new key is then
                    // rebuilt from it after UpdateLocation, which also records the sheet key.
                    nfc.UpdateLocation(nfc.Row + args.Count, nfc.Column, args.SheetInfo.SheetKey);

                    var newCA = new CellAddress(nfc.Row, 0);
                    this.Rows[newCA] = nfc;
                }
            }

            // Cells shift by row in the same reversed order; their Column is carried over
            // unchanged when the key is rebuilt.
            List<CellAddress> cells = new List<CellAddress>(this.Cells.Keys);
            cells.Sort();
            cells.Reverse();
            foreach (CellAddress ca in cells)
            {
                int reportIndex = ca.Row;

                if (reportIndex > index)
                {
                    var nfc = this.Cells[ca];
                    this.Cells.Remove(ca);

                    nfc.UpdateLocation(nfc.Row + args.Count, nfc.Column, args.SheetInfo.SheetKey);

                    CellAddress newCA = new CellAddress(nfc.Row, nfc.Column);
                    this.Cells[newCA] = nfc;
                }
            }
        }

        /// <summary>
        /// Orphans row and cell caches whose row lies in [Index, Index + Count) and moves those
        /// beyond the range down by Count. Index is used as given, with none of the InsertedAfter
        /// adjustment of the insert handler, and column caches are not touched.
        /// </summary>
        public void OnDeleteRows(DeleteRangeArgs args, out List<OrphanedItem> orphanedItems)
        {
            int index = args.Index;
            orphanedItems = new List<OrphanedItem>();

            // Ascending order is the counterpart of the reversed insert order: a cache moving down
            // lands on a key already emptied. Example: Index 2, Count 2, rows 6 and 8 gives 6
            // moving to 4, then 8 moving to 6, which is free by then.
            List<CellAddress> rows = new List<CellAddress>(this.Rows.Keys);
            rows.Sort();
            foreach (CellAddress ca in rows)
            {
                int reportIndex = ca.Row;

                if (reportIndex >= index && reportIndex < index + args.Count)
                {
                    // Each orphan records the removed cache and a region key whose DetailBlockId
                    // is that cache's own Id, not this block's. It also takes the sheet name,
                    // delete start index, local time and deleting user from args.
                    var orphanedItem = new OrphanedItem();
                    orphanedItem.MyNuggetFolioCache = Rows[ca];
                    var key = new DetailBlockKey { NoteblockId = args.NoteblockId, DetailBlockId = Rows[ca].Id.ToString(), SectionId= args.SectionId };
                    orphanedItem.OriginalRegion = new RegionKey { SheetName = args.SheetInfo.SheetName, MyBlockKey = key };
                    orphanedItem.OriginalStartPosition = args.DeleteStartIndex;
                    orphanedItem.OrphanedDate = DateTime.Now;
                    orphanedItem.OrphaningUser = args.DeletingUser;
                    orphanedItem.SectionName = args.SectionName;
                    orphanedItems.Add(orphanedItem);

                    this.Rows.Remove(ca);
                }
                else if (reportIndex >= index + args.Count)
                {
                    //need to readjust the row indices
                    var nfc = this.Rows[ca];
                    this.Rows.Remove(ca);

                    // The NFC's stored position moves back by the number of deleted rows. The key is
                    // then rebuilt from the updated Row.
                    nfc.UpdateLocation(nfc.Row - args.Count, nfc.Column, args.SheetInfo.SheetKey);

                    var newCA = new CellAddress(nfc.Row, 0);
                    this.Rows[newCA] =  nfc;
                }
            }

            List<CellAddress> cells = new List<CellAddress>(this.Cells.Keys);
            cells.Sort();
            foreach (CellAddress ca in cells)
            {
                int reportIndex = ca.Row;

                // Cells use the same row test, so every cell in a deleted row is orphaned whatever
                // its column.
                if (reportIndex >= index && reportIndex < index + args.Count)
                {
                    var orphanedItem = new OrphanedItem();
                    orphanedItem.MyNuggetFolioCache = Cells[ca];
                    var key = new DetailBlockKey { NoteblockId = args.NoteblockId, DetailBlockId = Cells[ca].Id.ToString(), SectionId = args.SectionId };
                    orphanedItem.OriginalRegion = new RegionKey { SheetName = args.SheetInfo.SheetName, MyBlockKey = key };
                    orphanedItem.OriginalStartPosition = args.DeleteStartIndex;
                    orphanedItem.OrphanedDate = DateTime.Now;
                    orphanedItem.OrphaningUser = args.DeletingUser;
                    orphanedItem.SectionName = args.SectionName;
                    orphanedItems.Add(orphanedItem);

                    this.Cells.Remove(ca);
                }
                else if (reportIndex >= index + args.Count)
                {
                    //need to readjust the row indices
                    var nfc = this.Cells[ca];
                    this.Cells.Remove(ca);

                    // Only Row changes; Column is kept when the cell key is rebuilt.
                    nfc.UpdateLocation(nfc.Row - args.Count, nfc.Column, args.SheetInfo.SheetKey);

                    var newCA = new CellAddress(nfc.Row, nfc.Column);
                    this.Cells[newCA] = nfc;
                }
            }
        }

        /// <summary>
        /// Column counterpart of OnInsertRows: column and cell caches to the right of the adjusted
        /// index shift by args.Count, and row caches stay.
        /// </summary>
        public void OnInsertColumns(InsertRangeArgs args)
        {

            int index = args.Index;
            // Same adjustment as for rows: inserting before column 5 sets index 4, so column 5 and
            // above move.
            if (!args.InsertedAfter)
            {
                --index;
            }

            // Reversed sort order again, so higher columns move before lower ones land on their
            // keys.
            List<CellAddress> cols = new List<CellAddress>(this.Columns.Keys);
            cols.Sort();
            cols.Reverse();

            foreach (CellAddress ca in cols)
            {
                int reportIndex = ca.Column;

                if (reportIndex > index)
                {
                    var nfc = this.Columns[ca];
                    this.Columns.Remove(ca);

                    // Row passes through unchanged; only Column advances, and the key is rebuilt
                    // as (0, Column).
                    nfc.UpdateLocation(nfc.Row, nfc.Column + args.Count, args.SheetInfo.SheetKey);

                    var newCA = new CellAddress(0, nfc.Column);
                    this.Columns[newCA] =  nfc ;
                }
            }

            List<CellAddress> cells = new List<CellAddress>(this.Cells.Keys);
            cells.Sort();
            cells.Reverse();

            foreach (CellAddress ca in cells)
            {
                int reportIndex = ca.Column;

                if (reportIndex > index)
                {
                    var nfc = this.Cells[ca];
                    this.Cells.Remove(ca);

                    nfc.UpdateLocation(nfc.Row, nfc.Column + args.Count, args.SheetInfo.SheetKey);

                    var newCA = new CellAddress(nfc.Row, nfc.Column);
                    this.Cells[newCA] = nfc;
                }
            }
        }

        /// <summary>
        /// Column counterpart of OnDeleteRows: caches with Column in [Index, Index + Count) are
        /// orphaned, later ones move left by Count, and row caches are left alone.
        /// </summary>
        public void OnDeleteColumns(DeleteRangeArgs args, out List<OrphanedItem> orphanedItems)
        {
            int index = args.Index;
            orphanedItems = new List<OrphanedItem>();

            // Ascending order, so each cache moves into a column key that has already been
            // vacated.
            List<CellAddress> cols = new List<CellAddress>(this.Columns.Keys);
            cols.Sort();

            foreach (CellAddress ca in cols)
            {
                int reportIndex = ca.Column;

                if (reportIndex >= index && reportIndex < index + args.Count)
                {
                    var orphanedItem = new OrphanedItem();
                    orphanedItem.MyNuggetFolioCache = Columns[ca];
                    var key = new DetailBlockKey { NoteblockId = args.NoteblockId, DetailBlockId = Columns[ca].Id.ToString(), SectionId = args.SectionId };
                    orphanedItem.OriginalRegion = new RegionKey { SheetName = args.SheetInfo.SheetName, MyBlockKey = key };
                    orphanedItem.OriginalStartPosition = args.DeleteStartIndex;
                    orphanedItem.OrphanedDate = DateTime.Now;
                    orphanedItem.OrphaningUser = args.DeletingUser;
                    orphanedItem.SectionName = args.SectionName;
                    orphanedItems.Add(orphanedItem);

                    this.Columns.Remove(ca);
                }
                else if (reportIndex >= index + args.Count)
                {
                    //need to readjust the column indices
                    var nfc = this.Columns[ca];
                    this.Columns.Remove(ca);

                    nfc.UpdateLocation(nfc.Row, nfc.Column - args.Count, args.SheetInfo.SheetKey);

                    var newCA = new CellAddress(0, nfc.Column);
                    this.Columns[newCA] = nfc;
                }
            }

            List<CellAddress> cells = new List<CellAddress>(this.Cells.Keys);
            cells.Sort();

            foreach (CellAddress ca in cells)
            {
                int reportIndex = ca.Column;

                // Every cell in a deleted column is orphaned, regardless of its row.
                if (reportIndex >= index && reportIndex < index + args.Count)
                {
                    var orphanedItem = new OrphanedItem();
                    orphanedItem.MyNuggetFolioCache = Cells[ca];
                    var key = new DetailBlockKey { NoteblockId = args.NoteblockId, DetailBlockId = Cells[ca].Id.ToString(), SectionId = args.SectionId };
                    orphanedItem.OriginalRegion = new RegionKey { SheetName = args.SheetInfo.SheetName, MyBlockKey = key };
                    orphanedItem.OriginalStartPosition = args.DeleteStartIndex;
                    orphanedItem.OrphanedDate = DateTime.Now;
                    orphanedItem.OrphaningUser = args.DeletingUser;
                    orphanedItem.SectionName = args.SectionName;
                    orphanedItems.Add(orphanedItem);

                    this.Cells.Remove(ca);
                }
                else if (reportIndex >= index + args.Count)
                {
                    //need to readjust the column indices
                    var nfc = this.Cells[ca];
                    this.Cells.Remove(ca);

                    // Only Column changes; Row is kept when the cell key is rebuilt.
                    nfc.UpdateLocation(nfc.Row, nfc.Column - args.Count, args.SheetInfo.SheetKey);

                    var newCA = new CellAddress(nfc.Row, nfc.Column);
                    this.Cells[newCA] = nfc;
                }
            }
        }

        /// <summary>
        /// Maps each row or column cache's ExcelLinkId to its stored Row or Column; isRow picks
        /// both the dictionary and the coordinate. When two caches share an ExcelLinkId, only the
        /// one enumerated last remains. Example: isRow true with one cache linked as L at row 3
        /// gives {L: 3}.
        /// </summary>
        public Dictionary<string, int> GetRangeNameInfo(bool isRow)
        {
            Dictionary<string, int> results = new Dictionary<string, int>();

            var nfcsToSearch = isRow ? this.RowNFCs : this.ColNFCs;

            foreach (DocumentNuggetFolioCache nfc in nfcsToSearch.Values)
            {
                results[nfc.ExcelLinkId] = isRow ? nfc.Row : nfc.Column;
            }

            return results;
        }
    }
}
