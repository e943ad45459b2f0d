using System;
using System.Collections.Generic;

using ElvaVio.Common;

using Jalvono.MAX.Crossfire.Data.Document;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// A collection of all the client designsheet info for a configuration
    /// </summary>
    [Serializable]
    internal class ClientDesignSheetInfoCollection : DualKeyedCollection<string, Guid, WorksheetInfo>
    {
        /// <summary>
        /// Names match ignoring case under the current culture, so "Sheet1" and "SHEET1" count as
        /// the same key; the null second comparer uses the default Guid equality.
        /// </summary>
        internal ClientDesignSheetInfoCollection() : base(StringComparer.CurrentCultureIgnoreCase, null) { } //default second comparer since Guid are unique

        internal ClientDesignSheetInfoCollection(IEnumerable<WorksheetInfo> list) : this()
        {
            // Fails at once on a null list so nothing is added.
            if (list == null) { throw new ArgumentNullException("list"); }

            foreach (var item in list) { base.Add(item); }
        }

        /// <summary>
        /// Gets the sheet with the given name
        /// </summary>
        /// <param name="sheetName">The name of the sheet to get</param>
        /// <returns>The sheet</returns>
        public WorksheetInfo GetSheet(string sheetName)
        {
            WorksheetInfo sheet;
            // Returns null instead of throwing when no sheet has this name.
            if (!Dictionary.TryGetValue(sheetName, out sheet)) { return null; }

            return sheet;
        }

        /// <summary>
        /// Gets the key corresponding to item
        /// </summary>
        /// <param name="item">The item whose key will be returned</param>
        /// <returns>The key that corresponds to item</returns>
        protected override string GetKeyForItem(WorksheetInfo item)
        {
            // Both key getters reject null items, so a null sheet can never be stored.
            if (item == null) { throw new ArgumentNullException("item"); }

            return item.Name;
        }

        /// <summary>
        /// Gets the second key corresponding to item
        /// </summary>
        /// <param name="item">The item whose second key will be returned</param>
        /// <returns>The second key that corresponds to item</returns>
        protected override Guid GetSecondKeyForItem(WorksheetInfo item)
        {
            if (item == null) { throw new ArgumentNullException("item"); }

            return item.SheetKey;
        }

        /// <summary>
        /// Updates the sheet name for the worksheetinfo
        /// </summary>
        /// <param name="oldSheetName">Old name of the worksheet</param>
        /// <param name="newSheetName">New name of the worksheet</param>
        internal void UpdateSheetName(string oldSheetName, string newSheetName)
        {
            // Does nothing when the old name is not present.
            if (Contains(oldSheetName))
            {
                var worksheetInfo = this[oldSheetName];
                // The lookup key must move before the stored name changes; GetKeyForItem reads
                // item.Name, so renaming first would leave the entry under its old key.
                ChangeItemKey(worksheetInfo, newSheetName);
                worksheetInfo.Name = newSheetName;
            }
        }
    }
}
