using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.CustomReportValues;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	/// <summary>
	/// Converts a CustomReportValuesResponse from the Web Services API into a lookup of cell values.
	/// </summary>
	internal class ResponseValueData
	{
		private readonly CalendarConverter calendarConverter;
		private readonly IReadOnlyCollection<KeyValuePair<ReportElementCriteria, Cell>> criteriaLookup;

		/// <summary>
		/// Report element criteria that the current data set is expected to nest within.
		/// </summary>
		public ReportElementCriteria GlobalDefaults { get; private set; }

		public int ValueCount { get { return this.criteriaLookup.Count; } }
		
		/// <summary>
		/// Creates a new ResponseValueData for the specified response.
		/// </summary>
		/// <param name="response">The CustomReportValuesResponse.</param>
		/// <param name="calendarConverter">Calendar to convert response dates from.</param>
		/// <param name="defaultTypes">Requested element types used to generate default criteria.</param>
		public ResponseValueData(CustomReportValuesResponse response, CalendarConverter calendarConverter, IEnumerable<ReportElementType> defaultTypes)
		{
			if (response == null) { throw new ArgumentNullException("response"); }

			if (calendarConverter == null) { throw new ArgumentNullException("calendarConverter"); }
			this.calendarConverter = calendarConverter;

			this.criteriaLookup = this.CreateResponseValueLookup(response, defaultTypes);
		}

		/// <summary>
		/// Creates a dictionary to get the cell value for a combination of identities.
		/// The dictionary's keys have to be unique, so some identities are excluded if 
		/// they might not be unique. The excluded identities will be handled when the
		/// dictionary is queried.
		/// </summary>
		public IEnumerable<KeyValuePair<ReportElementCriteria, Cell>> CriteriaLookup
		{
			get { return this.criteriaLookup; }
		}

		private IReadOnlyCollection<KeyValuePair<ReportElementCriteria, Cell>> CreateResponseValueLookup(CustomReportValuesResponse response, IEnumerable<ReportElementType> defaultTypes)
		{
			IEnumerable<Coordinate> defaults = null;
			if (defaultTypes != null)
			{
				// Only filter coordinates whose element type is among the requested default types
				// are kept. If the report has no filters, defaults stays null.
				defaults = response.Output.Report.Filters?.Coordinates?.Where(c => defaultTypes.Contains(PlanningElementType.GetElementType(c.ElementType.ToEntityType(), c.EntityId.ParseAsInt()))).ToArray();
			}
			if (defaults != null)
			{
				// With a calendar filter, only the first calendar criterion's combination becomes
				// GlobalDefaults.
				this.GlobalDefaults = this.CreateCriteria(defaults).FirstOrDefault();
			}
			else
			{
				// Null defaults become empty so the Concat below always has a sequence to join.
				defaults = Enumerable.Empty<Coordinate>();
			}

			// Sized for one key per row and column pair. Calendar expansion can add more keys than
			// this.
			Dictionary<ReportElementCriteria, Cell> lookup = new Dictionary<ReportElementCriteria, Cell>(response.Output.Report.Rows.Count * response.Output.Report.Columns.Count);
			foreach (var each in
				response.Output.Report.Rows.SelectMany(r => response.Output.Report.Columns, (r, col) => new { r, col })
											.Select(a => new {a, c = a.r.Cells.SingleOrDefault(c => c.Column == a.col.Id)})
											.Where(a => a.c != null)
											.Select(a => new { Criteria = a.a.r.Coordinates.Concat(a.a.col.Coordinates).Concat(defaults), a.c }))
			{
				foreach (ReportElementCriteria criteria in this.CreateCriteria(each.Criteria))
				{
					// Assigning through the indexer lets a later cell with the same criteria
					// replace the earlier one instead of throwing.
					lookup[criteria] = each.c;
				}
			}

			return lookup;
		}

		private IEnumerable<ReportElementCriteria> CreateCriteria(IEnumerable<Coordinate> coordinates)
		{
			List<ReportElementIdentity> criteria = new List<ReportElementIdentity>();
			IEnumerable<ReportElementCriteria> calendarCriteria = Enumerable.Empty<ReportElementCriteria>();

			foreach (Coordinate coordinate in coordinates)
			{
				if (coordinate.ElementType == ElementType.CalendarPeriod)
				{
					// If several calendar coordinates appear, only the last one's criteria are
					// kept.
					calendarCriteria = this.calendarConverter.GetCriteria(coordinate.CoordinateElements);
				}
				else
				{
					PlanningElementTypeIdentity identity = coordinate.HasCustomEntity
																? new PlanningElementTypeIdentity(coordinate.ElementType.ToEntityType(), coordinate.EntityId.ParseAsInt())
																: new PlanningElementTypeIdentity(coordinate.ElementType.ToEntityType());
					PlanningElementType currentType = new PlanningElementType(identity, "##NotSet##");
					// Each coordinate element adds one identity, flagged when its rollup mode is
					// Rolldown.
					criteria.AddRange(coordinate.CoordinateElements.Select(ce => PlanningElementIdentity.CreateIdentity(ce.Id.ParseAsInt(), currentType, ce.RollupMode == RollupMode.Rolldown)));
				}
			}

			List<ReportElementCriteria> ret = new List<ReportElementCriteria>();
			// Without a calendar coordinate there is exactly one criteria. Otherwise there is one
			// per calendar criterion, each holding the shared identities plus that criterion's.
			// For example, 2 identities and 3 calendar criteria give 3 criteria of 2 plus that
			// criterion's identities each.
			if (!calendarCriteria.Any())
			{
				ret.Add(new ReportElementCriteria(criteria));
			}
			else
			{
				foreach (ReportElementCriteria calendarCriterion in calendarCriteria)
				{
					ret.Add(new ReportElementCriteria(criteria.Concat(calendarCriterion.ElementIdentities)));
				}
			}
			return ret;
		}
	}
}
