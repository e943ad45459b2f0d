namespace ElvaVio.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Represents a collection of <c>ConnectionInfo</c> instances.
    /// </summary>
    [XmlRoot("connections")]
    public class ConnectionInfoCollection 
        : KeyedCollection<Guid, ConnectionInfo>, 
        IXmlSerializable        
    {
        private const string LastModifiedAttributeName = "lastModified";

        /// <summary>
        /// Properties shared by every connection in the collection. They are stored once here and
        /// copied into each connection.
        /// </summary>
        private readonly ConnectionPropertyCollection commonProperties = new ConnectionPropertyCollection();

        /// <summary>
        /// Gets a read-only collection of common connection properties.
        /// </summary>
        public IEnumerable<ConnectionProperty> CommonProperties
        {
            get { return this.commonProperties; }
        }

        /// <summary>
        /// When serializing to XML, the timestamp when the connections were
        /// last changed.
        /// </summary>
        public DateTime LastModified { get; private set; }
        
        /// <summary>
        /// Adds an element to the connection info collection.
        /// </summary>
        /// <param name="connection">The connection to add to the collection.</param>
        public void Add(ConnectionInfo connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var isConnectionIdNew = false;
            ConnectionInfo existingConnectionById = null;
            // Dictionary is null until the first item is added, so an empty collection counts as a
            // new Id.
            if (this.Dictionary?.TryGetValue(connection.Id, out existingConnectionById) != true
                || existingConnectionById == null)
            {
                isConnectionIdNew = true;
                // When the Id is unknown, an entry with the same name (ordinal match) is treated
                // as the same connection.
                existingConnectionById = this.FirstOrDefault(c => c.Name.Equals(connection.Name, StringComparison.Ordinal));
            }

            if (existingConnectionById != null)
            {
                if (isConnectionIdNew)
                {
                    // Example: existing {Id A, "Prod"} and added {Id B, "Prod"}. The added
                    // connection takes Id A and replaces the existing one.
                    connection.UpdateId(existingConnectionById.Id);
                }

                this.Remove(existingConnectionById);
            }

            // Common properties are merged in before the item becomes visible in the collection.
            this.ApplyCommonProperties(connection);
            base.Add(connection);
        }

        /// <summary>
        /// Synchronizes the connections in the collection against the specified connections.
        /// </summary>
        /// <param name="connections">The connections to synchronize with.</param>
        /// <param name="removeNonMatches">
        /// <c>true</c> automatically removes connections from the collection that aren't found in the 
        /// specified connections; otherwise, <c>false</c>.
        /// </param>
        public void Synchronize(ConnectionInfoCollection connections, bool removeNonMatches)
        {
            if (connections == null)
            {
                throw new ArgumentNullException(nameof(connections));
            }

            // Matching here is case-insensitive, unlike Add. Two existing names that differ only
            // in case make ToDictionary throw ArgumentException.
            var current = this.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
            var incomingNames = new HashSet<string>();

            foreach (var connection in connections)
            {
                // Applied first, so a matched connection receives the common properties as part of
                // the copied set.
                this.ApplyCommonProperties(connection);
                if (current.TryGetValue(connection.Name, out ConnectionInfo match)
                    || (this.Contains(connection.Id) && (match = this[connection.Id]) != null))
                {
                    // An existing match keeps its Id and object identity. Only the name
                    // and the properties are taken over.
                    match.Name = connection.Name;
                    // SetProperties does not re-derive DataSourceUri or DataAdapterId on the
                    // match.
                    match.SetProperties(new ConnectionPropertyCollection(connection.Properties));
                }
                else
                {
                    // base.Add skips Add's replacement by name. An Id already present is
                    // matched above instead.
                    base.Add(connection);
                }

                incomingNames.Add(connection.Name);
            }

            if (removeNonMatches)
            {
                // Iterates over the dictionary snapshot, so removing from this collection does not
                // break the loop.
                foreach (var match in current.Values)
                {
                    // A match whose name was found above has already been given the incoming
                    // name's exact casing, so it is found in incomingNames.
                    if (!incomingNames.Contains(match.Name))
                    {
                        this.Remove(match);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a common connection property.
        /// </summary>
        /// <param name="connectionProperty">The connection property to set.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The connectionProperty parameter is null.
        /// </exception>
        public void SetCommonProperty(ConnectionProperty connectionProperty)
        {
            if (connectionProperty == null)
            {
                throw new ArgumentNullException(nameof(connectionProperty));
            }

            // Remove first so the new value replaces an existing one with the same key. Every
            // connection then receives it.
            this.commonProperties.Remove(connectionProperty.Key);
            this.commonProperties.Add(connectionProperty);

            foreach (var connection in this)
            {
                this.ApplyCommonProperties(connection);
            }
        }

        /// <summary>
        /// Removes the common connection property specified by its key.
        /// </summary>
        /// <param name="propertyKey">The key of the common connection property to remove.</param>
        /// <returns><c>true</c> if the connection property was removed, <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentException">The <c>propertyKey</c> parameter is <c>null</c> or empty.</exception>
        public bool RemoveCommonProperty(string propertyKey)
        { 
            if (string.IsNullOrEmpty(propertyKey))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(propertyKey));
            }

            if (this.commonProperties.Remove(propertyKey))
            {
                foreach (var connection in this)
                {
                    // A connection throws when given an empty set of common properties. Once the
                    // last one is removed, the connections are reset instead.
                    if (this.commonProperties.Count > 0)
                    {
                        this.ApplyCommonProperties(connection);
                    }
                    else
                    {
                        connection.ResetCommonProperties();
                    }
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Gets the common connection property specified by its key.
        /// </summary>
        /// <param name="propertyKey">The key of the common connection property.</param>
        /// <returns>The common connection property, or <c>null</c> if it isn't found.</returns>
        /// <exception cref="ArgumentException">The <c>propertyKey</c> parameter is <c>null</c> or empty.</exception>
        public ConnectionProperty GetCommonProperty(string propertyKey)
        {
            if (string.IsNullOrEmpty(propertyKey))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(propertyKey));
            }

            return this.commonProperties.GetProperty(propertyKey);
        }

        /// <summary>
        /// Gets the XML schema of this object.
        /// </summary>
        /// <returns>Always <c>null</c>.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates the collection from its XML representation.
        /// </summary>
        /// <param name="reader">The reader to read the XML from.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name.Equals(LastModifiedAttributeName, StringComparison.Ordinal))
                {
                    // Parsed with the current culture. An unreadable value falls back to the
                    // current UTC time instead of failing the load.
                    this.LastModified = DateTime.TryParse(reader.Value, out DateTime lastModified)
                        ? lastModified
                        : DateTime.UtcNow;
                }
                else
                {
                    // Every other root attribute becomes a common property. A common key named
                    // "lastModified" would therefore come back as the timestamp.
                    this.commonProperties.Add(new ConnectionProperty(reader.Name, reader.Value, true));
                }
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();

            // Reading stops at the first child that is not a connectionInfo element.
            while (reader.MoveToContent() == XmlNodeType.Element
                && string.CompareOrdinal(reader.Name, ConnectionInfo.ElementName) == 0)
            {
                var connection = new ConnectionInfo();
                connection.ReadXml(reader);
                this.ApplyCommonProperties(connection);

                // base.Add skips replacement by name, so a duplicate Id in the file throws
                // ArgumentException.
                base.Add(connection);
            }

            reader.Read();
        }

        /// <summary>
        /// Converts the collection into its XML representation.
        /// </summary>
        /// <param name="writer">The writer to write the XML to.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The timestamp is refreshed on every write, whether or not anything changed.
            this.LastModified = DateTime.UtcNow;
            writer.WriteAttributeString(LastModifiedAttributeName, this.LastModified.ToSimplePersistableString());

            foreach (var property in this.commonProperties)
            {
                // Each key becomes an XML attribute name, so it must be a valid XML name other
                // than "lastModified".
                writer.WriteAttributeString(property.Key, property.Value);
            }

            foreach (var connection in this)
            {
                // A connection whose properties are all common writes no element and is dropped on
                // reload.
                connection.WriteXml(writer);
            }
        }

        /// <summary>
        /// Gets the unique identifier for a given connection info instance.
        /// </summary>
        /// <param name="item">The connection info instance for which to get the key value.</param>
        /// <returns>The <c>Guid</c> value that uniquely identifies the specified instance.</returns>
        protected override Guid GetKeyForItem(ConnectionInfo item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The Id is the key. It must not change while the item is in the collection, or
            // lookups by Id stop finding it.
            return item.Id;
        }

        private void ApplyCommonProperties(ConnectionInfo connection)
        {
            // Skipped when there are no common properties, because
            // ConnectionInfo.ApplyCommonProperties throws on an empty set.
            if (this.commonProperties.Count > 0)
            {
                connection.ApplyCommonProperties(this.commonProperties);
            }
        }        
    }
}
