namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// A <see cref="ValueAttribute"/> allows for a singular value.
    /// </summary>
    public sealed class ValueAttribute
    {
        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        [XmlAttribute("value")]
        public string Value { get; set; }

        /// <summary>
        /// Overrides ToString().
        /// </summary>
        /// <returns>Returns a string that represents the <see cref="ValueAttribute "/>.</returns>
        public override string ToString()
        {
            // Falls back to the type name when no name is set.
            if (!string.IsNullOrEmpty(this.Name))
            {
                return "Attribute " + this.Name;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
