using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Base identifier for a calendar element used in reports.
	/// </summary>
	public abstract class ReportingCalendarElementIdentity : CalendarElementIdentity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ReportingCalendarElementIdentity" /> class.
		/// </summary>
		/// <param name="elementType">Element type.</param>
		/// <param name="calendarId">The calendar id.</param>
		protected ReportingCalendarElementIdentity(ReportElementType elementType, CalendarIdentity calendarId)
			: base(elementType, calendarId)
		{
		}

		/// <summary>
		/// Gets a value indicating whether this instance is relative.
		/// </summary>
		public abstract bool IsRelative { get; }
	}
}
