namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Diagnostics;
    using System.Xml.Linq;
    using Common;

    /// <summary>
    /// An Entity identity based on a string identifier
    /// </summary>
    [DebuggerDisplay("{Id}")]
    public class StringEntityIdentity : EntityIdentity
    {
        private const string IdAttributeName = "id";
        public const string XmlElementName = "stringEntity";

        /// <summary>
        /// Creates a new StringEntityIdentity with the identifier provided
        /// </summary>
        /// <param name="id">The new identifier</param>
        /// <exception cref="ArgumentNullException">id was not supplied</exception>
        /// <example>
        /// <code title="C#">
        /// var identity = new StringEntityIdentity("1000");
        /// </code>
        /// </example>
        public StringEntityIdentity(string id)
        {
            // The null check reports the parameter under the name "id", which is the same text as
            // the XML attribute name.
            this.Id = id ?? throw new ArgumentNullException(IdAttributeName);
        }

        /// <summary>
        /// Gets the string which identifies this Entity
        /// </summary>
        public string Id { get; }

        /// <inheritdoc />
        public override bool Equals(Identity other)
        {
            // not a string based entity id
            StringEntityIdentity castOther = other as StringEntityIdentity;
            if (castOther == null)
            {
                return false;
            }

            // Keys that differ only in case count as equal, so "ab" equals "AB". Any change here
            // must stay consistent with GetHashCodeInternal.
            return this.Id.Equals(castOther.Id, StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            // FromXml reads this element and attribute name back, so renaming either breaks
            // round-tripping of saved XML.
            return new XElement(XmlElementName, new XAttribute(IdAttributeName, this.Id));
        }

        internal static StringEntityIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // This rejects any element that is not named stringEntity before the attribute is
            // read.
            element.AssertName(XmlElementName);

            // Whatever the attribute lookup returns goes through the constructor, so a null id
            // fails there.
            return new StringEntityIdentity(element.GetAttributeValue(IdAttributeName));
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            // This hashes with the same case-insensitive comparison that Equals uses, so equal
            // identities get equal hash codes.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Id);
        }
    }
}
