namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

    /// <summary>
    /// Updates older hierarchies to include the direction and depth options.
    /// </summary>
    [Export(typeof(IDocumentUpgradeTask))]
    internal class UpgradeHierarchiesDirectionAndDepthTask : IDocumentUpgradeTask
    {
        /// <summary>
        /// Gets the version to check this update task against.
        /// </summary>
        public int AppliesToVersion => 22;

        /// <summary>
        /// The document revision this upgrade step applies to.
        /// Null if it applies to the entire document version.
        /// </summary>
        public int? AppliesToRevision => null;

        /// <summary>
        /// Converts existing hierarchies to include the new default direction and depth options.
        /// </summary>
        /// <param name="upgradeDocument">The upgrade document.</param>
        /// <param name="dataSession">The data session.</param>
        /// <returns>Upgrade results.</returns>
        public IEnumerable<UpgradeResult> Update(IUpgradeDocument upgradeDocument, DataSession dataSession)
        {
            if (upgradeDocument == null)
            {
                throw new ArgumentNullException(nameof(upgradeDocument));
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating old hierarchies to include default direction and depth for {upgradeDocument.Document.Name} (version {this.AppliesToVersion})."));

            UpgradeHierarchyData(upgradeDocument);

            return Enumerable.Empty<UpgradeResult>();
        }

        private static void UpgradeHierarchyData(IUpgradeDocument upgradeDocument)
        {
            foreach (Sheet sheet in upgradeDocument.Document.Sheets)
            {
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                // Sheets whose definition is null or has no hierarchies are skipped.
                if (sheetDefinition?.HasHierarchies != true)
                {
                    continue;
                }

                // The parent parts are copied to an array so the options can be updated while the
                // loop runs.
                ReportPart[] hierarchyParts = sheetDefinition.HierarchyParentParts.ToArray();
                if (hierarchyParts.IsNullOrEmpty())
                {
                    continue;
                }

                // Parents are walked from last to first.
                for (int i = hierarchyParts.Length - 1; i >= 0; i--)
                {
                    ReportPart hierarchyPart = hierarchyParts[i];
                    // Only the location target decides the last option; both branches pass
                    // HierarchyType.ExpandToLevel with a value of 1.
                    var isRowHierarchy = hierarchyPart.Location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity;

                    if (isRowHierarchy)
                    {
                        sheetDefinition.UpdateHierarchyOptions(hierarchyPart.Location, new HierarchyOptions(HierarchyType.ExpandToLevel, 1, true));
                    }
                    else
                    {
                        sheetDefinition.UpdateHierarchyOptions(hierarchyPart.Location, new HierarchyOptions(HierarchyType.ExpandToLevel, 1, false));
                    }
                }
            }
        }
    }
}
