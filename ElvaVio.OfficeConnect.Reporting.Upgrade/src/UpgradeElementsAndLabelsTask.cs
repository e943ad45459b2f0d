/*
 * Converts AP legacy documents by walking the nugget folio caches on every design sheet and
 * rewriting each one in two steps: first its dynamic label parts become element label definitions,
 * then its query key formulas become element identities in new report criteria. A single
 * DataMapper built from the data session resolves both kinds of lookup and may record details into
 * the UpgradeResult made for each cache. The results gather in an instance list that Update
 * returns as is, so the caller sees one entry per cache processed.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.Reporting.DataAdapter.AP;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Common.Data.Folio;
    using Jalvono.MAX.Common.Data.LabelDefinitions;
    using Jalvono.MAX.Crossfire.Data;
    using Jalvono.MAX.Crossfire.Data.Document;

    using UpgradeResult = ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager.UpgradeResult;

    /// <summary>
    /// Performs the transition needed to convert the criteria on a legacy report document to ReportCriteria.
    /// Also transitions labels.
    /// </summary>
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeElementsAndLabelsTask : ILegacyDocumentUpgradeTask
    {
        /// <summary>
        /// Serves both as the adapter id that gates the whole task in Update and as the adapter id
        /// stored in every new element label definition.
        /// </summary>
        private const int ApDataAdapterId = 2;

        /// <summary>
        /// The applies to version.
        /// </summary>
        public int AppliesToVersion => 0;

        public int? AppliesToRevision => null;
        
        /// <summary>
        /// Update requests:
        /// 
        /// <item>
        ///  <term>Labels</term>
        ///  <description>The titles of columns and rows are converted from labels to elements in the report criteria.</description>
        /// </item>
        /// </summary>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // Checked before the document type, so a session on any other adapter returns an empty
            // result whatever kind of document is passed.
            if (dataSession.DataInstance.DataAdapterId != ApDataAdapterId)
            {
                // This only applies to AP reports, do nothing.
                return Enumerable.Empty<UpgradeResult>();
            }

            var reportingModel = document as ExcelDocumentData;
            if (reportingModel == null)
            {
                throw new ArgumentException("Invalid document type.", "document");
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating elements and labels for {reportingModel.MyFolioProperties.Name} (version {this.AppliesToVersion})."));

            // One mapper serves every sheet and cache in this run, so lookups share the same
            // session.
            var dataMapper = new DataMapper(dataSession);
            this.UpgradeNuggetData(dataSession.DataInstance, reportingModel, dataMapper);

            return this.results;
        }

        /// <summary>
        /// Receives one UpgradeResult per nugget folio cache from UpgradeNuggetData; Update hands
        /// back this list itself, not a copy.
        /// </summary>
        private readonly List<UpgradeResult> results = new List<UpgradeResult>();

        private void UpgradeNuggetData(DataInstance dataInstance, ExcelDocumentData documentData, DataMapper dataMapper)
        {
            foreach (WorksheetInfo baseSheet in documentData.DesignSheets)
            {
                // Each design sheet is cast to ClientDesignSheetInfo, so a sheet of any other type
                // throws InvalidCastException here.
                foreach (NuggetFolioCache nuggetFolioCache in ((ClientDesignSheetInfo)baseSheet).GetAllNfcs())
                {
                    // The result is keyed by sheet key, row and column, and the same object is
                    // passed into both upgrade steps so each can add to it.
                    var result = new UpgradeResult(baseSheet.SheetKey, nuggetFolioCache.Row, nuggetFolioCache.Column);
                    // Labels are upgraded before nuggets for each cache, and each step returns
                    // early on its own guard without affecting the other.
                    UpgradeLabels(nuggetFolioCache, dataMapper, result);
                    UpgradeNuggets(dataInstance, nuggetFolioCache, dataMapper, result);
                    this.results.Add(result);
                }
            }
        }

        private static void UpgradeNuggets(DataInstance dataInstance, NuggetFolioCache nuggetFolioCache, DataMapper dataMapper, UpgradeResult result)
        {
            if (nuggetFolioCache.MyCategoryNuggetContainer != null)
            {
                NuggetData nuggetData = nuggetFolioCache.MyCategoryNuggetContainer.NuggetData;

                // Existing criteria mark a nugget as already converted, so it is left as it is,
                // with its query key formulas untouched.
                if (nuggetData.Criteria != null)
                {
                    return;
                }

                nuggetData.Criteria = new ReportCriteria();
                // A single element set for the data instance collects the identities from every
                // key of this nugget.
                ReportElementSet reportElementSet = nuggetData.Criteria.AddElementSet(dataInstance);

                foreach (string key in nuggetData.Keys)
                {
                    var queryKeyFormula = nuggetData.GetQueryKeyFormula(key);
                    if (queryKeyFormula != null)
                    {
                        AddElementsToCriteria(dataMapper, reportElementSet, queryKeyFormula, key, result);
                    }
                }

                // Formulas are cleared once all keys are processed, including keys whose mapping
                // yielded no identity, so those elements are not carried over.
                nuggetData.ClearQKFs();
            }
        }

        private static void UpgradeLabels(NuggetFolioCache nuggetFolioCache, DataMapper dataMapper, UpgradeResult result)
        {
            // Caches without a dynamic label definition or its lines have no labels to convert.
            if (nuggetFolioCache.MyDynamicLabelDefinition == null || nuggetFolioCache.MyDynamicLabelDefinition.LabelDefinitionLines == null)
            {
                return;
            }

            foreach (DynamicLabelDefinition.LabelDefinitionLine definitionLine in nuggetFolioCache.MyDynamicLabelDefinition.LabelDefinitionLines)
            {
                foreach (LabelDefinitionPart lt in definitionLine.ListLabelParts)
                {
                    // convert any items that indicate an element
                    if (lt.LabelDefinition == null && lt.PartType == LabelDefinitionPart.PartTypeCode.DynamicContent && lt.LabelDefinition == null)
                    {
                        // Example: "{Account code}" becomes "Account code}", ends with "code}",
                        // and is reduced to "Account" with label type 1; "{Account name}" becomes
                        // "Account" with type 0. Text ending in neither keeps its closing brace.
                        string text = lt.Text.Replace("{", string.Empty);
                        int labelType = 0;

                        if (text.EndsWith("code}", StringComparison.Ordinal))
                        {
                            text = text.Replace(" code}", string.Empty);
                            labelType = 1;
                        }
                        else
                        {
                            text = text.Replace(" name}", string.Empty);
                        }

                        // The element type is looked up from the part's key type id and the
                        // stripped element name.
                        PlanningElementType elementTypeFor = dataMapper.GetElementTypeFor(lt.MyKeyTypeKey.KeyTypeId, text, result);
                        if (elementTypeFor == null)
                        {
                            // When no element type is found, the part turns into fixed text shown
                            // with the error display type instead of dynamic content.
                            lt.PartType = LabelDefinitionPart.PartTypeCode.Fixed;
                            lt.MyDisplayTypeCode = LabelDefinitionPart.DisplayTypeCode.Error;
                        }
                        else
                        {
                            lt.LabelDefinition = new ReportElementLabelDefinition(labelType, ApDataAdapterId, elementTypeFor.Id);
                        }

                        // The key type is cleared in both branches, so the part no longer refers
                        // to the legacy key.
                        lt.MyKeyTypeKey = KeyTypeKey.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Performs the transition from old query key formulas to new element identities. Note that 
        /// complex QKFs, which are not expected, must be expanded and translated separately instead
        /// of as a whole.
        /// </summary>
        /// <param name="dataMapper">The data mapper.</param>
        /// <param name="set">The set.</param>
        /// <param name="queryKeyFormula">The query key formula.</param>
        /// <param name="key">The key.</param>
        /// <param name="result"></param>
        private static void AddElementsToCriteria(DataMapper dataMapper, ReportElementSet set, QueryKeyFormula queryKeyFormula, string key, UpgradeResult result)
        {
            // A complex formula is expanded, and each resulting formula is mapped on its own under
            // the same key, adding zero or more identities to the set.
            if (queryKeyFormula.MyFormulaType == QueryKeyFormula.FormulaType.Complex)
            {
                QueryKeyFormula[] qkfList = queryKeyFormula.ExpandComplexQkf();
                foreach (QueryKeyFormula qkf in qkfList)
                {
                    AddElementIdentity(set, dataMapper, qkf, key, result);
                }
            }
            else
            {
                AddElementIdentity(set, dataMapper, queryKeyFormula, key, result);
            }
        }

        private static void AddElementIdentity(ReportElementSet set, DataMapper dataMapper, QueryKeyFormula queryKeyFormula, string key, UpgradeResult result)
        {
            // An identity is looked up from the formula's key type id, its key code and the nugget
            // key; when none is found, nothing is added to the set.
            var id = dataMapper.GetElementIdentityFor(queryKeyFormula.MyKeyTypeKey.KeyTypeId, queryKeyFormula.KeyCode, key, result);
            if (id != null)
            {
                set.AddElementIdentity(id);
            }
        }
    }
}
