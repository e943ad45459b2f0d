namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a reference to an element by id.
    /// </summary>
    public class ElementReference
    {
        /// <summary>
        /// Gets or sets the element identifier.
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementReference" /> class.
        /// </summary>
        private ElementReference()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementReference" /> class.
        /// </summary>
        /// <param name="id">The Id of the element.</param>
        public ElementReference(int id)
        {
            // The private parameterless constructor is there for XmlSerializer, which can use a
            // non-public default constructor; callers must supply an id.
            this.Id = id;
        }
    }
}
