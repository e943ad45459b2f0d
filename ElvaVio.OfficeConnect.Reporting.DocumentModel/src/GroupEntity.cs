using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Used to serialized / deserialize an entity when it is used as part of a group.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{AdapterId},{InstanceIdentity},{Identity}")]
    internal class GroupEntity : Tuple<int, Identity, EntityIdentity>
    {
        private const string AdapterIdAttributeName = "adapterId";

        public const string ElementName = "entity";

        /// <summary>
        /// Gets the instance identifier.
        /// </summary>
        /// <value>The instance identifier.</value>
        public Identity InstanceIdentity => Item2;

        /// <summary>
        /// Gets the data adapter id.
        /// </summary>
        /// <value>The data adapter id.</value>
        public int AdapterId => Item1;

        /// <summary>
        /// Gets the identity.
        /// </summary>
        /// <value>The identity.</value>
        public EntityIdentity Identity => Item3;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupEntity"/> class.
        /// </summary>
        /// <param name="adapterId">The adapter id.</param>
        /// <param name="instanceIdentity">The instance identity.</param>
        /// <param name="entityIdentity">The entity identity.</param>
        public GroupEntity(int adapterId, Identity instanceIdentity, EntityIdentity entityIdentity) : base(adapterId,
            instanceIdentity, entityIdentity)
        {
        }

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <returns>XElement.</returns>
        internal XElement ToXml()
        {
            return new XElement(
                ElementName,
                new XAttribute(AdapterIdAttributeName, XmlConvert.ToString(AdapterId)),
                InstanceIdentity.ToXml(),
                Identity.ToXml()
            );
        }

        /// <summary>
        /// Rehydrates this type from an XElement.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        internal static GroupEntity FromXml(XElement element)
        {
            element.AssertName(ElementName);
            int adapterId = element.GetAttributeValue<int>(AdapterIdAttributeName);
            // Exactly two children are expected: first the instance identity, then the entity
            // identity.
            var children = element.Elements().ToArray();
            if (children.Length != 2)
            {
                throw new XmlFormatException("Group entity XML is not in the expected format.");
            }

            // The entity identity goes through ToEntityIdentity so relative and date part calendar
            // identities are handled, unlike the instance identity.
            return new GroupEntity(adapterId, DataAdapter.CreateIdentity(adapterId, children[0]),
                children[1].ToEntityIdentity(new ElementDeserializationContext(adapterId)));
        }

        /// <summary>
        /// Makes a copy of the current object.
        /// </summary>
        public GroupEntity DeepClone()
        {
            // Shares the identity objects rather than copying them.
            return new GroupEntity(this.AdapterId, this.InstanceIdentity, this.Identity);
        }
    }
}
