using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// An identity for a calendar.
    /// </summary>
    public class SimpleCalendarIdentity : CalendarIdentity
    {
        /// <summary>
        /// The name of the XML element for the identity.
        /// </summary>
        public const string XmlElementName = "calendarId";

        /// <summary>
        /// The Id of the calendar.
        /// </summary>
        public string CalendarId { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="SimpleCalendarIdentity"/>.
        /// </summary>
        /// <param name="calendarId">The Id of the calendar.</param>
        public SimpleCalendarIdentity(string calendarId)
        {
            // Stored unchecked. A null Id makes GetHashCodeInternal throw NullReferenceException.
            CalendarId = calendarId;
        }

        /// <summary>
        /// Determines whether the current object is equal to another <see cref="SimpleCalendarIdentity"/>.
        /// </summary>
        /// <param name="identity">The identity of the entity to compare to.</param>
        /// <returns>true if equal, otherwise false.</returns>
        public bool Equals(SimpleCalendarIdentity identity)
        {
            if (ReferenceEquals(identity, null))
            {
                return false;
            }

            // Equal when the Id strings match ordinally, case included. Two null Ids count as
            // equal.
            return CalendarId == identity.CalendarId;
        }

        /// <summary>
        /// Determines whether the current object is equal to another object.
        /// </summary>
        /// <param name="other">The identity of the entity to compare to.</param>
        /// <returns>true if equal, otherwise false.</returns>
        public override bool Equals(Identity other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Other Identity subclasses fail the cast and compare unequal, even when their Id
            // string matches.
            return Equals(other as SimpleCalendarIdentity);
        }

        /// <summary>
        /// Gets the hash code for the current object.
        /// </summary>
        /// <returns>The hash code for the object.</returns>
        protected override int GetHashCodeInternal()
        {
            return CalendarId.GetHashCode();
        }

        /// <summary>
        /// Converts the identity to an object that can be serialized into XML.
        /// </summary>
        /// <returns>An object that can be serialized to XML.</returns>
        public override XElement ToXml()
        {
            // Writes the Id as the text of a calendarId element, which is the shape FromXml reads
            // back.
            return new XElement(XmlElementName, CalendarId);
        }

        /// <summary>
        /// Converts XML that represents a <see cref="SimpleCalendarIdentity"/> into the object.
        /// </summary>
        /// <param name="element">The XML representation of the identity.</param>
        /// <returns>The identity of the object.</returns>
        public static SimpleCalendarIdentity FromXml(XElement element)
        {
            GeneralUtility.CheckNotNull(element, nameof(element));
            element.AssertName(XmlElementName);

            // Value joins all descendant text and is used without trimming.
            return new SimpleCalendarIdentity(element.Value);
        }
    }
}
