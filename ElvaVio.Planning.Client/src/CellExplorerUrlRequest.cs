namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains requests to get Cell Explorer URL information. 
    /// </summary>
    [XmlRoot("call")]
    public class CellExplorerUrlRequest : Request<CellExplorerUrlResponse>
    {
        /// <summary>
        /// Gets the method name.
        /// </summary>
        protected override string InternalMethodName
        {
            // This string names the service method for the call; it has to match the service's
            // method name exactly.
            get { return "getCellExplorerUrl"; }
        }

        /// <summary>
        /// Gets or sets the cell explorer URL input parameters
        /// </summary>
        [XmlElement("params")]
        public CellExplorerUrlParameters Parameters { get; set; }

        /// <summary>
        /// Gets the collection of dimensions.
        /// </summary>
        [XmlArray("dimensions")]
        [XmlArrayItem("dimension")]
        public Collection<CellExplorerDimension> Dimensions { get; } = new Collection<CellExplorerDimension>();

        /// <summary>
        /// Serializes the dimensions when the dimensions collection is not empty
        /// </summary>
        /// <returns>
        /// True if <see cref="Dimensions" />is not empty, false otherwise
        /// </returns>
        public bool ShouldSerializeDimensions()
        {
            // An empty collection would still write an empty dimensions wrapper element; this
            // suppresses it so the call carries only the lists that have entries.
            return this.Dimensions.Count > 0;
        }

        /// <summary>
        /// Gets the collection of account attributes.
        /// </summary>
        [XmlArray("accountAttributes")]
        [XmlArrayItem("accountAttribute")]
        public Collection<CellExplorerAttribute> AccountAttributes { get; } = new Collection<CellExplorerAttribute>();

        /// <summary>
        /// Serializes the account attributes when the account attributes collection is not empty
        /// </summary>
        /// <returns>
        /// True if <see cref="AccountAttributes" />is not empty, false otherwise
        /// </returns>
        public bool ShouldSerializeAccountAttributes()
        {
            // Same rule as for dimensions: no accountAttributes wrapper unless at least one
            // attribute was added.
            return this.AccountAttributes.Count > 0;
        }

        /// <summary>
        /// Gets the collection of level attributes.
        /// </summary>
        [XmlArray("levelAttributes")]
        [XmlArrayItem("levelAttribute")]
        public Collection<CellExplorerAttribute> LevelAttributes { get; } = new Collection<CellExplorerAttribute>();

        /// <summary>
        /// Serializes the level attributes when the level attributes collection is not empty
        /// </summary>
        /// <returns>
        /// True if <see cref="LevelAttributes" />is not empty, false otherwise
        /// </returns>
        public bool ShouldSerializeLevelAttributes()
        {
            // Writes levelAttributes only when it holds entries.
            return this.LevelAttributes.Count > 0;
        }

        /// <summary>
        /// Gets the collection of dimension attributes.
        /// </summary>
        [XmlArray("dimAttributes")]
        [XmlArrayItem("dimAttribute")]
        public Collection<CellExplorerAttribute> DimensionAttributes { get; } = new Collection<CellExplorerAttribute>();

        /// <summary>
        /// Serializes the dimension attributes when the dimension attributes collection is not empty
        /// </summary>
        /// <returns>
        /// True if <see cref="DimensionAttributes" />is not empty, false otherwise
        /// </returns>
        public bool ShouldSerializeDimensionAttributes()
        {
            // Writes dimAttributes only when it holds entries.
            return this.DimensionAttributes.Count > 0;
        }
    }
}
