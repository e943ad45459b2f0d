/*
 * Removes a set of report element identities from the criteria of report parts, acting as the
 * per-part RemoveInternal hook of RemoveReportDefinitionAction. Parts without criteria are left
 * alone. A part inside a hierarchy that references any identity being removed is skipped and
 * recorded. ElementRemoveResults reports the base class's removed locations as Success and the
 * skipped hierarchy locations as NoReplacementMadeBecauseOfHierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class RemoveReportElementAction : RemoveReportDefinitionAction
    {
        private readonly DataInstance dataInstance;
        private readonly IEnumerable<ReportElementIdentity> elementsToRemove;
        private readonly Document document;
        private readonly IWorkbookClient workbookClient;
        private readonly string bookName;
        /// <summary>
        /// Filled only by RemoveInternal when a hierarchy part blocks removal; read through
        /// ElementRemoveResults.
        /// </summary>
        private readonly List<Locations.Location> hierachyLocations = new List<Locations.Location>();

        /// <summary>
        /// Incremented once per identity removed, not once per part: a part that loses two
        /// identities adds 2.
        /// </summary>
        public int AffectedReportPartsCount { get; private set; }
        public IEnumerable<ReportPartReplaceResult> ElementRemoveResults
        {
            get
            {
                // Built lazily on each read from the deferred Select and Concat, so it reflects
                // the state at enumeration time.
                return RemovedElementLocations.Select(location => new ReportPartReplaceResult(ReplaceResult.Success, location))
                    .Concat(hierachyLocations.Select(l => new ReportPartReplaceResult(ReplaceResult.NoReplacementMadeBecauseOfHierarchy, l)));
            }
        }

        /// <summary>
        /// Both constructors validate alike; they differ only in whether the base receives location
        /// infos or already resolved locations.
        /// </summary>
        public RemoveReportElementAction(DocumentManager documentManager, Document document, Locations.ILocationManager locationManager, IEnumerable<Locations.ILocationInfo> locationInfos,
            DataInstance dataInstance, IEnumerable<ReportElementIdentity> elementsToRemove, IWorkbookClient workbookClient) : base(documentManager, document, locationManager, locationInfos)
        {
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));

            // An empty identity list is rejected up front, since RemoveInternal would otherwise
            // remove nothing from any part.
            if (elementsToRemove.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementsToRemove));
            }

            this.elementsToRemove = elementsToRemove;
            this.document = document;
            bookName = workbookClient.FullName;
        }

        public RemoveReportElementAction(DocumentManager documentManager, Document document, Locations.ILocationManager locationManager, IEnumerable<Locations.Location> locations,
            DataInstance dataInstance, IEnumerable<ReportElementIdentity> elementsToRemove, IWorkbookClient workbookClient) : base(documentManager, document, locationManager, locations)
        {
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));

            if (elementsToRemove.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementsToRemove));
            }

            this.elementsToRemove = elementsToRemove;
            this.document = document;
            bookName = workbookClient.FullName;
        }

        protected override bool RemoveInternal(ReportPart part, Locations.Location location)
        {
            TimingEventSource.Log.EventStarted(EventType.RemoveReportElementAction, string.Empty);

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Labels and other parts without criteria are not this action's concern; false means
            // nothing was removed here.
            if (!part.HasCriteria)
            {
                return false;
            }

            // The sheet is taken from the location itself, so locations on several sheets of the
            // document are handled.
            var innerSheet = document.GetSheet(LocationHelper.GetSheetInfo(location).SheetKey);
            ReportSheetDefinition definition = innerSheet.GetDefinition<ReportSheetDefinition>();
            // One matching identity is enough to leave the whole hierarchy part untouched; its
            // location is recorded and the part counts as not removed.
            if (definition.HasHierarchies && definition.IsPartInHierarchy(location) && part.Criteria.GetElementIdentities(dataInstance).Any(e => elementsToRemove.Contains(e)))
            {
                hierachyLocations.Add(location);
                return false;
            }

            bool removedAny = false;
            // Each identity is tried in turn; RemoveElementIdentity returns false for an identity
            // the criteria do not contain.
            foreach (ReportElementIdentity id in elementsToRemove)
            {
                if (part.Criteria.RemoveElementIdentity(dataInstance, id))
                {
                    removedAny = true;
                    AffectedReportPartsCount++;

                    // When the last element set is gone, the part's content is cleared and the
                    // remaining identities are not tried, as there is nothing left to remove from.
                    if (!part.Criteria.HasElementSets)
                    {
                        part.Content = null;

                        break;
                    }
                }
            }
            TimingEventSource.Log.EventCompleted(EventType.RemoveReportElementAction, string.Empty);

            // True when at least one identity was removed from this part.
            return removedAny;
        }
    }
}
