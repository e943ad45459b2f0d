using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Unique identifier for a relative calendar element
	/// </summary>
	public class RelativeCalendarElementIdentity : ReportingCalendarElementIdentity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RelativeCalendarElementIdentity" /> class.
		/// </summary>
		/// <param name="calendarElement">The element.</param>
		/// <param name="offset">The number of periods from to the element.</param>
		public RelativeCalendarElementIdentity(ReportCalendarElement calendarElement, int offset)
			: this(calendarElement?.Id.ElementType, calendarElement?.CalendarId, calendarElement?.DurationType.Id ?? "0", offset)
		{
			if (calendarElement == null)
			{
				throw new System.ArgumentNullException(nameof(calendarElement));
			}

			// These repeat what the chained constructor already assigned.
			this.DurationTypeId = calendarElement.DurationType.Id;
			this.Offset = offset;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RelativeCalendarElementIdentity" /> class.
		/// </summary>
		/// <param name="elementType">Element type.</param>
		/// <param name="calendarId">The calendar id.</param>
		/// <param name="durationTypeId">The duration type id.</param>
		/// <param name="offset">The number of periods from to the element.</param>
		public RelativeCalendarElementIdentity(ReportElementType elementType, CalendarIdentity calendarId, string durationTypeId, int offset)
			: base(elementType, calendarId)
		{
			this.DurationTypeId = durationTypeId;
			this.Offset = offset;
		}

		/// <summary>
		/// Gets the duration type id.
		/// </summary>
		public string DurationTypeId { get; }

		/// <summary>
		/// Gets the offset.
		/// </summary>
		public int Offset { get; }

		/// <inheritdoc />
		public override bool IsRelative => true;

		/// <inheritdoc/>
		protected override int GetHashCodeInternal()
		{
			// Element type is left out of the hash while equality also compares the base identity;
			// identities equal by base rules still hash alike.
			return GeneralUtility.CombineHashCodes(this.CalendarId, this.DurationTypeId, this.Offset);
		}

		/// <inheritdoc/>
		protected override long GetDeterministicUniqueIdentifierInternal()
		{
			return GeneralUtility.CreateDeterministicUniqueIdentifier(this.CalendarId, this.DurationTypeId, this.Offset);
		}

		/// <summary>
		/// The name of the XML element holding a relative calendar element identity.
		/// </summary>
		public const string XmlElementName = "relativeCalendarElement";

		/// <inheritdoc />
		public override XElement ToXml()
		{
			// The literal name must match XmlElementName, which FromXml asserts on read.
			return new XElement("relativeCalendarElement",
					new XAttribute("offset", XmlConvert.ToString(this.Offset)),
					new XAttribute("durationTypeId", this.DurationTypeId),
					new XElement("calendarId", this.CalendarId.ToXml()),
					new XElement("typeId", this.ElementType.Id.ToXml())
				);
		}

		/// <summary>
		/// Creates an identity from its XML representation.
		/// </summary>
		/// <param name="element">The XML element.</param>
		/// <param name="context">The deserialization context.</param>
		/// <returns>The identity.</returns>
		public static RelativeCalendarElementIdentity FromXml(XElement element, ElementDeserializationContext context)
		{
			if (element == null) { throw new System.ArgumentNullException(nameof(element)); }
			if (context == null) { throw new System.ArgumentNullException(nameof(context)); }

			element.AssertName(XmlElementName);

			XElement calendarElement = element.GetElement("calendarId");
			// Only the first child of each wrapper element is used as the identity.
			var calendarIdentity = ElvaVio.Reporting.DataAdapter.DataAdapter.CreateIdentity(context.DataAdapterId, calendarElement.Elements().First()) as CalendarIdentity;

			XElement typeIdElement = element.GetElement("typeId");
			var typeIdentity = ElvaVio.Reporting.DataAdapter.DataAdapter.CreateIdentity(context.DataAdapterId, typeIdElement.Elements().First()) as EntityIdentity;

			// The element type's name is not stored in XML, so a placeholder is used; only its id
			// survives a round trip.
			return new RelativeCalendarElementIdentity(new ReportElementType(typeIdentity, "##NotSet##"), calendarIdentity, element.GetAttributeValue("durationTypeId"), element.GetAttributeValue<int>("offset"));
		}

		/// <inheritdoc />
		protected override bool EqualsInternal(ReportElementIdentity identity)
		{
			// Base identity must match first; duration and offset then separate periods of the
			// same calendar, so an offset of 1 and 2 are distinct.
			bool baseMatches = base.EqualsInternal(identity);
			if (!baseMatches)
			{
				return false;
			}

			var reportIdentity = identity as RelativeCalendarElementIdentity;
			if (reportIdentity == null)
			{
				return false;
			}

			return this.DurationTypeId == reportIdentity.DurationTypeId && this.Offset == reportIdentity.Offset;
		}
	}
}
