/*
 * Fixes list metadata to int item values with string display text; each constructor only forwards
 * to ListConnectionPropertyMetaData, so validation and StringValue come from there, where
 * StringValue is the chosen item's int as text.
 */
namespace ElvaVio.Connection
{
    /// <summary>
    /// Represents metadata for a connection property whose value is chosen from a list of data sources.
    /// </summary>
    public class DataSourceConnectionPropertyMetaData : ListConnectionPropertyMetaData<int, string>
    {
        /// <summary>
        /// Leaves Items null, so CheckForErrors accepts any value.
        /// </summary>
        public DataSourceConnectionPropertyMetaData(string propertyKey, string displayLabel)
            : base(
                  propertyKey,
                  displayLabel)
        { }

        public DataSourceConnectionPropertyMetaData(string propertyKey, string displayLabel, string description)
            : base(
                  propertyKey,
                  displayLabel,
                  description) 
        { }

        /// <summary>
        /// A null items collection throws ArgumentNullException in the base constructor; otherwise
        /// CheckForErrors records an error when the value isn't among these items.
        /// </summary>
        public DataSourceConnectionPropertyMetaData(string propertyKey, string displayLabel, ListItemCollection<int, string> items)
            : base(
                  propertyKey,
                  displayLabel,
                  items) 
        { }
               
        public DataSourceConnectionPropertyMetaData(string propertyKey, string displayLabel, string description, ListItemCollection<int, string> items)
            : base(
                  propertyKey, 
                  displayLabel,
                  description,
                  items) 
        { }        
    }
}
