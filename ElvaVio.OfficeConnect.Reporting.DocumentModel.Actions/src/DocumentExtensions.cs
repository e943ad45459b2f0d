namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    public static class DocumentExtensions
    {
        /// <summary>
        /// Determines whether the document has one or more report sheet definitions.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>true, if the document has one or more report sheet definitions.</returns>
        public static bool HasReportSheetDefinition(this Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));

            return document.Sheets.Any(s => s.GetDefinition<ReportSheetDefinition>() != null);
        }

        /// <summary>
        /// Gets the reporting sheet.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <returns>The reporting sheet, or null if it was not found.</returns>
        public static Sheet GetOrCreateReportingSheet(this Document document, IWorksheetClient worksheetClient, DocumentManager documentManager)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (worksheetClient == null) throw new ArgumentNullException(nameof(worksheetClient));
            if (documentManager == null) throw new ArgumentNullException(nameof(documentManager));

            Sheet sheet;

            // A sheet that isn't yet a reporting sheet gets a new document sheet, whose id is
            // written back to the worksheet, and an empty report definition.
            if (!worksheetClient.IsReportingSheet)
            {
                sheet = document.AddSheet(worksheetClient.SheetName);
                worksheetClient.SetSheetId(sheet.Id);
                sheet.AddDefinition(new ReportSheetDefinition());

                documentManager.OnDocumentChanged(documentManager, new DocumentChangedEventArgs(document, sheet, DocumentChangeType.SheetsAdded));
            }
            else
            {
                // A reporting sheet is expected to already exist in the document; a null sheet
                // here throws on the next call.
                sheet = document.GetSheet(worksheetClient.GetSheetId());
                if (sheet.GetOrCreateReportSheetDefinition() == null)
                {
                    sheet.AddDefinition(new ReportSheetDefinition());
                }
            }

            return sheet;
        }

        /// <summary>
        /// Gets the report sheet definition.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <returns>The ReportSheetDefinition object, or null if it was not found.</returns>
        public static ReportSheetDefinition GetReportSheetDefinition(this Document document, IWorksheetClient worksheetClient)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (worksheetClient == null) throw new ArgumentNullException(nameof(worksheetClient));

            return document.GetReportSheetDefinition(worksheetClient.GetSheetId());
        }

        /// <summary>
        /// Gets the report sheet definition.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The ReportSheetDefinition object, or null if it was not found.</returns>
        public static ReportSheetDefinition GetReportSheetDefinition(this Document document, Guid sheetId)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));

            // An empty id means the worksheet has no reporting sheet, so the lookup is skipped.
            if (sheetId != Guid.Empty)
            {
                var sheet = document.GetSheet(sheetId);

                if (sheet != null)
                {
                    return sheet.GetDefinition<ReportSheetDefinition>();
                }
            }

            return null;
        }

        public static Identity GetFirstDataInstanceIdentity(this Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));

            // Only the first element set counts: document-level criteria come first, followed by
            // sheets in order.
            var elementSet = document.GetAllElementSets().FirstOrDefault();

            return elementSet?.InstanceIdentity;
        }

        public static int? GetFirstAdapterId(this Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));

            var elementSet = document.GetAllElementSets().FirstOrDefault();

            return elementSet?.AdapterId;
        }

        public static DataInstance FindDataInstance(this Document document, IEnumerable<DataInstance> instances)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (instances == null) throw new ArgumentNullException(nameof(instances));

            var instanceIdentity = document.GetFirstDataInstanceIdentity();

            // Searches depth first through nested child instances and returns the first whose id
            // matches.
            DataInstance FindDataInstance(IEnumerable<DataInstance> internalInstances)
            {
                foreach (var instance in internalInstances)
                {
                    if (instance.Id.Equals(instanceIdentity))
                    {
                        return instance;
                    }

                    var match = FindDataInstance(instance.Children);

                    if (match != null)
                    {
                        return match;
                    }
                }

                return null;
            }

            // A document with no element sets has no instance identity, so the search is skipped
            // and null is returned.
            return instanceIdentity == null ? null : FindDataInstance(instances);
        }

        public static void UpdateDataInstanceIdentity(this Document document, Identity instanceIdentity)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (instanceIdentity == null) throw new ArgumentNullException(nameof(instanceIdentity));

            // Every element set in the document and on all its sheets is retargeted to the given
            // instance, and then every group is too.
            foreach (var elementSet in document.GetAllElementSets())
            {
                if (!elementSet.InstanceIdentity.Equals(instanceIdentity))
                {
                    elementSet.InstanceIdentity = instanceIdentity;
                }
            }

            document.UpdateInstanceIdentityForAllGroups(instanceIdentity);
        }

        /// <summary>
        /// Checks if the document has ever been saved having report groups.
        /// </summary>
        /// <param name="document">Document to check.</param>
        /// <returns>True if the document has been previously used with report groups.</returns>
        public static bool HasReportGroups(this Document document)
        {
            // This method refers to a document having report groups. "HasGroups" refers to the report instance.
            if (document == null) return false;

            var hasGroups = document.GetDefinition<ReportDocumentDefinition>()?.HasGroups;

            // A missing definition or a null HasGroups counts as false.
            return hasGroups == true;
        }

        private static IEnumerable<ReportElementSet> GetAllElementSets(this Document document)
        {
            // A document without a report definition or criteria still contributes the element
            // sets of its sheets.
            IEnumerable<ReportElementSet> documentLevelCriteria = document.GetDefinition<ReportDocumentDefinition>()?.Criteria?.ElementSets ?? Enumerable.Empty<ReportElementSet>();

            return documentLevelCriteria.Concat(document.Sheets.SelectMany(s => s.GetAllElementSets()));
        }
    }
}
