/*
 * Abstract base for a detail block whose identity and markup both live in one
 * DocumentNuggetFolioCache: Id reads and writes the cache's Id, so swapping the cache through
 * MyNuggetFolioCache also swaps the block's Id. GetAllNFCs collects this cache and, for a
 * DetailTable, its row, column and cell caches too. Subclasses supply keyed access to caches,
 * cloning and per-region markup collection. Equals compares only the caches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Summary description for DetailBlock.
    /// </summary>
    [Serializable]
    public abstract class DetailBlock
    {
        #region Constructors
        protected DetailBlock()
        {
            // Empty for Serialization
        }
        #endregion Constructors

        #region Properties
        // UUID that identifies this specific detail block
        [XmlIgnore]
        public Guid Id
        {
            // The cache must be non-null here; a null assigned through MyNuggetFolioCache makes Id
            // and BlockId throw.
            get { return myNuggetFolioCache.Id; }
            set { myNuggetFolioCache.Id = value; }
        }

        [XmlIgnore]
        public string BlockId
        {
            get { return Id.ToString(); }
        }

        public virtual DocumentNuggetFolioCache MyNuggetFolioCache
        {
            get { return myNuggetFolioCache; }
            set { myNuggetFolioCache = value; } // Needed for Serializing
        }

        protected void ClearMyNuggetFolioCache()
        {
            // Starts a fresh, empty cache but carries over the old Id, so the block keeps its
            // identity while its markup is dropped.
            myNuggetFolioCache = new DocumentNuggetFolioCache { Id = myNuggetFolioCache.Id };
        }

        /// <summary>
        /// Get All NFC's - MyNuggetFolioCache and if a Table then all Rows and Columns
        /// </summary>
        /// <returns>all NFC's</returns>
        public List<DocumentNuggetFolioCache> GetAllNFCs()
        {
            var combinedList = new List<DocumentNuggetFolioCache>();
            if (MyNuggetFolioCache != null)
            {
                combinedList.Add(MyNuggetFolioCache);
            }

            // Fan out for markups-within-markups
            if (this is DetailTable)
            {
                // Order is this block's cache first, then rows, columns and cells, with null
                // collections skipped; for example, a table with 2 rows, 3 columns and 6 cells
                // gives 12 entries.
                var tbl = this as DetailTable;
                var rows = tbl.GetRows();
                if (rows != null)
                {
                    combinedList.AddRange(rows);
                }
                var cols = tbl.GetColumns();
                if (cols != null)
                {
                    combinedList.AddRange(cols);
                }
                var cells = tbl.GetCells();
                if (cells != null)
                {
                    combinedList.AddRange(cells);
                }
            }

            return combinedList;
        }
        #endregion Properties

        #region Methods
        public abstract bool SetNuggetFolioCache(DetailBlockKey blockKey, DocumentNuggetFolioCache nfc);

        public abstract bool TryGetNuggetFolioCache(DetailBlockKey blockKey, out DocumentNuggetFolioCache nfc);

        public abstract bool TryRemoveNuggetFolioCache(DetailBlockKey blockKey);

        public virtual bool HasMarkup()
        {
            // True only when a cache exists and is not empty: a null cache makes the left side
            // null, and null == false is false.
            return myNuggetFolioCache?.IsEmpty() == false;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DetailBlock;

            if (other == null)
            {
                return false;
            }

            // Only the caches are compared, through this block's cache, which must therefore be
            // non-null.
            if (!myNuggetFolioCache.Equals(other.myNuggetFolioCache))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion Methods

        #region Members
        /// <summary>
        /// Initialised here so a block built by the empty constructor for serialization already has
        /// a cache before Id is set.
        /// </summary>
        protected DocumentNuggetFolioCache myNuggetFolioCache = new DocumentNuggetFolioCache();
        #endregion Members

        #region Abstract Methods
        public abstract DetailBlock Clone();

        public abstract void GetAllMarkupByRegion(string noteblockId, ref Dictionary<RegionKey, DocumentNuggetFolioCache> markups);
        #endregion Abstract Methods
    }
}
