using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Identifies an element type in the Calendar data instance.
	/// A text string that uniquely identifies a Time scheme type.  
	/// For example, the Month scheme type in the Gregorian scheme could be represented as 'Gregorian_Month'.
	/// Which then maps to the data instance (Calendar/ElementTypeId). That element query expresion should have a single datapart element.
	/// </summary>
	public class ReportingCalendarElementTypeIdentity : EntityIdentity
	{
		/// <summary>
		/// Relative identities ignore DurationTypeId in Equals, so every Relative identity is equal
		/// to every other one whatever id it carries.
		/// </summary>
		private readonly IdentityType identityType;
		/// <summary>
		/// Tag values mixed into the hash so the two kinds start from different seeds;
		/// DatePartTypeId is int.MinValue + 1.
		/// </summary>
		private const int RelativeTypeId = int.MinValue;
		private const int DatePartTypeId = RelativeTypeId + 1;

		/// <summary>
		/// The unique identifier for the scheme or duration unit type.
		/// </summary>
		public string DurationTypeId { get; }

		private ReportingCalendarElementTypeIdentity(IdentityType identityType, string durationTypeId)
		{
			DurationTypeId = durationTypeId;
			this.identityType = identityType;
		}

		public static ReportingCalendarElementTypeIdentity CreateDatePartTypeIdentity(CalendarDurationType durationType)
		{
			// A null duration type falls back to the id "0", the same id a Relative identity
			// carries; the kinds still differ by identityType.
			return new ReportingCalendarElementTypeIdentity(IdentityType.DatePart, durationType?.Id ?? "0");
		}

		public static ReportingCalendarElementTypeIdentity CreateDatePartTypeIdentity(string durationTypeId)
		{
			return new ReportingCalendarElementTypeIdentity(IdentityType.DatePart, durationTypeId);
		}

		public static ReportingCalendarElementTypeIdentity CreateRelativeTypeIdentity()
		{
			return new ReportingCalendarElementTypeIdentity(IdentityType.Relative, "0");
		}

		protected override int GetHashCodeInternal()
		{
			// DurationTypeId is hashed for Relative identities as well, so equal Relative
			// identities agree only while every factory keeps giving them "0", as
			// CreateRelativeTypeIdentity does.
			return GeneralUtility.CombineHashCodes(identityType == IdentityType.Relative ? RelativeTypeId : DatePartTypeId, identityType, DurationTypeId);
		}

		/// <summary>
		/// Determines whether the object is equal to the specified object.
		/// </summary>
		/// <param name="other">The specified object.</param>
		public override bool Equals(Identity other)
		{
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			var otherCalendarIdentity = other as ReportingCalendarElementTypeIdentity;
			// A different kind never matches, and DatePart identities compare their ids by ordinal
			// string equality, so the ids are case-sensitive.
			return otherCalendarIdentity != null &&
				otherCalendarIdentity.identityType == identityType &&
				(identityType == IdentityType.Relative || DurationTypeId == otherCalendarIdentity.DurationTypeId);
		}

		/// <summary>
		/// Writes the kind and the duration type id.
		/// </summary>
		public override XElement ToXml()
		{
			return new XElement("reportingCalendarElementType",
				new XAttribute("type", identityType.ToString()),
				new XAttribute("durationTypeId", DurationTypeId ?? string.Empty));
		}

		private enum IdentityType
		{
			/// <summary>
			/// Constant time period offset from the current period. For example, "Current Year + 1", "Current Year - 2"
			/// </summary>
			Relative,

			/// <summary>
			/// Date parts are identified by duration IDs. For example, each type/duration of the Gregorian calendar 
			/// scheme { Year, Quarter, Month, Weekday, WeekOfYear, Day, Hour, AmPm, Minute, Second, Microsecond } could be a data point.
			/// </summary>
			DatePart,
		}
	}
}
