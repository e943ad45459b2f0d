/*
 * Identifies a mock report element by an integer id plus its element type, and converts it to and
 * from XML. ToXml writes a mockElement element holding the id and the type identity's own XML,
 * which FromXml reads back through Create. Create picks the concrete class, so identities of Level
 * type come back as organization hierarchy identities.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Provides a mock implementation of <see cref="DataAdapter.ReportElementIdentity"/> for testing purposes.
    /// </summary>
    [DebuggerDisplay("Id:{Id}, Type:{ElementType}")]
    public class MockReportElementIdentity : ReportElementIdentity
    {
        private readonly int id;

        private const string IdAttributeName = "id";
        internal const string XmlElementName = "mockElement";

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportElementIdentity" /> class.
        /// </summary>
        public MockReportElementIdentity(int id, ReportElementType elementType)
            : base(elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }

            this.id = id;
        }

        /// <summary>
        /// Gets the unique report element identifier.
        /// </summary>
        public int Id => id;

        /// <summary>
        /// Creates a new instance of a <see cref="MockReportElementIdentity"/> from the supplied id and element type.
        /// </summary>
        public static MockReportElementIdentity Create(int id, ReportElementType elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }
            var mockElementType = elementType?.Id as MockReportElementTypeIdentity;
            // Example: Create(5, a type with identity (Level, 2)) returns a
            // MockOrganizationHierarchyIdentity, which HierarchyResult can look up; any other
            // entity type, or a non-mock type identity, gives a plain MockReportElementIdentity.
            if (mockElementType?.EntityType == EntityType.Level)
            {
                return new MockOrganizationHierarchyIdentity(id, elementType);
            }
            return new MockReportElementIdentity(id, elementType);
        }

        /// <inheritdoc />
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            var mockIdentity = identity as MockReportElementIdentity;
            if (mockIdentity == null)
            {
                return false;
            }
            // This override compares only the integer Id; the element type is not checked here.
            return Id == mockIdentity.Id;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return ElementType.GetHashCode() ^ id.GetHashCode();
        }

        /// <inheritdoc/>
        protected override long GetDeterministicUniqueIdentifierInternal()
        {
            // The deterministic identifier is the hash code widened to long, so it combines the
            // element type hash and the id.
            return GetHashCode();
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, Id),
                ElementType.Id.ToXml());
        }

        internal static MockReportElementIdentity FromXml(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

			Common.XmlExtensions.AssertName(element, XmlElementName);
            // The type name is not stored in the XML, so the rebuilt type always carries the fixed
            // name below; only its identity survives the round trip.
            return Create(
                Common.XmlExtensions.GetAttributeValue<int>(element, IdAttributeName),
                new MockReportElementType(
                    MockReportElementTypeIdentity.FromXml(Common.XmlExtensions.GetElement(element, "type")),
                    "##NotSet##"));
        }

        /// <inheritdoc />
        public override string ToString() => id.ToString(CultureInfo.InvariantCulture);
    }
}
