/*
 * Upgrade step for version 10 documents that replaces each design-sheet node's dynamic label
 * definition with a ReportLabel and then sets the old definition to null. A label with no dynamic
 * parts keeps only its definition code. Otherwise GetTokenizedText turns the label's lines into
 * one text with numbered placeholders, and GetLabelDefinition maps each dynamic part to a new
 * label definition. Report-type parts that name a system value go through GetNewSystemLabel, and
 * parts without a counterpart map to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.LabelDefinitions;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ReportingDataAdapter = ElvaVio.Reporting.DataAdapter;
using ReportingDataAdapterAP = ElvaVio.Reporting.DataAdapter.AP;
using ReportingCommon = ElvaVio.Reporting.Common;
using OfficeConnectReportingDocumentModel = ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeLabelsTask : ILegacyDocumentUpgradeTask
    {
        public int AppliesToVersion => 10;

        public int? AppliesToRevision => null;

        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Only ExcelDocumentData exposes the design sheets walked below, so any other
            // IReportDocument is rejected.
            var documentData = document as ExcelDocumentData;

            if (documentData == null)
            {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            foreach (var sheetInfo in documentData.DesignSheets)
            {
                foreach (var nfc in sheetInfo.GetAllNfcs())
                {
                    if (nfc.MyDynamicLabelDefinition != null)
                    {
                        var dynamicParts = nfc.MyDynamicLabelDefinition?.DynamicParts;

                        // Example: a label with no dynamic parts becomes ReportLabel(code). A line
                        // made of text "Total " followed by an element part gives the text "Total
                        // {0}" plus one mapped definition for each dynamic part.
                        nfc.Label = dynamicParts.IsNullOrEmpty()
                            ? new ReportLabel(nfc.MyDynamicLabelDefinition.DefinitionCode)
                            : new ReportLabel(GetTokenizedText(nfc.MyDynamicLabelDefinition), dynamicParts.Select(GetLabelDefinition));

                        nfc.MyDynamicLabelDefinition = null;
                    }
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }

        /// <summary>
        /// Element parts keep their existing definition. Report parts become a system label
        /// definition when GetNewSystemLabel finds a match. Every other part type, and any
        /// unmatched report part, gives null.
        /// </summary>
        private static ReportingCommon.LabelDefinition GetLabelDefinition(LabelDefinitionPart oldPart)
        {
            switch (oldPart.PartType)
            {
                case LabelDefinitionPart.PartTypeCode.REPORT_ELEMENT:
                    return oldPart.LabelDefinition;
                case LabelDefinitionPart.PartTypeCode.REPORT:
                    var newSystemLabel = GetNewSystemLabel(oldPart.MyDisplayTypeCode);

                    return newSystemLabel.HasValue ? new SystemLabelDefinition(newSystemLabel.Value) : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lines are joined with line breaks, and literal text has its braces doubled. Each element
        /// or report part adds the next numbered placeholder, and other part types add nothing.
        /// Example: a first line made of text "Sales {Q1} " and an element part, then a second line
        /// holding one report part, gives "Sales {{Q1}} {0}", a line break, then "{1}".
        /// </summary>
        private static string GetTokenizedText(DynamicLabelDefinition label)
        {
            var labelTokenIndex = 0;
            var builder = new StringBuilder();
            var lineCount = 0;

            foreach (var line in label.LabelDefinitionLines)
            {
                // The expression lineCount++ > 0 is false only for the first line, so breaks go
                // between lines and never before the first.
                if (lineCount++ > 0)
                {
                    builder.AppendLine();
                }

                foreach (var part in line.ListLabelParts)
                {
                    switch (part.PartType)
                    {
                        case LabelDefinitionPart.PartTypeCode.TEXT:
                            // Doubling the braces keeps literal braces apart from placeholder
                            // markers; for example, "{x}" becomes "{{x}}".
                            builder.Append(part.Text.Replace("{", "{{").Replace("}", "}}"));
                            break;
                        case LabelDefinitionPart.PartTypeCode.REPORT_ELEMENT:
                        case LabelDefinitionPart.PartTypeCode.REPORT:
                            // The counter is not reset per line, so placeholder numbers keep
                            // rising across the whole label and stay unique within it.
                            builder.Append("{" + labelTokenIndex++.ToString(CultureInfo.InvariantCulture) + "}");
                            break;
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only the date, time, last-refresh and book name display types map to a system label.
        /// Every other type, including unlisted ones, returns null.
        /// </summary>
        private static SystemLabel? GetNewSystemLabel(
            LabelDefinitionPart.DisplayTypeCode oldSystemLabel)
        {
            switch (oldSystemLabel)
            {
                case LabelDefinitionPart.DisplayTypeCode.DATE:
                    return SystemLabel.SystemDate;
                case LabelDefinitionPart.DisplayTypeCode.TIME:
                    return SystemLabel.SystemTime;
                case LabelDefinitionPart.DisplayTypeCode.DATETIME:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.MONTHYEARTIMEUPDATED:
                    return SystemLabel.LastRefreshDate;
                case LabelDefinitionPart.DisplayTypeCode.USERTOKEN:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.FIRSTNAME:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.LASTNAME:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.NAME:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.EMAIL:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.COMPANY:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.COMPANY_NAME:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.BOOKNAME:
                    return SystemLabel.BookName;
                case LabelDefinitionPart.DisplayTypeCode.SHEETNAME:
                    return null; // no system label shows this
                case LabelDefinitionPart.DisplayTypeCode.INSTANCE_NAME:
                    return null; // no system label shows this
                default:
                    return null;
            }
        }
    }
}
