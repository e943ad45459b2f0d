using ElvaVio.Common;
using System;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents a collection of report settings.
    /// </summary>
    public class ReportSettingsCollection : KeyedCollection<int, AdapterReportSettings>, IDeepCloneable<ReportSettingsCollection>
    {
        public AdapterReportSettings GetAdapterSettings(int adapterId)
        {
            // Dictionary stays null until the collection has items, so this returns null both when
            // the collection is empty and when the id is unknown.
            if (Dictionary == null)
            {
                return null;
            }

            AdapterReportSettings settings;
            this.Dictionary.TryGetValue(adapterId, out settings);
            return settings;
        }

        public ReportSettingsCollection DeepClone()
        {
            var clone = new ReportSettingsCollection();
            foreach (AdapterReportSettings item in base.Items)
            {
                clone.Add(item.DeepClone());
            }

            return clone;
        }

        /// <summary>
        /// Extract a key from the item.
        /// </summary>
        /// <param name="item">Object to exract a key from.</param>
        /// <returns>A key for the item</returns>
        protected override int GetKeyForItem(AdapterReportSettings item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Items are keyed by AdapterId, so adding two settings with the same adapter throws.
            return item.AdapterId;
        }
    }
}
