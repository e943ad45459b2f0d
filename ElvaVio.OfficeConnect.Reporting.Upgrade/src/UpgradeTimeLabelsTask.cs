/*
 * Converts time and context element name parts of dynamic labels into element label definitions;
 * it is exported as an upgrade task for document version 9. Update returns no results unless the
 * session's data adapter id is 2. Otherwise it walks the nugget folio caches of each design sheet.
 * Each label part with no LabelDefinition that names a time or context element gets a
 * ReportElementLabelDefinition for the matching planning element type. It also gets the
 * DynamicLabelDefinition part type, text built from that type, and an empty key. All other parts
 * stay as they were.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.Reporting.DataAdapter.AP;
    using AM = Jalvono.MAX.Common.Data;
    using AMD = Jalvono.MAX.Crossfire.Data.Document;

    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeTimeLabelsTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion {
        public int AppliesToVersion => 9;


        public int? AppliesToRevision => null;


        /// <summary>
        /// Unlike the calendar and suppression tasks, this task reads dataSession, so a null
        /// session is rejected as well.
        /// </summary>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession) {
            if (document == null) {
                throw new ArgumentNullException(nameof(document));
            }
            if (dataSession == null) {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // The adapter check runs before the document type check. For any other adapter, even a
            // non-Excel document returns no results instead of throwing.
            if (dataSession.DataInstance.DataAdapterId != 2) {
                return Enumerable.Empty<UpgradeResult>();
            }

            var documentData = document as AMD.ExcelDocumentData;
            if (documentData == null) {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating calendar for {documentData.MyFolioProperties.Name} (version {this.AppliesToVersion})."));

            UpgradeLabels(documentData);

            return Enumerable.Empty<UpgradeResult>();
        }


        private static void UpgradeLabels(AMD.ExcelDocumentData documentData) {
            foreach (AMD.WorksheetInfo sheetInfo in documentData.DesignSheets) {
                foreach (AM.NuggetFolioCache cache in sheetInfo.GetAllNfcs()) {
                    UpgradeLabels(cache);
                }
            }
        }


        private static void UpgradeLabels(AM.NuggetFolioCache nuggetFolioCache) {
            // The null-conditional access skips a cache that has no dynamic label definition or no
            // lines.
            var lines = nuggetFolioCache.MyDynamicLabelDefinition?.LabelDefinitionLines;
            if (lines == null) {
                return;
            }

            foreach (AM.LabelDefinitions.DynamicLabelDefinition.LabelDefinitionLine lineDef in lines) {
                // Parts that already hold a LabelDefinition are filtered out, so a part converted
                // here is not converted again if the task runs a second time.
                var toReplace = lineDef.ListLabelParts.Where(p => p.LabelDefinition == null);

                foreach (AM.LabelDefinitions.LabelDefinitionPart part in toReplace) {

                    PlanningElementType elementType = null;
                    switch (part.PartType) {
                        case AM.LabelDefinitions.LabelDefinitionPart.PartTypeCode.TimeElementName:
                            elementType = PlanningElementType.TimeElementType;
                            break;

                        case AM.LabelDefinitions.LabelDefinitionPart.PartTypeCode.ContextElementName:
                            elementType = PlanningElementType.ContextElementType;
                            break;

                        default:
                            // The continue moves on to the next part, so parts of any other type
                            // keep their type, text and key.
                            continue;
                    }

                    // The new definition refers to the chosen planning element type by its Id.
                    part.LabelDefinition = new ReportElementLabelDefinition(0, 2, elementType.Id);

                    part.PartType = AM.LabelDefinitions.LabelDefinitionPart.PartTypeCode.DynamicLabelDefinition;
                    // The text comes from the Strings.LabelText resource, the element type's name
                    // and its label display name for index 0. Because it is formatted with the
                    // current culture, the stored text depends on the culture the upgrade runs
                    // under.
                    part.Text = string.Format(CultureInfo.CurrentCulture, Strings.LabelText, elementType.Name, elementType.GetLabelDisplayName(0));
                    part.MyKeyTypeKey = AM.KeyTypeKey.Empty;
                }
            }
        }
    }
}
