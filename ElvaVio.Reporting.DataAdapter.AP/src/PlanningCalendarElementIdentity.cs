/*
 * Identifies a time element of the fixed default planning calendar by an integer Id, with an
 * optional LegacyId. The identity converts to and from a calendarElement XML element, and equality
 * and hashing use the base comparison plus Id alone. IsUncategorized is always false and the
 * planning element type is always the time element type.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents an identity of an element of the predefined
    /// Planning Calendar (which is a simple calendar).
    /// </summary>
    public class PlanningCalendarElementIdentity : CalendarElementIdentity, IPlanningElementIdentity
    {
        private const int DefaultCalendarId = 1000;

        /// <summary>
        /// Header element's name in XML.
        /// </summary>
        public const string XmlElementName = "calendarElement";

        /// <summary>
        /// Default calendar identity used by Planning.
        /// </summary>
        public static SimpleCalendarIdentity DefaultCalendarIdentity { get; } = new SimpleCalendarIdentity(DefaultCalendarId.ToString(CultureInfo.InvariantCulture));


        public int Id { get; }

        /// <summary>
        /// Set only by the two-argument constructor and otherwise 0; it is not written to XML,
        /// hashed or compared.
        /// </summary>
        public int LegacyId { get; }

        public bool IsUncategorized => false;

        public PlanningElementType PlanningElementType => PlanningElementType.TimeElementType;

        ReportElementType IPlanningElementIdentity.ElementType => base.ElementType;

        public PlanningCalendarElementIdentity(int id) : base(PlanningElementType.TimeElementType, DefaultCalendarIdentity)
        {
            this.Id = id;
        }

        public PlanningCalendarElementIdentity(int id, int legacyId) : this(id)
        {
            this.LegacyId = legacyId;
        }

        /// <summary>
        /// The hash combines Id and ElementType; LegacyId is left out.
        /// </summary>
        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(this.Id, ElementType);
        }

        public override XElement ToXml()
        {
            return new XElement(XmlElementName, 
                new XAttribute("id", this.Id), 
                this.CalendarId.ToXml(),
                ElementType.Id.ToXml());
        }

        /// <summary>
        /// Only the id attribute is read back; the calendar is always the default one, and LegacyId
        /// comes back as 0.
        /// </summary>
        public static PlanningCalendarElementIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            element.AssertName(XmlElementName);
            return new PlanningCalendarElementIdentity(element.GetAttributeValue<int>("id"));
        }

        /// <inheritdoc />
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            // The base comparison runs first; then the other identity must also be a
            // PlanningCalendarElementIdentity with the same Id.
            if (!base.EqualsInternal(identity))
            {
                return false;
            }
            var id = identity as PlanningCalendarElementIdentity;
            if (id == null)
            {
                return false;
            }
            return this.Id.Equals(id.Id);
        }
    }
}
