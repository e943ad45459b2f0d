namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.Services;
    using ElvaVio.Reporting.DataAdapter;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>Public API for loading and storing documents.</summary>
    public class ApplicationDataStorage : IApplicationDataStorage
    {
        private readonly ApplicationSession session;

        private readonly ISpreadsheetApplicationClient applicationClient;

        private readonly IReportMessageClient reportMessageClient;

        private readonly IDocumentDataProvider legacyDocumentDataProvider;

        /// <summary>Initializes a new instance of the <see cref="ApplicationDataStorage"/> class.</summary>
        /// <param name="session">The current application session.</param>
        /// <param name="applicationClient">The spreadsheet application client.</param>
        /// <param name="reportMessageClient">The report message client.</param>
        /// <param name="legacyDocumentDataProvider">The legacy document data provider.</param>
        public ApplicationDataStorage(ApplicationSession session, ISpreadsheetApplicationClient applicationClient, IReportMessageClient reportMessageClient, IDocumentDataProvider legacyDocumentDataProvider)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.reportMessageClient = reportMessageClient ?? throw new ArgumentNullException(nameof(reportMessageClient));
            this.legacyDocumentDataProvider = legacyDocumentDataProvider ?? throw new ArgumentNullException(nameof(legacyDocumentDataProvider));
        }

        /// <summary>Determines if a book is missing the document within it.</summary>
        /// <param name="workbookClient">The book client.</param>
        /// <returns>A boolean indicating if the document is missing.</returns>
        public bool IsWorkbookMissingDocument(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            var documentId = workbookClient.GetDocumentId();

            // The document might not exist on some accounts
            if (documentId == Guid.Empty)
            {
                // Check for legacy data
                if (legacyDocumentDataProvider.ContainsDocumentData(workbookClient))
                {
                    return true;
                }

                return false;
            }

            Document document;

            return !this.session.DocumentManager.TryGet(documentId, out document);
        }

        /// <summary>Stores the document associated with a given workbook.</summary>
        /// <param name="workbookClient">The book client.</param>
        /// <param name="saveAs"><c>true</c> if this should force a storeAs; otherwise <c>false</c>.</param>
        public void StoreDocument(IWorkbookClient workbookClient, bool saveAs)
        {
            // Default storing the sheets is <c>true</c>
            this.StoreDocument(workbookClient, saveAs, false, true);
        }

        /// <summary>Stores the document associated with a given workbook.</summary>
        /// <param name="workbookClient">The book client.</param>
        /// <param name="saveAs"><c>true</c> if this should force a storeAs; otherwise <c>false</c>.</param>
        /// <param name="isInternal"><c>true</c> if the document is being stored internally; otherwise <c>false</c>.</param>
        /// <param name="storeSheets"><c>true</c> if the sheets wish to be saved; otherwise <c>false</c>.</param>
        public void StoreDocument(IWorkbookClient workbookClient, bool saveAs, bool isInternal, bool storeSheets)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (!this.session.IsLoggedIn)
            {
                return;
            }

            var document = this.session.DocumentManager.GetDocument(workbookClient.GetDocumentId());

            if (document == null)
            {
                return;
            }

            if (!isInternal)
            {
                #pragma warning disable SA1312 // fxCop suppression conflicts with StyleCop
                var isClearDataOnSaveEnabled = document.GetDefinition<ReportDocumentDefinition>()?.Options.ClearDataOnSave ?? false;
                #pragma warning restore SA1312

                if (isClearDataOnSaveEnabled)
                {
                    try
                    {
                        ClearContentHelper.ClearContent(this.applicationClient, workbookClient, document, this.session.DocumentManager);
                    }
                    catch (Exception ex) when (!ex.IsCriticalException())
                    {
                        Logger.LogException(ex, "Exception occurred attempting to clear data");
                    }
                }
            }

            document.ModifiedDate = DateTime.Now;
            document.ModifiedBy = Environment.UserName;

            if (saveAs)
            {
                this.session.DocumentManager.Remove(document);
                document.ResetDocumentIdAndDates();
                this.session.DocumentManager.AddDocument(document, workbookClient);
            }

            string bookName = workbookClient.FullName;

            TimingEventSource.Log.EventStarted(EventType.StoreDocument, bookName);
            TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.StoreDocument_Store, string.Empty);

            if (storeSheets)
            {
                var removedSheets = new List<Sheet>();

                foreach (Sheet sheet in document.Sheets)
                {
                    var worksheetClient = workbookClient.GetWorksheetClient(sheet.Id);

                    if (worksheetClient != null)
                    {
                        sheet.Name = worksheetClient.SheetName;
                        StoreSheet(workbookClient, sheet);
                    }
                    else
                    {
                        removedSheets.Add(sheet);
                    }
                }

                // Calling RemoveSheet will change the collection
                foreach (var sheet in removedSheets)
                {
                    RemoveSheet(workbookClient, sheet, bookName);
                    document.RemoveSheet(sheet);
                }
            }

            // Store any changes in the document
            workbookClient.GetXmlDataStoreClient<Document>().StoreContent(document);

            TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.StoreDocument_Store, string.Empty);
            TimingEventSource.Log.EventCompleted(EventType.StoreDocument, bookName);
        }

        /// <summary>Store supplied Sheet to the dataStore.</summary>
        /// <param name="workbookClient">The book client.</param>
        /// <param name="document">The document who owns the Sheet.</param>
        /// <param name="sheet">The sheet to store.</param>
        public static void StoreSheet(IWorkbookClient workbookClient, Document document, Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            ExecuteSheetStorageAction(workbookClient, document, () => StoreSheet(workbookClient, sheet));
        }

        /// <summary>Remove supplied Sheet from the dataStore.</summary>
        /// <param name="workbookClient">The book client.</param>
        /// <param name="document">The document who owns the Sheet.</param>
        /// <param name="sheet">The sheet to store.</param>
        public static void RemoveSheet(IWorkbookClient workbookClient, Document document, Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            ExecuteSheetStorageAction(workbookClient, document, () => RemoveSheet(workbookClient, sheet, workbookClient.FullName));
        }

        /// <summary>Remove the locations in a sheet and the store content.</summary>
        /// <param name="workbookClient">The book client to operate on.</param>
        /// <param name="sheet">The sheet to remove.</param>
        /// <param name="bookName">The book name to search for in location infos.</param>
        private static void RemoveSheet(IWorkbookClient workbookClient, Sheet sheet, string bookName)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            sheet.RemoveLocations(bookName);
            workbookClient
                .GetXmlDataStoreClient<Sheet>(sheet.Id)
                .RemoveContent();
        }

        private static void StoreSheet(IWorkbookClient workbookClient, Sheet sheet)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.StoreDocument_StoreSheet, sheet.Id.ToString());
            workbookClient
                .GetXmlDataStoreClient<Sheet>(sheet.Id)
                .StoreContent(sheet);
            TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.StoreDocument_StoreSheet, sheet.Id.ToString());
        }

        private static void ExecuteSheetStorageAction(IWorkbookClient workbookClient, Document document, Action action)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var fullName = workbookClient.FullName;

            TimingEventSource.Log.EventStarted(EventType.StoreDocument, fullName);
            TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.StoreDocument_Store, string.Empty);

            document.ModifiedDate = DateTime.Now;
            document.ModifiedBy = Environment.UserName;

            var store = workbookClient.GetXmlDataStoreClient<Document>();
            store.StoreContent(document);

            TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.StoreDocument_Store, string.Empty);

            action();

            TimingEventSource.Log.EventCompleted(EventType.StoreDocument, fullName);
        }

        /// <summary>
        /// Loads the document associated with a given book.
        /// </summary>
        /// <param name="workbookClient">The book.</param>
        /// <returns><c>true</c> if we have loaded document information for this book, otherwise <c>false</c>.</returns>
        public bool LoadDocument(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (!this.session.IsLoggedIn)
            {
                return false;
            }

            if (!workbookClient.IsEditable)
            {
                string message;
                if (workbookClient.IsAnyLocationMapProtected)
                {
                    message = ViewModels.Properties.Resources.LocationMapProtected;
                }
                else
                {
                    message = ViewModels.Properties.Resources.WorkbookMarkedAsFinal;
                }

                workbookClient.DialogClient.ShowMessage(message);
                return false;
            }

            if (workbookClient.IsStructureProtected)
            {
                workbookClient.DialogClient.ShowMessage(ViewModels.Properties.Resources.WorkbookStructureProtected);
            }

            workbookClient.InitializeForContentLoading();

            DataSession dataSession =
                this.session.GetDataSession(workbookClient.Identity);

            IEnumerable<ReportMessage> reportMessages = null;
            var bookName = workbookClient.FullName;

            TimingEventSource.Log.EventStarted(EventType.LoadDocument, bookName);

            // Do the below in a try so we have a way to clean up/track
            // regardless of the out come of loading/upgrading/validation
            bool shouldStoreDocument = false;
            bool loadedWithoutError = false;
            try
            {
                Logger.WriteInformation("Loading document for workbook {0}", bookName);

                // Attempt to get the new document
                var documentResult = this.DocumentOpen(workbookClient, dataSession, bookName);
                var document = documentResult.Item1;
                var loadExistingDocumentResult = documentResult.Item2;

                // If the open of the current document was unsuccessful bail
                if (!loadExistingDocumentResult)
                {
                    return false;
                }

                // No document, but legacy data? We can still process.
                if (document == null && this.legacyDocumentDataProvider.ContainsDocumentData(workbookClient))
                {
                    Logger.WriteInformation("Loading legacy document for workbook {0}", bookName);

                    var legacyResult = this.LegacyDocumentOpen(workbookClient, dataSession);

                    reportMessages = legacyResult.Item1;
                    loadedWithoutError = legacyResult.Item2;
                    document = legacyResult.Item3;

                    // save any legacy upgrades
                    shouldStoreDocument = loadedWithoutError;
                }

                // NOTE: if document is STILL null, nothing will happen below and load will return false
                if (document != null)
                {
                    Logger.WriteInformation("Document loaded successfully for workbook {0}", bookName);

                    // ********** THE BELOW MUST BE PERFORMED AFTER EACH AND EVERY OPEN OPERATION **********
                    var definition = document.GetDefinition<ReportDocumentDefinition>();
                    if (definition?.Version > ProductVersions.LatestReportingWorkbookDefinitionVersion)
                    {
                        workbookClient.DialogClient.ShowMessage(string.Format(
                            CultureInfo.CurrentCulture,
                            ViewModels.Properties.Resources.ReportDefinitionVersionInvalid,
                            bookName));

                        this.session.DocumentManager.Remove(document);

                        return false;
                    }

                    var upgradeDocument = new UpgradeDocument(document);

                    // Upgrade the document
                    TimingEventSource.Log.SubEventStarted(EventType.LoadDocument, EventType.DefinitionUpgrade, string.Empty);
                    var documentUpgradeResult = ReportDefinitionManager.DocumentUpgrader.UpgradeDocument(dataSession, upgradeDocument);
                    TimingEventSource.Log.SubEventCompleted(EventType.LoadDocument, EventType.DefinitionUpgrade, string.Empty);

                    // Upgrade the book + sheets
                    TimingEventSource.Log.SubEventStarted(EventType.LoadDocument, EventType.DefinitionBookAndSheetUpgrade, string.Empty);
                    var containerUpgradeResult = ReportDefinitionManager.DocumentUpgrader.UpgradeDocumentContainer(workbookClient, document);
                    TimingEventSource.Log.SubEventCompleted(EventType.LoadDocument, EventType.DefinitionBookAndSheetUpgrade, string.Empty);

                    var documentsToConsiderForMessages = Enumerable.Concat(documentUpgradeResult?.Messages, containerUpgradeResult?.Messages);

                    reportMessages = reportMessages?.Concat(documentsToConsiderForMessages) ?? documentsToConsiderForMessages;
                    loadedWithoutError = documentUpgradeResult.Success && containerUpgradeResult.Success;
                    shouldStoreDocument = shouldStoreDocument || (loadedWithoutError && (documentUpgradeResult.WasUpgraded || containerUpgradeResult.WasUpgraded));

                    // Always create all location maps. This could also be done in the part above where the workbook is upgraded, but for
                    // readability it's a good idea to have everything related to location maps in the same place for cleanliness
                    workbookClient.CreateLocationMaps();

                    reportMessages = reportMessages?.Concat(EnsureReportDateIsValid(document, dataSession)) ?? EnsureReportDateIsValid(document, dataSession);
                }

                // Save document if it was upgraded.
                if (shouldStoreDocument)
                {
                    this.StoreDocument(workbookClient, false, true, true);
                }

                // Handle the message result
                if (reportMessages != null)
                {
                    this.HandleReportResult(workbookClient, reportMessages, document, bookName);
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.LoadDocument, bookName);
            }

            return loadedWithoutError;
        }

        private ValueTuple<Document, bool> DocumentOpen(IWorkbookClient workbookClient, DataSession dataSession, string bookName)
        {
            Document document = workbookClient.GetXmlDataStoreClient<Document>().GetContent();

            // no persisted document
            if (document == null)
            {
                return new ValueTuple<Document, bool>(null, true);
            }

            // check if the doc exists
            if (this.session.DocumentManager.Exists(document.Id))
            {
                document.ResetDocumentIdAndDates();
                workbookClient.SetDocumentId(document.Id);
            }

            // Remove any sheets that no longer exist on the workbook
            // Happens when a user drags a range of cells on the workbook actions panel that already had sheets on them to another place
            RemoveMissingSheets(workbookClient, document);

            var provider = new SheetProvider();

            // setup lazy loading for sheets
            foreach (var sheet in document.Sheets)
            {
                provider.AddSheetXmlDataStoreClient(sheet.Id, workbookClient.GetXmlDataStoreClient<Sheet>(sheet.Id));

                // replaces the each sheet's data to a lazy deserialized data.
                sheet.SetupLazyLoading(provider);
            }

            // Get the instance chosen by user.
            IEnumerable<DataInstance> dataInstances = this.session.GetInstances();

            if (dataInstances == null)
            {
                throw new InvalidOperationException("Data instances can't be null.");
            }

            var documentDataAdapter = ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.DocumentExtensions.GetFirstAdapterId(document);
            if (documentDataAdapter.HasValue)
            {
                if (documentDataAdapter != dataSession.DataInstance.DataAdapterId)
                {
                    workbookClient.DialogClient.ShowMessage(string.Format(
                            CultureInfo.CurrentCulture,
                            ElvaVio.OfficeConnect.Reporting.ViewModels.Properties.Resources.DifferentAdapterMessage,
                            bookName));

                    return new ValueTuple<Document, bool>(null, false);
                }
            }

            // Get the instance used for document.
            (DataInstance documentDataInstance, bool success, bool shouldStoreDocument) = this.GetDocumentDataInstance(workbookClient, document, dataInstances);

            // if we don't have a fitting data instance, indicate that we shouldn't load this document
            if (!success)
            {
                return new ValueTuple<Document, bool>(null, false);
            }

            // On some accounts, we never get here if we don't have an instance
            if (documentDataInstance != null)
            {
                dataSession.DataInstance = documentDataInstance;
            }

            this.session.DocumentManager.AddDocument(document, workbookClient, false);

            // because constructor doesn't have the document id we set it here ...
            if (workbookClient.GetDocumentId() != document.Id)
            {
                workbookClient.SetDocumentId(document.Id);
            }

            if (shouldStoreDocument)
            {
                this.StoreDocument(workbookClient, false, true, true);
            }

            return new ValueTuple<Document, bool>(document, true);
        }

        private ValueTuple<IEnumerable<ReportMessage>, bool, Document> LegacyDocumentOpen(IWorkbookClient workbookClient, DataSession dataSession)
        {
            DocumentDataOpenResult opened = this.legacyDocumentDataProvider.Open(workbookClient, dataSession);

            IEnumerable<ReportMessage> reportMessages = opened.Messages;

            if (opened.IsSuccessful)
            {
                this.session.DocumentManager.AddDocument(opened.Document, workbookClient);
            }

            return new ValueTuple<IEnumerable<ReportMessage>, bool, Document>(reportMessages, opened.IsSuccessful, opened.Document);
        }

        /// <summary>
        /// Unloads the document associated with a given documentId.
        /// </summary>
        /// <param name="documentId">documentId of the document to unload</param>
        public void UnloadDocument(Guid documentId)
        {
            if (!this.session.IsLoggedIn)
            {
                return;
            }

            if (!documentId.Equals(Guid.Empty))
            {
                if (this.session.DocumentManager.TryGet(documentId, out Document document))
                {
                    this.session.DocumentManager.Remove(document);
                }
            }
        }

        private void HandleReportResult(IWorkbookClient workbookClient, IEnumerable<ReportMessage> messages, Document document, string workbookName)
        {
            if (messages != null && messages.Any())
            {
                if (messages.HasOnlyOneItem())
                {
                    var firstMessage = messages.FirstOrDefault();

                    if (firstMessage.IsDocumentMessage)
                    {
                        if (this.applicationClient.HasWorkbook(workbookName))
                        {
                            workbookClient.Activate();
                        }

                        workbookClient.DialogClient.ShowMessage(firstMessage.Message);
                        return;
                    }
                }

                if (document != null)
                {
                    this.reportMessageClient.DisplayMessages(messages, document, workbookClient, this.applicationClient);
                }
            }
        }

        private ValueTuple<DataInstance, bool, bool> GetDocumentDataInstance(
            IWorkbookClient workbookClient,
            Document document,
            IEnumerable<DataInstance> dataInstances)
        {
            var documentInstanceId = document.GetFirstDataInstanceIdentity();

            DataInstance documentDataInstance = null;
            bool shouldStoreDocument = false;

            if (documentInstanceId != null)
            {
                documentDataInstance = FindDataInstance(dataInstances, documentInstanceId);

                if (documentDataInstance == null)
                {
                    var question = ViewModels.Properties.Resources.DifferentInstanceMessage;

                    if (workbookClient.DialogClient.GetYesNoInput(question))
                    {
                        documentDataInstance = this.session.CurrentInstance;
                        document.UpdateDataInstanceIdentity(documentDataInstance.Id);
                        shouldStoreDocument = true;
                    }
                    else
                    {
                        return new ValueTuple<DataInstance, bool, bool>(null, false, false);
                    }
                }
            }

            return new ValueTuple<DataInstance, bool, bool>(documentDataInstance, true, shouldStoreDocument);
        }

        private static DataInstance FindDataInstance(IEnumerable<DataInstance> instances, Identity instanceIdentity)
        {
            foreach (var instance in instances)
            {
                if (instance.Id.Equals(instanceIdentity))
                {
                    return instance;
                }

                // Search the child instances for the instance identity
                var child = FindDataInstance(instance.Children, instanceIdentity);

                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        private static IEnumerable<ReportMessage> EnsureReportDateIsValid(Document document, DataSession dataSession)
        {
            if (dataSession.HasData)
            {
                string message = dataSession.CalendarManager.EnsureReportDateIsValid(document);

                if (!string.IsNullOrEmpty(message))
                {
                    return new[] { new ReportMessage(new ResultMessage(message, ResultMessageType.NameCollision), Guid.Empty) };
                }
            }

            return Enumerable.Empty<ReportMessage>();
        }

        private static void RemoveMissingSheets(IWorkbookClient workbookClient, Document document)
        {
            var removedSheets = new List<Sheet>();

            foreach (var sheet in document.Sheets)
            {
                if (!workbookClient.ContainsWorksheet(sheet.Id))
                {
                    removedSheets.Add(sheet);
                }
            }

            // Calling RemoveSheet will change the collection
            foreach (var sheet in removedSheets)
            {
                document.RemoveSheet(sheet);
            }
        }
    }
}
