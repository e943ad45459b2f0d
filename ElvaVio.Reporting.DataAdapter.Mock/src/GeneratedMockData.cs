/*
 * Generates a self-contained mock reporting source: providers build calendar, dimension and
 * scenario element trees, and the adapter serves element and value requests from them. The adapter
 * builds its element result once, lazily, from the first data instance, and the value store is
 * populated from that same result the first time values are needed. A value request is expanded
 * into every combination of axis coordinates, filters replace defaults of the same element type,
 * and each combination is answered by summing stored leaf values. RandomData supplies the random
 * names and amounts used while generating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	/// <summary>
	/// Element type whose two labels, 1 and 2, read as "&lt;Name&gt; Name" and "&lt;Name&gt;
	/// Description"; Scenario.GetLabelValue answers the same two label ids.
	/// </summary>
	public class GeneratedMockReportElementType : ReportElementType
	{
		public GeneratedMockReportElementType(MockReportElementTypeIdentity identity, string name) : base(identity, name) { }

		/// <summary>
		/// A new array is built on each read; both labels use 0 as their second argument and this
		/// type's Id.
		/// </summary>
		public override IEnumerable<ReportElementLabelDefinition> SupportedLabels =>
			new[] {
				new ReportElementLabelDefinition(1, 0, Id),
				new ReportElementLabelDefinition(2, 0, Id)
			};

		/// <summary>
		/// Any id other than 1 or 2 gets an empty display name rather than an exception.
		/// </summary>
		public override string GetLabelDisplayName(int id)
		{
			switch (id)
			{
				case 1:
					return Name + " Name";

				case 2:
					return Name + " Description";
			}
			return string.Empty;
		}

		/// <summary>
		/// Casts Id back to the identity type the constructor accepts; Calendar and Context map to
		/// their known kinds and every other entity type falls to Other.
		/// </summary>
		public override KnownElementType KnownElementType
		{
			get
			{
				switch (((MockReportElementTypeIdentity)Id).EntityType)
				{
					case EntityType.Calendar:
						return KnownElementType.Calendar;
					case EntityType.Context:
						return KnownElementType.Context;
					default:
						return KnownElementType.Other;
				}
			}
		}
	}

	/// <summary>
	/// Report element for a scenario such as "Actual" or "Budget"; a null id or an empty name
	/// throws after the base constructor has run.
	/// </summary>
	public class Scenario : ReportElement
	{
		public Scenario(MockReportElementIdentity id, string name) : this(id, name, null) { }

		public Scenario(MockReportElementIdentity id, string name, string description)
			: base(id, name, description)
		{
			if (id == null)
				throw new ArgumentNullException("id");
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Value can't be null or empty.", "name");
		}

		/// <summary>
		/// Label 1 gives Name and label 2 gives Description, which is null when the two-argument
		/// constructor was used; any other id gives an empty string.
		/// </summary>
		public override string GetLabelValue(int labelId)
		{
			switch (labelId)
			{
				case 1:
					return Name;

				case 2:
					return Description;
			}
			return string.Empty;
		}
    }

	[DataAdapter(AdapterId, AdapterDisplayName)]
	public class GeneratedDataMockAdapter : DataAdapter
	{
		/// <summary>
		/// The two Lazy fields chain: reading valueData.Value first forces elementResult.Value, so
		/// the first value request also generates the element trees if no element request came
		/// before it.
		/// </summary>
		private readonly Lazy<ReportElementResult> elementResult;
		private readonly Lazy<GeneratedValueData> valueData;
		public const int AdapterId = 0;
		private const string AdapterDisplayName = "Mock Data Adapter - Generated Data";
		/// <summary>
		/// When true, generated elements and values are written as XML files into the temp
		/// directory.
		/// </summary>
		private readonly bool writeResults;

		public override int Id => AdapterId;

		/// <summary>
		/// Both factories always use the first entry of MockUtilities.DataInstances, whatever
		/// instance a caller passes later.
		/// </summary>
		public GeneratedDataMockAdapter()
		{
			elementResult = new Lazy<ReportElementResult>(() => SetupElements(MockUtilities.DataInstances.First()));
			valueData = new Lazy<GeneratedValueData>(() => ValueDataGenerator.PopulateData(elementResult.Value));
			writeResults = false;
		}

		public override bool ValidateCredential() { return true; }

		protected override bool ValidateCredentialInternal(ICredential credential) { return true; }

		/// <summary>
		/// The dataInstance argument is not consulted; the first mock instance is set and the
		/// request is answered from the single generated value store.
		/// </summary>
		protected override ReportValueResult GetValuesInternal(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
		{
			SetDataInstance(MockUtilities.DataInstances.First());
			if (writeResults)
				valueData.Value.Save(Path.Combine(Path.GetTempPath(), "GeneratedMockValueData.xml"));
			return ProcessValueRequest(request);
		}

		/// <summary>
		/// Dispatches on the XML element's local name to the matching identity parser; an
		/// unrecognised name gives null instead of an exception.
		/// </summary>
		public override Identity CreateIdentity(XElement element)
		{
			GeneralUtility.CheckNotNull(element, "element");
			switch (element.Name.LocalName)
			{
				case "mockElement":
					return MockReportElementIdentity.FromXml(element);
				case "group":
					return MockReportElementGroupIdentity.FromXml(element);
				case "instance":
					return DataInstanceIdentity.FromXml(element);
				case "type":
					return MockReportElementTypeIdentity.FromXml(element);
			}
			return null;
		}

		public override ConnectionInfo CreateConnectionInfo() => new ConnectionInfo();

		protected override IEnumerable<DataInstance> GetDataInstancesInternal() => MockUtilities.DataInstances;

		protected override ReportElementResult GetReportElements(DataInstance dataInstance) =>
			GetReportElements(dataInstance, false);

		/// <summary>
		/// Runs the synchronous build on a thread-pool thread; cancellationToken is not passed on,
		/// so cancelling does not stop generation already under way.
		/// </summary>
		protected override async Task<ReportElementResult> GetReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken) =>
			await Task.Run(() => GetReportElements(dataInstance, forceRefresh)).ConfigureAwait(false);

		/// <summary>
		/// Returns the same cached result on every call, raises the completion notification for the
		/// given instance, and throws only when dataInstance is null.
		/// </summary>
		protected override ReportElementResult GetReportElements(DataInstance dataInstance, bool forceRefresh)
		{
			if (dataInstance == null)
				throw new ArgumentNullException("dataInstance");
			var result = elementResult.Value;
			OnReportElementResultCompleted(dataInstance, dataInstance.Id, false, true, result, true, null);
			return result;
		}

		/// <summary>
		/// Builds one value per combination of axis coordinates and one per single coordinate, all
		/// from the generated value store.
		/// </summary>
		private ReportValueResult ProcessValueRequest(ReportValueRequest request)
		{
			var resultBuilder = new ReportValueResultBuilder(request.RequestProperties);
			if (request.Axes.Any())
			{
				// Cartesian product over axes: for example two row accounts and three column
				// months give six coordinate combinations.
				var coordinatesList = request.Axes.Select(a => a.Coordinates).CartesianProduct();
				foreach (var coords in coordinatesList)
				{
					var criteria = coords.Select(c => c.Criteria).SelectMany(c => c.ElementIdentities).Concat(request.GlobalDefaults);
					// Any identity sharing an element type with a filter is dropped and the
					// filters are appended, so a filter overrides both axis members and global
					// defaults; a Budget scenario filter replaces a default Actual scenario.
					criteria = criteria.Except(criteria.Where(i => request.Filters.Any(f => (i.ElementType).Equals(f.ElementType)))).Concat(request.Filters);
					var critera = new ReportElementCriteria(criteria);
					var value = valueData.Value.GetValue(critera);
					// Invalid means the criteria lacked an account, calendar or scenario identity,
					// so no combination could be formed.
					if (value.IsInvalid)
						resultBuilder.AddValueForInvalidCriteria(critera);
					else
						resultBuilder.AddValue(valueData.Value.GetValue(critera).Value, critera);
				}
			}
			// Single coordinates skip the invalid check; an invalid lookup holds no value and so
			// is added as zero.
			foreach (var coord in request.SingleCoordinates)
			{
				resultBuilder.AddValue(valueData.Value.GetValue(coord.Criteria).Value, coord.Criteria);
			}
			return resultBuilder.Result;
		}

		/// <summary>
		/// Generates all element trees through the aggregator with the default settings; the data
		/// instance is set before the aggregator is asked for elements.
		/// </summary>
		private ReportElementResult SetupElements(DataInstance dataInstance)
		{
			var aggregator = new GeneratedDataElementAggregator(Credential, ConnectionInfo, GeneratedDataAdapterSettings.DefaultSettings);
			SetDataInstance(dataInstance);
			var elementResult = aggregator.GetElements(dataInstance);
			if (writeResults)
				Save(elementResult, Path.Combine(Path.GetTempPath(), "GeneratedMockElementResult.xml"));
			return elementResult;
		}

		/// <summary>
		/// Writes each element tree's serialized form under a single "elementResult" root element.
		/// </summary>
		private static void Save(ReportElementResult elementResult, string filePath)
		{
			var doc = new XDocument();
			doc.Add(new XElement("elementResult", elementResult.ElementTrees.Select(et => et.Serialize())));
			doc.Save(filePath);
		}

		/// <summary>
		/// Flattens the calendar provider's tree, keeps only calendar elements and groups them by
		/// calendar id, so each distinct calendar id becomes one SourceCalendar.
		/// </summary>
		protected override CalendarResult GetCalendarsInternal(DataInstance instance)
		{
			var calendarGroups = new CalendarProvider(Credential, ConnectionInfo).GetElementTree(instance)
				.Select(n => n.Value).OfType<ReportCalendarElement>()
				.GroupBy(e => (e.Id as CalendarElementIdentity).CalendarId);
			var calendars = new List<SourceCalendar>();
			foreach (var calendarGroup in calendarGroups)
				calendars.Add(new SourceCalendar(calendarGroup.Key, null, null, calendarGroup));
			return new CalendarResult(calendars);
		}

		protected override IReportSettings GetReportSettings()
		{
			return new MockReportSettings(Id);
		}
    }

	/// <summary>
	/// Builds a fiscal calendar tree of years, each split into quarters and months or straight into
	/// months, with the year's first month taken from settings.
	/// </summary>
	public class GeneratedCalendarProvider : ReportElementProvider
	{
		private readonly GeneratedDataAdapterSettings settings;
		/// <summary>
		/// Months per year; also used to wrap month numbers past December into the following year.
		/// </summary>
		private const int standardYearPeriodCount = 12;

		private static readonly GeneratedMockReportElementType calendarElementType =
					new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Calendar, 1000), "Custom Calendar");

		public override int SortOrder => 3;

		public static ReportElementType CalendarElementType => calendarElementType;

		public static EntityIdentity CalendarGroupIdentity => calendarElementType.Id;

		public GeneratedCalendarProvider(ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings) : base(credential, connectionInfo)
		{
			if (credential == null)
				throw new ArgumentNullException("credential");
			if (connectionInfo == null)
				throw new ArgumentNullException("connectionInfo");
			if (settings == null)
				throw new ArgumentNullException("settings");
			this.settings = settings;
		}

		public override ReportElementNode GetElementTree(DataInstance dataInstance)
		{
			var rootNode = new ReportElementNode(new ReportElementCalendarGroup(calendarElementType.Id,
				MockCalendarElementIdentity.CalendarIdentity, "Custom Calendar"));
			var firstMonth = settings.CalendarFirstMonth;
			// The fiscal year ends in the month before its first month, or in December when it
			// starts in January.
			var endMonth = firstMonth > 1 ? firstMonth - 1 : standardYearPeriodCount;
			// Produces CalendarYearCount years starting at CalendarStartingYear; a count of zero
			// leaves only the root node.
			for (var year = settings.CalendarStartingYear; year < settings.CalendarStartingYear + settings.CalendarYearCount; year++)
			{
				// With first month 4 and year Y, the year runs from 1 April Y to 31 March Y+1 and
				// is labelled Y+1; with first month 1 it runs January to December of Y and is
				// labelled Y.
				var endYear = firstMonth > 1 ? year + 1 : year;
				// The year element's id is the starting calendar year, while its display name is
				// the ending year.
				var yearCalEle = new ReportCalendarElement(new MockCalendarElementIdentity(calendarElementType, year), endYear.ToString(CultureInfo.InvariantCulture), string.Empty, new DateTime(year, firstMonth, 1), new DateTime(endYear, endMonth, DateTime.DaysInMonth(endYear, endMonth)), CalendarDurationType.Year);
				var yearNode = rootNode.AppendChild(yearCalEle);
				if (settings.CalendarIncludeQuarters)
					AddQuarters(yearNode, firstMonth, year, endYear);
				else
					AddMonths(yearNode, firstMonth, endMonth, year);
			}
			return rootNode;
		}

		/// <summary>
		/// Walks the fiscal year in four three-month steps; firstMonth and year are local copies
		/// that move forward as months pass December.
		/// </summary>
		private static void AddQuarters(ReportElementNode node, int firstMonth, int year, int endYear)
		{
			var lastMonth = firstMonth + 2;
			const int quartersPerYear = 4;
			for (var quarter = 1; quarter <= quartersPerYear; quarter++)
			{
				// Example with first month 11: the second quarter begins at 14, which becomes
				// February of year+1, and later quarters keep that year.
				if (firstMonth > standardYearPeriodCount)
				{
					firstMonth -= standardYearPeriodCount;
					year = year + 1;
				}
				// lastMonth is wrapped separately, so a quarter such as November to January has
				// lastMonth 1 while firstMonth stays 11.
				if (lastMonth > standardYearPeriodCount)
					lastMonth -= standardYearPeriodCount;
				// A quarter that crosses December ends in the year after the one it starts in.
				var quarterEndYear = lastMonth < firstMonth ? year + 1 : year;
				// Quarter id is the start year's digits followed by the quarter digit, so quarter
				// 3 starting in year Y becomes Y*10+3; the display name uses the fiscal end year
				// instead.
				var qId = Convert.ToInt32(year.ToString(CultureInfo.InvariantCulture) + quarter.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				var qCalEle = new ReportCalendarElement(new MockCalendarElementIdentity(calendarElementType, qId),
					"Q" + quarter.ToString(CultureInfo.InvariantCulture) + " " + endYear.ToString(CultureInfo.InvariantCulture),
					string.Empty,
					new DateTime(year, firstMonth, 1),
					new DateTime(quarterEndYear, lastMonth, DateTime.DaysInMonth(quarterEndYear, lastMonth)),
					CalendarDurationType.Quarter);
				var qNode = node.AppendChild(qCalEle);
				AddMonths(qNode, firstMonth, lastMonth, year);
				//loop it all back around
				firstMonth += 3;
				lastMonth += 3;
			}
		}

		/// <summary>
		/// Appends one month element per month from firstMonth through lastMonth, treating a
		/// lastMonth below firstMonth as falling in the next year.
		/// </summary>
		private static void AddMonths(ReportElementNode node, int firstMonth, int lastMonth, int startingYear)
		{
			var year = startingYear;
			// With months 4 to 3, lastMonth becomes 15, giving 12 months: April to December in
			// startingYear and January to March in the year after.
			if (lastMonth < firstMonth)
				lastMonth += standardYearPeriodCount;
			var monthCount = lastMonth - firstMonth + 1;
			for (var i = 0; i < monthCount; i++)
			{
				var month = firstMonth + i;
				// Reset on every pass so only months above 12 move to the following year.
				year = startingYear;
				if (month > standardYearPeriodCount)
				{
					month -= standardYearPeriodCount;
					year = year + 1;
				}
				// Month id is the year followed by a two-digit month, so March of year Y becomes
				// Y*100+3; for four-digit years, year, quarter and month ids have different digit
				// counts.
				var mId = Convert.ToInt32(year.ToString(CultureInfo.InvariantCulture) + month.ToString("D2", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				// The month name follows the current culture while the id uses invariant
				// formatting, so labels vary by culture but ids do not.
				var mCalendarElement = new ReportCalendarElement(new MockCalendarElementIdentity(calendarElementType, mId),
					CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[month - 1] + " " + year.ToString(CultureInfo.InvariantCulture),
					string.Empty,
					new DateTime(year, month, 1),
					new DateTime(year, month, DateTime.DaysInMonth(year, month)),
					CalendarDurationType.Month
					);
				node.AppendChild(mCalendarElement);
			}
		}
	}

	/// <summary>
	/// Calendar element identity distinguished by an integer Id; every instance shares the same
	/// static calendar identity.
	/// </summary>
	public class MockCalendarElementIdentity : CalendarElementIdentity
	{
		private static readonly CalendarIdentity calendarIdentity = new SimpleCalendarIdentity("1000");

		public const string XmlElementName = "calendarElement";

		public static CalendarIdentity CalendarIdentity => calendarIdentity;

		public int Id { get; }

		public MockCalendarElementIdentity(ReportElementType elementType, int id) : base(elementType, calendarIdentity) { Id = id; }

		/// <summary>
		/// Both the hash code and the deterministic identifier are the integer Id alone, so year,
		/// quarter and month ids must differ to stay distinct.
		/// </summary>
		protected override int GetHashCodeInternal() => Id.GetHashCode();

		protected override long GetDeterministicUniqueIdentifierInternal() => GetHashCodeInternal();

		public override XElement ToXml() =>
			new XElement(XmlElementName,
				new XAttribute("id", Id),
				CalendarId.ToXml(),
				ElementType.Id.ToXml());

		/// <summary>
		/// Reads the "id" attribute and the nested "type" element; the element type is rebuilt with
		/// the placeholder name "##NotSet##", so the type name does not round-trip through ToXml.
		/// </summary>
		public static new MockCalendarElementIdentity FromXml(XElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			element.AssertName(XmlElementName);

			var type = new ReportElementType(MockReportElementTypeIdentity.FromXml(element.GetElement("type")), "##NotSet##");
			return new MockCalendarElementIdentity(type, element.GetAttributeValue<int>("id"));
		}

		/// <summary>
		/// Equal only when the base comparison succeeds, the other identity is also a
		/// MockCalendarElementIdentity and the integer Ids match.
		/// </summary>
		protected override bool EqualsInternal(ReportElementIdentity identity)
		{
			if (!base.EqualsInternal(identity))
				return false;

			var other = identity as MockCalendarElementIdentity;
			if (other == null)
				return false;

			return Id.Equals(other.Id);
		}
	}

	/// <summary>
	/// Builds DimensionCount random dimension hierarchies, each with its own element type and
	/// randomly named members nested to random depths.
	/// </summary>
	public class GeneratedDimensionProvider : ReportElementProvider
	{
		private readonly GeneratedDataAdapterSettings settings;

		public override int SortOrder => 2;

		public GeneratedDimensionProvider(ICredential credential, ConnectionInfo connectionInfo,
			GeneratedDataAdapterSettings settings)
			: base(credential, connectionInfo)
		{
			if (credential == null)
				throw new ArgumentNullException("credential");
			if (connectionInfo == null)
				throw new ArgumentNullException("connectionInfo");
			if (settings == null)
				throw new ArgumentNullException("settings");
			this.settings = settings;
		}

		public override ReportElementNode GetElementTree(DataInstance dataInstance)
		{
			var rootNode =
				new ReportElementNode(new ReportElementGroup(new MockReportElementGroupIdentity("dim"), "Dimensions"));
			// Type ids start at 100000 and increase by one per dimension; each dimension's root
			// element reuses its type id as its element id.
			var dimensionTypeId = 100000;
			var data = settings.DataGenerator;
			// One counter shared by all dimensions, so member ids keep rising across dimensions
			// rather than restarting at zero.
			var id = 0;
			for (var i = 0; i < settings.DimensionCount; i++)
			{
				var elementType =
					new GeneratedMockReportElementType(
						new MockReportElementTypeIdentity(EntityType.Dimension, dimensionTypeId),
						"Dimension" + dimensionTypeId.ToString(CultureInfo.InvariantCulture));
				var rootEle = new Dimension(new MockReportElementIdentity(dimensionTypeId, elementType),
					"Dimension" + dimensionTypeId.ToString(CultureInfo.InvariantCulture));
				var treeNode = rootNode.AppendChild(rootEle);
				for (var j = 0; j < settings.DimensionMemberCount; j++)
				{
					// Member names are random strings of DimensionLength characters drawn from the
					// shared settings generator, so the tree depends on the generator's seed and
					// on call order.
					var dim = new Dimension(new MockReportElementIdentity(id++, elementType),
						data.NextString(settings.DimensionLength), false);
					var dimNode = treeNode.AppendChild(dim);
					// Passed by ref so ids consumed by this member's whole subtree are skipped
					// before the next member is numbered.
					AddChildren(dimNode, settings, 0, elementType, ref id);
				}
				dimensionTypeId++;
			}
			return rootNode;
		}

		/// <summary>
		/// Depth-first recursive generation; id comes in as the next free id and leaves advanced
		/// past every element created below node.
		/// </summary>
		private static void AddChildren(ReportElementNode node, GeneratedDataAdapterSettings settings, int depth,
			ReportElementType type, ref int id)
		{
			// A member starts here at depth 1, so MaxChildLevels 0 gives members no children and
			// MaxChildLevels 2 allows children and grandchildren.
			depth++;
			if (depth <= settings.MaxChildLevels)
			{
				var baseId = id;
				// Upper bound is exclusive, so each node gets between 0 and MaxChildren children
				// inclusive.
				var numChildren = settings.DataGenerator.Next(0, settings.MaxChildren + 1);
				for (var i = 0; i < numChildren; i++)
				{
					var newEle = new Dimension(new MockReportElementIdentity(baseId++, type),
						settings.DataGenerator.NextString(settings.DimensionLength), false);
					var newEleNode = node.AppendChild(newEle);
					// Example: with id 5 and two children, the first child takes 5, its subtree
					// takes 6 onward, and the second child takes the first id after that subtree.
					AddChildren(newEleNode, settings, depth, type, ref baseId);
				}
				id = baseId;
			}
		}
	}

	/// <summary>
	/// Supplies a fixed tree of two scenarios, Actual with id 1 and Budget with id 2, under one
	/// type group.
	/// </summary>
	public class GeneratedScenarioProvider : ReportElementProvider
	{
		private static readonly GeneratedMockReportElementType scenarioElementType =
					new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Scenario, 1001), "Scenario");

		public override int SortOrder => 5;

		public static EntityIdentity ScenarioGroupIdentity => scenarioElementType.Id;

		public static ReportElementType ScenarioElementType => scenarioElementType;

		public GeneratedScenarioProvider(ICredential credential, ConnectionInfo connectionInfo) : base(credential, connectionInfo)
		{
			if (credential == null) throw new ArgumentNullException("credential");
			if (connectionInfo == null) throw new ArgumentNullException("connectionInfo");
		}

		public override ReportElementNode GetElementTree(DataInstance dataInstance)
		{
			var root = new ReportElementTypeGroup(scenarioElementType.Id, "Scenarios");
			var rootNode = new ReportElementNode(root);
			rootNode.AppendChild(new Scenario(new MockReportElementIdentity(1, scenarioElementType), "Actual"));
			rootNode.AppendChild(new Scenario(new MockReportElementIdentity(2, scenarioElementType), "Budget"));
			return rootNode;
		}
    }

	/// <summary>
	/// Stored amount that may be absent; an absent amount reads as zero through Value, and HasValue
	/// tells the two cases apart.
	/// </summary>
	internal class GeneratedValue
	{
		private decimal? value;
		public decimal Value => value ?? decimal.Zero;
		public bool HasValue => value != null;
		public bool IsInvalid { get; set; }

		public GeneratedValue(decimal? value)
		{
			this.value = value;
		}
	}

	/// <summary>
	/// Holds one amount per leaf criteria combination and answers broader criteria by summing the
	/// matching leaves.
	/// </summary>
	internal class GeneratedValueData
	{
		/// <summary>
		/// Keys rely on ReportElementCriteria equality and hashing, so a criteria rebuilt from the
		/// same identities finds the same entry.
		/// </summary>
		private readonly Dictionary<ReportElementCriteria, GeneratedValue> data = new Dictionary<ReportElementCriteria, GeneratedValue>();
		private readonly ReportElementResult elementResult;

		public GeneratedValueData(ReportElementResult elementResult) { this.elementResult = elementResult; }

		public void Add(ReportElementCriteria criteria, GeneratedValue value)
		{
			if (criteria == null)
				throw new ArgumentNullException("criteria");
			// Dictionary.Add throws if the same criteria is added twice.
			data.Add(criteria, value);
		}

		public GeneratedValue GetValue(ReportElementCriteria criteria)
		{
			if (criteria == null)
				throw new ArgumentNullException("criteria");

			// Only account, calendar and scenario identities take part in the lookup; identities
			// of any other type in the criteria are ignored.
			var accountIdentities = criteria.OfType(GeneratedAccountProvider.AccountElementType);
			var calendarIdentities = criteria.OfType(GeneratedCalendarProvider.CalendarElementType);
			var scenarioIdentities = criteria.OfType(GeneratedScenarioProvider.ScenarioElementType);
			// Calendar identities are replaced by their leaf periods, since values are stored only
			// at the lowest calendar level.
			calendarIdentities = UpdateCalendarElements(calendarIdentities);

			// Every leaf combination is looked up: one account, one fiscal year of 12 leaf months
			// and two scenarios give 24 lookups.
			var criteriaList = new[] { accountIdentities, calendarIdentities, scenarioIdentities }.CartesianProduct();

			// An empty product means at least one of the three types was missing, which is
			// reported as invalid with no value.
			if (!criteriaList.Any())
			{
				return new GeneratedValue(null)
				{
					IsInvalid = true
				};
			}

			decimal total = 0;
			foreach (var c in criteriaList)
			{
				GeneratedValue v = null;
				// Each combination must have been stored beforehand; a missing one throws, and
				// stored entries without a value add nothing to the total.
				if (!data.TryGetValue(new ReportElementCriteria(c), out v))
					throw new InvalidOperationException("Unable to find value for a set of criteria.");
				if (v.HasValue)
					total += v.Value;
			}

			return new GeneratedValue(total);
		}

		/// <summary>
		/// Maps each calendar identity to the leaf descendants of its node, or to the node itself
		/// when it is a leaf.
		/// </summary>
		private IEnumerable<ReportElementIdentity> UpdateCalendarElements(IEnumerable<ReportElementIdentity> calendarCriteria)
		{
			if (calendarCriteria == null)
				throw new ArgumentNullException("calendarCriteria");
			var result = new List<ReportElementNode>();
			foreach (var ci in calendarCriteria)
			{
				ReportElementNode node;
				elementResult.TryGetElementNode(ci, out node);
				// With quarters enabled a year expands to its twelve months and a quarter to its
				// three.
				if (node.HasChildren)
					result.AddRange(node.Descendants.Where(d => !d.HasChildren));
				else
					result.Add(node);
			}
			// With no calendar identities the list stays empty and the original empty sequence is
			// returned.
			if (result.Count > 0)
				calendarCriteria = result.Select(cn => cn.Value.Id).Cast<ReportElementIdentity>();
			return calendarCriteria;
		}

		/// <summary>
		/// Writes every stored entry as criteria plus amount, using invariant formatting and "none"
		/// for an absent amount.
		/// </summary>
		public void Save(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
				throw new ArgumentException("Value can't be null or empty.", "filePath");
			var doc = new XDocument();
			doc.Add(new XElement("valueData",
				data.Select(d => new XElement("value",
					new XElement("criteria", d.Key.Serialize()),
					new XElement("amount", d.Value.HasValue ? d.Value.Value.ToString(CultureInfo.InvariantCulture) : "none")))));
			doc.Save(filePath);
		}
    }

	/// <summary>
	/// Seeded random source for names and amounts; it derives from Random but draws its own values
	/// from a second Random built with the same seed.
	/// </summary>
	internal class RandomData : Random
	{
		/// <summary>
		/// Methods called on the base class and the methods below use separate sequences, both
		/// started from the seed.
		/// </summary>
		private readonly Random random;
		private readonly decimal maxAmount = 100000;
		private readonly int maxDecimalPlaces = 2;

		public RandomData(int seed) : base(seed)
		{
			random = new Random(seed);
		}

		public RandomData(int seed, decimal maxAmount, int maxDecimalPlaces) : this(seed)
		{
			// 28 is the largest scale a decimal can hold.
			if (maxDecimalPlaces < 0 || maxDecimalPlaces > 28)
				throw new ArgumentOutOfRangeException("maxDecimalPlaces", "Value must be between 1 and 28.");
			this.maxAmount = maxAmount;
			this.maxDecimalPlaces = maxDecimalPlaces;
		}

		public string NextString(int length)
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException("length", "Value must be greater than or equal to 0.");

			const string possibleChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

			// Each character is picked uniformly from 62 letters and digits; a length of 0 gives
			// an empty string.
			return new string(Enumerable.Repeat(possibleChars, length).Select(s => s[random.Next(s.Length)]).ToArray());
		}

		public decimal NextDecimal(decimal maxAmount, int maxDecimalPlaces)
		{
			if (maxDecimalPlaces < 0 || maxDecimalPlaces > 28)
				throw new ArgumentOutOfRangeException("maxDecimalPlaces", "Value must be between 1 and 28.");

			// NextDouble lies in [0, 1), so the magnitude stays below maxAmount: 0.123456 times
			// 100000 gives 12345.6, rounded to two places as 12345.60.
			var result = (decimal)(random.NextDouble() * (double)maxAmount);
			result = Math.Round(result, maxDecimalPlaces);
			// A coin flip negates about half the results, so amounts range from just above
			// -maxAmount to just below maxAmount.
			var sign = NextBoolean();
			if (!sign)
				result *= -1;
			return result;
		}

		public decimal NextDecimal()
		{
			return NextDecimal(maxAmount, maxDecimalPlaces);
		}

		public bool NextBoolean()
		{
			// Next(0, 2) returns 0 or 1, which convert to false and true.
			return Convert.ToBoolean(random.Next(0, 2));
		}
	}
}
