/*
 * Builds a new Document from legacy ExcelDocumentData. UpgradeAll chains three steps on the same
 * instance, each returning this. First the document-level report definition is filled from folio
 * properties and adapter settings, which is the only step that needs a DataSession. Next each
 * design sheet gets a report sheet definition. Last, the row, column and cell data lists are
 * turned into report parts. Both sheet passes resolve sheets through GetSheet by SheetKey, so they
 * act on the same Sheet objects inside UpgradedDocument.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;

using ADM = ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    internal class ModelUpgradeHelper
    {
        #region Fields

        /// <summary>
        /// Legacy source that every step reads from. It is never changed here.
        /// </summary>
        private readonly ExcelDocumentData sourceDocument;

        #endregion

        #region Properties

        /// <summary>
        /// Target document, filled in step by step.
        /// </summary>
        public Document UpgradedDocument { get; }

        #endregion

        #region Constructor

        public ModelUpgradeHelper(ExcelDocumentData sourceDocument)
        {
            this.sourceDocument = sourceDocument ?? throw new ArgumentNullException(nameof(sourceDocument));
            // With no creation date on the source info, the current time is used.
            UpgradedDocument = new Document(sourceDocument.Info?.DateCreated ?? DateTime.Now);
        }

        #endregion

        #region Methods

        public ModelUpgradeHelper UpgradeAll(DataSession dataSession)
        {
            return UpgradeDocumentData(dataSession)
                .UpgradeDocumentSheets()
                .UpgradeDocumentParts();
        }

        #region UpgradeDocumentData

        private ModelUpgradeHelper UpgradeDocumentData(DataSession dataSession)
        {
            if (dataSession == null)
                throw new ArgumentNullException(nameof(dataSession));

            UpgradedDocument.ModifiedBy = sourceDocument.Info?.ModifiedByUsername;
            // With no modification date on the source info, DateTime.UtcNow is used.
            UpgradedDocument.ModifiedDate = sourceDocument.Info?.DateModified ?? DateTime.UtcNow;

            ReportDocumentDefinition reportDefinition = new ReportDocumentDefinition
            {
                IsCriteriaEnabled = sourceDocument.AreFiltersEnabled
            };

            // Criteria are deep-cloned so the new definition shares no objects with the legacy
            // model.
            if(sourceDocument.Criteria != null)
                reportDefinition.Criteria = (ReportCriteria) sourceDocument.Criteria.DeepClone();

            IReportSettings settings = null;
            AdapterReportSettings appSettings = null;
            int targetAdapterId = 0;
            bool useLevelCurrency = false;
            if (sourceDocument.MyFolioProperties != null)
            {
                reportDefinition.ReportDate = sourceDocument.MyFolioProperties.FolioDate;
                reportDefinition.LastRefreshTime = sourceDocument.MyFolioProperties.FolioDataRequestTimeStamp;

                // Each legacy hide flag adds its own bit. For example, HideRowsNoData and
                // HideZeroBalanceCols together give BlankRows | ZeroColumns.
                if (sourceDocument.MyFolioProperties.HideRowsNoData)
                    reportDefinition.Suppressions |= ReportSuppressions.BlankRows;

                if (sourceDocument.MyFolioProperties.HideColsNoData)
                    reportDefinition.Suppressions |= ReportSuppressions.BlankColumns;

                if (sourceDocument.MyFolioProperties.HideZeroBalanceRows)
                    reportDefinition.Suppressions |= ReportSuppressions.ZeroRows;

                if (sourceDocument.MyFolioProperties.HideZeroBalanceCols)
                    reportDefinition.Suppressions |= ReportSuppressions.ZeroColumns;

                reportDefinition.Options.AreDatesRelativeByDefault = sourceDocument.MyFolioProperties.AreDatesDefaultRelative;
                reportDefinition.Options.AutoFitColumnsOnRefresh = sourceDocument.MyFolioProperties.AllowAutofitColumns;
                reportDefinition.Options.DisplayZeroForBlank = sourceDocument.MyFolioProperties.DisplayZeroForNoData;
                reportDefinition.Options.Rounding = sourceDocument.MyFolioProperties.RoundTo;
                // These four options come from SettingsProxy, not from the source document.
                reportDefinition.Options.ClearDataOnSave = SettingsProxy.ClearDataOnSave;
                reportDefinition.Options.RefreshOnExpand = SettingsProxy.RefreshOnExpand;
                reportDefinition.Options.UpdateExpandedElementsOnRefresh = SettingsProxy.UpdateExpandedElementsOnRefresh;
                reportDefinition.Options.UpdateReportGroupsOnRefresh = SettingsProxy.UpdateReportGroupsOnRefresh;

                // Adapter id lookup order: the folio properties' InstanceIdentity first, then the
                // identity in legacy document storage, then the data session's adapter.
                if (sourceDocument.MyFolioProperties.InstanceIdentity != null)
                {
                    targetAdapterId = sourceDocument.MyFolioProperties.InstanceIdentity.AdapterId;
                }
                else
                {
                    targetAdapterId = LegacyDocumentDataStorage.GetInstanceIdentity(sourceDocument)?.AdapterId ?? dataSession.DataInstance.DataAdapterId;
                }
                useLevelCurrency = sourceDocument.MyFolioProperties.DefaultCurrencyType == DefaultCurrencyType.UseLevelCurrency;
            }
            else
            {
                // Without folio properties, the report date is the calendar manager's valid date
                // for now and level currency is turned off.
                targetAdapterId = LegacyDocumentDataStorage.GetInstanceIdentity(sourceDocument)?.AdapterId ?? dataSession.DataInstance.DataAdapterId;
                reportDefinition.ReportDate = dataSession.CalendarManager.GetValidReportDate(DateTime.Now);
                useLevelCurrency = false;
            }

            // Settings are fetched for whichever adapter id was resolved above. The level-currency
            // choice is then applied before they are wrapped and stored on the definition.
            settings = DataAdapter.GetReportSettings(targetAdapterId);
            settings.UseLevelCurrency = useLevelCurrency;

            appSettings = new AdapterReportSettings(targetAdapterId, settings);
            reportDefinition.ReportSettings.Add(appSettings);

            UpgradedDocument.AddDefinition(reportDefinition);

            return this;
        }

        #endregion

        #region UpgradeDocumentSheets

        /// <summary>
        /// Must run before UpgradeDocumentParts in UpgradeAll so each sheet already holds its
        /// converted definition when parts are added.
        /// </summary>
        private ModelUpgradeHelper UpgradeDocumentSheets()
        {
            foreach (WorksheetInfo sourceSheet in sourceDocument.DesignSheets)
            {
                Sheet sheet = GetSheet(sourceSheet);

                sheet.AddDefinition<ReportSheetDefinition>(ConvertWorksheetInfo(sourceSheet));
            }

            return this;
        }

        private ReportSheetDefinition ConvertWorksheetInfo(WorksheetInfo sourceSheet)
        {
            if (sourceSheet == null)
                throw new ArgumentNullException(nameof(sourceSheet));

            return new ReportSheetDefinition()
            {
                LastRefreshTime = sourceSheet.QueryDataTimeStamp,
                ShowContentIntersections = sourceSheet.AnalyticsCrossTracksOn,
                HasChanges = IsSheetDirty(sourceSheet),
                IsCriteriaEnabled = sourceDocument.MyFolioProperties?.AreParametersEnabled ?? false,
                Criteria = sourceSheet.Criteria?.DeepClone() as ReportCriteria
            };
        }

        /// <summary>
        /// A sheet counts as changed if it is dirty at folio level or if any of its caches is
        /// design-dirty. A null or empty cache list gives false.
        /// </summary>
        private static bool IsSheetDirty(WorksheetInfo sheet)
        {
            if (sheet.IsFolioLevelDirty)
                return true;

            IEnumerable<NuggetFolioCache> nfcs = sheet.GetAllNfcs();
            if (nfcs == null)
                return false;

            return nfcs.Any(nfc => nfc.IsDesignDirty);
        }

        #endregion

        #region UpgradeDocumentParts

        /// <summary>
        /// For each sheet, rows are handled first, then columns, then single cells.
        /// </summary>
        private ModelUpgradeHelper UpgradeDocumentParts()
        {
            foreach (WorksheetInfo sourceSheet in sourceDocument.DesignSheets)
            {
                Sheet sheet = GetSheet(sourceSheet);

                ConvertSpreadsheetCellData(sheet, sourceSheet.SpreadsheetRowDataList);
                ConvertSpreadsheetCellData(sheet, sourceSheet.SpreadsheetColumnDataList);
                ConvertSpreadsheetCellData(sheet, sourceSheet.SpreadsheetCellDataList);
            }

            return this;
        }

        private static void ConvertSpreadsheetCellData(Sheet sheet, IEnumerable<SpreadsheetCellData> cellData)
        {
            ReportSheetDefinition sheetDefinition = sheet.GetOrCreateReportSheetDefinition();

            foreach (SpreadsheetCellData scd in cellData)
            {
                // When a label exists, a part is obtained for the location with a cloned label.
                // The same location is then asked for again below to apply criteria and
                // suppressions.
                if (scd.MyNuggetFolioCache?.Label != null)
                {
                    sheetDefinition.GetOrCreatePart(scd.Location, scd.MyNuggetFolioCache.Label.DeepClone() as ReportLabel);
                }

                // The null-conditional chain yields null if any link is missing. In that case the
                // part is obtained without criteria.
                ReportCriteria criteria = scd.MyNuggetFolioCache?.MyCategoryNuggetContainer?.NuggetData?.Criteria?.DeepClone() as ReportCriteria;

                ReportPart part = 
                    (criteria == null)
                    ? sheetDefinition.GetOrCreatePart(scd.Location)
                    : sheetDefinition.GetOrCreatePart(scd.Location, criteria);
                part.Suppressions.SuppressNull = ConvertAttributeValueType(scd.MyNuggetFolioCache.MySuppressionAttributes?.SuppressIfNull);
                part.Suppressions.SuppressRounding = ConvertAttributeValueType(scd.MyNuggetFolioCache.MySuppressionAttributes?.SuppressRounding);
                part.Suppressions.SuppressZero = ConvertAttributeValueType(scd.MyNuggetFolioCache.MySuppressionAttributes?.SuppressIfZero);

                // Dependent rows are copied as deep clones only when the label suppression reports
                // it has some.
                if(scd.MyNuggetFolioCache.MyLabelSuppression?.HasDependentRows ?? false)
                    part.Suppressions.AddSuppressionLocations(scd.MyNuggetFolioCache.MyLabelSuppression.DependentRows.Select(r => r.DeepClone()));
            }
        }

        /// <summary>
        /// Yes becomes true and No becomes false. Null, or any other value, becomes null, meaning
        /// the setting is left unspecified.
        /// </summary>
        private static bool? ConvertAttributeValueType(AttributeValueType? attributeValueType)
        {
            if (!attributeValueType.HasValue)
                return null;

            switch (attributeValueType)
            {
                case AttributeValueType.Yes:
                    return true;
                case AttributeValueType.No:
                    return false;
            }

            return null;
        }

        #endregion

        #region GetSheet

        private ADM.Sheet GetSheet(WorksheetInfo sheetInfo)
        {
            // The sheet is found by SheetKey or added with the legacy name and key. This lets both
            // sheet passes reach the same Sheet.
            return UpgradedDocument.GetSheet(sheetInfo.SheetKey) ?? UpgradedDocument.AddSheet(sheetInfo.Name, sheetInfo.SheetKey);
        }

        #endregion

        #endregion
    }
}
