namespace ElvaVio.Connection
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of list items.
    /// </summary>
    /// <typeparam name="TValue">The type of the item values.</typeparam>
    /// <typeparam name="TDisplay">The type of the item display values.</typeparam>
    public class ListItemCollection<TValue, TDisplay> : IEnumerable<ListItem<TValue, TDisplay>> where TValue : IEquatable<TValue>
    {
        /// <summary>
        /// Never null after construction; every constructor assigns a list.
        /// </summary>
        private readonly List<ListItem<TValue, TDisplay>> items = null;

        /// <summary>
        /// Instantiates an new instance of the <see cref="ListItemCollection{TValue, TDisplay}"/> class.
        /// </summary>
        /// <param name="items">A values list for possible selections in the collection</param>
        public ListItemCollection(IEnumerable<ListItem<TValue, TDisplay>> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Copies the source sequence, so later changes to it do not show in this collection.
            this.items = new List<ListItem<TValue, TDisplay>>(items);
        }

        /// <summary>
        /// Instantiates an new instance of the <see cref="ListItemCollection{TValue, TDisplay}"/> class.
        /// </summary>
        public ListItemCollection()
        {
            this.items = new List<ListItem<TValue, TDisplay>>();
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item">The item to add to the collection</param>
        public void Add(ListItem<TValue, TDisplay> item)
        {
            // Rejects an item equal to its type's default value. Duplicates are allowed.
            if (item == default(ListItem<TValue, TDisplay>))
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.items.Add(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
        public IEnumerator<ListItem<TValue, TDisplay>> GetEnumerator()
        {
            // Items are returned in the order they were added.
            return this.items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="IEnumerator"/> that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
