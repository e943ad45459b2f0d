namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Common.Data.Calendar;
    using Jalvono.MAX.Crossfire.Data;
    using Jalvono.MAX.Crossfire.Data.Document;
    using ElvaVio;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

    /// <summary>
    /// Upgrades an Excel document so that context data is stored as contexts instead of calendar date properties.
    /// </summary>
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeContextsTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion
    {
        /// <summary>
        /// Gets the version to which this task applies.
        /// </summary>
        public int AppliesToVersion
        {
            get { return 2; }
        }

        /// <summary>
        /// Gets the revision to which this task applies.
        /// </summary>
        public int? AppliesToRevision
        {
            get { return null; }
        }

        /// <summary>
        /// Upgrades an Excel document so that context data is stored as contexts.
        /// </summary>
        /// <param name="document">The document to upgrade.</param>
        /// <param name="dataSession">The current data session.</param>
        /// <returns>A collection of objects representing conditions which can't be fixed.</returns>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var documentData = document as ExcelDocumentData;
            if (documentData == null)
            {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating contexts for {documentData.MyFolioProperties.Name} (version {this.AppliesToVersion})."));
            UpgradeContexts(documentData);

            return new List<UpgradeResult>();
        }

        /// <summary>
        /// The document-level cache is upgraded as well as every design sheet cache.
        /// </summary>
        private static void UpgradeContexts(ExcelDocumentData documentData)
        {
            NuggetFolioCache documentFolioCache = documentData.FolioData.MyNuggetFolioCache;
            UpgradeContexts(documentFolioCache);

            foreach (WorksheetInfo worksheetInfo in documentData.DesignSheets)
            {
                IEnumerable<NuggetFolioCache> designFolioCaches = worksheetInfo.GetAllNfcs();
                foreach (var folioCache in designFolioCaches)
                {
                    UpgradeContexts(folioCache);
                }
            }
        }

        /// <summary>
        /// Upgrades <see cref="CalendarData"/> stored in a <see cref="NuggetFolioCache"/>.
        /// </summary>
        /// <param name="calendars">The calendar data stored in a <see cref="NuggetFolioCache"/>.</param>
        private static void UpdateContextOnCalendars(CalendarData[] calendars)
        {
            if (calendars == null || calendars.Length == 0)
            {
                return;
            }

            foreach (CalendarData calendar in calendars)
            {
                // All calendars should have the LC context, so just make all contexts LC.
                calendar.BalanceTypeEnum = BalanceTypeEnum.LC;
            }
        }

        private static void UpgradeContexts(NuggetFolioCache nuggetFolioCache)
        {
            // The balance types are folded into one context and then dropped, so this conversion
            // runs once per cache.
            nuggetFolioCache.ContextType = GetContext(nuggetFolioCache.BalanceTypeEnums);
            nuggetFolioCache.BalanceTypeEnums = null;

            UpdateContextOnCalendars(nuggetFolioCache.CalendarDatas);
        }

        private static ContextType GetContext(BalanceTypeEnum[] balanceTypeEnums)
        {
            if (balanceTypeEnums == null || balanceTypeEnums.Length == 0)
            {
                return ContextType.None;
            }

            ContextType context = ContextType.None;
            // Distinct removes duplicates, so one BS and one IS, in either order, give
            // YtdPriorYearEnd; BS alone gives Bs and IS alone gives Ytd.
            foreach (BalanceTypeEnum balanceTypeEnum in balanceTypeEnums.Distinct())
            {
                switch (balanceTypeEnum)
                {
                    case BalanceTypeEnum.BS:
                        context = context == ContextType.Ytd ? ContextType.YtdPriorYearEnd : ContextType.Bs;
                        break;
                    case BalanceTypeEnum.IS:
                        context = context == ContextType.Bs ? ContextType.YtdPriorYearEnd : ContextType.Ytd;
                        break;
                    // LC and NONE never change the result; a list holding only these gives None.
                    case BalanceTypeEnum.LC:
                        break;
                    case BalanceTypeEnum.NONE:
                        break;
                }
            }

            return context;
        }
    }
}
