using System;
using System.Diagnostics;
using ElvaVio.Common;
using Metadata = ElvaVio.Reporting.DataAdapter.Strings;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Describes a well-known, immutable duration type that's used by <see cref="SourceCalendar"/>.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Name) + "}")]
    public class CalendarDurationType : IEquatable<CalendarDurationType>
    {
        /// <summary>
        /// The Id for the first custom calendar duration type.
        /// </summary>
        public static int FirstCustomDurationTypeId => 100;

        /// <summary>
        /// The well-known year calendar duration type.
        /// </summary>
        public static CalendarDurationType Year
        {
            get { return year; }
        }

        /// <summary>
        /// The well-known quarter calendar duration type.
        /// </summary>
        public static CalendarDurationType Quarter
        {
            get { return quarter; }
        }

        /// <summary>
        /// The well-known period calendar duration type.
        /// </summary>
        public static CalendarDurationType Period
        {
            get { return period; }
        }

        /// <summary>
        /// The well-known month calendar duration type.
        /// </summary>
        public static CalendarDurationType Month
        {
            get { return month; }
        }

        /// <summary>
        /// The well-known week calendar duration type.
        /// </summary>
        public static CalendarDurationType Week
        {
            get { return week; }
        }

        /// <summary>
        /// The well-known day calendar duration type.
        /// </summary>
        public static CalendarDurationType Day
        {
            get { return day; }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="CalendarDurationType"/>.
        /// </summary>
        /// <param name="id">The id of the calendar duration.</param>
        /// <param name="name">The name of the calendar duration.</param>
        /// <param name="pluralName"> The plural of the name of the calendar duration.</param>
        /// <param name="nameFormat">The formatting string for the name.</param>
        /// <param name="pluralNameFormat">The formatting string for the name if the subset is greater than one.</param>
        /// <param name="currentDescription">The description to use for the current calendar duration.</param>
        /// <param name="namePositionFormat">The string format for the name in a ordinal position. For example, "{0} {1}".</param>
        /// <param name="rank">The rank for the calendar duration type.</param>
        public CalendarDurationType(
            string id,
            string name,
            string pluralName,
            string nameFormat,
            string pluralNameFormat,
            string currentDescription,
            string namePositionFormat,
            int rank)
        {
            // Arguments are stored without checks. Identity comes from id alone: Equals,
            // GetHashCode and the operators ignore the names, formats and rank.
            Id = id;
            Name = name;
            NamePlural = pluralName;
            NameFormat = nameFormat;
            NameFormatPlural = pluralNameFormat;
            CurrentDescription = currentDescription;
            NamePositionFormat = namePositionFormat;
            Rank = rank;
        }

        /// <summary>
        /// The duration type's Id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The duration type's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The plural of the duration type's name.
        /// </summary>
        public string NamePlural { get; }

        /// <summary>
        /// The duration's name format.
        /// </summary>
        public string NameFormat { get; }

        /// <summary>
        /// The duration's plural name format.
        /// </summary>
        public string NameFormatPlural { get; }

        /// <summary>
        /// The description to use when describing a current element of the duration type.
        /// </summary>
        public string CurrentDescription { get; }

        /// <summary>
        /// The duration's rank.  Duration types with higher ranks represent periods of time
        /// that are greater than those of lower ranked duration types.
        /// </summary>
        public int Rank { get; }

        /// <summary>
        /// The string format for the name in an ordinal position.
        /// </summary>
        public string NamePositionFormat { get; }

        /// <summary>
        /// Whether or not the duration type represents a year.
        /// </summary>
        public bool IsYear { get; protected set; }

        /// <summary>
        /// Whether or not the duration type represents a month.
        /// </summary>
        public bool IsMonth { get; protected set; }

        /// <summary>
        /// Determines whether the current object is equal to another <see cref="CalendarDurationType"/>.
        /// </summary>
        /// <param name="other">The other duration type to compare to.</param>
        /// <returns>true if equal, otherwise false.</returns>
        public bool Equals(CalendarDurationType other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Equality rests only on Id. A custom type that reuses a built-in Id therefore
            // compares equal to it and shares its slot in SourceCalendar's per-type dictionaries.
            return Id == other.Id;
        }

        /// <summary>
        /// Determines whether the current object is equal to another object.
        /// </summary>
        /// <param name="obj">The other object to compare to.</param>
        /// <returns>true if equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An argument of any other type becomes null through the cast, so the typed overload
            // returns false.
            return Equals(obj as CalendarDurationType);
        }

        /// <summary>
        /// Gets the hash code for the current object.
        /// </summary>
        /// <returns>The hash code for the object.</returns>
        public override int GetHashCode()
        {
            // Hashes Id only, which keeps hashing in step with Equals. A null Id makes this throw
            // NullReferenceException.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Determines whether two <see cref="CalendarDurationType"/>s are the same.
        /// </summary>
        /// <param name="left">The first duration type to compare.</param>
        /// <param name="right">The second duration type to compare.</param>
        /// <returns>
        /// true if the duration types are equal, otherwise false.
        /// </returns>
        public static bool operator ==(CalendarDurationType left, CalendarDurationType right)
        {
            // ReferenceEquals avoids calling this operator recursively. Two nulls are equal, and a
            // null with a non-null is not.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CalendarDurationType"/>s are different.
        /// </summary>
        /// <param name="left">The first duration type to compare.</param>
        /// <param name="right">The second duration type to compare.</param>
        /// <returns>
        /// true if the duration types are different, otherwise false.
        /// </returns>
        public static bool operator !=(CalendarDurationType left, CalendarDurationType right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }

        /// <summary>
        /// Static field initializers run before any static member of the type is used, so the
        /// properties above never return null. Ranks run 100, 80, 60, 60, 40, 20 from year down to
        /// day. SourceCalendar treats a type as larger only when its rank is strictly higher. Only
        /// year sets IsYear, and SourceCalendar uses that to pick its YearDuration.
        /// </summary>
        private static readonly CalendarDurationType year =
            new CalendarDurationType(
                KnownCalendarDuration.Year.ValueToString(),
                Metadata.YearDurationName,
                Metadata.YearDurationNamePlural,
                Metadata.YearDurationNameFormat,
                Metadata.YearDurationNameFormatPlural,
                Metadata.YearCurrentDescription,
                Metadata.YearDurationNamePositionFormat,
                100)
            {
                IsYear = true
            };

        private static readonly CalendarDurationType quarter =
            new CalendarDurationType(
                KnownCalendarDuration.Quarter.ValueToString(),
                Metadata.QuarterDurationName,
                Metadata.QuarterDurationNamePlural,
                Metadata.QuarterDurationNameFormat,
                Metadata.QuarterDurationNameFormatPlural,
                Metadata.QuarterCurrentDescription,
                Metadata.QuarterDurationNamePositionFormat,
                80);

        /// <summary>
        /// Period shares rank 60 with month. SourceCalendar's relative lookups need a strictly
        /// higher rank, so they reject either one as the larger type of the other.
        /// </summary>
        private static readonly CalendarDurationType period =
            new CalendarDurationType(
                KnownCalendarDuration.Period.ValueToString(),
                Metadata.PeriodDurationName,
                Metadata.PeriodDurationNamePlural,
                Metadata.PeriodDurationNameFormat,
                Metadata.PeriodDurationNameFormatPlural,
                Metadata.PeriodCurrentDescription,
                Metadata.PeriodDurationNamePositionFormat,
                60);

        /// <summary>
        /// Only month sets IsMonth.
        /// </summary>
        private static readonly CalendarDurationType month =
            new CalendarDurationType(
                KnownCalendarDuration.Month.ValueToString(),
                Metadata.MonthDurationName,
                Metadata.MonthDurationNamePlural,
                Metadata.MonthDurationNameFormat,
                Metadata.MonthDurationNameFormatPlural,
                Metadata.MonthCurrentDescription,
                Metadata.MonthDurationNamePositionFormat,
                60)
            {
                IsMonth = true
            };

        private static readonly CalendarDurationType week =
            new CalendarDurationType(
                KnownCalendarDuration.Week.ValueToString(),
                Metadata.WeekDurationName,
                Metadata.WeekDurationNamePlural,
                Metadata.WeekDurationNameFormat,
                Metadata.WeekDurationNameFormatPlural,
                Metadata.WeekCurrentDescription,
                Metadata.WeekDurationNamePositionFormat,
                40);

        private static readonly CalendarDurationType day =
            new CalendarDurationType(
                KnownCalendarDuration.Day.ValueToString(),
                Metadata.DayDurationName,
                Metadata.DayDurationNamePlural,
                Metadata.DayDurationNameFormat,
                Metadata.DayDurationNameFormatPlural,
                Metadata.DayCurrentDescription,
                Metadata.DayDurationNamePositionFormat,
                20);
    }
}
