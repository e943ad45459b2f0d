/*
 * Upgrade step for version 1 documents on Adaptive Planning sessions that replaces each sheet's
 * node id with parameter criteria and turns the folio hierarchy into a parameters-enabled flag.
 * Update checks its inputs, builds a DataMapper from the session and passes control to
 * UpgradeParameters. UpgradeParameters resolves each sheet's node id to an element identity and
 * stores it as criteria through CreateCriteriaForParameter. After the sheets are done, the folio
 * hierarchy is cleared and nugget-type dependencies are removed from the document header.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

using ReportingDataAdapter = ElvaVio.Reporting.DataAdapter;
using ReportingDataAdapterAP = ElvaVio.Reporting.DataAdapter.AP;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeParametersTask : ILegacyDocumentUpgradeTask
    {
        private readonly List<UpgradeResult> results = new List<UpgradeResult>();

        public int AppliesToVersion => 1;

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

            // This check runs before the document type check, so a session for any other adapter
            // returns no results without looking at the document.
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
                $"Updating parameters for {documentData.MyFolioProperties.Name} (version {AppliesToVersion})."));

            // The mapper resolves sheet node ids to element identities inside UpgradeParameters.
            var dataMapper = new DataMapper(dataSession);

            UpgradeParameters(dataSession.DataInstance, documentData, dataMapper);

            return results;
        }

        private static void UpgradeParameters(
            ReportingDataAdapter.DataInstance dataInstance,
            ExcelDocumentData documentData,
            DataMapper dataMapper)
        {
            foreach (var sheetInfo in documentData.DesignSheets)
            {
                // A node id of -1 means the sheet has nothing to convert. Resetting the id to -1
                // after conversion makes a later run skip the sheet and leave its criteria in
                // place.
                if (sheetInfo.NodeId != -1)
                {
                    var identity = dataMapper.GetElementIdentityForNodeId(sheetInfo.NodeId);

                    if (identity == null)
                    {
                        // When the mapper finds no identity, one is built from the raw node id.
                        // Ids from the first uncategorized level id up are marked as uncategorized.
                        var isUncategorized = sheetInfo.NodeId >= DataMapper.FirstUncategorizedLevelId;
                        identity = new ReportingDataAdapterAP.PlanningElementIdentity(sheetInfo.NodeId, ReportingDataAdapterAP.PlanningElementType.LevelElementType, isUncategorized);
                    }

                    // This replaces any criteria the sheet already had with a single element set
                    // for this identity.
                    sheetInfo.Criteria = CreateCriteriaForParameter(dataInstance, identity);

                    sheetInfo.NodeId = -1;
                }
            }

            // Convert folio hierarchy to checkbox value
            documentData.MyFolioProperties.AreParametersEnabled =
                !documentData.MyFolioProperties.Hierarchy.Equals(NuggetKey.Empty);
            // AreParametersEnabled is true only when the hierarchy was not empty. The hierarchy
            // must be cleared after that comparison, or the flag would always come out false.
            documentData.MyFolioProperties.Hierarchy = NuggetKey.Empty;

            // Remove hierarchy object dependencies
            documentData.MyDocumentDataHeader.DependentObjectInfos =
                documentData.MyDocumentDataHeader.DependentObjectInfos
                    ?.Where(o => o.Key.MyObjectType != ObjectType.Nugget)
                    .ToArray();
        }

        /// <summary>
        /// Builds a new ReportCriteria holding one element set for the data instance, and that set
        /// holds only the given identity.
        /// </summary>
        private static ReportCriteria CreateCriteriaForParameter(
            ReportingDataAdapter.DataInstance dataInstance, 
            ReportingDataAdapterAP.PlanningElementIdentity identity)
        {
            var criteria = new ReportCriteria();

            var elementSet = criteria.AddElementSet(dataInstance);
            elementSet.AddElementIdentity(identity);

            return criteria;
        }
    }
}
