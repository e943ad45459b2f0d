using System;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Provides a mock implementation of <see cref="EntityIdentity"/> for testing purposes.
    /// </summary>
    public class MockReportElementGroupIdentity : EntityIdentity
    {
        /// <summary>
        /// Group identities compare by ordinal string equality of this id.
        /// </summary>
        private readonly string id;

        public const string XmlElementName = "group";

        private const string IdAttributeName = "id";

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementGroupIdentity"/> class.
        /// </summary>
        public MockReportElementGroupIdentity(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                // The parameter name reported is the XML attribute name, which happens to match
                // the constructor argument.
                throw new ArgumentException("Value can't be null or empty.", IdAttributeName);
            }

            this.id = id;
        }

        /// <summary>
        /// Gets an Id value that uniquely identifies the group.
        /// </summary>
        public string Id => id;

        /// <inheritdoc />
        public override bool Equals(Common.Identity other)
        {
            var otherIdentity = other as MockReportElementGroupIdentity;
            if (otherIdentity == null)
            {
                return false;
            }

            // Only the id is compared, so two groups with the same id are equal whatever else they
            // hold.
            return id == otherIdentity.id;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return id.GetHashCode();
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, Id));
        }

        internal static MockReportElementGroupIdentity FromXml(XElement element)
        {
			Common.XmlExtensions.AssertName(element, XmlElementName);
            // Fails when the element is not named group or has no id attribute; an empty id is
            // rejected by the constructor.
            return new MockReportElementGroupIdentity(Common.XmlExtensions.GetAttributeValue(element, IdAttributeName));
        }
    }
}
