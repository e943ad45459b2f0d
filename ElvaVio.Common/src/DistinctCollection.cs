using System;
using System.Collections;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    /// <summary>
    /// The list and the set must always hold the same elements; every mutator updates both.
    /// </summary>
    public class DistinctCollection<T> : ICollection<T>, IReadOnlyList<T>, ICollection
    {
        /// <summary>
        /// Only a lock object is offered; the collection itself never locks, as IsSynchronized
        /// reports.
        /// </summary>
        public object SyncRoot { get; } = new Object();

        // We keep both a HashSet and an item list so that we have fast lookups as well as item order. This comes at the expense of
        // using more memory.
        private readonly HashSet<T> itemSet;
        private readonly List<T> items;

        public DistinctCollection()
        {
            this.itemSet = new HashSet<T>();
            this.items = new List<T>();
        }

        public DistinctCollection(IEqualityComparer<T> comparer)
        {
            this.items = new List<T>();
            // The comparer applies to the set and to Remove; list operations such as
            // BinarySearch use the default ordering of T.
            this.itemSet = new HashSet<T>(comparer);
        }

        public DistinctCollection(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Add all of the items to the HashSet, this will guarantee that we have no duplicates in our collection.
            this.itemSet = new HashSet<T>(items);

            // Load the HashSet values into the List, these values should not contain duplicates so we avoid using this class' AddRange.
            this.items = new List<T>(this.itemSet);
        }

        public DistinctCollection(IEnumerable<T> items, IEqualityComparer<T> comparer)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Add all of the items to the HashSet, this will guarantee that we have no duplicates in our collection.
            this.itemSet = new HashSet<T>(items, comparer);

            // Load the HashSet values into the List, these values should not contain duplicates so we avoid using this class' AddRange.
            this.items = new List<T>(this.itemSet);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        public virtual void Add(T item)
        {
            // If we don't already contain the item then add the item to the List
            if (!this.itemSet.Add(item))
            {
                return;
            }

            this.items.Add(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        // Searches the sorted System.Collections.Generic.List<T> for the item using the default comparer and returns its zero-based index.
        public int BinarySearch(T item)
        {
            return this.items.BinarySearch(item);
        }

        // Inserts an element into the System.Collections.Generic.List<T> at the specified index.
        // See https://msdn.microsoft.com/en-us/library/sey5k5z4(v=vs.110).aspx for details.
        public void Insert(int index, T item)
        {
            //If we fall outside the range of the list then throw an exception
            if (index < 0 || index > this.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Value is out of the range of the list");
            }

            //If we don't already contain the item then add the item to the list insterted at the specified index
            if (!this.itemSet.Add(item))
            {
                return;
            }

            this.items.Insert(index, item);
        }

        // Removes all the elements that match the conditions defined by the specified predicate.
        // See https://msdn.microsoft.com/en-us/library/wdka673a(v=vs.110).aspx for details.
        public void RemoveAll(Predicate<T> predicate)
        {
            // The predicate runs once for the list and once for the set, so it must give the same
            // answer both times for the two stores to stay in step.
            items.RemoveAll(predicate);
            itemSet.RemoveWhere(predicate);
        }

        public void Clear()
        {
            items.Clear();
            itemSet.Clear();
        }

        public bool Contains(T item)
        {
            return itemSet.Contains(item);
        }

        public void CopyTo(Array array, int index)
        {
            // A snapshot array is copied, so the target must be able to hold T values from the
            // index onward.
            Array.Copy(items.ToArray(), 0, array, index, items.Count);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            // The list is searched only if the set held the item.
            if (!itemSet.Remove(item))
            {
                return false;
            }

            items.RemoveAt(items.FindIndex(x => itemSet.Comparer.Equals(x, item)));
            return true;
        }

        public int Count
        {
            get 
            { 
                return items.Count; 
            }
        }

        int ICollection.Count
        {
            get 
            { 
                return this.Count; 
            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        int IReadOnlyCollection<T>.Count
        {
            get { return this.Count; }
        }
        
        /// <summary>
        /// Read-only indexer; an out-of-range index throws from the underlying List.
        /// </summary>
        public T this[int index]
        {
            get { return this.items[index]; }
        }

        /// <summary>
        /// Order is ignored; membership is tested with this collection's comparer.
        /// </summary>
        public bool SetEquals(DistinctCollection<T> other)
        {
            if (other == null)
            {
                return false;
            }

            if (this == other)
            {
                return true;
            }

            // If the count does not match then return false
            if (this.Count != other.Count)
            {
                return false;
            }

            // Otherwise compare the items of both sets
            return itemSet.SetEquals(other.itemSet);
        }
    }
}
