namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using System;
    using System.Collections.Generic;
    using DocumentModel = ElvaVio.OfficeConnect.DocumentModel;

    /// <summary>
    /// Action to clear the contents of a collection of report parts.
    /// </summary>
    public class RemoveReportPartContentsAction : RemoveReportDefinitionAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportPartContentsAction"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document instance.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The location identifiers to be cleared.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager" /> is null.
        /// or.
        /// Argument <paramref name="document" /> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations" /> is null or empty.</exception>
        public RemoveReportPartContentsAction(DocumentManager documentManager, DocumentModel.Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locations)
            : base(documentManager, document, locationManager, locations)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveReportPartContentsAction"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="document">The document instance.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The locations to be cleared.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument <paramref name="documentManager" /> is null.
        /// or.
        /// Argument <paramref name="document" /> is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument <paramref name="locations" /> is null or empty.</exception>
        public RemoveReportPartContentsAction(DocumentManager documentManager, DocumentModel.Document document, ILocationManager locationManager, IEnumerable<Location> locations)
            : base(documentManager, document, locationManager, locations)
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
            // The base class never passes null here. These checks guard direct callers.
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // A part with no content reports no change, so it is neither counted as removed nor
            // refreshed.
            if (part.Content == null)
            {
                return false;
            }

            // Only the content is cleared. Suppressions remain, so the part is usually not empty
            // and keeps its location in the sheet definition.
            part.Content = null;
            return true;
        }
    }
}
