/*
 * Keeps ReportGroup instances reachable by their Id, and Get looks one up, returning null instead
 * of throwing.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    internal class ReportGroupCollection : KeyedCollection<Guid, ReportGroup>
    {
        public ReportGroupCollection()
            : base()
        {
        }

        public ReportGroupCollection(IEnumerable<ReportGroup> groups)
            : base()
        {
            if (groups == null)
            {
                throw new ArgumentNullException(nameof(groups));
            }

            foreach (var group in groups)
            {
                this.Add(group);
            }
        }

        protected override Guid GetKeyForItem(ReportGroup item)
        {
            // A null item gets Guid.Empty as its key; adding a second item with the same key
            // throws ArgumentException.
            return item?.Id ?? Guid.Empty;
        }

        public ReportGroup Get(Guid id)
        {
            ReportGroup result = null;
            // The lookup dictionary is null while the collection is empty, hence the
            // null-conditional; an unknown id returns null.
            this.Dictionary?.TryGetValue(id, out result);
            return result;
        }
    }
}
