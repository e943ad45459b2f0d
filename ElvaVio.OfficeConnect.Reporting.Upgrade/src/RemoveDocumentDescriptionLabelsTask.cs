namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
    using Jalvono.MAX.Crossfire.Data.Document;
    using LabelType = ElvaVio.Reporting.Common.LabelType;

    /// <summary>
    /// Removes Book Description labels from the document if they exist as an artifact of reports created in Office Connect before Dexterity 3.9
    /// </summary>
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class RemoveDocumentDescriptionLabelsTask : ILegacyDocumentUpgradeTask
    {
        /// <summary>
        /// System label id that marks a book description definition.
        /// </summary>
        const int SystemLabelBookDescription = 10;

        /// <summary>
        /// The document version this upgrade step applies to.
        /// </summary>
        public int AppliesToVersion => 20;

        /// <summary>
        /// The document revision this upgrade step applies to.
        /// Null if it applies to the entire document version.
        /// </summary>
        public int? AppliesToRevision => 0;

        /// <summary>
        /// Upgrades an excel document to type.
        /// </summary>
        /// <param name="document">The document to perform the upgrade steps on.</param>
        /// <param name="dataSession">The data session.</param>
        /// <returns>A list containing information about the upgrades performed</returns>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // The sheets are read from UpgradedDocument, so the step that builds the newer model
            // must have run first.
            ExcelDocumentData excelDocumentData = document as ExcelDocumentData ?? throw new ArgumentException("Invalid document type.", nameof(document));

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // Go through all reports and remove the offending labels.
            foreach (var reportSheet in excelDocumentData.UpgradedDocument.Sheets)
            {
                List<ReportPart> partsToRemove = new List<ReportPart>();
                var reportDefinition = reportSheet.GetDefinition<ReportSheetDefinition>();

                // Parts that contain a null definition are matched as well, so those are removed
                // together with the book descriptions.
                foreach (var part in (from rp in reportDefinition.GetParts()
                                      let rl = rp.Content as ReportLabel
                                      where rl != null && rl.LabelDefinitions.Any(ld => ld == null || (ld.Id == SystemLabelBookDescription && ld.LabelType == LabelType.System))
                                      select rp))
                {
                    var label = part.Content as ReportLabel;
                    var upgradedLabel = RemoveBookDescriptionFromLabel(label);
                    if (upgradedLabel != null)
                    {
                        reportDefinition.UpdateOrCreatePart(part.Location, upgradedLabel);
                    }
                    else
                    {
                        // An emptied part that still has suppressions is kept so that its
                        // suppressions are not lost.
                        part.Content = null;
                        if (!part.Suppressions.HasSuppressions)
                        {
                            partsToRemove.Add(part);
                        }
                    }
                }

                // Parts are removed only after the query has been fully walked, so the part
                // collection is not changed while it is being enumerated.
                foreach (var part in partsToRemove)
                {
                    reportDefinition.RemovePart(part.Location);
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }

        /// <summary>
        /// Removes the Book Description from the label and removes the LabelDefinition
        /// </summary>
        /// <param name="existingLabel">The original label and label definition</param>
        /// <returns>A new report label with the correct tokenized text and label definition</returns>
        /// <remarks>Removes any label definitions that have a value of null or are Book Descriptions</remarks>
        private static ReportLabel RemoveBookDescriptionFromLabel(ReportLabel existingLabel)
        {
            List<LabelDefinition> definitions = new List<LabelDefinition>();
            var tokenizedString = existingLabel.TokenizedText;
            var currentItemIndex = 0;
            foreach (var definition in existingLabel.LabelDefinitions)
            {
                if (definition == null || (definition.Id == SystemLabelBookDescription && definition.LabelType == LabelType.System))
                {
                    // Token {n} matches the nth definition, counted over the original list
                    // including the ones being dropped; for a definition at index 1 the token is
                    // "{1}".
                    var expectedFormattedText = $"{{{currentItemIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)}}}";
                    tokenizedString = tokenizedString.Replace(expectedFormattedText, string.Empty);
                }
                else
                {
                    definitions.Add(definition);
                    // A kept token takes its definition's index in the kept list. New numbers are
                    // never above old ones, so a renumbered token is not matched again later.
                    var originalToken = $"{{{currentItemIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)}}}";
                    var keptToken = $"{{{(definitions.Count - 1).ToString(System.Globalization.CultureInfo.InvariantCulture)}}}";
                    tokenizedString = tokenizedString.Replace(originalToken, keptToken);
                }

                // The index moves on for kept definitions as well, so it stays aligned with the
                // original token numbers.
                currentItemIndex += 1;
            }

            // A label that has no text left or no definitions left is returned as null, and the
            // caller then clears the part.
            if (!string.IsNullOrEmpty(tokenizedString) && definitions.Count > 0)
            {
                return new ReportLabel(tokenizedString, definitions);
            }

            return null;
        }
    }
}
