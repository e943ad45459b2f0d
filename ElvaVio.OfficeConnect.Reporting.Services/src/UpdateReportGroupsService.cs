namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Defines the report group service dedicated to updating import ranges.
    /// </summary>
    /// <seealso cref="T:ElvaVio.OfficeConnect.Reporting.Services.ReportGroupsService" />
    /// <seealso cref="T:ElvaVio.OfficeConnect.Reporting.Services.IUpdateReportGroupsService" />
    public class UpdateReportGroupsService : ReportGroupsService, IUpdateReportGroupsService
    {
        #region Fields

        /// <summary>
        /// Set only by the four-argument constructor; the three-argument constructor leaves it
        /// null, so UpdateGroups and UpdateGroup then throw a NullReferenceException when they
        /// fetch the location caches.
        /// </summary>
        private readonly DataSession dataSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IUpdateLocationsService updateLocationService;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateReportGroupsService"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="dataSession">The data session.</param>
        /// <param name="applicationClient">The application client.</param>
        /// <exception cref="System.ArgumentNullException">
        /// dataSession
        /// or
        /// applicationClient
        /// </exception>
        public UpdateReportGroupsService(
            DocumentManager documentManager,
            DataSession dataSession, 
            ISpreadsheetApplicationClient applicationClient)
            : base(documentManager)
        {
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateReportGroupsService"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="dataSession">The data session.</param>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="updateLocationsService">The update locations service.</param>
        /// <exception cref="System.ArgumentNullException">
        /// dataSession
        /// or
        /// applicationClient
        /// or
        /// updateLocationsService
        /// </exception>
        public UpdateReportGroupsService(
            DocumentManager documentManager,
            DataSession dataSession,
            ISpreadsheetApplicationClient applicationClient,
            IUpdateLocationsService updateLocationsService)
                : this(documentManager, dataSession, applicationClient)
        {
            this.updateLocationService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true if groups can be updated in the provided workbook.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <returns>
        /// True if groups can be updated in the provided workbook; otherwise, false.
        /// </returns>
        public bool CanUpdateGroups(IWorkbookClient workbookClient)
        {
            // An empty scope passes the scope test only if a new ReportScope is neither partial
            // with no sheets, nor a non-all-sheets scope with no sheet ids.
            return this.CanUpdateGroups(workbookClient, new ReportScope());
        }

        /// <summary>
        /// Returns true if groups can be updated in the provided workbook.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="reportScope">The report scope.</param>
        /// <returns>
        /// True if groups can be updated in the provided workbook; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// workbookClient
        /// or
        /// reportScope
        /// </exception>
        public bool CanUpdateGroups(IWorkbookClient workbookClient, ReportScope reportScope)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (reportScope == null)
            {
                throw new ArgumentNullException(nameof(reportScope));
            }

            Document document = DocumentManager.GetDocument(workbookClient.GetDocumentId());
            // A missing document, a missing report definition or a null HasGroups all count as
            // having no groups.
            var hasGroups = document?.GetDefinition<ReportDocumentDefinition>()?.HasGroups == true;

            // A null sheet list counts as zero sheets.
            int sheetCount = reportScope.SheetIds?.Count() ?? 0;
            // A partial scope is accepted only with exactly one sheet. A full scope is accepted
            // for all sheets, for more than one sheet, or for one sheet. For example, a partial
            // scope with two sheets gives false, and a full scope with zero sheets that is not all
            // sheets also gives false.
            bool scopeIsValid = (!reportScope.IsPartialScope && (reportScope.IsAllSheets || sheetCount > 1)) || sheetCount == 1;

            return hasGroups && scopeIsValid;
        }

        /// <summary>
        /// Returns true if the workbook associated with the provided workbook client contains groups.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <returns>
        /// True if the workbook associated with the provided workbook client contains groups; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">workbookClient</exception>
        public bool ContainsGroups(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            Document document = DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                return false;
            }

            return document.GetDefinition<ReportDocumentDefinition>()?.HasGroups == true;
        }


        /// <summary>
        /// Returns true if the specified sheets within the workbook associated with the provided workbook client contains groups.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="sheetIds">The sheet ids.</param>
        /// <returns>
        /// True if the workbook associated with the provided workbook client contains groups; false otherwise.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">workbookClient</exception>
        /// <exception cref="System.ArgumentException">Value can't be null or empty.;workbookClient</exception>
        public bool ContainsGroups(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }
            
            if (sheetIds.IsNullOrEmpty())
            {
                // The exception reports workbookClient as the parameter name, although the value
                // checked is sheetIds.
                throw new ArgumentException(@"Value can't be null or empty.", paramName: nameof(workbookClient));
            }

            Document document = DocumentManager.GetDocument(workbookClient.GetDocumentId());
            // Check the workbook-level flag first, so that no worksheet is walked when the
            // workbook has no groups.
            if (document == null || document.GetDefinition<ReportDocumentDefinition>()?.HasGroups != true)
            {
                return false;
            }

            // The hash set is built only when the first reporting sheet is reached, so a workbook
            // without reporting sheets never copies sheetIds.
            var lazySheetIds = new Lazy<HashSet<Guid>>(() => new HashSet<Guid>(sheetIds));
            // Only reporting sheets are checked. A requested id with no matching reporting
            // worksheet client is ignored.
            foreach (var clientWithGroups in workbookClient.WorksheetClients
                                                           .Where(c => c.IsReportingSheet))
            {
                Guid sheetId = clientWithGroups.GetSheetId(); 
                if (lazySheetIds.Value.Contains(sheetId))
                {
                    var sheet = document.GetSheet(sheetId);
#pragma warning disable IDE0031 // Use null conditional operator
                    // A sheet counts only if it exists in the document model and its own report
                    // definition has groups.
                    if (sheet != null &&
                        sheet.GetDefinition<ReportSheetDefinition>()?.HasGroups == true)
#pragma warning restore IDE0031 // Use null conditional operator
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Automatically updates all groups in the provided workbook.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        public void UpdateGroups(IWorkbookClient workbookClient)
        {
            this.UpdateGroups(workbookClient, new ReportScope());
        }

        /// <summary>
        /// Automatically updates the groups in the provided workbook within the specified report scope.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="reportScope">The report scope.</param>
        /// <returns>
        /// The provided report scope with updated group locations removed from the scope.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// workbookClient
        /// or
        /// reportScope
        /// </exception>
        public ReportScope UpdateGroups(IWorkbookClient workbookClient, ReportScope reportScope)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (reportScope == null)
            {
                throw new ArgumentNullException(nameof(reportScope));
            }

            bool filteredColumns = reportScope.Columns?.Any() == true;
            bool filteredRows = reportScope.Rows?.Any() == true;

            // Row or column filters are given without a sheet, so they are allowed only when the
            // scope holds at most one sheet id. A null sheet list passes, because a null count
            // never compares greater than one.
            if (reportScope.SheetIds?.Count() > 1 && (filteredRows || filteredColumns))
            {
                throw new ArgumentException("Update groups cannot update multiple sheets if rows or columns are defined in the report scope.");
            }

            Document document = DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                // Without a document model there is nothing to update, so the scope comes back
                // unchanged.
                return reportScope;
            }

            string documentFullName = workbookClient.FullName;
            UpdateReportGroupsAction updateAction;

            try
            {
                // EventStarted always pairs with EventCompleted in the outer finally, even when
                // building the action or executing it throws.
                TimingEventSource.Log.EventStarted(EventType.UpdateReportGroupsInWorkbook, documentFullName);

                var reportGroupInfos = ReportGroupInfo.GetReportGroupInfos(document, documentFullName, reportScope, workbookClient.LocationManager);

                updateAction = new UpdateReportGroupsAction(
                    document,
                    this.applicationClient,
                    workbookClient,
                    this.dataSession.DataInstance,
                    new ReportElementResultProvider(this.dataSession),
                    reportGroupInfos);

                // The location caches are refreshed before Execute and cleared in the finally
                // block whatever the outcome, so they never outlive one update.
                LocationCacheCollection cacheCollection = updateLocationService.UpdateAndGetLocationCaches(documentFullName, true);
                try
                {
                    // Added locations and updated sheets are processed only on success. The scope
                    // below is still rebuilt from the action's added and removed locations.
                    if (updateAction.Execute() == ActionResult.Success)
                    {
                        ReportGroupsService.HandleAddedLocations(this.dataSession, workbookClient, document, updateAction.Results);
                        HandleUpdatedSheets(document, updateAction.UpdatedSheets, ReportGroupChangeType.Updated);
                    }
                }
                finally
                {
                    cacheCollection.Clear();
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.UpdateReportGroupsInWorkbook, documentFullName);
            }


            // Location ids become cell addresses so they can be removed from the scope.
            IEnumerable<CellAddress> locationsAdded = updateAction.LocationsAdded.Select(LocationHelper.GetCellAddress);
            IEnumerable<CellAddress> locationsRemoved = updateAction.LocationsRemoved.Select(LocationHelper.GetCellAddress);

            return ReportScopeHelper.UpdateScope(reportScope, locationsAdded, locationsRemoved);
        }

        /// <summary>
        /// Updates the specified <see cref="ReportGroupInfo"/>.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="reportGroupInfo">The report group info.</param>
        /// <returns>
        /// The provided report scope with updated group locations removed from the scope.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// workbookClient
        /// or
        /// reportGroupInfo
        /// </exception>
        public ReportScope UpdateGroup(IWorkbookClient workbookClient, ReportGroupInfo reportGroupInfo)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (reportGroupInfo == null)
            {
                throw new ArgumentNullException(nameof(reportGroupInfo));
            }

            // Unlike UpdateGroups, a null document is not checked here and is passed straight to
            // the action.
            Document document = DocumentManager.GetDocument(workbookClient.GetDocumentId());
            string documentFullName = workbookClient.FullName;
            UpdateReportGroupsAction updateAction;

            try
            {
                TimingEventSource.Log.EventStarted(EventType.UpdateReportGroupsInWorkbook, documentFullName);

                updateAction = new UpdateReportGroupsAction(
                    document,
                    this.applicationClient,
                    workbookClient,
                    this.dataSession.DataInstance,
                    new ReportElementResultProvider(this.dataSession),
                    new[] { reportGroupInfo });

                LocationCacheCollection cacheCollection = updateLocationService.UpdateAndGetLocationCaches(documentFullName, true);
                try
                {
                    if (updateAction.Execute() == ActionResult.Success)
                    {
                        ReportGroupsService.HandleAddedLocations(this.dataSession, workbookClient, document, updateAction.Results);
                        HandleUpdatedSheets(document, updateAction.UpdatedSheets, ReportGroupChangeType.Updated);
                    }
                }
                finally
                {
                    cacheCollection.Clear();
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.UpdateReportGroupsInWorkbook, documentFullName);
            }

            IEnumerable<CellAddress> locationsAdded = updateAction.LocationsAdded.Select(l => LocationHelper.GetCellAddress(l));
            IEnumerable<CellAddress> locationsRemoved = updateAction.LocationsRemoved.Select(l => LocationHelper.GetCellAddress(l));

            // The returned scope is always a new one limited to the group's own sheet; no caller
            // scope is involved.
            ReportScope reportScope = new ReportScope
            {
                SheetIds = new[] { reportGroupInfo.Sheet.Id }
            };

            return ReportScopeHelper.UpdateScope(reportScope, locationsAdded, locationsRemoved);
        }

        #endregion
    }
}
