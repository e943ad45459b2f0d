namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using System;
    using System.Collections.Generic;
    using document = ElvaVio.OfficeConnect.DocumentModel;

    /// <summary>
    /// Action to clear a collection of report parts.
    /// </summary>
    public class RemoveReportPartsAction : RemoveReportDefinitionAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportPartsAction"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document instance.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The location identifiers to be cleared.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager" /> is null.
        /// or.
        /// Argument <paramref name="document" /> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations" /> is null or empty.</exception>
        public RemoveReportPartsAction(DocumentManager documentManager, document.Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locations)
            : base(documentManager, document, locationManager, locations)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportPartsAction"/> class with option to suppress sheetChanged events.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document instance.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The location identifiers to be cleared.</param>
        /// <param name="suppressSheetChangedEvents">Indicates whether sheet changed events should be suppressed.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager" /> is null.
        /// or.
        /// Argument <paramref name="document" /> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations" /> is null or empty.</exception>
        public RemoveReportPartsAction(DocumentManager documentManager, document.Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locations, bool suppressSheetChangedEvents)
            : base(documentManager, document, locationManager, locations, suppressSheetChangedEvents)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportPartsAction"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document instance.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The locations to be cleared.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager" /> is null.
        /// or.
        /// Argument <paramref name="document" /> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations" /> is null or empty.</exception>
        public RemoveReportPartsAction(DocumentManager documentManager, document.Document document, ILocationManager locationManager, IEnumerable<Location> locations)
            : base(documentManager, document, locationManager, locations)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportPartsAction"/> class with option to suppress sheetChanged events.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document instance.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The locations to be cleared.</param>
        /// <param name="suppressSheetChangedEvents">Indicates whether sheet changed events should be suppressed.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager" /> is null.
        /// or.
        /// Argument <paramref name="document" /> is null.
        /// or.
        /// Argument <paramref name="locationManager"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations" /> is null or empty.</exception>
        public RemoveReportPartsAction(DocumentManager documentManager, document.Document document, ILocationManager locationManager, IEnumerable<Location> locations, bool suppressSheetChangedEvents)
            : base(documentManager, document, locationManager, locations, suppressSheetChangedEvents)
        {
        }

        /// <summary>
        /// Internal method that handles the actual removal of entries from document model.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="location">The location.</param>
        /// <returns>true if part had related data, false otherwise.</returns>
        protected override bool RemoveInternal(ReportPart part, Location location)
        {
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Clearing the suppression locations and the three nullable suppression flags together
            // with the content lets the part become empty, so the base class can remove it and
            // release its location.
            part.Suppressions.ClearSuppressionLocations();
            part.Suppressions.SuppressNull = null;
            part.Suppressions.SuppressRounding = null;
            part.Suppressions.SuppressZero = null;
            part.Content = null;
            // This always reports a change, even for a part that already had no content. Every
            // processed location is therefore counted as removed and forces a refresh.
            return true;
        }
    }
}
