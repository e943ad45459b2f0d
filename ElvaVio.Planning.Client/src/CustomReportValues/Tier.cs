using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// One typed level of a segment. It holds elements, time elements and rollups, and is
    /// serialized by hand.
    /// </summary>
    public sealed class Tier : IXmlSerializable
    {
        #region Constants

        private const string TypeAttributeName = XmlNames.Type;
        private const string EntityIdAttributeName = "entity-id";

        #endregion Constants

        #region Fields

            private int? contentKey;

        #endregion Fields

        #region Properties
        public int ContentKey
        {
            get
            {
                if (contentKey == null)
                {
                    UpdateContentKey();
                }

                return contentKey.Value;
            }
        }

        public ElementType ElementType { get; set; }

        /// <summary>
        /// The set holds each element by reference, as callers fill rollups and empty timespans
        /// after they are added. Combine drops elements whose content matches one already present.
        /// </summary>
        public ICollection<RequestElement> Elements { get; } =
            new HashSet<RequestElement>();

        public string EntityId { get; set; } = Constants.InvalidId;

        #endregion Properties

        #region Construction

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <exception cref="ArgumentException">
        ///     <paramref name="elementType"/> is <see cref="ElementType.None"/> - or -
        ///     <paramref name="elementType"/> refers to an ID type.
        /// </exception>
        public Tier(ElementType elementType)
        {
            if (elementType == ElementType.None)
            {
                throw new ArgumentException("Value can't be None.", nameof(elementType));
            }
            // ElementType must be assigned before RequiresEntityId is read, because that check is
            // based on it.
            ElementType = elementType;

            if (RequiresEntityId)
            {
                throw new ArgumentException("A tier of the specified type must be created with an entity ID.", nameof(elementType));
            }
        }

        /// <summary>
        /// Initializes a new instance, with a specified entity ID.
        /// </summary>
        /// <exception cref="ArgumentException">
        ///     <paramref name="elementType"/> is <see cref="ElementType.None"/>.
        /// </exception>
        public Tier(ElementType elementType, string entityId)
        {
            if (elementType == ElementType.None)
            {
                throw new ArgumentException("Value can't be None.", nameof(elementType));
            }
            ElementType = elementType;
            EntityId = entityId;
        }

        /// <summary>
        /// Initializes a new instance with no element type, element or entity ID.
        /// </summary>
        public Tier()
        { }

        #endregion Construction

        /// <summary>
        /// Adds the specified element to the tier.
        /// </summary>
        public void AddElement(RequestElement element)
        {
            // The type must be known first, because the checks below depend on it.
            if (ElementType == ElementType.None)
            {
                throw new ValidationException("You must define the type of a tier before you add elements or rollups to it.");
            }
            if ((ElementType == ElementType.Currency) && (element is Rollup))
            {
                throw new ValidationException("A currency tier must not have rollups.");
            }
            if ((element is TimeElement) && (ElementType != ElementType.Time))
            {
                throw new ValidationException("A time element can't be added to a tier whose ElementType is a type other than Time.");
            }

            // Clears the cached key so it is rebuilt from the updated elements.
            contentKey = null;
            Elements.Add(element);
        }

        /// <summary>
        /// Adds a new element with the specified ID.
        /// </summary>
        public RequestElement AddElement(string id)
        {
            RequestElement element = new Element { Id = id };
            AddElement(element);
            return element;
        }

        public RequestElement AddElement(string id, RollupMode rollupMode)
        {
            RequestElement element = new Element { Id = id, RollupMode = rollupMode };
            AddElement(element);
            return element;
        }

        public RequestElement AddElement(string id, YesNo showAccountSplits)
        {
            RequestElement element = new Element { Id = id, ShowAccountSplits = showAccountSplits };
            AddElement(element);
            return element;
        }


        /// <summary>
        /// Adds a new as-of element with the specified id to this instance.
        /// </summary>
        /// <param name="asOf">Specifies the as-of of the element to be returned. This parameter can be a specific month or day or a relative id
        /// (for example: "First entry", "Last actual", "6", "now"). Specific months and days must be in ISO 8601 format: YYYYMM and YYYYMMDD.
        /// </param>
        /// <param name="stratumId">A sheet or report is stratified by one or more element-based criteria, known as strata.
        /// Any filter id may be used a stratum where EL is a leaf element and ROL is a rollup of elements.
        /// </param>
        public TimeElement AddTimeElement(string asOf, string stratumId)
        {
            // An as-of element is a time element of type PeriodToDate. AddElement rejects it
            // unless the tier type is Time.
            TimeElement timeElement = new TimeElement { ComplexType = ComplexType.PeriodToDate, AsOf = asOf, StratumId = stratumId };

            AddElement(timeElement);
            return timeElement;
        }

        /// <summary>
        /// Adds a timespan element with the {start} and {end} id to the instance.
        /// </summary>
        /// <param name="start">
        /// The start of the element as either a period or day in ISO-8601 format: YYYYMM, or YYYYMMDD
        /// </param>
        /// <param name="end">
        /// the end of the element as either a period or day in ISO-8601 format: YYYYMM or YYYYMMDD
        /// </param>
        public TimeElement AddTimespanElement(string start, string end)
        {
            TimeElement timeElement = new TimeElement {  ComplexType = ComplexType.Timespan, Start = start, End = end };

            AddElement(timeElement);
            return timeElement;
        }

        /// <summary>
        /// Creates an empty timespan. The caller sets Start and End afterwards.
        /// </summary>
        public TimeElement AddTimespanElement()
        {
            TimeElement timeElement = new TimeElement {  ComplexType = ComplexType.Timespan };

            AddElement(timeElement);
            return timeElement;
        }

        /// <summary>
        /// Adds a new rollup to this tier. Elements may be added to the rollup by calling <see cref="Rollup.AddElement(string)"/>.
        /// </summary>
        /// <returns>
        /// Returns the rollup created and added to the tier.
        /// </returns>
        public Rollup AddRollup()
        {
            var rollup = new Rollup();
            AddElement(rollup);

            contentKey = null;

            return rollup;
        }

        /// <summary>
        /// Adds a rollup containing the specified elements to this tier.
        /// </summary>
        /// <param name="elementIds">Element ids to add to the rollup.</param>
        /// <exception cref="ArgumentException">
        ///     <paramref name="elementIds"/> is <c>null</c> - or -
        ///     <paramref name="elementIds"/> does not contain any ids.
        /// </exception>
        /// <returns>
        /// Returns the rollup created and added to the tier.
        /// </returns>
        public Rollup AddRollup(IEnumerable<string> elementIds)
        {
            // The check enumerates elementIds once here and again in the loop below.
            if (elementIds == null || !elementIds.Any())
            {
                throw new ArgumentException("Value must be non-null and must contain at least one ID.", nameof(elementIds));
            }
            var rollup = AddRollup();
            foreach (string id in elementIds)
            {
                rollup.AddElement(id);
            }
            return rollup;
        }

        public void Combine(Tier tier)
        {
            if (tier == null)
            {
                throw new ArgumentNullException(nameof(tier));
            }
            // Elements whose content key matches one already in this tier are dropped.
            foreach (var el in tier.Elements)
            {
                if (Elements.All(e => e.ContentKey != el.ContentKey))
                {
                    Elements.Add(el);
                }
            }
            contentKey = null;
        }

        private void UpdateContentKey()
        {
            // Each element key is combined with the tier type, so the same elements under a
            // different type give a different key. Sorting makes the result independent of
            // insertion order.
            contentKey = GeneralUtility.CombineHashCodes(
                Elements.Select(e => GeneralUtility.CombineHashCodes(ElementType, e.ContentKey)).OrderBy(h => h));
        }

        public void Validate()
        {
            if (ElementType == ElementType.None)
            {
                throw new ValidationException("A Tier must have a defined element type.");
            }
            if (Elements.Count == 0)
            {
                throw new ValidationException("A Tier cannot be empty.");
            }
            ValidateEntityId();
            ValidateElements();
        }

        private void ValidateElements()
        {
            foreach (var e in Elements)
            {
                e.Validate();
            }
        }

        private void ValidateEntityId()
        {
            bool requiresEntityId = RequiresEntityId;
            // Types that require an entity ID must set one, and all other types must not.
            if (requiresEntityId && (EntityId == Constants.InvalidId))
            {
                throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "Tier Type {0} should define an entity identifier.", ElementType));
            }
            if ((!requiresEntityId) && (EntityId != Constants.InvalidId))
            {
                throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "Tier Type {0} should not define an entity identifier.", ElementType));
            }
        }

        /// <summary>
        /// Specifies whether this tier requires an entity ID, based on its <see cref="ElementType"/>.
        /// </summary>
        private bool RequiresEntityId
        {
            get
            {
                switch (ElementType)
                {
                    case ElementType.AccountAttribute:
                    case ElementType.Dimension:
                    case ElementType.DimensionAttribute:
                    case ElementType.LevelAttribute:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #region IXmlSerializable implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            ElementType = ElementType.FromStringValue(reader.GetAttribute(TypeAttributeName));
            // A missing entity-id attribute means no entity, as WriteXml leaves it out then.
            EntityId = reader.GetAttribute(EntityIdAttributeName) ?? Constants.InvalidId;

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                while (reader.MoveToContent() == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case Rollup.XmlElementName:
                            var rollup = new Rollup();
                            rollup.ReadXml(reader);
                            Elements.Add(rollup);
                            continue;

                        case XmlNames.Element:
                            Element element;
                            // A complex-type attribute marks a time element. Without it, a plain
                            // element is created.
                            if (reader.GetAttribute("complex-type") == null)
                            {
                                element = new Element();
                            }
                            else
                            {
                                element = new TimeElement();
                            }
                            element.ReadXml(reader);
                            Elements.Add(element);
                            continue;
                    }
                    // Unknown child elements are skipped instead of stopping the read.
                    reader.Skip();
                }
            }
            // Consumes the end tag or the empty element.
            reader.Read();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(TypeAttributeName, ElementType.ToStringValue());
            // The entity-id attribute is written only for the types that require one.
            if (RequiresEntityId)
            {
                writer.WriteAttributeString(EntityIdAttributeName, EntityId);
            }

            foreach (var element in Elements)
            {
                // Rollups get their own tag name so that ReadXml can tell them apart from
                // elements.
                writer.WriteStartElement(element is Rollup ? Rollup.XmlElementName : XmlNames.Element);
                element.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion IXmlSerializable implementation
    }
}
