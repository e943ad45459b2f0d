using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Client-side design sheet state. The invalid-object table and the design-mode collections are
    /// XmlIgnore, so they are not saved with the sheet. Dirtiness combines a folio-level flag with
    /// the subclass's own changes.
    /// </summary>
    [Serializable]
    [XmlRoot("ClientDesignSheetInfo")]
    public abstract class ClientDesignSheetInfo : BaseDesignSheetInfo, IComparable
    {
        public const int DEFAULT_ROW_BOUNDARY = 100;
        public const int DEFAULT_COL_BOUNDARY = 100;

        /// <summary>
        /// Gets the nugget folio caches for this sheet.
        /// </summary>
        /// <value>The sheet nuggets.</value>
        public virtual IEnumerable<NuggetFolioCache> SheetNuggets
        {
            get { return Enumerable.Empty<NuggetFolioCache>(); }
        }

        private bool _analyticsCrossTracksOn;
        private bool _taggingCrossTracksOn;

        /// <summary>
        /// Analytics the cross tracks on.
        /// </summary>
        public bool AnalyticsCrossTracksOn
        {
            get { return _analyticsCrossTracksOn; }
            set { _analyticsCrossTracksOn = value; }
        }

        /// <summary>
        /// Tagging the cross tracks on.
        /// </summary>
        public bool TaggingCrossTracksOn
        {
            get { return _taggingCrossTracksOn; }
            set { _taggingCrossTracksOn = value; }
        }

        [XmlIgnore]
        public Hashtable HashInvalidObjectCollection = new Hashtable();
        [XmlIgnore]
        public DesignModeCollections<DesignDisplayBase> DesignModeResults = new DesignModeCollections<DesignDisplayBase>();
        [XmlIgnore]
        public DesignModeCollections<ExcelFormat> DesignModeOrigFormats = new DesignModeCollections<ExcelFormat>();

        private bool isFolioLevelDirty;
        public bool IsFolioLevelDirty
        {
            get { return isFolioLevelDirty; }
            set { isFolioLevelDirty = value; }
        }

        protected ClientDesignSheetInfo()
        {
        }

        protected ClientDesignSheetInfo(string name)
        {
            savedName = name;
        }

        protected ClientDesignSheetInfo(Guid sheetKey)
        {
            this.sheetKey = sheetKey;
        }

        protected ClientDesignSheetInfo(DesignSheetInfo serverSheet)
            : base(serverSheet)
        {
        }

        private IDesignTemplate designTemplate;
        [XmlIgnore]
        public IDesignTemplate DesignTemplate
        {
            // Falls back to the shared static template when no sheet-specific one is set, so
            // setting null restores the shared one.
            get { return designTemplate ?? DocumentData.MyDesignTemplate; }
            set { designTemplate = value; }
        }

        /// <summary>
        /// Gets whether or not there are any changes saved in the design sheet.
        /// Return true if there are, false if there are none.
        /// </summary>
        /// <returns>Whether or not there are any changes saved in the design sheet.</returns>
        public bool IsDesignSheetDirty()
        {
            // The folio-level flag is checked first, so HasChanges is not consulted while it is
            // set.
            if (IsFolioLevelDirty)
            {
                return true;
            }
            return HasChanges();
        }

        /// <summary>
        /// Sets whether flag to false or true.
        /// The normal function for this is to set design sheets back to false
        /// when saving from Design.
        /// </summary>
        public void SetAllCleanOrDirty(bool dirty)
        {
            // Resets both the subclass state and the folio flag. Clearing only one would leave
            // IsDesignSheetDirty returning true.
            SetDirtyStatus(dirty);
            isFolioLevelDirty = dirty;
        }

        protected abstract bool HasChanges();
        protected abstract void SetDirtyStatus(bool isDirty);

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Orders sheets by name, ignoring case, under the current culture, so the sort order
            // can differ between user locales.
            ClientDesignSheetInfo s = obj as ClientDesignSheetInfo;
            return string.Compare(Name, s.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Does the sheet have invalid objects?
        /// </summary>
        /// <returns>True if so; otherwise, false.</returns>
        public bool DoesSheetHaveInvalidObjects()
        {
            return HashInvalidObjectCollection.Count > 0;
        }

        /// <summary>
        /// Deletes the invalid row col objects.
        /// </summary>
        public void DeleteRowColInvalidObjects()
        {
            // Keeps only the entry stored at cell address 0,0 and drops every other invalid
            // object. The 0,0 entry survives only when it is an ArrayList.
            ArrayList newList = HashInvalidObjectCollection[new CellAddress(0, 0)] as ArrayList;
            HashInvalidObjectCollection.Clear();
            if (newList != null)
            {
                HashInvalidObjectCollection[new CellAddress(0, 0)] = newList;
            }
        }

        /// <summary>
        /// Gets all the nugget folio caches.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<NuggetFolioCache> GetAllNfcs()
        {
            // Sheet-level caches come first, then Nuggets. The sequence is lazy, so it reflects
            // both collections at the time it is enumerated.
            foreach (var sheetNugget in SheetNuggets)
            {
                yield return sheetNugget;
            }
            foreach (var sheetNugget in Nuggets)
            {
                yield return sheetNugget;
            }
        }


        /// <summary>
        /// Gets all the linking info.
        /// </summary>
        /// <param name="taggingInfoItems">The list that will contain the tasg.</param>
        /// <param name="taggingListFilter">The filter.</param>
        /// <returns></returns>
        public virtual void GetAllLinkingInfos(ref List<TaggingInfo> taggingInfoItems, TaggingListFilter taggingListFilter)
        {
            // The base version only ensures a filter exists and adds no items; subclasses do the
            // collecting.
            if (taggingListFilter == null)
            {
                taggingListFilter = new TaggingListFilter();
            }
        }

        public virtual void Invalidate()
        {

        }
    }

    /// <summary>
    /// Orders sheets by their position in the shared design template rather than by name.
    /// </summary>
    public class ClientDesignSheetInfoByIndexSorter : IComparer<BaseDesignSheetInfo>
    {

        private Dictionary<string, int> sheetNameIndexInfo;
        /// <summary>
        /// Compares the two design sheet infos.
        /// </summary>
        /// <param name="x">The first item to compare.</param>
        /// <param name="y">The second item to compare.</param>
        /// <returns>-1 if x.index is less than y.index, 0 if they are the same, and 1 if the x.index is greater.</returns>
        public int Compare(BaseDesignSheetInfo x, BaseDesignSheetInfo y)
        {
            if (x == null || y == null)
            {
                return 0;
            }
            // The index map is fetched once and cached for the life of this sorter, so sheets
            // added to the template afterwards have no index.
            if (sheetNameIndexInfo == null)
            {
                sheetNameIndexInfo = DocumentData.MyDesignTemplate.GetSheetIndexInfo();
            }
            int xSheetIndex, ySheetIndex;
            // When either sheet is null, or either name is missing from the map, the pair compares
            // as equal.
            if (sheetNameIndexInfo.TryGetValue(x.Name, out xSheetIndex)
                && sheetNameIndexInfo.TryGetValue(y.Name, out ySheetIndex))
            {
                return xSheetIndex.CompareTo(ySheetIndex);
            }
            return 0;
        }
    }
}
