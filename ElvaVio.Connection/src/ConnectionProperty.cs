namespace ElvaVio.Connection
{
    using System;
    using ElvaVio.Common;

    /// <summary>
    /// Represents a property used to create a data source connection.
    /// </summary>
    public class ConnectionProperty
    {
        /// <summary>
        /// The name of the XML element that represents an instance of this class.
        /// </summary>
        public const string ElementName = "property";

        /// <summary>
        /// The name of the XML attribute that holds the property key.
        /// </summary>
        public const string KeyAttributeName = "key";

        /// <summary>
        /// The name of the XML attribute that holds the property value.
        /// </summary>
        public const string ValueAttributeName = "value";

        /// <summary>
        /// Gets a value that uniquely identifies the connection property.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the connection property value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets a boolean value indicating whether this property is a common property.
        /// </summary>
        public bool IsCommon { get; }

        /// <summary>
        /// Gets a boolean value indicating whether this property represents
        /// the default value. Default values are those property values
        /// that represent "unset" values.
        /// </summary>
        public bool IsDefault { get; }

        /// <summary>
        /// Gets a boolean value indicating whether this property is read-only, such as a
        /// default value taken from configuration.
        /// </summary>
        public bool IsReadOnly { get; }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionProperty</c> class using the specified
        /// key and value.
        /// </summary>
        /// <param name="key">The key to initialize the connection property.</param>
        /// <param name="value">The value to initialize the connection property.</param>
        public ConnectionProperty(string key, string value)
            : this(key, value, false)
        { }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionProperty</c> class using the specified 
        /// key, value, and <paramref name="isCommon"/> indicator.
        /// </summary>
        /// <param name="key">The key to initialize the connection property.</param>
        /// <param name="value">The value to initialize the connection property.</param>
        /// <param name="isCommon">Determines whether the property is a common property.</param>
        public ConnectionProperty(string key, string value, bool isCommon)
        {
            // Key and value are both required. An empty string is accepted; null throws, reporting
            // "key" or "value" as the parameter name.
            this.Key = key ?? throw new ArgumentNullException(KeyAttributeName);
            this.Value = value ?? throw new ArgumentNullException(ValueAttributeName);
            // IsDefault stays false unless the four-argument constructor is used.
            this.IsCommon = isCommon;
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionProperty</c> class using the specified 
        /// key, value, <paramref name="isCommon"/> and <paramref name="isDefault"/> indicators.
        /// </summary>
        /// <param name="key">The key to initialize the connection property.</param>
        /// <param name="value">The value to initialize the connection property.</param>
        /// <param name="isCommon">Determines whether the property is a common property.</param>
        /// <param name="isDefault">Determines whether the property holds the default value.</param>
        public ConnectionProperty(string key, string value, bool isCommon, bool isDefault)
            : this(key, value, isCommon)
        { 
            this.IsDefault = isDefault;
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionProperty</c> class using the specified 
        /// key, value, <paramref name="isCommon"/>, <paramref name="isDefault"/> and
        /// <paramref name="isReadOnly"/> indicators.
        /// </summary>
        /// <param name="key">The key to initialize the connection property.</param>
        /// <param name="value">The value to initialize the connection property.</param>
        /// <param name="isCommon">Determines whether the property is a common property.</param>
        /// <param name="isDefault">Determines whether the property holds the default value.</param>
        /// <param name="isReadOnly">Determines whether the property is read-only.</param>
        public ConnectionProperty(string key, string value, bool isCommon = false, bool isDefault = false, bool isReadOnly = false)
            : this(key, value, isCommon, isDefault)
        {
            this.IsReadOnly = isReadOnly;
        }


        /// <summary>
        /// Gets the string representation of the connection property.
        /// </summary>
        /// <returns>The string representation of the connection property.</returns>
        public override string ToString()
        {
            // Returns only the value, so a property shown in a list appears as its value text, not
            // its key.
            return this.Value;
        }


        /// <summary>
        /// Determines whether the connection property instance equals another object.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns><c>true</c> if the objects are equal, <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as ConnectionProperty;
            if (other == null)
            {
                return false;
            }
            
            // Ordinal comparison of Key and Value only. IsCommon and IsDefault are ignored, so a
            // common and a non-common property with the same text are equal.
            return this.Key == other.Key 
                && this.Value == other.Value;
        }

        /// <summary>
        /// Gets the hash code for the connection property instance.
        /// </summary>
        /// <returns>An hash code for the connection property instance.</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal properties always produce equal hash
            // codes.
            return GeneralUtility.CombineHashCodes(this.Key, this.Value);
        }
    }
}
