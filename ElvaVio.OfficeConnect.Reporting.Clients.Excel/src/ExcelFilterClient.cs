/*
 * Runs an action on a worksheet with its active AutoFilter criteria cleared, then reapplies them.
 * ExecuteWithoutFilters snapshots each active filter's column position, operator and criteria into
 * FilterData values, calls ShowAllData, runs the action, and in a finally block replays the
 * snapshot through AutoFilter on the sheet's current filter range. Filters whose criteria could
 * not be read are not reapplied, and neither are those using cell-colour, font-colour or automatic
 * font-colour operators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	/// <summary>
	/// Implements client for excel filters
	/// </summary>
	internal class ExcelFilterClient : IFilterClient
	{
		private readonly _Worksheet sheet;
		
		/// <summary>
		/// Creates new instance of <see cref="ExcelFilterClient"/>
		/// </summary>
		/// <param name="worksheet">Worksheet this client is working with</param>
		public ExcelFilterClient(_Worksheet worksheet)
		{
			sheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
		}

		/// <inheritdoc cref="IFilterClient"/>
		public void ExecuteWithoutFilters(Action action)
		{
			ExecuteWithoutFilters(action, sheet.AutoFilter?.Filters?.OfType<Filter>());
		}

		internal void ExecuteWithoutFilters(Action action, IEnumerable<Filter> filters)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			// When no filter is on, or the sheet has no AutoFilter and filters is null, the action
			// runs directly and nothing is snapshotted or cleared.
			if (!IsAutoFilterEnabled(filters))
			{
				action();
				return;
			}

			// GetFilters is lazy, so it is materialized here, before ShowAllData clears the
			// criteria the snapshot is read from.
			var existingFilters = new List<FilterData>(GetFilters(filters));

			sheet.AutoFilter.ShowAllData();

			try
			{
				action();
			}
			finally
			{
				// Restoring in finally reapplies the filters even when the action throws.
				RestoreFilters(existingFilters);
			}
		}

		/// <inheritdoc cref="IFilterClient"/>
		public bool IsAutoFilterEnabled()
		{
			return IsAutoFilterEnabled(sheet.AutoFilter?.Filters?.OfType<Filter>());
		}

		private static bool IsAutoFilterEnabled(IEnumerable<Filter> filters)
		{
			// A null or empty sequence gives false.
			return filters?.Any(f => f.On) == true;
		}

		/// <inheritdoc cref="IFilterClient"/>
		public void ApplyFilter()
		{
			sheet.AutoFilter?.ApplyFilter();
		}

		private static IEnumerable<FilterData> GetFilters(IEnumerable<Filter> filters)
		{
			// Positions are 1-based and count every filter, active or not, so the third filter in
			// the range gets column 3, matching AutoFilter's field argument.
			int columnIndex = 1;

			foreach (var filter in filters)
			{
				if (filter.On)
				{
					yield return new FilterData(filter, columnIndex);
				}

				columnIndex++;
			}
		}

		private void RestoreFilters(IEnumerable<FilterData> existingFilterData)
		{
			Range filteringRange = sheet.AutoFilter.Range;

			foreach (var filterData in existingFilterData)
			{
				if (!filterData.CanRestore)
				{
					continue;
				}

				// And/Or filters carry two criteria, and both are replayed.
				bool filterWithAndOrOperator = filterData.Operator == XlAutoFilterOperator.xlAnd
							    || filterData.Operator == XlAutoFilterOperator.xlOr;

				if (filterWithAndOrOperator)
				{
					filteringRange.AutoFilter(filterData.ColumnIndex, filterData.Criteria1, filterData.Operator,
								  filterData.Criteria2, Type.Missing);
				}
				else if (CanUseOperator(filterData.Operator))
				{
					// Criteria for these operators don't support single value parameters, so we can't restore them
					if (filterData.Operator != XlAutoFilterOperator.xlFilterCellColor &&
					    filterData.Operator != XlAutoFilterOperator.xlFilterFontColor &&
					    filterData.Operator != XlAutoFilterOperator.xlFilterAutomaticFontColor)
					{
						filteringRange.AutoFilter(filterData.ColumnIndex, filterData.Criteria1, filterData.Operator,
									  Type.Missing, Type.Missing);
					}
				}
				else
				{
					// Top and bottom 10 operators are replayed with xlAnd and Criteria1 only.
					filteringRange.AutoFilter(filterData.ColumnIndex, filterData.Criteria1, XlAutoFilterOperator.xlAnd,
								  Type.Missing, Type.Missing);
				}
			}
		}

		/// <summary>
		/// Returns false only for the four top and bottom 10 operators.
		/// </summary>
		private static bool CanUseOperator(XlAutoFilterOperator filterOperator)
		{
			switch (filterOperator)
			{
				case XlAutoFilterOperator.xlTop10Items:
				case XlAutoFilterOperator.xlTop10Percent:
				case XlAutoFilterOperator.xlBottom10Items:
				case XlAutoFilterOperator.xlBottom10Percent:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Filter data
		/// </summary>
		private struct FilterData
		{
			public int ColumnIndex { get; }
			public object Criteria1 { get; }
			public XlAutoFilterOperator Operator { get; }
			public object Criteria2 { get; }
			public bool CanRestore { get; }

			public FilterData(Filter filter, int columnIndex)
			{
				bool filterWithAndOrOperator =
					filter.Operator == XlAutoFilterOperator.xlAnd ||
					filter.Operator == XlAutoFilterOperator.xlOr;

				ColumnIndex = columnIndex;
				Operator = filter.Operator;
				Criteria1 = null;
				Criteria2 = null;

				// Only a COMException with this HResult marks the filter as not restorable; any
				// other exception escapes the constructor and aborts the snapshot.
				try
				{
					Criteria1 = filter.Criteria1;

					// Criteria2 is read only for And/Or operators.
					if (filterWithAndOrOperator)
					{
						Criteria2 = filter.Criteria2;
					}
					else
					{
						Criteria2 = null;
					}

					CanRestore = true;
				}
				catch (System.Runtime.InteropServices.COMException e) when (e.HResult == -2146827284)
				{
					CanRestore = false;
					Logger.LogException(e, "Failed to read filter's criteria. This might be a date filter.");
				}
			}
		}
	}
}
