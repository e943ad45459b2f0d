namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Diagnostics;
    using System.Xml.Linq;

    using ElvaVio.Common;
    using ElvaVio.Planning.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Represent a report element.
    /// </summary>
    [DebuggerDisplay("{PlanningElementType.Name}")]
    public class PlanningElementIdentity : ReportElementIdentity, IPlanningElementIdentity
    {
        /// <summary>
        /// The name of the xml element.
        /// </summary>
        public const string XmlElementName = "element";

        /// <summary>
        /// The name of the id attribute.
        /// </summary>
        protected const string IdAttributeName = "id";

        /// <summary>
        /// The name of the is uncategorized attribute.
        /// </summary>
        private const string UncategorizedAttributeName = "isUncategorized";

        /// <summary>
        /// Stays false under the two-argument constructor, so such identities compare and hash as
        /// categorized.
        /// </summary>
        private readonly bool isUncategorized;

        /// <summary>
        /// Constructs a new instance of the <see cref="PlanningElementIdentity" /> class.
        /// </summary>
        /// <param name="id">The id of the report element.</param>
        /// <param name="planningElementType">The type for the report element.</param>
        public PlanningElementIdentity(int id, PlanningElementType planningElementType)
            : base(planningElementType)
        {
            // The base constructor receives the type before this check runs, so a null type
            // reaches the base first and only then throws here.
            if (planningElementType == null)
            {
                throw new ArgumentNullException("planningElementType");
            }

            this.Id = id;
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="PlanningElementIdentity" /> class.
        /// </summary>
        /// <param name="id">The id of the report element.</param>
        /// <param name="planningElementType">The type for the report element.</param>
        /// <param name="isUncategorized">Whether it's an uncategorized element.</param>
        public PlanningElementIdentity(int id, PlanningElementType planningElementType, bool isUncategorized)
            : base(planningElementType)
        {
            if (planningElementType == null)
            {
                throw new ArgumentNullException("planningElementType");
            }

            this.Id = id;
            this.isUncategorized = isUncategorized;
        }

        /// <summary>
        /// Gets whether it's an uncategorized element.
        /// </summary>
        public bool IsUncategorized
        {
            get { return this.isUncategorized; }
        }

        /// <summary>
        /// Gets the element type.
        /// </summary>
        public PlanningElementType PlanningElementType
        {
            get
            {
                return this.ElementType as PlanningElementType;
            }
        }

        /// <summary>
        /// Gets the id of the report element.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="identity">The object to compare with the current object.</param>
        /// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            var planningIdentity = identity as PlanningElementIdentity;
            if (planningIdentity == null)
            {
                return false;
            }

            // The element type is left out of equality but included in the hash, so identities
            // with the same id and flag but different types compare equal yet may hash
            // differently.
            return this.Id == planningIdentity.Id && this.IsUncategorized == planningIdentity.IsUncategorized;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="System.Object.GetHashCode()" /> is suitable for 
        /// use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(new object[] { this.Id, base.ElementType, this.IsUncategorized });
        }

        internal static PlanningElementIdentity CreateIdentity(int id, PlanningElementType elementType, bool isUncategorized)
        {
            // Level element types produce the organization hierarchy subclass so that code
            // checking the type can recognise hierarchy elements; this cast assumes the type id is
            // a PlanningElementTypeIdentity.
            if (((PlanningElementTypeIdentity)elementType.Id).EntityType == EntityType.Level)
            {
                return new OrganizationHierarchyIdentity(id, elementType, isUncategorized);
            }

            return new PlanningElementIdentity(id, elementType, isUncategorized);
        }

        /// <summary>
        /// Serializes the identity to an XElement.
        /// </summary>
        /// <returns>The serialized XElement.</returns>
        public override XElement ToXml()
        {
            var xml = new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, this.Id),
                this.ElementType.Id.ToXml());

            // The attribute is written only when true; FromXml reads a missing attribute as false,
            // so the round trip keeps the value.
            if (this.IsUncategorized)
            {
                xml.Add(new XAttribute(UncategorizedAttributeName, this.IsUncategorized));
            }

            return xml;
        }

        /// <summary>
        /// Deserializes an identity from an XElement.
        /// </summary>
        /// <param name="element">The xml element corresponding to the identity.</param>
        /// <returns>A PlanningElementIdentity instance created from XElement.</returns>
        internal static PlanningElementIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(XmlElementName);
            }

            element.AssertName(XmlElementName);
            var planningElementTypeIdentity = PlanningElementTypeIdentity.FromXml(element.GetElement("type"));
            var id = element.GetAttributeValue<int>(IdAttributeName);
            // A missing isUncategorized attribute is read as false, matching ToXml, which leaves
            // it out for categorized elements.
            var isUncategorized = element.GetAttributeValue(UncategorizedAttributeName, defaultValue: false);
            // The type name is rebuilt from the entity type instead of being read from the XML.
            var elementType = new PlanningElementType(planningElementTypeIdentity,
                PlanningElementType.GetEntityTypeName(planningElementTypeIdentity.EntityType));
            switch (planningElementTypeIdentity.EntityType)
            {
                case EntityType.Level:
                    return new OrganizationHierarchyIdentity(id, elementType, isUncategorized);

                // Context elements are parsed by their own class from the same XML, so the
                // uncategorized flag read here does not reach them.
                case EntityType.Context:
                    return PlanningContextElementIdentity.FromXml(element, id);

                default:
                    return new PlanningElementIdentity(id, elementType, isUncategorized);
            }
        }

        ReportElementType IPlanningElementIdentity.ElementType => ElementType;
    }
}
