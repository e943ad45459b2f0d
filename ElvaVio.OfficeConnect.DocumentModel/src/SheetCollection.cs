using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Provides a collection that is keyed and indexed by sheet id.
    /// </summary>
    /// <remarks>Inherits <see cref="KeyedCollection{TKey, TItem}"/>.</remarks>
    internal class SheetCollection : KeyedCollection<Guid, Sheet>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetCollection"/> class that use the default equality comparer for the key type.
        /// </summary>
        public SheetCollection() : base(EqualityComparer<Guid>.Default)
        {
        }

        /// <summary>
        /// Gets the sheet by id.
        /// </summary>
        public Sheet GetSheet(Guid id)
        {
            // KeyedCollection creates its lookup dictionary only after the first item, so an empty
            // collection has none.
            if (Dictionary == null)
            {
                return null;
            }

            Dictionary.TryGetValue(id, out var sheet);
            return sheet;
        }

        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override Guid GetKeyForItem(Sheet item)
        {
            // Null sheets are rejected because a key must come from the sheet's Id.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.Id;
        }
    }
}
