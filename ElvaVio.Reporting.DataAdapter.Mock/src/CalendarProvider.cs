/*
 * Builds a fixed calendar tree for the mock adapter: a Time group holding a Calendar group with
 * biennials from 2005 to 2016, each split into years, quarters, months and days, plus a Context
 * group with QTD and YTD. GetElementTree drives the nesting through AppendYears, AppendMonth and
 * AppendDays, and the Create helpers build each calendar element with an id from the GetYearId,
 * GetQuarterId and GetMonthId schemes, a display name, start and end dates and a duration type.
 * Every calendar element shares the static CalendarType, so the numeric ids are what tell them
 * apart.
 */
using System;
using System.Globalization;

using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class CalendarProvider : ReportElementProvider
	{
		private static readonly MockReportElementTypeIdentity calendarTypeIdentity = new MockReportElementTypeIdentity(EntityType.Calendar);

		private static readonly MockReportElementTypeIdentity contextTypeIdentity = new MockReportElementTypeIdentity(EntityType.Context);

		/// <summary>
		/// Custom duration type used only by CreateBiennial; every other level uses a predefined
		/// CalendarDurationType.
		/// </summary>
		private static readonly CalendarDurationType biennialDuration = new CalendarDurationType("10", "Biennial", "Biennials", "{0} Biennial", "{0} Biennials", "Current Biennial", "Biennial {0}", 110);

		private static readonly MockReportElementType calendarType = new MockReportElementType(calendarTypeIdentity);
		
		public static MockReportElementType CalendarType { get { return calendarType; } }

		/// <summary>
		/// Set once by the constructor; the two-argument constructor passes Int32.MaxValue.
		/// </summary>
		public override int SortOrder { get; }

		public CalendarProvider(ICredential credential, ConnectionInfo connectionInfo)
			: this(credential, connectionInfo, Int32.MaxValue)
		{
		}

		public CalendarProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder)
			: base(credential, connectionInfo)
		{
			SortOrder = sortOrder;
		}

		public override ReportElementNode GetElementTree(DataInstance dataInstance)
		{
			ReportElementNode timeNode = new ReportElementNode(new ReportElementGroup(new MockReportElementGroupIdentity("Time"), "Time"));
			ReportElementNode calendarNode =
				new ReportElementNode(
					new ReportElementCalendarGroup
						(
						calendarTypeIdentity, MockCalendarElementIdentity.CalendarIdentity, "Calendar"
						));
			timeNode.AppendChild(calendarNode);

			// Steps by two, 2005, 2007 and so on up to 2015, giving six biennials, the last
			// covering 2015 and 2016.
			for (int year = 2005; year < 2016; year = year + 2)
			{
				ReportElementNode biennialNode =
					calendarNode.AppendChild(new ReportElementNode(CreateBiennial(year, year + 1)));

				AppendYears(biennialNode, year, year + 1);
			}

			ReportElementNode contextNode =
				new ReportElementNode(new ReportElementTypeGroup(contextTypeIdentity, "Context"));
			timeNode.AppendChild(contextNode);
			// AppendChild returns the new QTD node, so Parent steps back to contextNode and YTD
			// becomes QTD's sibling; the two contexts get ids 1 and 2 under the context type.
			contextNode
				.AppendChild(new Context(new MockReportElementIdentity(1, new MockReportElementType(contextTypeIdentity)), "QTD"))
				.Parent.AppendChild(new Context(new MockReportElementIdentity(2, new MockReportElementType(contextTypeIdentity)), "YTD"));
			
			return timeNode;
		}

		public static int GetYearId(int year)
		{
			return year;
		}

		/// <summary>
		/// Concatenates the digits, e.g. year 2014 and quarter 3 give "20143", parsed to 20143.
		/// </summary>
		public static int GetQuarterId(int year, int quarter)
		{
			return
				Convert.ToInt32
					(year.ToString(CultureInfo.InvariantCulture) + quarter.ToString(CultureInfo.InvariantCulture),
					 CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Month is zero-padded to two digits so month ids stay six digits long: 2014 and 7 give
		/// 201407, 2014 and 11 give 201411.
		/// </summary>
		public static int GetMonthId(int year, int month)
		{
			return
				Convert.ToInt32(year.ToString(CultureInfo.InvariantCulture) + month.ToString("D2", CultureInfo.InvariantCulture),
				                CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// MonthNames is zero-based, hence month - 1; the name follows the current culture while
		/// the id stays culture invariant. The end date is the month's last day, e.g. the 29th for
		/// February 2008.
		/// </summary>
		private static ReportCalendarElement CreateMonth(int month, int year)
		{
			CultureInfo cultureInfo = CultureInfo.CurrentCulture;

			return new MockCalendarElement
				(new MockCalendarElementIdentity(CalendarType, GetMonthId(year, month)),
				 cultureInfo.DateTimeFormat.MonthNames[month - 1] + " " + year.ToString(CultureInfo.CurrentCulture), null,
				 new DateTime(year, month, 1), new DateTime(year, month, DateTime.DaysInMonth(year, month)),
				 CalendarDurationType.Month);
		}

		private static ReportCalendarElement CreateQuarter(int quarterNumber, int startMonth, int endMonth, int year)
		{
			CultureInfo cultureInfo = CultureInfo.CurrentCulture;

			return new MockCalendarElement
				(new MockCalendarElementIdentity(CalendarType, GetQuarterId(year, quarterNumber)),
				 "Q" + quarterNumber.ToString(cultureInfo) + " " + year.ToString(cultureInfo), null, new DateTime(year, startMonth, 1),
				 new DateTime(year, endMonth, DateTime.DaysInMonth(year, endMonth)),
				 CalendarDurationType.Quarter);
		}

		private static ReportCalendarElement CreateYear(int year)
		{
			CultureInfo cultureInfo = CultureInfo.CurrentCulture;

			return new MockCalendarElement
				(new MockCalendarElementIdentity(CalendarType, GetYearId(year)), year.ToString(cultureInfo), null,
				 new DateTime(year, 1, 1), new DateTime(year, 12, 31), CalendarDurationType.Year);
		}

		/// <summary>
		/// The id joins both years, e.g. 2005 and 2006 give 20052006, which still fits in an Int32.
		/// </summary>
		private static ReportCalendarElement CreateBiennial(int startYear, int endYear)
		{
			int id =
				Convert.ToInt32
					(startYear.ToString(CultureInfo.InvariantCulture) + endYear.ToString(CultureInfo.InvariantCulture),
					 CultureInfo.InvariantCulture);

			return new MockCalendarElement
				(new MockCalendarElementIdentity(CalendarType, id),
				 startYear.ToString(CultureInfo.CurrentCulture) + " to " + endYear.ToString(CultureInfo.CurrentCulture), null,
				 new DateTime(startYear, 1, 1), new DateTime(endYear, 12, 31), biennialDuration);
		}

		private static void AppendMonth(ReportElementNode quarterNode, int year, int month)
		{
			ReportElementNode monthNode =
				quarterNode.AppendChild(CreateMonth(month, year));
			
			AppendDays(monthNode, year, month);
		}

		private static void AppendDays(ReportElementNode monthNode, int year, int month)
		{
			CultureInfo cultureInfo = CultureInfo.CurrentCulture;

			for (int day = 1; day <= DateTime.DaysInMonth(year, month); day++)
			{
				// Day ids append the unpadded day to the month id: 201407 and day 5 give 2014075,
				// day 15 gives 20140715. The display name comes from ToShortDateString, so it
				// follows the current culture.
				int id = Convert.ToInt32(GetMonthId(year, month).ToString(CultureInfo.InvariantCulture) + day.ToString(CultureInfo.InvariantCulture), 
					CultureInfo.InvariantCulture);
				var date = (new DateTime(year, month, day));
				monthNode.AppendChild(new MockCalendarElement(new MockCalendarElementIdentity(CalendarType, id), date.ToShortDateString(),
				                              null, date, date, CalendarDurationType.Day));
			}
		}

		private static void AppendYears(ReportElementNode parentNode, int startYear, int endYear)
		{
			for (int year = startYear; year <= endYear; year++)
			{
				ReportElementNode yearNode = parentNode.AppendChild(CreateYear(year));
				// startMonth begins at 1 and moves on by 3 per quarter, so the quarters cover
				// months 1-3, 4-6, 7-9 and 10-12.
				int quarter = 1, startMonth = quarter;

				while (quarter <= 4)
				{
					ReportElementNode quarterNode =
						yearNode.AppendChild(CreateQuarter(quarter, startMonth, startMonth + 2, year));

					for (int month = startMonth; month <= startMonth + 2; month++)
					{
						AppendMonth(quarterNode, year, month);
					}

					quarter++;
					startMonth += 3;
				}
			}
		}
	}
}
