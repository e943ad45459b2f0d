/*
 * Turns a two-axis report value request into a planning custom report values request, submits it
 * through the data provider and fills a result builder with the returned cells. The constructor
 * unwraps the global defaults and records whether they cover account and time. Process then runs
 * CreateAxes, which calls AnalyzeAxes to pick the time and account axes, ConvertAxis to build
 * segments, and places leftover defaults on a filter axis. The response goes to ProcessResponse.
 * The processor holds per-request state in its fields and so serves a single request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.CustomReportValues;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class RequestProcessor {

		private readonly ReportAxis[] reportAxes;
		private readonly ReportValueRequest request;
		private readonly PlanningDataProvider dataProvider;

		private readonly CalendarConverter calendarConverter;
		private readonly ILookup<PlanningElementType, IPlanningElementIdentity> defaultLookup;
		private readonly IEnumerable<ReportElementType> defaultTypes;

		private readonly ReportValueResultBuilder resultBuilder;

		/// <summary>
		/// Element types found on each report axis, indexed like reportAxes and filled by
		/// AnalyzeAxes; GetAxisForType uses them to place default types on an axis.
		/// </summary>
		private readonly HashSet<ReportElementType>[] axisTypes = new HashSet<ReportElementType>[2] {
																		new HashSet<ReportElementType>(),
																		new HashSet<ReportElementType>() };
		/// <summary>
		/// Set in the constructor when any global default is an account or account attribute type,
		/// letting coordinates on the account axis omit an account.
		/// </summary>
		private readonly bool defaultsIncludeAccount;
		/// <summary>
		/// Set in the constructor when any global default is a time type, letting coordinates on
		/// the time axis omit a calendar element.
		/// </summary>
		private readonly bool defaultsIncludeTime;

		/// <summary>
		/// Chosen by AnalyzeAxes; stay null when no axis carries the matching type.
		/// </summary>
		private ReportAxis timeAxis;
		private ReportAxis accountAxis;

		/// <summary>
		/// Planning axes built in CreateAxes: index 0 is the Y axis and index 1 the X axis,
		/// matching reportAxes by index.
		/// </summary>
		private readonly Planning.Client.CustomReportValues.Axis[] valueAxes = new Planning.Client.CustomReportValues.Axis[2];

		private readonly bool debugFeaturesEnabled = AdapterSettings.AreDebugFeaturesEnabled;
		private readonly string xmlOutputPath = AdapterSettings.RequestResponseOutputPath;

		public RequestProcessor(PlanningDataProvider dataProvider, CalendarResult calendarResult, ReportValueRequest request) {
			
			if (dataProvider == null) {
				throw new ArgumentNullException("dataProvider");
			}

			if (request == null) {
				throw new ArgumentNullException("request");
			}

			this.calendarConverter = new CalendarConverter(calendarResult);

			this.request = request;
			this.reportAxes = request.Axes.ToArray();

			this.resultBuilder = new ReportValueResultBuilder(this.request.RequestProperties);

			if (this.reportAxes.Length != 2) {
				throw new ArgumentException("Request must have exactly two axes.", "request");
			}

			this.dataProvider = dataProvider;

			// Wrapped identities are unwrapped first, so defaults are grouped by the planning
			// element type of the identity they wrap.
			this.defaultLookup = GetPlanningElementIdentities(request.GlobalDefaults)
									.ToLookup(e => e.ElementType as PlanningElementType);

			this.defaultTypes = request.DefaultTypes;

			// The loop stops early once both flags are set, since further groups cannot change
			// them.
			foreach(var g in this.defaultLookup) {
				EntityType entityType = ((PlanningElementTypeIdentity)g.Key.Id).EntityType;
				if(entityType == EntityType.Account || entityType == EntityType.AccountAttribute) {
					this.defaultsIncludeAccount = true;
				} else if(entityType == EntityType.Time) {
					this.defaultsIncludeTime = true;
				}

				if(this.defaultsIncludeAccount && this.defaultsIncludeTime) {
					break;
				}
			}
		}

		/// <summary>
		/// Returns the builder's result on every handled path; an early return leaves whatever
		/// values and messages were added so far, and only some paths mark the request failed.
		/// </summary>
		public ReportValueResult Process(CancellationToken cancellationToken) {
			// Create Request
			DataAdapterEventSource.Log.RequestCreationStarted(this.request.RequestProperties);
			Planning.Client.CustomReportValues.CustomReportValuesRequest planningRequest = new Planning.Client.CustomReportValues.CustomReportValuesRequest();
			// IncludeZeroResults keeps zero cells by suppressing only empty ones; otherwise zero
			// cells are suppressed too.
			planningRequest.Report.SuppressDataOption = this.request.IncludeZeroResults ? SuppressDataOption.NonEmpty : SuppressDataOption.NonZero;

			// When axes cannot be built (no time or account coverage, or an axis without
			// segments), the result is returned without marking the request failed.
			if(!this.CreateAxes(planningRequest)) {
				return this.resultBuilder.Result;
			}
			DataAdapterEventSource.Log.RequestCreationCompleted(this.request.RequestProperties);

			// Errors here come from CheckConflictingTypes, which reports types placed on both
			// axes.
			if(this.resultBuilder.Result.HasErrors) {
				this.resultBuilder.SetRequestFailed();
				return this.resultBuilder.Result;
			}

			if(cancellationToken.IsCancellationRequested) {
				return this.resultBuilder.Result;
			}

			if(this.debugFeaturesEnabled) {
				Serialize(this.request.RequestProperties.RequestId, planningRequest, this.xmlOutputPath);
			}

			//Send Request
			CustomReportValuesResponse response;

			try {
				DataAdapterEventSource.Log.RequestSubmissionStarted(this.request.RequestProperties);
				// Blocks on the task, so provider failures arrive wrapped in an
				// AggregateException, which the first two catch filters unwrap via Flatten.
				response = this.dataProvider.SubmitAsync<CustomReportValuesResponse>(planningRequest, cancellationToken).Result;

				DataAdapterEventSource.Log.RequestSubmissionCompleted(this.request.RequestProperties);

				if(this.debugFeaturesEnabled) {
					Serialize(this.request.RequestProperties.RequestId, response, this.xmlOutputPath);
				}

				if(cancellationToken.IsCancellationRequested) {
					return this.resultBuilder.Result;
				}

				// Build Result
				DataAdapterEventSource.Log.ResponseProcessingStarted(this.request.RequestProperties);

				var result = this.ProcessResponse(response, cancellationToken);

				DataAdapterEventSource.Log.ResponseProcessingCompleted(this.request.RequestProperties);

				return result;
			}
			catch(AggregateException ex) when (ex.Flatten().InnerException is MaxSecuredFiltersExceededException) {
				MaxSecuredFiltersExceededException inner = (MaxSecuredFiltersExceededException)ex.Flatten().InnerException;

				// Provide a userfreindly error message when the user has hit this limit
				if(inner.Data.Count >= 2) {
					string securedDimensions = inner.Data["SecuredDimensions"] as string;
					string filterCombinations = inner.Data["Combinations"] as string;
					this.resultBuilder.AddMessage(ResultMessageType.Error, string.Format(CultureInfo.CurrentCulture, Strings.MaxSecuredDimFilterCombinationsReachedMessage, securedDimensions, filterCombinations));
				}
				else {
					this.resultBuilder.AddMessage(ResultMessageType.Error, Strings.UnexpectedExceptionMessage);
				}

				this.resultBuilder.SetRequestFailed();
				return this.resultBuilder.Result;
			}
			catch (AggregateException ex) when (ex.Flatten().InnerException is PlanningClientException && !IsUnexpectedError(((PlanningClientException)ex.Flatten().InnerException).MessageKey)) {
				return this.resultBuilder.Result;
			}
			catch(PlanningClientException ex) when (!IsUnexpectedError(ex.MessageKey)) {
				return this.resultBuilder.Result;
			}
		}

		/// <summary>
		/// Only Error messages count; warnings and other types never make the request fail.
		/// </summary>
		private static bool ContainsUnexpectedErrors(IEnumerable<Message> messages) {
			foreach(var message in messages.Where(m => m.MessageType == MessageType.Error)) {
				if(IsUnexpectedError(message.Key)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The three listed keys mean an attribute filter matched nothing, which is treated as an
		/// empty answer rather than a failure; every other key is unexpected.
		/// </summary>
		private static bool IsUnexpectedError(string messageKey) {
			switch(messageKey) {
				case "no-accounts-match-attributes":
				case "no-dims-match-attributes":
				case "no-levels-match-attributes":
					return false;

				default:
					return true;
			}
		}

		/// <summary>
		/// An unsuccessful response marks the request failed only when one of its errors is
		/// unexpected; otherwise the result stays empty but not failed.
		/// </summary>
		private ReportValueResult ProcessResponse(CustomReportValuesResponse response, CancellationToken cancellationToken) {
			if(!response.Success) {
				if(ContainsUnexpectedErrors(response.Messages)) {
					this.resultBuilder.SetRequestFailed();
				}

				return this.resultBuilder.Result;
			}

			// ResponseValueData maps response cells to report criteria, using the calendar
			// converter and the request's default types.
			ResponseValueData data = new ResponseValueData(response, this.calendarConverter, this.defaultTypes);
			if(data.ValueCount == 0) {
				return this.resultBuilder.Result;
			}

			foreach (var item in data.CriteriaLookup) {
				if(cancellationToken.IsCancellationRequested) {
					break;
				}

				Cell cell = item.Value;
				ReportElementCriteria key = item.Key;

				// When several cells map to the same criteria, the first one kept wins and later
				// ones are skipped; null cells are ignored.
				if (cell != null && this.resultBuilder.Result.GetValue(key) == null) {
					if(cell.Invalid != YesNo.Yes) {
						this.resultBuilder.AddValue(cell.Value, key);
					}
					else {
						// Cells flagged invalid are still recorded for their criteria, through a
						// separate builder call instead of a value.
						this.resultBuilder.AddValueForInvalidCriteria(key);
					}
				}
			}

			return this.resultBuilder.Result;
		}

		/// <summary>
		/// Writes the request or response as XML named by the request id followed by the type name,
		/// e.g. "&lt;guid&gt;CustomReportValuesResponse.xml"; nothing is written when no path is
		/// set or the directory does not exist.
		/// </summary>
		private static void Serialize<T>(Guid prefixId, T data, string outputDirectory) {
			if(string.IsNullOrEmpty(outputDirectory)) {
				return;
			}

			string fileName = Path.Combine(outputDirectory, prefixId.ToString() + typeof(T).Name + ".xml");
			if(string.IsNullOrEmpty(fileName)) {
				return;
			}

			string directory = Path.GetDirectoryName(fileName);

			if(Directory.Exists(directory)) {
				Common.GeneralUtility.SerializeData(fileName, data);
			}
		}

		private bool CreateAxes(Planning.Client.CustomReportValues.CustomReportValuesRequest planningRequest) {
			if(this.reportAxes.Length == 0) {
				return false;
			}

			// The Y axis is added before the X axis so valueAxes lines up with reportAxes by
			// index.
			this.valueAxes[0] = planningRequest.Report.AddYAxis();
			this.valueAxes[1] = planningRequest.Report.AddXAxis();

			//Group elements into types so rollups can be determined correctly
			if(!this.AnalyzeAxes(this.reportAxes, this.axisTypes)) {
				return false;
			}

			// ConsolidateSegments runs after conversion; an axis left with no segments, for
			// example because every coordinate was overridden in ConvertAxis, stops the request
			// from being built.
			for(int i = 0; i < this.reportAxes.Length; i++) {
				this.ConvertAxis(this.reportAxes[i], this.valueAxes[i]);
				this.valueAxes[i].ConsolidateSegments();
				if(this.valueAxes[i].Segments.Count == 0) {
					return false;
				}
			}

			// All defaults whose type is on neither axis share one filter segment, created only
			// when the first such type is met.
			Segment filterSegment = null;
			foreach(var group in this.defaultLookup) {
				if(this.GetAxisForType(group.Key) == null) {
					if(filterSegment == null) {
						Planning.Client.CustomReportValues.Axis filter = planningRequest.Report.AddFilterAxis();
						filterSegment = filter.AddSegment();
					}

					this.AddElements(filterSegment, group.Key.Id as PlanningElementTypeIdentity, group);
				}
			}

			return true;
		}

		/// <summary>
		/// Picks the time and account axes and records every element type per axis. An axis with a
		/// Time or Context type becomes the time axis, a later one replacing an earlier. The first
		/// axis with an Account type becomes the account axis. Returns true only when time and
		/// account are each covered by an axis or by the defaults.
		/// </summary>
		private bool AnalyzeAxes(ReportAxis[] axes, HashSet<ReportElementType>[] axisTypes) {
			ReportAxis accountAttributeAxis = null;
			int accountCountForTimeAxis = 0;
			bool timeAxisOverridden = false;

			// Gather information about axes
			for(int axisIdx = 0, axesLength = axes.Length; axisIdx < axesLength; axisIdx++) {
				int coordinatesCount = 0;
				int accountAttributeCoordinatesCount = 0;

				foreach (ReportCoordinate coordinate in axes[axisIdx].Coordinates) {
					coordinatesCount++;

					// These flags count at most one account and one attribute per coordinate, even
					// when its criteria list several types of that kind.
					bool accountCoordAdded = false, accountAttributeCoordAdded = false;
					foreach (ReportElementType type in coordinate.Criteria.ElementTypes) {
						PlanningElementTypeIdentity typeId = type.Id as PlanningElementTypeIdentity;
						if(typeId != null) {
							if(typeId.EntityType == EntityType.Time || typeId.EntityType == EntityType.Context) {
								this.timeAxis = axes[axisIdx];
							}
							else if(typeId.EntityType == EntityType.Account && !accountCoordAdded) {
								if(accountAxis == null) {
									this.accountAxis = axes[axisIdx];
								}

								accountCountForTimeAxis++;
								accountCoordAdded = true;
							}
							else if(typeId.EntityType == EntityType.AccountAttribute && !accountAttributeCoordAdded) {
								accountAttributeAxis = axes[axisIdx];
								accountAttributeCoordinatesCount++;
								accountAttributeCoordAdded = true;
							}
						}

						axisTypes[axisIdx].Add(type);
					}
				}

				// accountCountForTimeAxis keeps adding up across axes, while
				// coordinatesCount counts every coordinate of this axis only. If every
				// coordinate here carries an account, timeAxisOverridden is set and later axes
				// cannot move the account axis to an attribute axis.
				if(accountAxis == axes[axisIdx] && accountCountForTimeAxis == coordinatesCount) {
					timeAxisOverridden = true;
				}
				else if(!timeAxisOverridden && accountAttributeCoordinatesCount == coordinatesCount && accountAttributeAxis != null) {
					// Example: axis 0 holds only time coordinates and axis 1 has two coordinates,
					// both with account attributes; the attribute count 2 equals the coordinate
					// count 2, so axis 1 becomes the account axis.
					accountAxis = accountAttributeAxis;
				}
			}

			// Conflicts add error messages but do not change the return value; Process checks
			// HasErrors afterwards.
			this.CheckConflictingTypes(axisTypes[0], axisTypes[1]);

			return (this.timeAxis != null || this.defaultsIncludeTime) && (this.accountAxis != null || this.defaultsIncludeAccount);
		}

		private void CheckConflictingTypes(HashSet<ReportElementType> firstAxis, HashSet<ReportElementType> secondAxis) {
			foreach(ReportElementType type in firstAxis) {
				if (secondAxis.Contains(type)) {
					this.resultBuilder.AddMessage(ResultMessageType.Error, string.Format(CultureInfo.CurrentCulture, Strings.ValueRequestSameTypeOnBothAxes, type.Name));
				}
			}
		}

		/// <summary>
		/// Returns the first axis containing the type; a default time type also maps to the time
		/// axis when defaults include time, since calendar coordinates may list calendar-typed
		/// elements rather than the time type itself. Returns null when neither axis matches.
		/// </summary>
		private ReportAxis GetAxisForType(ReportElementType type) {
			for(int i = 0; i < this.axisTypes.Length; i++) {
				if(this.axisTypes[i].Contains(type) || type.Equals(PlanningElementType.TimeElementType) && this.defaultsIncludeTime && this.reportAxes[i] == this.timeAxis) {
					return this.reportAxes[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Builds one segment per coordinate, grouping its elements by type. Calendar elements
		/// become a time tier resolved with the coordinate's context element, and elapsed time
		/// periods are skipped.
		/// </summary>
		private void ConvertAxis(ReportAxis reportAxis, Planning.Client.CustomReportValues.Axis valuesAxis) {
			foreach (ReportCoordinate coordinate in reportAxis.Coordinates) {
				Segment segment = Planning.Client.CustomReportValues.Axis.CreateSegment();

				bool timeAdded = false;
				bool accountAdded = false;
				bool overriden = false;
				HashSet<PlanningElementTypeIdentity> usedTypes = new HashSet<PlanningElementTypeIdentity>();

				PlanningContextElementIdentity contextId = coordinate.Criteria.OfType(PlanningElementType.ContextElementType).FirstOrDefault() as PlanningContextElementIdentity;
				IGrouping<ReportElementType, ReportElementIdentity>[] elementTypeGroups = coordinate.Criteria.ElementIdentities.GroupBy(id => id.ElementType).ToArray();
				foreach (IGrouping<ReportElementType, ReportElementIdentity> elementIdGroup in elementTypeGroups) {
					if (elementIdGroup.Key.KnownElementType != KnownElementType.ElapsedTimePeriod) {
						PlanningElementTypeIdentity typeId = elementIdGroup.Key.Id as PlanningElementTypeIdentity;

						if(elementIdGroup.Key.KnownElementType == KnownElementType.Calendar) {
							this.AddTimeElements(segment, elementIdGroup.Cast<PlanningCalendarElementIdentity>(), contextId);
							timeAdded = true;
							usedTypes.Add(typeId);
						}
						else {
							if(typeId.EntityType == EntityType.Account || typeId.EntityType == EntityType.AccountAttribute) {
								accountAdded = true;
							}

							usedTypes.Add(typeId);
							this.AddElements(segment, typeId, elementIdGroup);
						}
					}
				}

				// A coordinate on the time or account axis that lacks that kind of element, with
				// no default to supply it, is dropped so the segment is not sent without it.
				if(reportAxis == this.timeAxis && !timeAdded && !this.defaultsIncludeTime) {
					overriden = true;
				}

				if(reportAxis == this.accountAxis && !accountAdded && !this.defaultsIncludeAccount) {
					overriden = true;
				}

				if(!overriden) {
					valuesAxis.AddSegment(segment);

					// Add default criteria that hasn't been overriden
					foreach(var group in this.defaultLookup) {
						PlanningElementTypeIdentity typeId = group.Key.Id as PlanningElementTypeIdentity;

						if(this.GetAxisForType(group.Key) == reportAxis && !usedTypes.Contains(typeId)) {
							PlanningElementTypeIdentity planningTypeId = group.Key.Id as PlanningElementTypeIdentity;
							if(planningTypeId == PlanningElementType.TimeElementType.Id) {
								this.AddTimeElements(segment, group.Cast<PlanningCalendarElementIdentity>(), contextId);
							}
							else {
								this.AddElements(segment, planningTypeId, group);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Wrapped identities are replaced by the identity they wrap; the result keeps input order
		/// and one entry per input.
		/// </summary>
		private static IEnumerable<IPlanningElementIdentity> GetPlanningElementIdentities(IEnumerable<ReportElementIdentity> ids) {
			List<IPlanningElementIdentity> identities = new List<IPlanningElementIdentity>();
			foreach(ReportElementIdentity id in ids) {
				WrappedReportElementIdentity wrapped = id as WrappedReportElementIdentity;
				ReportElementIdentity actual = (wrapped == null) ? id : wrapped.WrappedElementIdentity;

				identities.Add(actual as IPlanningElementIdentity);
			}

			return identities;
		}

		/// <summary>
		/// Time types are redirected to AddTimeElements without a context. Other types get a tier,
		/// scoped to the type's entity id when it has one. Several elements go into a rollup, a
		/// single element is added directly, and uncategorized elements use the Uncategorized mode.
		/// </summary>
		private void AddElements(Segment segment, PlanningElementTypeIdentity typeId, IEnumerable<IPlanningElementIdentity> elementIds) {
			if(typeId == PlanningElementType.TimeElementType.Id) {
				this.AddTimeElements(segment, elementIds.Cast<PlanningCalendarElementIdentity>(), null);
				return;
			}

			Tier tier;
			if(typeId.HasEntityId) {
				tier = segment.AddTier(typeId.EntityType.GetElementType(), typeId.EntityId.ToString(CultureInfo.InvariantCulture));
			}
			else {
				tier = segment.AddTier(typeId.EntityType.GetElementType());
			}

			if(elementIds.HasMoreThanOneItem()) {
				Rollup rollup = tier.AddRollup();
				foreach (IPlanningElementIdentity id in elementIds) {
					rollup.AddElement(id.Id.ToString(CultureInfo.InvariantCulture), id.IsUncategorized ? RollupMode.Uncategorized : RollupMode.Independent);
				}
			}
			else {
				IPlanningElementIdentity id = elementIds.First();
				tier.AddElement(id.Id.ToString(CultureInfo.InvariantCulture), id.IsUncategorized ? RollupMode.Uncategorized : RollupMode.Independent);
			}
		}

		private void AddElements(Segment segment, PlanningElementTypeIdentity typeId, IEnumerable<ReportElementIdentity> elementIdGroup) {
			this.AddElements(segment, typeId, GetPlanningElementIdentities(elementIdGroup));
		}


		/// <summary>
		/// All calendar elements of a group are merged into one request element by the calendar
		/// converter, so each time tier carries exactly one element.
		/// </summary>
		private void AddTimeElements(Segment segment, IEnumerable<PlanningCalendarElementIdentity> elementIdGroup, PlanningContextElementIdentity contextId) {
			Tier tier = segment.AddTier(ElementType.Time);
			RequestElement calendarElement = this.calendarConverter.GetCalendarElement(elementIdGroup, contextId);
			tier.AddElement(calendarElement);
		}
	}
}
