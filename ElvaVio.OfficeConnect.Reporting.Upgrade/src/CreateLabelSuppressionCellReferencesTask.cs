/*
 * Upgrade step that moves label-suppression locations onto new cell-reference locations. Update
 * visits each sheet that has report parts and picks the parts holding at least one suppression
 * location. For each such part it converts every old suppression location through
 * CellReferenceLocationHelper and creates the new locations in one batch. It then replaces the
 * part's suppression locations with the created ones. InitializeLocationMap is called once before
 * the sheets are walked.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class CreateLabelSuppressionCellReferencesTask : IDocumentContainerUpgradeTask
    {
        #region IDocumentContainerUpgradeTask Members

        /// <inheritdoc />
        public int AppliesToVersion => 2;

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, Document document)
        {
            if(workbookClient == null)
                throw new ArgumentNullException(nameof(workbookClient));
            if(document == null)
                throw new ArgumentNullException(nameof(document));

            string bookName = workbookClient.FullName;

            workbookClient.InitializeLocationMap();

            foreach(Sheet sheet in document.Sheets)
            {
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                IEnumerable<ReportPart> parts = sheetDefinition?.GetParts();
                if(parts.IsNullOrEmpty())
                    continue; //nothing to update, move on.

                var partsWithSuppressions = parts.Where(r => r.Suppressions.SuppressionLocations.Count > 0);

                foreach(ReportPart part in partsWithSuppressions)
                {
                    // The correlation id is Guid.Empty because results are never matched back one
                    // by one. The part's whole suppression list is replaced by the whole result
                    // list.
                    var newLocations = workbookClient.LocationManager.CreateLocations(part.Suppressions.SuppressionLocations.Select(r => new CreateLocationArguments(CellReferenceLocationHelper.GetCellReferenceLocationInfo(r.LocationInfo, sheet.Id, bookName), Guid.Empty))).Select(r => r.Location);

                    // If no location was created, the part keeps its old suppression locations.
                    // Otherwise the old ones are cleared before the new ones are added, so they do
                    // not pile up.
                    if(newLocations.Any())
                    {
                        part.Suppressions.ClearSuppressionLocations();
                        part.Suppressions.AddSuppressionLocations(newLocations);
                    }
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }

        #endregion
    }
}
