namespace ElvaVio.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a collection of <c>ConnectionProperty</c> instances.
    /// </summary>
    public class ConnectionPropertyCollection 
        : KeyedCollection<string, ConnectionProperty>
    {
        /// <summary>
        /// Initializes a new instance of the <c>ConnectionPropertyCollection</c> class.
        /// </summary>
        public ConnectionPropertyCollection()
        { }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionPropertyCollection</c> class with
        /// the specified connection properties.
        /// </summary>
        /// <param name="properties">the connection properties to add to the collection.</param>
        public ConnectionPropertyCollection(IEnumerable<ConnectionProperty> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            foreach (var p in properties)
            {
                // Adding a duplicate key throws ArgumentException. The property objects are shared
                // with the source, and all their members are get-only.
                this.Add(p);
            }
        }

        /// <summary>
        /// Gets the <c>ConnectionProperty</c> instance identified by the specified key.
        /// </summary>
        /// <param name="propertyName">The property name (key) to retrieve.</param>
        /// <returns>An instance of the connection property.</returns>
        /// <exception cref="System.ArgumentException">The <c>propertyName</c> parameter is <c>null</c> or empty.</exception>
        public ConnectionProperty GetProperty(string propertyName)
        {
            // Null or empty names throw instead of returning null.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(propertyName));
            }

            ConnectionProperty p = null;
            // Dictionary is null before the first item is added. A missing key and an empty
            // collection both return null.
            this.Dictionary?.TryGetValue(propertyName, out p);
            return p;
        }

        /// <summary>
        /// Gets the key for the item in the connection property collection.
        /// </summary>
        /// <param name="item">The connection property instance</param>
        /// <returns>The key for the connection property instance.</returns>
        /// <exception cref="System.ArgumentNullException">The parameter is <c>null</c>.</exception>
        protected override string GetKeyForItem(ConnectionProperty item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Keys are matched with the default string comparer, which is case-sensitive.
            return item.Key;
        }
    }
}
