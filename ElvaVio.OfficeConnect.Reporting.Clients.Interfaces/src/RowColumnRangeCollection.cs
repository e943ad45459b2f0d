/*
 * Ranges keyed by their Id, so lookup goes by Id and adding a second range with an equal Id throws
 * ArgumentException.
 */
using System;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class RowColumnRangeCollection<T> : KeyedCollection<T, RowColumnRange<T>> where T : IEquatable<T>
    {
        public RowColumnRangeCollection() { }

        protected override T GetKeyForItem(RowColumnRange<T> item)
        {
            // A null item has no key and is rejected.
            if (item == null) throw new ArgumentNullException(nameof(item));
            return item.Id;
        }
    }
}
