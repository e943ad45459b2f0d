using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Comparers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.DocumentModel;
using Location = ElvaVio.OfficeConnect.Locations.Location;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// Updates a sequence of report groups based on the current hierarchy.
	/// </summary>
	public class UpdateReportGroupsAction 
		: ReportGroupsAction
	{
		private readonly IEnumerable<ReportGroupInfo> reportGroups;

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateReportGroupsAction"/> class.
		/// </summary>
		/// <param name="document">The information about the Document and its content.</param>
		/// <param name="applicationClient">The client used to access the functionality of the spreadsheet application.</param>
		/// <param name="workbookClient">The client used to access the workbook.</param>
		/// <param name="dataInstance">The data instance to which the report hierarchy is being applied.</param>
		/// <param name="elementResultProvider">The element result provider.</param>
		/// <param name="groupsInScope">The groups in the Workbook to update.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para><paramref name="document"/> is <see langword="null" />.</para>
		/// <para>- or -</para>
		/// <para><paramref name="applicationClient"/> is <see langword="null" />.</para>
		/// <para>- or -</para>
		/// <para><paramref name="workbookClient"/> is <see langword="null" />.</para>
		/// <para>- or -</para>
		/// <para><paramref name="elementResultProvider"/> is <see langword="null" />.</para>
		/// <para>- or -</para>
		/// <para><paramref name="groupsInScope"/> is <see langword="null" />.</para>
		/// </exception>
		public UpdateReportGroupsAction(Document document, ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, DataInstance dataInstance, IReportElementResultProvider elementResultProvider, IEnumerable<ReportGroupInfo> groupsInScope)
			: base(document, applicationClient, workbookClient, dataInstance, elementResultProvider)
		{
			this.reportGroups = groupsInScope ?? throw new ArgumentNullException(nameof(groupsInScope));
		}

		/// <summary>
		/// Performs the update of the selected occurrences.
		/// </summary>
		/// <returns>
		/// <see cref="ActionResult.Success"/> if the action completed successfully; otherwise, <see cref="ActionResult.Failed"/>.
		/// </returns>
		protected override ActionResult ExecuteInternal()
		{
			// A document without a report definition, or one with no groups, cannot be updated and
			// counts as a failure.
			ReportDocumentDefinition documentDefinition = Document?.GetDefinition<ReportDocumentDefinition>();
			if (documentDefinition?.HasGroups != true)
			{
				return ActionResult.Failed;
			}

			// An empty scope is not a failure; nothing needs to change.
			if (!this.reportGroups.Any())
			{
				return ActionResult.Success;
			}

			try
			{
				// Caching is switched on for every distinct sheet in scope and always switched off
				// in the finally block, even if a sheet update throws.
				this.ApplicationClient.EnableReportingSheetCaching(this.BookName, this.reportGroups.Select(g => g.Sheet.Id).Distinct());

				// Process all the groups by sheet, to minimize roundtrip between app and host
				// We track changes so only necessary groups will be updated
				foreach (IGrouping<Guid, ReportGroupInfo> sheetGroup in this.reportGroups.GroupBy(g => g.Sheet.Id))
				{
					// Get the information about the worksheet
					ReportGroupsAction.WorksheetClientInfo worksheetClientInfo = this.GetWorksheetClientInfo(sheetGroup.Key);

					// Missing or protected sheets are skipped silently, so their groups keep their
					// old layout and the sheet is not marked as updated.
					if (worksheetClientInfo.WorksheetClient != null && !worksheetClientInfo.WorksheetClient.IsProtected)
					{
						string sheetName = worksheetClientInfo.WorksheetClient.SheetName;

						try
						{
							TimingEventSource.Log.SubEventStarted(EventType.UpdateSheetGroupsStart, EventType.UpdateSheetGroupsEnd, sheetName);

							// The logic here does not try to update groups modified since last applying report
							// The benefits (changes on sheet by the user) would be offset by complexity. Worse, there is no way to know when the reports were changed for sure
							// - modification time is only granular to a date which does not give enough precision
							// - workbook could be saved with a different data range than was stored in the document and cached models.

							bool modifiedGroups = this.UpdateGroups(documentDefinition, sheetGroup, worksheetClientInfo);
							// Sorting runs after the update so it sees the groups with their parts
							// already trimmed and re-added; it also sees groups removed by the
							// update and skips them.
							bool sortedGroups = this.SortGroups(sheetGroup, worksheetClientInfo);

							if (modifiedGroups || sortedGroups)
							{
								// All groups in this batch share one sheet, so the first group's
								// sheet and sheet definition stand for the whole batch.
								ReportGroupInfo firstGroup = sheetGroup.First();
								Sheet sheet = firstGroup.Sheet;
								ReportSheetDefinition sheetDefinition = firstGroup.SheetDefinition;

								// Force the sheet definition to save this group.
								sheetDefinition.HasChanges = true;
								this.UpdatedSheets.Add(sheet);
							}
						}
						finally
						{
							TimingEventSource.Log.SubEventCompleted(EventType.UpdateSheetGroupsStart, EventType.UpdateSheetGroupsEnd, sheetName);
						}
					}
				}
			}
			finally
			{
				this.ApplicationClient.DisableReportingSheetCaching(this.BookName);
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Update the specified group of the sheet.
		/// </summary>
		/// <param name="documentDefinition">The document definition.</param>
		/// <param name="worksheetClientInfo">The information about the worksheet and worksheet client to which the group belongs.</param>
		/// <param name="groupInfo">The ReportGroup and target ReportGroup to update.</param>
		protected override bool UpdateGroup(ReportDocumentDefinition documentDefinition, ReportGroupsAction.WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo)
		{
			if (documentDefinition == null)
			{
				throw new ArgumentNullException(nameof(documentDefinition));
			}

			if (worksheetClientInfo == null)
			{
				throw new ArgumentNullException(nameof(worksheetClientInfo));
			}

			if (groupInfo == null)
			{
				throw new ArgumentNullException(nameof(groupInfo));
			}

			// A null parent means the group's anchor element is gone from the hierarchy, so the
			// whole group is removed rather than trimmed.
			ReportElementNode parentNode = ReportGroupsAction.GetParentNode(groupInfo, ElementResultProvider);
			if (parentNode == null)
			{
				// The hierarchy has changed such that the hierarchy no longer exists
				// remove the group from the document and delete the area in the sheet which was occupied by the area that will be removed
				ReportGroupExtensions.RemoveGroup(groupInfo.SheetDefinition, documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
				return true;
			}

			// A group with no parts skips the contiguity check and goes straight to trimming.
			if (groupInfo.Group.Parts.Any())
			{
				// Check for non-contiguity
				if (!groupInfo.Group.Parts.Select(p => LocationHelper.GetCellAddress(p.Location)).AreContiguous())
				{
					// The hierarchy has changed such that the area is no longer contiguous
					// remove the group from the document and delete the area in the sheet which was occupied by the area that will be removed
					ReportGroupExtensions.RemoveGroup(groupInfo.SheetDefinition, documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
					return true;
				}
			}

			// The hierarchy has not changed substantially, so simply trim out the parts that no longer exist in the group
			Location[] allInitialLocations = groupInfo.Group.Parts.Select(p => p.Location).ToArray();
			// UpdateElements changes Parts, so the locations are captured beforehand and compared
			// afterwards to find the cells whose elements vanished.
			groupInfo.Group.UpdateElements(ReportGroupsAction.GetChildElementIdentities(parentNode));
			// This is a deferred query over the already updated Parts, and it is enumerated again
			// by each later Any, First and Min call.
			IEnumerable<Location> locationsToClear = allInitialLocations.Except(groupInfo.Group.Parts.Select(p => p.Location));

			bool partsRemoved = false;
			if (locationsToClear.Any())
			{
				this.LocationsRemoved.AddRange(locationsToClear);
				worksheetClientInfo.WorksheetClient.Delete(locationsToClear.Select(l => l.LocationInfo));
				// Only the first cleared location's identity is reported, although several may
				// have been deleted.
				this.OnLocationsChanged(worksheetClientInfo, locationsToClear.First().LocationInfo.Identity);
				partsRemoved = true;
			}

			// Recorded even when nothing changed, so later location updates consider this group.
			this.UpdatedGroups.Add(groupInfo.Group, groupInfo.SheetDefinition); // Track the changes

			// Create a location for the new group based on the remaining sheet area
			// An alternative approach would be to re-apply from the beginning - which might be simpler conceptually, but would require re-expanding so would be much more intense computationally
			// Calculating the location requires analysis of all the other reports in the same sheet definition
			// Inserting a part might expand (or shrink) a range that is overlapped by an existing part, and thus invalidate it.
			Location location;
			var sheet = new SheetInfo(groupInfo.Sheet.Id, groupInfo.Sheet.Name);
			bool partsAdded = false;
			// When there are no parts and nothing was cleared, no parts are added and only
			// UpdateLocations runs.
			if (groupInfo.Group.Parts.Any())
			{
				// There are still partsRemovedInScope - we need to position after the last part
				// Important note - the last part is not always the bottom right-most cell - so after updating a group and editing it,  location checks must be disabled.
				location = this.GetLastLocation(groupInfo, sheet);

				// Re-add all the parts.
				partsAdded = this.AddParts(worksheetClientInfo, groupInfo, location, (e) => true);
			}
			else if(locationsToClear.Any())
			{
				// All the partsRemovedInScope for this group were removed from the current hierarchy, so move the location to the first part that was removed that was the uppermost and left-most
				location = this.WorkbookClient.LocationManager.CreateLocation(LocationHelper.GetLocationInfo(this.BookName, worksheetClientInfo.SheetInfo, locationsToClear.Min().LocationInfo), false);
				// Placing new parts at the smallest cleared location reuses the space of the group
				// that was just emptied.
				partsAdded = this.AddParts(worksheetClientInfo, groupInfo, location, (e) => true);
			}
			
			bool locationsChanged = this.UpdateLocations(worksheetClientInfo, groupInfo);

			// The result is true when any of the three steps touched the sheet; the caller uses it
			// to mark the sheet definition as changed.
			return partsAdded || partsRemoved || locationsChanged;
		}

		#region Sorting
		/// <summary>
		/// Gathers every group on one sheet that needs reordering into a single map and sorts them
		/// in one SortPartsAction, returning whether any range was actually sorted.
		/// </summary>
		private bool SortGroups(IEnumerable<ReportGroupInfo> groupInfos, ReportGroupsAction.WorksheetClientInfo worksheetClientInfo)
		{
			if (groupInfos == null)
			{
				throw new ArgumentNullException(nameof(groupInfos));
			}

			if (worksheetClientInfo == null)
			{
				throw new ArgumentNullException(nameof(worksheetClientInfo));
			}

			// Get sorting information from the hierarchy for all the groups
			RowColumnRangeCollection<Guid> sortMap = new RowColumnRangeCollection<Guid>();

			ReportSheetDefinition sheetDefinition = null;
			foreach (var groupInfo in groupInfos)
			{
				// The last assigned definition is passed to SortPartsAction below, which assumes
				// all groups in the batch share one sheet definition.
				sheetDefinition = groupInfo.SheetDefinition;

				// only groups in the definition matter here - this should always be true. Unless the update groups action was not supplied with a definition that actually contains a listed group.
				if (sheetDefinition.GetGroup(groupInfo.Group.Id) == null)
				{
					continue;
				}

				// Must update the last updated date on all groups,
				// since there may be copied groups here which haven't been updated since the most recent group
				groupInfo.Group.UpdateLastUpdatedDate(); // the default implementation would be to no-op this second time around.

				ReportElementNode parentNode = ReportGroupsAction.GetParentNode(groupInfo, ElementResultProvider);

				if (parentNode == null)
				{
					// the group was removed during the update process, so it will not have a parent node - any sorted parts will no longer exist.
					continue;
				}

				List<ReportElementIdentity> children = ReportGroupsAction.GetChildElementIdentities(parentNode).ToList();

				// locations must not overlap at all, or one part will completely overwrite another (or they won't all be there at the end).
				// for now, we consider any report group with unorderable parts is not worth sorting
				// in the future, we could use the "group sortable (parts) status" information in the document to filter unnecessary groups
				// the contiguity check accounts for non-contiguous sets in the same group
				// if the portions are not contigous, there is nothing to sort, so don't sort.
				if (groupInfo.Group.Parts.HasMoreThanOneItem()
					&& groupInfo.Group.Parts.Select(p => LocationHelper.GetCellAddress(p.Location)).AreContiguous())
				{
					// the groups are always in document order (see GetPartsInOrder) so we can just detect whether the document order is already sorted
					// this saves an update on all the locations for each group
					if (!IsSorted(groupInfo.Group, children))
					{
						sortMap.Add(new RowColumnRange<Guid>(groupInfo.Group.Id, GetPartsInOrder(groupInfo.Group, children).Select(p => p.Location)));
					}
				}
			}

			if (sortMap.Count == 0)
			{
				return false;
			}

			// Execution is reached only when at least one group was added to sortMap, so
			// sheetDefinition is non-null here.
			SortPartsAction<Guid> sortAction = new SortPartsAction<Guid>(this.WorkbookClient, worksheetClientInfo.WorksheetClient, sheetDefinition, sortMap);
			sortAction.Execute();

			bool sorted = false;
			foreach (Guid sortedRange in sortAction.SortedRanges)
			{
				// Only ranges that SortPartsAction reports as sorted get a new modified date.
				ReportGroup sortedGroup = sheetDefinition.GetGroup(sortedRange);
				sortedGroup.UpdateLastModifiedDate();
				sorted = true;
			}

			return sorted;
		}

		/// <summary>
		/// Determines whether the specified <see cref="ReportGroup"/> is sorted.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="children">The children.</param>
		/// <returns>
		///   <c>true</c> if the specified group is sorted; otherwise, <c>false</c>.
		/// </returns>
		private static bool IsSorted(ReportGroup group, IList<ReportElementIdentity> children)
		{
			// Parts taken in hierarchy order must also have ascending cell addresses; any
			// inversion means the group needs sorting.
			return GetPartsInOrder(group, children).Select(p => LocationHelper.GetCellAddress(p.Location)).IsInAscendingOrder(c => c);
		}

		/// <summary>
		/// Gets the parts of a report group sorted in the order they are arranged in the pivot/hierarchy
		/// </summary>
		private static IEnumerable<Part> GetPartsInOrder(ReportGroup group, IList<ReportElementIdentity> children)
		{
			return
				from s in @group.AssignedElementSets.SortBy(children, s => s.Single())
				select @group.GetPart(s);
		}
		#endregion
	}
}
