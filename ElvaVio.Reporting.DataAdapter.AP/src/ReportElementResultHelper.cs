using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using IO = ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	internal static class ReportElementResultHelper
	{
		/// <summary>
		/// Gets information about elements available in data source (dimensions, accounts, versions, levels and so on)
		/// according to criteria specified by data instance (determines which element should be included in result)
		/// </summary>
		/// <param name="dataInstance">Data instance specifying criteria of element inclusion</param>
		/// <param name="planningDataProvider">Data provider entity for communication with data source</param>
		/// <param name="defaultCurrencyCode">Default currency code to be used if that information is
		/// unavailable for some reason directly from planning model</param>
		/// <param name="cancellationToken"></param>
		/// <returns>Information about elements matching input criteria</returns>
		public static ReportElementResultInfo GetElements(DataInstance dataInstance, PlanningDataProvider planningDataProvider,
															string defaultCurrencyCode, System.Threading.CancellationToken cancellationToken)
		{
			if (dataInstance == null)
			{
				throw new ArgumentNullException("dataInstance");
			}

			if (planningDataProvider == null)
			{
				throw new ArgumentNullException("planningDataProvider");
			}

			if (string.IsNullOrEmpty(defaultCurrencyCode))
			{
				throw new ArgumentException($"Value can't be null or empty.", nameof(defaultCurrencyCode));
			}

			var elementAggregator = new PlanningElementAggregator(planningDataProvider, defaultCurrencyCode);

			ReportElementResult result = null;

			try
			{
				result = elementAggregator.GetElements(dataInstance, cancellationToken);
			}
			catch (AggregateException exception) when (exception.Flatten().InnerException as PlanningDataSourceException != null)
			{
				planningDataProvider.ClearCache();
				throw exception.Flatten().InnerException as PlanningDataSourceException;
			}
			catch (AggregateException exception) when (exception.Flatten().InnerException as PlanningClientException != null)
			{
				planningDataProvider.ClearCache();
				throw new PlanningDataSourceException(Strings.UnexpectedExceptionMessage, exception.Flatten().InnerException as PlanningClientException);
			}
			catch (AggregateException exception) when (exception.Flatten().InnerException as ConnectionException != null)
			{
				planningDataProvider.ClearCache();
				throw new PlanningDataSourceException(Strings.UnexpectedExceptionMessage, exception.Flatten().InnerException as ConnectionException);
			}

			// When the aggregator returns null, so does this method, rather than an empty info
			// object.
			if (result == null)
			{
				return null;
			}

			ReportElementNode orgTree = null;
			ReportElementNode currencyTree = null;
			foreach (var rootNode in result.ElementTrees.Where(t => t != null))
			{
				// A tree's type is judged from its first descendant alone; trees with no
				// descendants, or whose first one is not a planning element, are skipped.
				var node = rootNode.Descendants.FirstOrDefault();
				if (node == null)
				{
					continue;
				}

				var element = node.Value as PlanningElement;
				if (element == null)
				{
					continue;
				}

				var type = element.PlanningElementType;
				if (PlanningElementType.CurrencyElementType.Equals(type))
				{
					currencyTree = rootNode;
				}
				else if (PlanningElementType.LevelElementType.Equals(type))
				{
					orgTree = rootNode;
				}

				if (orgTree != null && currencyTree != null)
				{
					// The hierarchy is built only once both a level tree and a currency tree are
					// found; otherwise HierarchyResult is left unset.
					result.HierarchyResult = elementAggregator.GetOrganizationHierarchy(orgTree, currencyTree);
					break;
				}
			}

			return new ReportElementResultInfo(result, elementAggregator.RetrievedDataHash);
		}

		/// <summary>
		/// Gets information about organization hierarchy
		/// </summary>
		/// <param name="planningDataProvider">Data provider entity for communication with data source</param>
		/// <param name="dataInstance">Reporting data instance</param>
		/// <param name="defaultCurrencyCode">Default currency code to be used if org tree or currency tree is 
		/// not found in data instance</param>
		/// <returns>Organization hierarchy result</returns>
		public static HierarchyResult GetOrganizationHierarchy(PlanningDataProvider planningDataProvider, DataInstance dataInstance,
															   string defaultCurrencyCode)
		{
			if (planningDataProvider == null)
			{
				throw new ArgumentNullException("planningDataProvider");
			}

			if (string.IsNullOrEmpty(defaultCurrencyCode))
			{
				throw new ArgumentException($"Value can't be null or empty.", nameof(defaultCurrencyCode));
			}

			var elementAggregator = new PlanningElementAggregator(planningDataProvider, defaultCurrencyCode);
			return elementAggregator.GetOrganizationHierarchy(dataInstance);
		}

		/// <summary>
		/// Gets information about calendars to be used together with their elements
		/// </summary>
		/// <param name="dataInstance">Reporting data instance</param>
		/// <param name="planningDataProvider">Data provider entity for communication with data source</param>
		/// <returns>Information about calendars</returns>
		public static CalendarResult GetCalendarResult(DataInstance dataInstance, PlanningDataProvider planningDataProvider)
		{
			if (dataInstance == null)
			{
				throw new ArgumentNullException("dataInstance");
			}

			if (planningDataProvider == null)
			{
				throw new ArgumentNullException("planningDataProvider");
			}

			var calendarDataProvider = new CalendarProvider(planningDataProvider);
			var calendarElementTree = calendarDataProvider.GetElementTree(dataInstance);

			var groupedByCalendarElements = calendarElementTree.Select(node => node.Value).OfType<ReportCalendarElement>()
				.GroupBy(element => ((CalendarElementIdentity)element.Id).CalendarId);
			// One source calendar is made per calendar id, with no name or description.
			var calendarList = groupedByCalendarElements.Select(group => new SourceCalendar(group.Key, null, null, group));
			return new CalendarResult(calendarList);
		}
	}

	internal class ReportElementResultInfo
	{
		/// <summary>
		/// Gets the element result.
		/// </summary>
		/// <value>The element result.</value>
		public ReportElementResult ElementResult { get; }

		/// <summary>
		/// Gets the result hash.
		/// </summary>
		/// <value>The result hash.</value>
		public int ResultHash { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportElementResultInfo"/> class.
		/// </summary>
		/// <param name="result">The element result.</param>
		/// <param name="hash">The result hash.</param>
		/// <exception cref="ArgumentNullException">result</exception>
		public ReportElementResultInfo(ReportElementResult result, int hash)
		{
			this.ElementResult = result ?? throw new ArgumentNullException(nameof(result));
			this.ResultHash = hash;
		}
	}
}
