using System.Globalization;
using ElvaVio.Common;
using IO = ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	/// <summary>
	/// Planning-specific class of calendar duration type, defines data needed to create calendar element. 
	/// System calendars use base Ids and planning calendars use special base Ids to avoid conflicts 
	/// </summary>
	public class PlanningCalendarDurationType : CalendarDurationType
	{
		/// <summary>
		/// Special stratum Id value for Planning standard "Year" calendar.
		/// </summary>
		public const int StandardYearStratumId = 3;

		/// <summary>
		/// Special stratum Id value for Planning standard "Quarter" calendar.
		/// </summary>
		public const int StandardQuarterStratumId = 2;

		/// <summary>
		/// Special stratum Id value for Planning standard "Month" calendar.
		/// </summary>
		public const int StandardMonthStratumId = 1;

		/// <summary>
		/// PlanningCalendarDurationType for Y type of calendar 
		/// </summary>
		public static PlanningCalendarDurationType PlanningYear { get { return year; } }

		/// <summary>
		/// PlanningCalendarDurationType for Q type of calendar
		/// </summary>
		public static PlanningCalendarDurationType PlanningQuarter { get { return quarter; } }

		/// <summary>
		/// PlanningCalendarDurationType for M type of calendar
		/// </summary>
		public static PlanningCalendarDurationType PlanningMonth { get { return month; } }

		/// <summary>
		/// Gets a value indicating whether the calendar type is used by default when no calendar type is specified.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is default calendar type; otherwise, <c>false</c>.
		/// </value>
		public bool IsDefault { get; internal set; }

		/// <summary>
		/// CalendarDurationType instance initializing
		/// </summary>
		/// <param name="id">Unique duration type identifier</param>
		/// <param name="stratumId">Hierarchy stratum ID</param>
		/// <param name="name">Duration type name singular</param>
		/// <param name="pluralName">Duration type name plural</param>
        /// <param name="nameFormat">Formatting rule for how duration name should be displayed</param>
        /// <param name="pluralNameFormat">Formatting rule for how plural duration name should be displayed</param>
		/// <param name="currentDescription">Core description used for element of this calendar type representing current date</param>
        /// <param name="namePositionFormat">Rule for name which explains how duration of a given duration type is numbered within an hierarchy stratum</param>
		/// <param name="rank">Sorting order for results</param>
		public PlanningCalendarDurationType(int id, int stratumId, string name, string pluralName, string nameFormat, string pluralNameFormat, string currentDescription, string namePositionFormat, int rank)
			: base(id.ToString(CultureInfo.InvariantCulture), name, pluralName, nameFormat, pluralNameFormat, currentDescription, namePositionFormat, rank)
		{
			// The stratum id is kept apart from Id, which for the standard types is
			// FirstCustomDurationTypeId plus the stratum, so these ids stay out of the base id
			// range.
			StratumId = stratumId;
		}

		public int StratumId { get; }

		internal void SetIsYear() { IsYear = true; }

		internal void SetIsMonth() { IsMonth = true; }

		/// <summary>
		/// The standard ids are FirstCustomDurationTypeId plus 3, 2 and 1 for year, quarter and
		/// month; context identities use these ids, so changing the offsets changes the serialized
		/// identities.
		/// </summary>
		private static readonly PlanningCalendarDurationType year
			= new PlanningCalendarDurationType(FirstCustomDurationTypeId + StandardYearStratumId, StandardYearStratumId,
			  Year.Name, Year.NamePlural, Year.NameFormat, Year.NameFormatPlural, Year.CurrentDescription,
			  Year.NamePositionFormat, Year.Rank)
			{ IsYear = true };

		/// <summary>
		/// Quarter sets neither IsYear nor IsMonth.
		/// </summary>
		private static readonly PlanningCalendarDurationType quarter
			= new PlanningCalendarDurationType(FirstCustomDurationTypeId + StandardQuarterStratumId, StandardQuarterStratumId,
			  Quarter.Name, Quarter.NamePlural, Quarter.NameFormat, Quarter.NameFormatPlural, Quarter.CurrentDescription,
			  Quarter.NamePositionFormat, Quarter.Rank);

		/// <summary>
		/// Month is the only type marked as default, so it is used when no calendar type is given.
		/// </summary>
		private static readonly PlanningCalendarDurationType month
			= new PlanningCalendarDurationType(FirstCustomDurationTypeId + StandardMonthStratumId,
			  StandardMonthStratumId, Month.Name, Month.NamePlural, Month.NameFormat, Month.NameFormatPlural,
			  Month.CurrentDescription, Month.NamePositionFormat, Month.Rank)
			{ IsMonth = true, IsDefault = true };
	}
}
