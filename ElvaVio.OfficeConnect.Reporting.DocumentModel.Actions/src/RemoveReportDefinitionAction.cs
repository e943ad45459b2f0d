namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DocumentModel = ElvaVio.OfficeConnect.DocumentModel;

    /// <summary>
    /// Action to clear a collection of report parts.
    /// </summary>
    public abstract class RemoveReportDefinitionAction : ReversibleAction
    {
        /// <summary>
        /// A single shared empty sequence is returned for sheets with no removed content.
        /// </summary>
        private static readonly IEnumerable<Location> emptyLocations = Enumerable.Empty<Location>();

        /// <summary>
        /// Locations whose content was actually cleared, keyed by sheet id. A sheet appears as a
        /// key only if at least one of its parts lost content.
        /// </summary>
        private readonly Dictionary<Guid, List<Location>> removedContentLocations = new Dictionary<Guid, List<Location>>();
        /// <summary>
        /// Locations where RemoveInternal reported a change, whether or not content was cleared.
        /// </summary>
        private readonly List<Location> elementRemovedLocations = new List<Location>();
        private readonly DocumentManager documentManager;
        private readonly DocumentModel.Document document;
        private readonly ILocationManager locationManager;
        private readonly IEnumerable<Location> locations;

        /// <summary>
        /// Gets the locations whose content was removed.
        /// </summary>
        public IEnumerable<Location> RemovedContentLocations
        {
            // Flattened across all sheets in no particular sheet order. It stays empty until the
            // action has executed.
            get { return this.removedContentLocations.Values.SelectMany(l => l); }
        }

        /// <summary>
        /// Gets the collection of sheets which are affected.
        /// </summary>
        public IEnumerable<Guid> AffectedSheets => this.removedContentLocations.Keys;

        /// <summary>
        /// Gets the locations whose elements were removed.
        /// </summary>
        public IEnumerable<Location> RemovedElementLocations => this.elementRemovedLocations;

        /// <summary>
        /// Gets a value indicating whether sheet changed events are suppressed.
        /// </summary>
        protected bool SheetChangedEventsAreSuppressed { get; }

        /// <summary>
        /// Gets the removed locations for a specified sheet.
        /// </summary>
        /// <param name="sheetId">The sheet Id.</param>
        /// <returns>The collection of locations.</returns>
        public IEnumerable<Location> GetRemovedLocations(Guid sheetId) => this.removedContentLocations.TryGetValue(sheetId, out List<Location> locations) ? locations.AsReadOnly() : emptyLocations;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportDefinitionAction"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locationsInfo">The location information.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager"/> is null.
        /// or.
        /// Argument <paramref name="document"/> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locationsInfo"/> is null or empty.</exception>
        protected RemoveReportDefinitionAction(DocumentManager documentManager, DocumentModel.Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locationsInfo)
            : this(documentManager, document, locationManager, locationManager?.GetLocations(locationsInfo))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportDefinitionAction"/> class with option to suppress sheetChanged events.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locationsInfo">The location information.</param>
        /// <param name="suppressSheetChangedEvents">Indicates whether sheet changed events should be suppressed.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager"/> is null.
        /// or.
        /// Argument <paramref name="document"/> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locationsInfo"/> is null or empty.</exception>
        protected RemoveReportDefinitionAction(DocumentManager documentManager, DocumentModel.Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locationsInfo, bool suppressSheetChangedEvents)
            : this(documentManager, document, locationManager, locationManager?.GetLocations(locationsInfo))
        {
            // The chained constructor runs first, so the argument checks still apply before this
            // flag is set.
            this.SheetChangedEventsAreSuppressed = suppressSheetChangedEvents;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportDefinitionAction"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The locations.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager"/> is null.
        /// or.
        /// Argument <paramref name="document"/> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations"/> is null or empty.</exception>
        protected RemoveReportDefinitionAction(DocumentManager documentManager, DocumentModel.Document document, ILocationManager locationManager, IEnumerable<Location> locations)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));

            // A null location manager has already thrown above. A null or empty resolved location
            // list throws here, including when the location infos resolve to nothing.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            this.locations = locations;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportDefinitionAction"/> class with option to suppress sheetChanged events.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The locations.</param>
        /// <param name="suppressSheetChangedEvents">Indicates whether sheet changed events should be suppressed.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager"/> is null.
        /// or.
        /// Argument <paramref name="document"/> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations"/> is null or empty.</exception>
        protected RemoveReportDefinitionAction(DocumentManager documentManager, DocumentModel.Document document, ILocationManager locationManager, IEnumerable<Location> locations, bool suppressSheetChangedEvents)
            : this(documentManager, document, locationManager, locations)
        {
            this.SheetChangedEventsAreSuppressed = suppressSheetChangedEvents;
        }

        /// <summary>
        /// Performs the main part of this action.
        /// </summary>
        /// <returns>The result of this action.</returns>
        protected override ActionResult ExecuteInternal()
        {
            // The completed event below is skipped if anything in between throws, so the timing
            // pair only closes on success.
            TimingEventSource.Log.EventStarted(EventType.ClickRemove, string.Empty);
            // Set once any part changes and never reset. Later sheets in the loop therefore raise
            // the changed event even when nothing on them changed.
            bool refreshRequired = false;
            // Accumulated across all sheets. Each sheet's event receives the list built so far,
            // which includes earlier sheets' locations.
            List<Location> locationsToRemoveFromLocationManager = new List<Location>();
            // Locations are grouped per sheet so that each sheet's definition is fetched once.
            // Sheets that are missing or have no report definition are skipped silently.
            foreach (var locationsBySheetGroup in this.locations.GroupBy(l => l.GetSheetInfo().SheetKey))
            {
                DocumentModel.Sheet sheet = this.document.GetSheet(locationsBySheetGroup.Key);
                ReportSheetDefinition sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition != null)
                {
                    foreach (Location location in locationsBySheetGroup)
                    {
                        ReportPart part = sheetDefinition.GetPart(location);
                        if (part != null)
                        {
                            // Content is captured before removal because RemoveInternal may clear
                            // it. Only a non-null to null transition counts as content removal.
                            var hadContent = part.Content != null;
                            if (this.RemoveInternal(part, location))
                            {
                                this.elementRemovedLocations.Add(location);
                                refreshRequired = true;
                                if (hadContent && part.Content == null)
                                {
                                    if (this.removedContentLocations.TryGetValue(sheet.Id, out List<Location> removedLocations))
                                    {
                                        removedLocations.Add(location);
                                    }
                                    else
                                    {
                                        removedLocations = new List<Location>();
                                        removedLocations.Add(location);
                                        this.removedContentLocations.Add(sheet.Id, removedLocations);
                                    }
                                }

                                // ensure that the location is now completely empty
                                if (part.IsEmpty && sheetDefinition.RemovePart(location))
                                {
                                    locationsToRemoveFromLocationManager.Add(location);
                                }
                            }
                        }
                    }

                    // One event is raised per sheet, after all its locations have been processed,
                    // rather than one per part.
                    if (refreshRequired && !this.SheetChangedEventsAreSuppressed)
                    {
                        this.documentManager.OnSheetChanged(
                            this,
                            new ReportDefinitionChangedEventArgs(
                                sheet,
                                this.document,
                                ReportDefinitionChangeType.Removed,
                                locationsToRemoveFromLocationManager));
                    }
                }
            }

            // Locations are released once, after every sheet has been notified, so listeners still
            // see them registered during their event.
            if (locationsToRemoveFromLocationManager.Count > 0)
            {
                this.locationManager.RemoveLocations(locationsToRemoveFromLocationManager);
            }

            TimingEventSource.Log.EventCompleted(EventType.ClickRemove, string.Empty);

            return ActionResult.Success;
        }

        /// <summary>
        /// Internal method that handles the actual removal of entries from document model.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="location">The location.</param>
        /// <returns>true if part had related data, false otherwise.</returns>
        protected abstract bool RemoveInternal(ReportPart part, Location location);
    }
}
