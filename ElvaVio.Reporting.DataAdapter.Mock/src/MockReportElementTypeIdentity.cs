using System;
using System.Xml;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Provides a mock implementation of <see cref="DataAdapter.EntityIdentity"/> for testing purposes.
    /// </summary>
    public class MockReportElementTypeIdentity : EntityIdentity
    {
        private readonly EntityType entityType;
        private readonly int id;
        public const string XmlElementName = "type";

        private const string IdAttributeName = "id";
        private const string TypeIdAttributeName = "baseTypeId";
        /// <summary>
        /// Used by the single-argument constructor when no id is given.
        /// </summary>
        private const int InvalidId = -1;

        /// <summary>
        /// Gets the value that uniquely identifies the identifier.
        /// </summary>
        public int Id => id;

        /// <summary>
        /// Gets the entity type of the element.
        /// </summary>
        public EntityType EntityType => entityType;

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementTypeIdentity"/> class.
        /// </summary>
        public MockReportElementTypeIdentity(EntityType entityType) : this(entityType, InvalidId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementTypeIdentity"/> class.
        /// </summary>
        public MockReportElementTypeIdentity(EntityType entityType, int id)
        {
            this.entityType = entityType;
            this.id = id;
        }

        /// <inheritdoc />
        public override bool Equals(Common.Identity other)
        {
            var otherIdentity = other as MockReportElementTypeIdentity;
            if (otherIdentity == null)
            {
                return false;
            }

            // Two type identities are equal only when both the entity type and the id match.
            return entityType == otherIdentity.entityType && id == otherIdentity.id;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            // XOR can collide, for example entity value 1 with id 2 and entity value 2 with id 1
            // both hash to 3.
            return (int) entityType ^ id;
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, XmlConvert.ToString(Id)),
                new XAttribute(TypeIdAttributeName, (int) EntityType));
        }

        internal static MockReportElementTypeIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

			Common.XmlExtensions.AssertName(element, XmlElementName);
            return new MockReportElementTypeIdentity(
                Common.XmlExtensions.GetAttributeValue<EntityType>(element, TypeIdAttributeName),
                Common.XmlExtensions.GetAttributeValue<int>(element, IdAttributeName));
        }
    }
}
