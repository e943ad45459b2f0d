/*
 * Upgrade step for version 8 documents that rewrites parameter-style parts of dynamic labels as
 * report element labels on the level element type, only for Adaptive Planning data sessions.
 * Update checks its inputs, returns early for any other data adapter, and then visits every node
 * on every design sheet. UpgradeLabels rewrites each node's label parts in place. A rewritten part
 * gets the REPORT_ELEMENT part type, display text built from the element type and its label
 * display name, and a definition for either the name label or the short name label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.LabelDefinitions;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ReportingDataAdapter = ElvaVio.Reporting.DataAdapter;
using ReportingDataAdapterAP = ElvaVio.Reporting.DataAdapter.AP;
using ReportingCommon = ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeParameterLabelsTask : ILegacyDocumentUpgradeTask
    {
        public int AppliesToVersion => 8;

        public int? AppliesToRevision => null;

        public IEnumerable<UpgradeResult> Update(DocumentModel.IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // The adapter check runs before the document type check, so a session for any other
            // adapter returns no results even when the document is of the wrong type.
            if (dataSession.DataInstance.DataAdapterId != (int)ReportingDataAdapter.DataAdapterType.AdaptivePlanning)
            {
                return Enumerable.Empty<UpgradeResult>();
            }

            var documentData = document as ExcelDocumentData;

            if (documentData == null)
            {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            Logger.WriteInformation(FormattableString.Invariant(
                $"Updating parameter labels for {documentData.MyFolioProperties.Name} (version {AppliesToVersion})."));

            UpgradeParameterLabels(documentData);

            return new List<UpgradeResult>();
        }

        private static void UpgradeParameterLabels(ExcelDocumentData documentData)
        {
            foreach (var sheetInfo in documentData.DesignSheets)
            {
                foreach (var nfc in sheetInfo.GetAllNfcs())
                {
                    UpgradeLabels(nfc);
                }
            }
        }

        private static void UpgradeLabels(NuggetFolioCache nuggetFolioCache)
        {
            // Nodes with no dynamic label, or whose label has no lines, have nothing to convert.
            if (nuggetFolioCache.MyDynamicLabelDefinition == null ||
                nuggetFolioCache.MyDynamicLabelDefinition.LabelDefinitionLines == null)
            {
                return;
            }

            // Every converted part targets this level element type, and both local functions below
            // capture it.
            var elementType = ReportingDataAdapterAP.PlanningElementType.LevelElementType;

            foreach (var line in nuggetFolioCache.MyDynamicLabelDefinition.LabelDefinitionLines)
            {
                foreach (var part in line.ListLabelParts)
                {
                    // A parameter part with no definition, or with a name definition, becomes a
                    // name part. A short name definition makes it a short name part. Any other
                    // definition is left as it is.
                    if (part.PartType == LabelDefinitionPart.PartTypeCode.PARAMETER)
                    {
                        if (part.LabelDefinition == null)
                        {
                            SetNamePart(part);
                            continue;
                        }

                        switch (part.LabelDefinition.Id)
                        {
                            case (int)ReportingDataAdapter.ReportElementLabel.Name:
                                SetNamePart(part);
                                continue;
                            case (int)ReportingDataAdapter.ReportElementLabel.ShortName:
                                SetShortNamePart(part);
                                continue;
                            default:
                                continue;
                        }
                    }
                    else if (part.LabelDefinition == null &&
                             part.PartType == LabelDefinitionPart.PartTypeCode.REPORT)
                    {
                        // Only report parts with no definition reach here. Header level,
                        // generations and level label text become name parts, entity becomes a
                        // short name part, and other display types are left unchanged.
                        switch (part.MyDisplayTypeCode)
                        {
                            case LabelDefinitionPart.DisplayTypeCode.HEADERLEVEL:
                            case LabelDefinitionPart.DisplayTypeCode.GENERATIONS:
                            case LabelDefinitionPart.DisplayTypeCode.LEVEL_LABEL_TEXT:
                                SetNamePart(part);
                                continue;
                            case LabelDefinitionPart.DisplayTypeCode.ENTITY:
                                SetShortNamePart(part);
                                // Here break and continue have the same effect, because nothing
                                // after this switch in the loop body runs; the local functions
                                // below are only declared there.
                                break;
                        }
                    }

                    // Each call overwrites the part's type, text and definition in place, so a
                    // converted part no longer matches the PARAMETER or definition-less REPORT
                    // checks above.
                    void SetNamePart(LabelDefinitionPart labelPart)
                    {
                        labelPart.PartType = LabelDefinitionPart.PartTypeCode.REPORT_ELEMENT;
                        // The text fills the LabelText resource with the element type's name and
                        // the display name of its name label, formatted with the current culture.
                        labelPart.Text = string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.LabelText,
                            elementType.Name,
                            elementType.GetLabelDisplayName(ReportingDataAdapter.ReportElementLabel.Name));
                        // The definition pairs the name label with the string value type and the
                        // level element type's id.
                        labelPart.LabelDefinition = new ReportingDataAdapter.ReportElementLabelDefinition(
                            ReportingDataAdapter.ReportElementLabel.Name,
                            (int)ReportingDataAdapter.ReportElementLabelValueType.String,
                            elementType.Id);
                    }

                    // Works like SetNamePart but uses the short name label for both the display
                    // text and the definition.
                    void SetShortNamePart(LabelDefinitionPart labelPart)
                    {
                        labelPart.PartType = LabelDefinitionPart.PartTypeCode.REPORT_ELEMENT;
                        labelPart.Text = string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.LabelText,
                            elementType.Name,
                            elementType.GetLabelDisplayName(ReportingDataAdapter.ReportElementLabel.ShortName));
                        labelPart.LabelDefinition = new ReportingDataAdapter.ReportElementLabelDefinition(
                            ReportingDataAdapter.ReportElementLabel.ShortName,
                            (int)ReportingDataAdapter.ReportElementLabelValueType.String,
                            elementType.Id);
                    }
                }
            }
        }
    }
}
