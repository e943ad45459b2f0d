/*
 * Identifies a planning element type by its EntityType plus an entity id: fixed types store the
 * InvalidId sentinel, while dimension and attribute types store a real id. Equality compares both
 * fields. The hash includes the id only when one is present, which stays consistent because equal
 * identities always share the same HasEntityId. ToXml and FromXml round-trip the pair, writing the
 * id attribute only when present and restoring the sentinel when it is absent.
 */
using System;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class PlanningElementTypeIdentity : EntityIdentity
    {
        private readonly EntityType elementType;
        private readonly int entityId;

        public const string XmlElementName = "type";

        private const string ElementIdAttributeName = "entityId";
        private const string ElementTypeAttributeName = "entityType";

        /// <summary>
        /// Fixed types carry Constants.InvalidId.ParseAsInt(), while dimension and attribute types carry a real
        /// id.
        /// </summary>
        public bool HasEntityId
        {
            get
            {
                // The sentinel is parsed from the shared InvalidId constant on each read, the same
                // way the one-argument constructor and FromXml produce it, so the comparison
                // matches what they stored.
                return entityId != Constants.InvalidId.ParseAsInt();
            }
        }

        /// <summary>
        /// The unique id for an instance of Dimension or Attribute type
        /// </summary>
        public int EntityId
        {
            get { return entityId; }
        }

        /// <summary>
        /// Describes the generation of ReportElementTypes that are determined by the planning element
        /// type.
        /// </summary>
        public EntityType EntityType
        {
            get { return elementType; }
        }

        public PlanningElementTypeIdentity(EntityType elementType)
        {
            this.elementType = elementType;
            entityId = Constants.InvalidId.ParseAsInt();
        }

        public PlanningElementTypeIdentity(EntityType elementType, int entityId)
        {
            this.elementType = elementType;
            this.entityId = entityId;
        }

        public override bool Equals(ElvaVio.Common.Identity other)
        {
            // Any other Identity subtype, or null, becomes null through the as-cast and so
            // compares unequal.
            return this.Equals(other as PlanningElementTypeIdentity);
        }

        public bool Equals(PlanningElementTypeIdentity other)
        {
            if (other == null)
            {
                return false;
            }

            return (elementType == other.elementType &&
                    entityId == other.entityId);
        }

        protected override int GetHashCodeInternal()
        {
            if (HasEntityId)
            {
                return ElvaVio.Common.GeneralUtility.CombineHashCodes(
                    elementType.GetHashCode(),
                    entityId.GetHashCode());
            }

            return elementType.GetHashCode();
        }

        public override XElement ToXml()
        {
            // The entity type is written as its integer value, so stored XML depends on the enum's
            // numeric values staying fixed. A dimension with id 42 yields a type element carrying
            // entityType and entityId="42" attributes.
            XElement element = new XElement(XmlElementName, new XAttribute(ElementTypeAttributeName, (int)elementType));

            if (HasEntityId)
            {
                element.Add(new XAttribute(ElementIdAttributeName, EntityId));
            }

            return element;
        }

        internal static PlanningElementTypeIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.AssertName(XmlElementName);

            // A missing entityId attribute falls back to the sentinel, so a fixed type written
            // without the attribute reads back equal to the original.
            return new PlanningElementTypeIdentity(
                element.GetAttributeValue<EntityType>(ElementTypeAttributeName),
                element.GetAttributeValue(ElementIdAttributeName, Constants.InvalidId.ParseAsInt()));
        }
    }
}
