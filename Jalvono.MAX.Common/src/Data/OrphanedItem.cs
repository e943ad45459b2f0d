using System;
using ElvaVio.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Orphaned item class
    /// </summary>
    [Serializable]
    public class OrphanedItem : ICloneable
    {
        /// <summary>
        /// Document Nugget Folio Cache for this orphaned item.
        /// </summary>
        public DocumentNuggetFolioCache MyNuggetFolioCache { get; set; }

        /// <summary>
        /// Original Region where this was originally orphaned.
        /// </summary>
        public RegionKey OriginalRegion { get; set; }

        /// <summary>
        /// Date/Time that this object was orphaned.
        /// </summary>
        public DateTime OrphanedDate { get; set; }

        /// <summary>
        /// User name who owned the item when it was orphaned.
        /// </summary>
        public string OrphaningUser { get; set; }

        /// <summary>
        /// Starting position where this item has to go back to.
        /// </summary>
        public int OriginalStartPosition { get; set; }

        /// <summary>
        /// Section name that this orphaned item was tied to, at the time the item was orphaned.
        /// </summary>
        public string SectionName { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public OrphanedItem()
        {
            // No implementation.
        }

        /// <summary>
        /// Constructor sets the information of an input OrphanedNugget.
        /// </summary>
        public OrphanedItem(OrphanedItem copy)
        {
            // Deep-copies the cache so the copy can be changed without touching the source item.
            this.MyNuggetFolioCache = Utilities.CloneObject<DocumentNuggetFolioCache>(copy.MyNuggetFolioCache);
            this.OrphanedDate = copy.OrphanedDate;
            this.OrphaningUser = copy.OrphaningUser;
            this.OriginalStartPosition = copy.OriginalStartPosition;
            // A new region key is built from the original, keeping null as null.
            this.OriginalRegion = copy.OriginalRegion != null ? new RegionKey(copy.OriginalRegion) : null;
            this.SectionName = copy.SectionName;
        }

        #region ICloneable Members

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new OrphanedItem(this);
        }

        #endregion

        /// <summary>
        /// Hash Code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Built from the simple fields that Equals compares, so equal items hash alike.
            return GeneralUtility.CombineHashCodes(OriginalStartPosition, OrphanedDate, OrphaningUser, SectionName);
        }

        /// <summary>
        /// Returns true if this item is the same as the given object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            OrphanedItem other = obj as OrphanedItem;
            if (other == null) return false;
            // String.Equals treats two null users as equal.
            if (!String.Equals(OrphaningUser, other.OrphaningUser)) return false;
            if (OriginalStartPosition != other.OriginalStartPosition) return false;
            if (OrphanedDate != other.OrphanedDate) return false;
            if (SectionName != other.SectionName) return false;
            if (!Utilities.CheckEquals(OriginalRegion, other.OriginalRegion)) return false;
            // Compares caches by content, including position, id and the dirty flag.
            if (!Utilities.CheckEquals(MyNuggetFolioCache, other.MyNuggetFolioCache)) return false;
            return true;
        }
    }
}
