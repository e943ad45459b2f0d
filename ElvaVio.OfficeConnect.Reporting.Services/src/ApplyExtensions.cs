/*
 * Turns selected report identities into ApplyActionInput objects that describe what an apply to
 * spreadsheet locations would contain. The public ToApplyActionInput validates its arguments and
 * calls ToApplyActionInputCore, then sets the locations. The core method starts a result with
 * FindFirstNodeAndParent and passes it to ToEntityIdentityInfo for each identity; that method adds
 * an entry and also updates counters and flags on the same result. ToReportGroupApplyActionInput
 * picks ProcessImmediateChildren or ProcessSiblings by group apply type. Each of those builds its
 * own ApplyActionInput through the public overload and wraps it in a ReportGroupInputToAction.
 * When dates are relative by default, calendar identities are replaced by their relative form on
 * every path.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services {
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The methods keep no shared state; all state built during a call is held by the
    /// ApplyActionInput passed between them.
    /// </summary>
    internal static class ApplyExtensions {
        /// <summary>
        /// Gets a <see cref="ApplyActionInput"/> from a data set and associated information.
        /// </summary>
        /// <param name="data">The data on which the <see cref="ApplyActionInput"/> is based.</param>
        /// <param name="locations">All the locations that would be valid for an apply.</param>
        /// <param name="applicationClient">The application client to use in the retrieval of <see cref="LocationInfo"/>.</param>
        /// <param name="reportDate">The date for which the report should be applied.</param>
        /// <param name="areDatesRelativeByDefault">Whether or not dates in the report should be relative by default.</param>
        /// <param name="dataSession">The current <see cref="DataSession"/>.</param>
        /// <param name="elementTreeProvider">An instance of <see cref="IReportElementResultProvider"/> to use in the generation of the <see cref="ApplyActionInput"/>.</param>
        /// <returns>A newly instantiated, populated <see cref="ApplyActionInput"/>.</returns>
        public static ApplyActionInput ToApplyActionInput(
            this IEnumerable<EntityIdentity> data,
            IEnumerable<ILocationInfo> locations,
            ISpreadsheetApplicationClient applicationClient,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            DataSession dataSession,
            IReportElementResultProvider elementTreeProvider) {
            // Passes false for onlyAddApplicableItems, so every identity gets an entry, including
            // groups and identities not found in the element tree.
            return ToApplyActionInput(data, locations, false, applicationClient, reportDate, areDatesRelativeByDefault, dataSession, elementTreeProvider);
        }

        /// <summary>
        /// Gets a <see cref="ApplyActionInput"/> from a data set and associated information.
        /// </summary>
        /// <param name="data">The data on which the <see cref="ApplyActionInput"/> is based.</param>
        /// <param name="locations">All the locations that would be valid for an apply.</param>
        /// <param name="onlyAddApplicableItems">Whether or not to filter out items (element, group elements) that are not able to be placed in a row or column</param>
        /// <param name="applicationClient">The application client to use in the retrieval of <see cref="LocationInfo"/>.</param>
        /// <param name="reportDate">The date for which the report should be applied.</param>
        /// <param name="areDatesRelativeByDefault">Whether or not dates in the report should be relative by default.</param>
        /// <param name="dataSession">The current <see cref="DataSession"/>.</param>
        /// <param name="elementTreeProvider">An instance of <see cref="IReportElementResultProvider"/> to use in the generation of the <see cref="ApplyActionInput"/>.</param>
        /// <returns>A newly instantiated, populated <see cref="ApplyActionInput"/>.</returns>
        public static ApplyActionInput ToApplyActionInput(
            this IEnumerable<EntityIdentity> data,
            IEnumerable<ILocationInfo> locations,
            bool onlyAddApplicableItems,
            ISpreadsheetApplicationClient applicationClient,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            DataSession dataSession,
            IReportElementResultProvider elementTreeProvider) {
            if (dataSession == null) {
                throw new ArgumentNullException(nameof(dataSession));
            }

            if (applicationClient == null) {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            if (elementTreeProvider == null) {
                throw new ArgumentNullException(nameof(elementTreeProvider));
            }

            // Entries, counters and the first selected node all come from the core method; this
            // overload only adds the locations.
            var result = data.ToApplyActionInputCore(
                onlyAddApplicableItems,
                reportDate,
                areDatesRelativeByDefault,
                dataSession,
                elementTreeProvider);

            // Clearing first means the given locations replace any already held, and
            // TotalLocationCount is counted after the replacement so the two always match. Results
            // built for group applies also pass through here, so they too leave with
            // IsReportGroupApplySubAction set to false.
            result.Locations.Clear();
            result.Locations.AddRange(locations);
            result.TotalLocationCount = result.Locations.Count;
            result.IsReportGroupApplySubAction = false;

            return result;
        }

        /// <summary>
        /// Returns null when nothing is selected or the group apply type is neither
        /// ImmediateChildren nor Siblings, so callers must handle a null result.
        /// </summary>
        internal static ReportGroupInputToAction ToReportGroupApplyActionInput(
            this ReportGroupApplyInput serviceInput,
            ISpreadsheetApplicationClient applicationClient,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            DataSession dataSession,
            IReportElementResultProvider elementTreeProvider) {
            if (serviceInput == null) {
                throw new ArgumentNullException(nameof(serviceInput));
            }

            if (dataSession == null) {
                throw new ArgumentNullException(nameof(dataSession));
            }

            if (elementTreeProvider == null) {
                throw new ArgumentNullException(nameof(elementTreeProvider));
            }

            // This early return lets both Process methods call First() on SelectedElements without
            // an empty-sequence exception.
            if (serviceInput.SelectedElements.IsNullOrEmpty()) {
                return null;
            }

            var groupApplyType = serviceInput.GroupApplyType;
            switch (groupApplyType) {
                case ReportGroupApplyType.ImmediateChildren:
                    return ProcessImmediateChildren(serviceInput, reportDate, dataSession, applicationClient, elementTreeProvider, areDatesRelativeByDefault);
                case ReportGroupApplyType.Siblings:
                    return ProcessSiblings(serviceInput, reportDate, dataSession, applicationClient, elementTreeProvider, areDatesRelativeByDefault);
                default:
                    return null;
            }
        }

        /// <summary>
        /// TotalCount counts the entries actually added, not the input. For example, with
        /// onlyAddApplicableItems true and three identities, where one is not a
        /// ReportElementIdentity and one has an element type that cannot group, only one entry is
        /// added and TotalCount is 1.
        /// </summary>
        internal static ApplyActionInput ToApplyActionInputCore(
            this IEnumerable<EntityIdentity> elements,
            bool onlyAddApplicableItems,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            DataSession dataSession,
            IReportElementResultProvider elementTreeProvider) {
            // This runs before the null check below; it handles a null or empty sequence itself by
            // returning a result that holds only the date and instance.
            var result = elements.FindFirstNodeAndParent(reportDate, dataSession, elementTreeProvider);

            if (elements != null) {
                foreach (var element in elements) {
                    if (onlyAddApplicableItems && !element.CanApplyAsGroupMember()) {
                        continue;
                    }

                    var entityIdentityInfo = element.ToEntityIdentityInfo(result, elementTreeProvider, reportDate, areDatesRelativeByDefault, dataSession.CalendarManager);

                    result.EntityIdentityInfoList.Add(entityIdentityInfo);
                }
            }

            result.TotalCount = result.EntityIdentityInfoList.Count;
            // Any entry with CanGroup false marks the whole input as a time element. This includes
            // group and non-selectable entries, because their initializers in ToEntityIdentityInfo
            // never set CanGroup to true.
            var hasNonGroupableElements = result.EntityIdentityInfoList.Any(e => !e.CanGroup);
            result.IsTimeElement |= hasNonGroupableElements;

            return result;
        }

        /// <summary>
        /// Returns true only for a ReportElementIdentity whose element type can group.
        /// CalendarElementIdentity is a ReportElementIdentity, so a calendar element qualifies when
        /// its type can group.
        /// </summary>
        internal static bool CanApplyAsGroupMember(this EntityIdentity entityIdentity) {
            var reportElementIdentity = entityIdentity as ReportElementIdentity;
            return reportElementIdentity != null && reportElementIdentity.ElementType.CanGroup;
        }

        /// <summary>
        /// Enumerates data again on each call to IsNullOrEmpty and First, and the caller then
        /// enumerates it in its loop, so a lazy query passed in is evaluated several times.
        /// </summary>
        private static ApplyActionInput FindFirstNodeAndParent(
            this IEnumerable<EntityIdentity> data,
            DateTime reportDate,
            DataSession dataSession,
            IReportElementResultProvider elementTreeProvider) {
            var result = new ApplyActionInput {
                ReportDate = reportDate,
                Instance = dataSession.DataInstance
            };

            if (data.IsNullOrEmpty()) {
                return result;
            }

            result.FirstSelectedIdentity = data.First();
            // GetNode's result is stored as returned; no check is made here that the identity
            // exists in the tree.
            result.FirstSelectedNode = elementTreeProvider.GetNode(result.FirstSelectedIdentity);

            return result;
        }

        /// <summary>
        /// The first selected element is the anchor. Its node is looked up with the identity as
        /// selected, before any conversion to a relative calendar identity. Only that node's
        /// ReportElement children become the apply content. The not-yet-selected list is always
        /// empty on this path.
        /// </summary>
        private static ReportGroupInputToAction ProcessImmediateChildren(
                   ReportGroupApplyInput serviceInput,
                   DateTime reportDate,
                   DataSession dataSession,
                   ISpreadsheetApplicationClient applicationClient,
                   IReportElementResultProvider elementTreeProvider,
                   bool areDatesRelativeByDefault) {
            var first = serviceInput.SelectedElements.First();
            var firstNode = elementTreeProvider.GetNode(first);

            var reportElementIdentity = first as ReportElementIdentity;
            if (reportElementIdentity != null) {
                first = reportElementIdentity.ToElementIdentity(dataSession.CalendarManager, reportDate, areDatesRelativeByDefault);
            }

            // Child values that are not ReportElement instances, such as groups, are dropped here.
            // The query stays lazy until ToApplyActionInput enumerates it.
            var applyCandidates = firstNode.Children
                .Select(c => c.Value)
                .OfType<ReportElement>()
                .Select(e => e.Id);

            // Passing true keeps only children whose identities CanApplyAsGroupMember accepts, so
            // children whose element type cannot group get no entry.
            var applyActionInput = applyCandidates.ToApplyActionInput(
                serviceInput.SelectedLocations,
                true,
                applicationClient,
                reportDate,
                areDatesRelativeByDefault,
                dataSession,
                elementTreeProvider);

            return new ReportGroupInputToAction(
                serviceInput,
                first,
                applyActionInput.EntityIdentityInfoList,
                Enumerable.Empty<EntityIdentityInfo>(),
                applyActionInput.EntityIdentityInfoList.Count,
                applyActionInput.MultipleParents,
                applyActionInput);
        }

        /// <summary>
        /// The anchor is the parent of the first selected element's node. The selected identities
        /// are put in the parent's child order and turned into the apply content. Sibling report
        /// elements that were not selected become the not-yet-selected list.
        /// </summary>
        private static ReportGroupInputToAction ProcessSiblings(
            ReportGroupApplyInput serviceInput,
            DateTime reportDate,
            DataSession dataSession,
            ISpreadsheetApplicationClient applicationClient,
            IReportElementResultProvider elementTreeProvider,
            bool areDatesRelativeByDefault) {
            var selectedNode = elementTreeProvider.GetNode(serviceInput.SelectedElements.First());
            var parentNode = selectedNode.Parent;
            // The anchor identity comes from the parent node's value, so a group parent gives the
            // group's identity.
            var parent = parentNode.Value.Id;

            var reportElementIdentity = parent as ReportElementIdentity;
            if (reportElementIdentity != null) {
                parent = reportElementIdentity.ToElementIdentity(dataSession.CalendarManager, reportDate, areDatesRelativeByDefault);
            }

            var siblings = parentNode.Children.Select(c => c.Value.Id);
            // SortBy is given the parent's child identities, in tree order, as its ordering key.
            var selected = serviceInput.SelectedElements.SortBy(parentNode.Children.Select(c => c.Value.Id));
            // Each entry here is built against a new, discarded ApplyActionInput, so its counters
            // and flags never reach the real result. The sequence is lazy and is rebuilt every
            // time it is enumerated.
            var notYetSelected = siblings.Except(selected).Where(e => e is ReportElementIdentity).Select(e => e.ToEntityIdentityInfo(new ApplyActionInput(), elementTreeProvider, reportDate, areDatesRelativeByDefault, dataSession.CalendarManager));

            // Passing false keeps every selected identity, groups included, unlike the
            // immediate-children path.
            var applyActionInput = selected.ToApplyActionInput(
                serviceInput.SelectedLocations,
                false,
                applicationClient,
                reportDate,
                areDatesRelativeByDefault,
                dataSession,
                elementTreeProvider);

            return new ReportGroupInputToAction(
                serviceInput,
                parent,
                applyActionInput.EntityIdentityInfoList,
                notYetSelected,
                applyActionInput.EntityIdentityInfoList.Count,
                applyActionInput.MultipleParents,
                applyActionInput);
        }

        /// <summary>
        /// Builds one entry and updates the counters and flags of result as a side effect. A
        /// calendar identity that resolves to a calendar element returns early with the calendar's
        /// name and never reaches the tree lookup, so it cannot set MultipleParents. One that does
        /// not resolve falls through to the tree lookup like any other identity.
        /// </summary>
        private static EntityIdentityInfo ToEntityIdentityInfo(
            this EntityIdentity entityIdentity,
            ApplyActionInput result,
            IReportElementResultProvider elementTreeProvider,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            ICalendarProvider calendarProvider) {
            // Each report element is counted in exactly one of PreventMultiplePerCoordinateCount
            // or AllowMultiplePerCoordinateCount, so the two always add up to the number of report
            // element entries built through this function.
            EntityIdentityInfo GetReportElementIdentityInfo(string elementName, ReportElementIdentity reportElementIdentity) {
                var identityInfo = new EntityIdentityInfo {
                    Name = elementName,
                    Identity = reportElementIdentity,
                    IsSelectable = true,
                    IsGroup = false,
                    PreventMultiplePerCoordinate = reportElementIdentity.ElementType.PreventMultiplePerCoordinate,
                    CanGroup = reportElementIdentity.ElementType.CanGroup,
                };

                if (reportElementIdentity.ElementType.PreventMultiplePerCoordinate) {
                    result.PreventMultiplePerCoordinateCount++;
                } else {
                    result.AllowMultiplePerCoordinateCount++;
                }

                if (!reportElementIdentity.ElementType.CanGroup) {
                    result.IsTimeElement = true;
                }
                return identityInfo;
            }

            if (entityIdentity is CalendarElementIdentity calendarElementIdentity) {
                result.IsTimeElement = true;
                var calendarElement = calendarProvider.GetElement(calendarElementIdentity, reportDate);
                if (calendarElement != null) {
                    if (areDatesRelativeByDefault) {
                        // The relative identity replaces the absolute one in the entry, while the
                        // name still comes from the element resolved for reportDate.
                        calendarElementIdentity = calendarProvider.GetRelativeElementIdentity(calendarElement, reportDate);
                    }
                    return GetReportElementIdentityInfo(calendarElement.Name, calendarElementIdentity);
                }
            }

            // This marks the input as a time element but does not return, so the identity still
            // goes through the tree lookup below.
            if (entityIdentity is ReportingCalendarElementTypeIdentity) {
                result.IsTimeElement = true;
            }

            var node = elementTreeProvider.GetNode(entityIdentity);
            EntityIdentityInfo info;

            if (node != null) {
                // Any node whose parent differs from result.FirstParent sets MultipleParents. The
                // flag is never cleared, so a single mismatch in the list is enough.
                if (node.Parent != result.FirstParent) {
                    result.MultipleParents = true;
                }

                var item = node.Value;
                if (item is ReportElement reportElement) {
                    info = GetReportElementIdentityInfo(reportElement.Name, reportElement.Id);
                } else if (item is ReportElementGroup group) {
                    // Groups are counted and named but get no Identity, and they are selectable
                    // only when the group can be added to the report.
                    result.GroupElementCount++;
                    info = new EntityIdentityInfo {
                        Name = group.Name,
                        IsSelectable = group.CanAddToTheReport,
                        IsGroup = true,
                        PreventMultiplePerCoordinate = false,
                    };

                    if (!group.CanAddToTheReport) {
                        result.NonSelectableItemCount++;
                    }
                } else {
                    // A node value that is neither an element nor a group gives an unnamed,
                    // non-selectable entry.
                    info = new EntityIdentityInfo {
                        IsSelectable = false,
                    };
                    result.NonSelectableItemCount++;
                }
            } else {
                // An identity the tree cannot resolve still gets an entry, so it counts toward
                // TotalCount and is marked non-selectable.
                info = new EntityIdentityInfo {
                    IsSelectable = false,
                    IsGroup = false,
                };
                result.NonSelectableItemCount++;
            }

            return info;
        }

        /// <summary>
        /// Only calendar identities are changed. For example, with areDatesRelativeByDefault false,
        /// or with no calendar element for reportDate, the calendar identity is returned as given.
        /// Any other ReportElementIdentity is always returned unchanged.
        /// </summary>
        private static ReportElementIdentity ToElementIdentity(
            this ReportElementIdentity entityIdentity,
            ICalendarProvider calendarProvider,
            DateTime reportDate,
            bool areDatesRelativeByDefault) {
            if (entityIdentity is CalendarElementIdentity calendarElementIdentity) {
                var calendarElement = calendarProvider.GetElement(calendarElementIdentity, reportDate);
                if (areDatesRelativeByDefault && calendarElement != null) {
                    calendarElementIdentity = calendarProvider.GetRelativeElementIdentity(calendarElement, reportDate);
                }
                return calendarElementIdentity;
            }
            return entityIdentity;
        }
    }
}
