namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the output of the Secured Dimensions Response.
    /// </summary>
    public class SecuredDimensionsOutput
    {
        /// <summary>
        /// Gets the collection of dimensions.
        /// </summary>
        /// <value>
        /// The dimensions.
        /// </value>
        [XmlArray("securedDimensions")]
        [XmlArrayItem("dimension")]
        public Collection<SecuredDimension> SecuredDimensions { get; } = new Collection<SecuredDimension>();
    }
}
