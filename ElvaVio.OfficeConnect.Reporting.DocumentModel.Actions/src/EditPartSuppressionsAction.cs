/*
 * Copies the null, rounding and zero suppression flags, and optionally the suppression locations,
 * onto the report part at every given location of a worksheet, as a reversible action. Execution
 * first looks for the workbook's existing document, creating a reporting document only when there
 * is none. It then gets or creates the reporting sheet, resolves the logical locations through the
 * location manager and gets or creates a part for each. A sheet-changed event follows when the
 * document already existed, and a document-changed event otherwise, and Status moves from
 * Unexecuted to Executed.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class EditPartSuppressionsAction : ReversibleAction
    {
        #region members

        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        /// <summary>
        /// Used only when no document exists yet and a reporting document must be created.
        /// </summary>
        private readonly int adapterId;
        private readonly PartSuppressions partSuppressions;
        private readonly IEnumerable<ILocationInfo> locations;
        /// <summary>
        /// Like adapterId, used only when a new reporting document is created.
        /// </summary>
        private readonly DateTime reportDate;
        private readonly ILocationManager locationManager;
        private readonly IWorksheetClient worksheetClient;
        /// <summary>
        /// When false, only the three flags are copied and each part keeps its current suppression
        /// locations.
        /// </summary>
        private readonly bool editSuppressionLocations;

        #endregion

        #region constructor

        /// <summary>
        ///     Constructs an action to edit the suppressions for a part at a range of locations.
        ///     For ranges, the part for the top-left location is used.
        /// </summary>
        /// <param name="workbookClient">The workbook whose document is being edited.</param>
        /// <param name="worksheetClient">The worksheet whose parts are being edited.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="adapterId">The id of the data adapter.</param>
        /// <param name="partSuppressions">The part suppressions.</param>
        /// <param name="locations">The logical locations in the sheet.</param>
        /// <param name="reportDate">The report date value.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="editSuppressionLocations">Whether to change the part suppression locations.</param>
        public EditPartSuppressionsAction(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager, int adapterId, PartSuppressions partSuppressions, IEnumerable<ILocationInfo> locations, DateTime reportDate, ILocationManager locationManager, bool editSuppressionLocations)
        {
            this.Status = ReversibleActionStatus.Unexecuted;
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.adapterId = adapterId;
            this.partSuppressions = partSuppressions ?? throw new ArgumentNullException(nameof(partSuppressions));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.reportDate = reportDate;
            this.editSuppressionLocations = editSuppressionLocations;
        }

        #endregion

        #region protected override methods

        protected override ActionResult ExecuteInternal()
        {
            var document = GetOrCreateDocument(out var documentAlreadyCreated);
            var sheet = document.GetOrCreateReportingSheet(this.worksheetClient, this.documentManager);

            // The sheet must be obtained first because its id, which a newly added sheet only gets
            // here, is part of every location built from the logical locations.
            foreach (var location in this.locationManager.GetLocations(this.locations.Select(l => LocationHelper.GetLocationInfo(this.workbookClient.FullName, sheet.Id, l)), true))
            {
                // A location whose part can't be obtained ends the run with an exception instead
                // of being skipped.
                var part = sheet.GetOrCreateReportPart(location) ?? throw new InvalidOperationException("Couldn't retrieve part for location.");

                part.Suppressions.SuppressNull = partSuppressions.SuppressNull;
                part.Suppressions.SuppressRounding = partSuppressions.SuppressRounding;
                part.Suppressions.SuppressZero = partSuppressions.SuppressZero;

                if (editSuppressionLocations)
                {
                    // Clearing before adding replaces the list outright: a part with locations A
                    // and B given the set C ends with only C.
                    part.Suppressions.ClearSuppressionLocations();
                    part.Suppressions.AddSuppressionLocations(this.partSuppressions.SuppressionLocations);
                }
            }

            // An existing document gets a sheet-level change event, while a document created by
            // this run is announced through a document-level event.
            if (documentAlreadyCreated)
            {
                this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document));
            }
            else
            {
                this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, DocumentChangeType.PartToggled));
            }

            this.Status = ReversibleActionStatus.Executed;
            return new ActionResult(ActionEndState.Success);
        }

        /// <summary>
        /// documentAlreadyCreated is true only when a document was found by the workbook's document
        /// id; otherwise a reporting document is created, and a null result throws so callers never
        /// get null.
        /// </summary>
        private Document GetOrCreateDocument(out bool documentAlreadyCreated)
        {
            var document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());

            documentAlreadyCreated = document != null;

            if (!documentAlreadyCreated)
            {
                document = this.documentManager.GetOrCreateReportingDocument(this.workbookClient, this.reportDate, this.adapterId);
                if (document == null)
                {
                    throw new InvalidOperationException("Unable to get or create the Document");
                }
            }

            return document;
        }
        #endregion
    }
}
