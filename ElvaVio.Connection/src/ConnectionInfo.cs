namespace ElvaVio.Connection
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Represents information used to make a connection to data sources.
    /// </summary>
    [DebuggerDisplay("{Name} ({Id})")]
    public class ConnectionInfo : IXmlSerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// Attribute names of the connectionInfo element. Renaming any of them stops previously
        /// saved XML from being read back.
        /// </summary>
        private const string IdAttributeName = "id";
        private const string NameAttributeName = "name";
        private const string LoginProviderIdAttributeName = "loginProviderId";

        /// <summary>
        /// A property with key "Type" is replaced by a DataAdapterId property whenever properties
        /// are assigned. The adapter value is matched against the two names below.
        /// </summary>
        private const string AdapterTypeName = "Type";
        private const string FinsAdapterName = "fins";
        private const string FinancialsAdapterName = "financials";

        private string name;

        /// <summary>
        /// Holds both connection-specific and common properties, keyed by property key.
        /// DataSourceUri and DataAdapterId are derived from entries in this collection.
        /// </summary>
        ConnectionPropertyCollection properties = new ConnectionPropertyCollection();

        /// <summary>
        /// The name of the XML element that represents an instance of this class.
        /// </summary>
        public const string ElementName = "connectionInfo";

        /// <summary>Fires when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the connection name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                // PropertyChanged is raised only on a real change. Name is the only member that
                // raises it.
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        /// <summary>
        /// Gets an object that uniquely identifies the instance.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the location of the data source.
        /// </summary>
        public Uri DataSourceUri { get; set; }

        /// <summary>
        /// Gets a value indicating whether the DataSourceUri is the default for a 
        /// connection info instance. The default value typically represents an "unset"
        /// value.
        /// </summary>
        public bool IsDefaultDataSourceUri
        {
            get
            {
                // Without a DataSourceUri property the value is not the default.
                return this.IsPropertyDefault(nameof(this.DataSourceUri));
            }
        }

        /// <summary>
        /// Gets or sets an identifier pointing to the connection login provider.
        /// </summary>
        public string LoginProviderId { get; set; }

        /// <summary>
        /// Gets the connection properties.
        /// </summary>
        public IEnumerable<ConnectionProperty> Properties
        {
            // Returns the stored collection itself, not a copy.
            get { return this.properties; }
        }

        /// <summary>
        /// Gets the identifier of the data adapter used by this connection, or <c>null</c>
        /// if it hasn't been set.
        /// </summary>
        public int? DataAdapterId { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionInfo</c> class.
        /// </summary>
        public ConnectionInfo()
        { }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionInfo</c> class using the specified data source.
        /// </summary>
        /// <param name="dataSourceUri">The data source.</param>
        /// <exception cref="System.ArgumentException">The parameter doesn't have a valid scheme.</exception>
        /// <exception cref="System.ArgumentNullException">The parameter is <c>null</c>.</exception>
        public ConnectionInfo(Uri dataSourceUri)
        {
            if (dataSourceUri == null)
            {
                throw new ArgumentNullException(nameof(dataSourceUri));
            }

            if (!dataSourceUri.IsAbsoluteUri)
            {
                throw new ArgumentException($"Value must be an absolute URI.", nameof(dataSourceUri));
            }

            if ((dataSourceUri.Scheme != Uri.UriSchemeHttp) &&
                (dataSourceUri.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("The URI scheme must be HTTP or HTTPS.", nameof(dataSourceUri));
            }

            this.DataSourceUri = dataSourceUri;
            // The URI is also stored as a property because WriteXml writes only properties.
            // Without this entry the data source would not survive a save and reload.
            this.properties.Add(new ConnectionProperty(nameof(this.DataSourceUri), this.DataSourceUri.AbsoluteUri));
            // The name defaults to the Id, so every instance built from a URI has a non-empty
            // name.
            this.SetDefaultName();
        }
        
        /// <summary>
        /// Initializes a new instance of the <c>ConnectionInfo</c> class using the specified data source and
        /// data adapter.
        /// </summary>
        /// <param name="dataSourceUri">The data source.</param>
        /// <param name="dataAdapterId">The identifier of the data adapter.</param>
        public ConnectionInfo(Uri dataSourceUri, int dataAdapterId)
            : this(dataSourceUri)
        {
            this.DataAdapterId = dataAdapterId;
            // Invariant-culture text, so ReadXml's int.TryParse reads back the same number.
            this.properties.Add(new ConnectionProperty(nameof(this.DataAdapterId), dataAdapterId.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionInfo</c> class using the specified connection properties.
        /// </summary>
        /// <param name="properties">The connection properties.</param>
        /// <exception cref="System.ArgumentNullException">The parameter is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException">An invalid property value is specified.</exception>
        public ConnectionInfo(ConnectionPropertyCollection properties)
        {
            // The instance keeps the caller's collection object. Later changes made through either
            // reference are seen by both.
            this.properties = properties ?? throw new ArgumentNullException(nameof(properties));

            // This may rewrite a "Type" entry into DataAdapterId, so the caller's collection can
            // change here.
            this.AssignProperties(properties);
            this.SetDefaultName();
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionInfo</c> class using the specified connection name and
        /// connection properties.
        /// </summary>
        /// <param name="name">The connection name.</param>
        /// <param name="properties">The connection properties.</param>
        /// <exception cref="System.ArgumentException">An invalid name or an invalid property value is specified.</exception>
        /// <exception cref="System.ArgumentNullException">The <c>properties</c> parameters is <c>null</c>.</exception>
        public ConnectionInfo(string name, ConnectionPropertyCollection properties)
            : this(properties)
        {
            // Checked after the chained constructor has already set the default name. A valid name
            // then replaces that default.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", NameAttributeName);
            }

            // Assigning through the property raises PropertyChanged, although no handler can be
            // attached yet.
            this.Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionInfo</c> class using the information
        /// specified via the <paramref name="info"/> parameter.
        /// </summary>
        /// <param name="info">The connection information used to initialize this instance.</param>
        protected ConnectionInfo(ConnectionInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // The copy keeps the same Id, so it maps to the same key in a
            // ConnectionInfoCollection.
            this.Id = info.Id;
            this.Name = info.Name;
            this.LoginProviderId = info.LoginProviderId;

            // Properties are copied into a new collection so the two instances can be changed
            // independently. The property objects themselves are shared.
            this.properties = new ConnectionPropertyCollection(info.Properties);
            // DataSourceUri and DataAdapterId are rebuilt from the copied properties, not taken
            // from the source fields.
            this.AssignProperties(this.properties);
        }

        /// <summary>
        /// Makes the changes specified in <paramref name="connectionProperties"/> to common connection properties.
        /// </summary>
        /// <param name="connectionProperties">The properties to change.</param>
        /// <exception cref="System.ArgumentException">Value is <c>null</c> or empty.</exception>
        public void ApplyCommonProperties(IEnumerable<ConnectionProperty> connectionProperties)
        {
            // An empty sequence throws. To clear common properties, use ResetCommonProperties.
            if (connectionProperties.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(connectionProperties));
            }

            // Every current common property is dropped first. A common key left out of the new set
            // therefore disappears.
            var toDelete = this.properties.Where(p => p.IsCommon).ToArray();
            foreach (var p in toDelete)
            {
                // ToArray above takes a snapshot, so removing items inside this loop does not
                // disturb the enumeration.
                this.properties.Remove(p.Key);
            }

            foreach (var p in connectionProperties)
            {
                // Remove before Add because the keyed collection throws on a duplicate key. An
                // incoming property also replaces a connection-specific one with the same key.
                this.properties.Remove(p.Key);
                this.properties.Add(p);
            }

            // Re-derives DataSourceUri and DataAdapterId, since a common property may carry either
            // key.
            this.SyncProperties();
        }

        /// <summary>
        /// Resets common connection properties to their default values.
        /// </summary>
        public void ResetCommonProperties()
        {
            var toDelete = this.properties.Where(p => p.IsCommon).ToArray();
            foreach (var p in toDelete)
            {
                this.properties.Remove(p.Key);
            }

            this.SyncProperties();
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
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The reader to read the XML from.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Attributes are read before IsEmptyElement is checked, so an empty element still sets
            // Id, Name and LoginProviderId.
            this.Id = reader.GetAttributeValue<Guid>(IdAttributeName);
            this.Name = reader.GetAttribute(NameAttributeName);
            this.LoginProviderId = reader.GetAttribute(LoginProviderIdAttributeName);

            // For a self-closing element there is no end tag to read. Skip moves past the whole
            // element.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // Only "property" elements are read; any other child element is skipped.
                if (string.CompareOrdinal(reader.LocalName, "property") == 0)
                {
                    var key = reader.GetAttribute("key");
                    var value = reader.GetAttribute("value");

                    // When a key appears more than once, the first value is the one kept in the
                    // collection. A property element without a key or value attribute throws
                    // ArgumentNullException.
                    if (!this.properties.Contains(key))
                    {
                        this.properties.Add(new ConnectionProperty(key, value));
                    }

                    if (key == nameof(this.DataSourceUri))
                    {
                        // A relative or malformed URI leaves DataSourceUri null.
                        this.DataSourceUri = GetUri(value);
                    }
                    else if (key == nameof(this.DataAdapterId))
                    {
                        // Non-numeric text leaves DataAdapterId unchanged.
                        if (int.TryParse(value, out int dataAdapterId))
                        {
                            this.DataAdapterId = dataAdapterId;
                        }
                    }

                    // Assumes property elements have no content. A single Read moves past a
                    // self-closing element.
                    reader.Read();
                }
                else
                {
                    reader.Skip();
                }
            }

            // Consumes the end tag of connectionInfo so the caller's reader sits on the next
            // sibling.
            reader.Read();
        }
        

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The writer to write the XML to.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // All is true for an empty collection. A connection with no properties, or with only
            // common ones, therefore writes nothing at all.
            if (this.properties.All(p => p.IsCommon))
            {
                return;
            }

            // An empty name would write an empty attribute, so the Id-based default is assigned
            // first. This also raises PropertyChanged.
            if (string.IsNullOrEmpty(this.Name))
            {
                this.SetDefaultName();
            }

            writer.Write(
                new XElement(ElementName,
                    new XAttribute(IdAttributeName, this.Id),
                    new XAttribute(NameAttributeName, this.Name),
                    (!string.IsNullOrEmpty(this.LoginProviderId) ? new XAttribute(LoginProviderIdAttributeName, this.LoginProviderId) : null),
                    this.properties
                        .Where(p => !p.IsCommon)
                        .Select(p => new XElement("property",
                            new XAttribute("key", p.Key),
                            new XAttribute("value", p.Value)))));

        }

        /// <summary>
        /// Adds the specified <c>ConnectionProperty</c> instance to the connection properties collection.
        /// </summary>
        /// <param name="property">The connection property to add.</param>
        protected void AddProperty(ConnectionProperty property)
        {
            this.properties.Add(property);
        }

        /// <summary>
        /// Adds a new instance of the <c>ConnectionProperty</c> class initialized
        /// from the specified key and value to the connection properties collection.
        /// </summary>
        /// <param name="key">A string that identifies the connection property.</param>
        /// <param name="value">The connection property value.</param>
        protected void AddProperty(string key, string value)
        {
            this.properties.Add(new ConnectionProperty(key, value));
        }

        /// <summary>
        /// Removes the <c>ConnectionProperty</c> instance specified by its
        /// key from the collection.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        protected void RemoveProperty(string key)
        {
            this.properties.Remove(key);
        }

        /// <summary>
        /// Determines whether the connection info contains a property with the specified key.
        /// </summary>
        /// <param name="key">The property key to check for.</param>
        /// <returns>A value indicating whether the connection info contains a property with the specified key.</returns>
        public bool HasProperty(string key)
        {
            return this.properties.Contains(key);
        }

        /// <summary>
        /// Applies the metadata values to the connection info.
        /// </summary>
        /// <param name="metadata">The metadata to apply.</param>
        public void ApplyPropertyValues(IEnumerable<ConnectionPropertyMetadata> metadata)
        {
            // Only metadata implementing IValueConnectionPropertyMetadata is applied; other
            // entries are ignored.
            foreach (var k in metadata.OfType<IValueConnectionPropertyMetadata>())
            {
                // Remove before Add because adding a duplicate key throws.
                if (this.HasProperty(k.PropertyKey))
                {
                    this.RemoveProperty(k.PropertyKey);
                }

                // Each value is added as a non-common property, even when it replaces a common one
                // with the same key.
                this.AddProperty(k.PropertyKey, k.StringValue);
            }

            this.SyncProperties();
        }

        /// <summary>
        /// Determines whether the other connection info instance is equivalent to this connection info instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>True if the other instance is equivalent to this instance, false otherwise.</returns>
        public bool IsEquivalentTo(ConnectionInfo other)
        {
            if (other == null)
            {
                return false;
            }

            // Ordinal comparison, so names that differ only in case are not equivalent.
            if (!string.Equals(this.Name, other.Name, StringComparison.Ordinal))
            {
                return false;
            }

            if (!string.Equals(this.LoginProviderId, other.LoginProviderId, StringComparison.Ordinal))
            {
                return false;
            }

            // Equal counts plus a matching key for every entry means both collections hold the
            // same set of keys.
            if (this.properties.Count != other.properties.Count)
            {
                return false;
            }

            foreach (var p in this.properties)
            {
                var otherProperty = other.properties.GetProperty(p.Key);
                if (otherProperty == null)
                {
                    return false;
                }

                if (!p.Equals(otherProperty) || p.IsCommon != otherProperty.IsCommon)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Synchronizes up the connection info properties.
        /// </summary>
        protected virtual void SyncProperties()
        {
            this.AssignProperties(this.properties);
        }

        /// <summary>
        /// Replaces the collection without re-deriving fields. DataSourceUri and DataAdapterId keep
        /// their old values until SyncProperties runs.
        /// </summary>
        internal void SetProperties(ConnectionPropertyCollection properties)
        {
            this.properties = properties ?? throw new ArgumentNullException(nameof(properties));
        }
        
        /// <summary>
        /// Must be called only while the instance is not in a ConnectionInfoCollection, because the
        /// Id is that collection's key.
        /// </summary>
        internal void UpdateId(Guid id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Gets a URI from its string representation.
        /// </summary>
        /// <param name="value">The string representation of the URI.</param>
        /// <returns>The URI or null if the string representation parameter isn't valid.</returns>
        protected static Uri GetUri(string value)
        {
            // TryCreate leaves uri null for null, relative or malformed input.
            Uri.TryCreate(value, UriKind.Absolute, out Uri uri);
            return uri;
        }

        /// <summary>
        /// Gets a value indicating whether the property value is the default
        /// value.
        /// </summary>
        /// <param name="propertyKey">The key of the property to check.</param>
        /// <returns><c>true</c> if the property holds its default value, <c>false</c> otherwise.</returns>
        protected bool IsPropertyDefault(string propertyKey)
        {
            return this.properties.GetProperty(propertyKey)?.IsDefault == true;
        }

        private void AssignProperties(ConnectionPropertyCollection properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Runs backwards because the "Type" case removes one entry and appends another. The
            // appended DataAdapterId lands at an index that has already been passed, so it is not
            // visited again.
            for (int i = properties.Count - 1; i >= 0; i--)
            {
                // Reads through this.Properties by index. Every caller passes this instance's own
                // collection, so both refer to the same items.
                var p = this.Properties.ElementAt(i);
                var key = p.Key;
                switch (key)
                {
                    case nameof(this.DataSourceUri):
                        this.DataSourceUri = GetUri(p.Value);
                        break;
                    case nameof(this.DataAdapterId):
                        // Non-numeric text leaves DataAdapterId unchanged, as in ReadXml.
                        if (int.TryParse(p.Value, out int dataAdapterId))
                        {
                            this.DataAdapterId = dataAdapterId;
                        }
                        break;
                    case AdapterTypeName:
                        // Example: Type="FINS" or "financials" (any case) gives DataAdapterId 3.
                        // Any other value, including null, gives 2.
                        if (p.Value?.Equals(FinancialsAdapterName, StringComparison.InvariantCultureIgnoreCase) == true
                            || p.Value?.Equals(FinsAdapterName, StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            this.DataAdapterId = 3;
                        }
                        else
                        {
                            this.DataAdapterId = 2;
                        }

                        // "Type" is replaced by a DataAdapterId entry with the same meaning, so
                        // only the DataAdapterId key is written back to XML.
                        this.RemoveProperty(AdapterTypeName);
                        this.RemoveProperty(nameof(this.DataAdapterId));
                        this.AddProperty(nameof(this.DataAdapterId), this.DataAdapterId.Value.ToString(CultureInfo.InvariantCulture));
                        break;
                }
            }
        }

        private void SetDefaultName()
        {
            // The "N" format gives 32 hex digits with no hyphens or braces.
            this.Name = this.Id.ToString("N", CultureInfo.InvariantCulture);
        }

        #region INotifyPropertyChanged members

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the name. An explicit null or empty name raises nothing.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
