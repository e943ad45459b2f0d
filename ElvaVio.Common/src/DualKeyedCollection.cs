using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.Common
{
    /// <summary>
    /// A keyed collection whose items can also be found by a second key.
    /// </summary>
    /// <typeparam name="TKey1">The type of the first key.</typeparam>
    /// <typeparam name="TKey2">The type of the second key.</typeparam>
    /// <typeparam name="TItem">The type of the items.</typeparam>
    [Serializable]
    public abstract class DualKeyedCollection<TKey1, TKey2, TItem> : KeyedCollection<TKey1, TItem>
    {
        private readonly Dictionary<TKey2, TItem> secondKeyDictionary;

        protected DualKeyedCollection()
            : this(null, null)
        {
        }

        /// <summary>
        /// A null comparer means the default comparer of that key type.
        /// </summary>
        protected DualKeyedCollection(IEqualityComparer<TKey1> comparer, IEqualityComparer<TKey2> secondComparer)
            : base(comparer)
        {
            this.secondKeyDictionary = new Dictionary<TKey2, TItem>(secondComparer ?? EqualityComparer<TKey2>.Default);
        }

        /// <summary>
        /// Gets the lookup of the items by their second key.
        /// </summary>
        protected IDictionary<TKey2, TItem> SecondKeyDictionary
        {
            get { return this.secondKeyDictionary; }
        }

        /// <summary>
        /// Gets the item with the given second key.
        /// </summary>
        /// <exception cref="KeyNotFoundException">No item has that key.</exception>
        public TItem this[TKey2 secondKey]
        {
            get { return this.secondKeyDictionary[secondKey]; }
        }

        public bool Contains(TKey2 secondKey)
        {
            return this.secondKeyDictionary.ContainsKey(secondKey);
        }

        public bool Remove(TKey2 secondKey)
        {
            TItem item;
            return this.secondKeyDictionary.TryGetValue(secondKey, out item) && this.Remove(item);
        }

        /// <summary>
        /// When implemented in a derived class, extracts the second key from the specified element.
        /// </summary>
        protected abstract TKey2 GetSecondKeyForItem(TItem item);

        /// <summary>
        /// Moves an item to a new second key; call it before the item's second key changes.
        /// </summary>
        protected void ChangeItemSecondKey(TItem item, TKey2 newSecondKey)
        {
            var oldSecondKey = this.GetSecondKeyForItem(item);
            if (!this.secondKeyDictionary.Comparer.Equals(oldSecondKey, newSecondKey))
            {
                this.secondKeyDictionary.Add(newSecondKey, item);
                this.secondKeyDictionary.Remove(oldSecondKey);
            }
        }

        protected override void InsertItem(int index, TItem item)
        {
            var secondKey = this.GetSecondKeyForItem(item);
            // The second key is checked first, so a duplicate of either key leaves the collection
            // unchanged.
            if (this.secondKeyDictionary.ContainsKey(secondKey))
                throw new ArgumentException("An item with the same second key has already been added.", "item");

            base.InsertItem(index, item);
            this.secondKeyDictionary.Add(secondKey, item);
        }

        protected override void SetItem(int index, TItem item)
        {
            var oldSecondKey = this.GetSecondKeyForItem(this.Items[index]);
            var newSecondKey = this.GetSecondKeyForItem(item);
            var sameSecondKey = this.secondKeyDictionary.Comparer.Equals(oldSecondKey, newSecondKey);
            if (!sameSecondKey && this.secondKeyDictionary.ContainsKey(newSecondKey))
                throw new ArgumentException("An item with the same second key has already been added.", "item");

            base.SetItem(index, item);
            this.secondKeyDictionary.Remove(oldSecondKey);
            this.secondKeyDictionary[newSecondKey] = item;
        }

        protected override void RemoveItem(int index)
        {
            var secondKey = this.GetSecondKeyForItem(this.Items[index]);
            base.RemoveItem(index);
            this.secondKeyDictionary.Remove(secondKey);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.secondKeyDictionary.Clear();
        }
    }
}
