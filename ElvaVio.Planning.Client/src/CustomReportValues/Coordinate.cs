using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Places a row, a column or the whole sheet on one tier of the request:
    /// &lt;coord type="acct" entity-id="…"&gt;&lt;el id="…"/&gt;…&lt;/coord&gt;. Time members
    /// come back with the type <see cref="ElementType.CalendarPeriod"/>.
    /// </summary>
    public sealed class Coordinate
    {
        [XmlIgnore]
        public ElementType ElementType { get; set; }

        [XmlAttribute("type")]
        public string ElementTypeValue
        {
            get { return ElementType.ToStringValue(); }
            set { ElementType = ElementType.FromStringValue(value); }
        }

        /// <summary>
        /// The entity of an attribute or dimension tier; "-1" for the other types.
        /// </summary>
        [XmlAttribute("entity-id")]
        public string EntityId { get; set; } = Constants.InvalidId;

        public bool ShouldSerializeEntityId()
        {
            return HasCustomEntity;
        }

        [XmlIgnore]
        public bool HasCustomEntity => EntityId != Constants.InvalidId;

        [XmlElement("el")]
        public Collection<CoordinateElement> CoordinateElements { get; private set; } = new Collection<CoordinateElement>();
    }
}
