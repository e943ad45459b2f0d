/*
 * Holds the per-document state of the add-in and turns it into events, design-mode cell highlights
 * and filtered tagging explorer lists. Document data and content documents are kept in two
 * dictionaries keyed by DocumentContainerIdentity. Overloads without an identity use the identity
 * numbered 0. Design-mode display rebuilds highlights for the active worksheet: it refreshes
 * nugget locations, pairs cell data with row and column data, and replaces the previous highlights
 * with the new set. Explorer queries first refill a shared list of tagging infos from a Word
 * document. They then filter that list by grouped And/Or filter parameters and order the result by
 * worksheet.
 */
namespace Jalvono.MAX.Crossfire.Managers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows.Forms;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using ElvaVio.OfficeConnect.Windows;

    using Jalvono.MAX.Client.DocumentInterface;
    using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
    using Jalvono.MAX.Client.DocumentInterface.Data;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Common.Data.Activity;
    using Jalvono.MAX.Common.Data.DocumentContent;
    using Jalvono.MAX.Common.Data.Folio;
    using Jalvono.MAX.Common.Data.Linking;
    using Jalvono.MAX.Common.Data.Persistence;
    using Jalvono.MAX.Common.DataModel;
    using Jalvono.MAX.Common.DataModel.Attributes;
    using Jalvono.MAX.Common.DataModel.ReviewersGuide;
    using Jalvono.MAX.Common.Resources;
    using Jalvono.MAX.Crossfire.Data;
    using Jalvono.MAX.Crossfire.Data.Document;
    using Jalvono.MAX.Crossfire.Data.Interfaces;
    using Jalvono.MAX.Crossfire.Managers.DataProviders;
    using Jalvono.MAX.Crossfire.Presenters.Base.Interfaces;
    using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;
    using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide.Comparers;

    using CellAddress = ElvaVio.OfficeConnect.Common.CellAddress;
    using ValueType = Jalvono.MAX.Common.Data.ExcelValue.ValueType;
    using WordDocumentProperties = Jalvono.MAX.Crossfire.Data.Document.WordDocumentProperties;

    /// <summary>
    /// Process-wide manager reached through TheMgr; the constructor is private, so every caller
    /// shares the same dictionaries, tagging list and event subscribers.
    /// </summary>
    public sealed class DocumentDataManager : BaseProvider, IDocumentDataManager, IReviewDataProvider, IBaseProvider
    {
        /// <summary>
        /// Built once, when the type is first used, from Session.ActiveSession; because the
        /// constructor throws on a null session, a null active session at that point surfaces as a
        /// TypeInitializationException.
        /// </summary>
        public static DocumentDataManager TheMgr { get; } =
            new DocumentDataManager(Session.ActiveSession);
        /// <summary>
        /// Key used by every overload that takes no document identity, so those overloads always
        /// work on the document stored under identity 0.
        /// </summary>
        private static readonly DocumentContainerIdentity defaultDocumentIdentity =
            new DocumentContainerIdentity(0);

        private readonly Session session;
        public event DocumentChangedDelegate DocumentChangedEvent;

        public event LoadedDocumentChangedDelegate LoadedDocumentChangedEvent;

        public event FolioChangedDelegate FolioChangedEvent;

        public event DesignSheetDirtyStatusChangedDelegate DesignSheetDirtyStatusChangedEvent;

        /// <summary>
        /// Document data per identity; lookups depend on how DocumentContainerIdentity defines
        /// equality and hashing, and a null key makes the dictionary calls throw
        /// ArgumentNullException.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, DocumentData> documents =
            new Dictionary<DocumentContainerIdentity, DocumentData>();

        /// <summary>
        /// Content documents per identity, kept apart from documents so a content document can be
        /// reset or replaced without touching its DocumentData; ClearDocument and ClearDocuments
        /// empty both maps together.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, ContentDocument> contentDocuments =
            new Dictionary<DocumentContainerIdentity, ContentDocument>();

        /// <summary>
        /// Shared scratch list filled by GetFilteredTaggingResults when rebuildData is true and
        /// read by FilterTags and GetOrderedWorksheetsFromAllMarkup, so explorer results always
        /// reflect the document last rebuilt.
        /// </summary>
        private List<TaggingInfo> taggingInfoItems = new List<TaggingInfo>();


        /// <summary>
        /// Registers itself with BriterelCmd so that commands reach this same instance.
        /// </summary>
        private DocumentDataManager(Session session)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));

            BriterelCmd.documentDataMgr = this;
        }

        /// <summary>
        /// Dropping the entry makes the next GetContentDocument call for this identity create a
        /// fresh, empty ContentDocument; the stored DocumentData is left untouched.
        /// </summary>
        public void ResetContentDocument(DocumentContainerIdentity documentContainerId)
        {
            this.contentDocuments.Remove(documentContainerId);
        }

        public IApplicationControls MyAppControls { get; set; }

        /// <summary>
        /// Sets the FolioChanged for the document.
        /// </summary>
        /// <param name="documentContainerId">Identifies the target document.  May be null to indicate the default
        /// <see cref="DocumentContainerIdentity"/>.</param>
        /// <param name="value">The value to assign to the document's <see cref="DocumentData.FolioChanged"/> property.
        /// </param>
        /// <remarks>
        /// If the document with the ID specified by <paramref name="documentContainerId"/> does not exist, this
        /// method does nothing.
        /// </remarks>
        public void SetFolioChanged(DocumentContainerIdentity documentContainerId, bool value)
        {
            // GetWordDocumentData returns null both for an unknown identity and for one holding
            // Excel data, so Excel documents are never marked as changed here.
            WordDocumentData wordDocument = GetWordDocumentData(documentContainerId);
            
            if (wordDocument != null)
                wordDocument.FolioChanged = value;
        }


        public Jalvono.MAX.Common.Data.DocumentContent.ContentDocument GetContentDocument(
            DocumentContainerIdentity documentContainerId)
        {
            // Lazily creates and stores an empty content document on first request, so this method
            // never returns null and repeated calls return the same instance.
            if (this.contentDocuments.TryGetValue(documentContainerId, out ContentDocument contentDocument))
                return contentDocument;

            contentDocument = new ContentDocument();
            this.contentDocuments[documentContainerId] = contentDocument;

            return contentDocument;
        }

        public void SetContentDocument(DocumentContainerIdentity documentContainerId,
            ContentDocument contentDocument)
        {
            this.contentDocuments[documentContainerId] = contentDocument;
        }

        public static DocumentData BuildDefaultDocument(IDocumentProperties docProp)
        {
            // Only the WordFolio object type yields Word data; every other object type falls
            // through to a plain Excel document. Neither result is registered in the documents
            // map.
            if (docProp.GetDocumentObjectType() == ObjectType.WordFolio)
            {
                var crossFireDocument = WordDocumentData.Create();
                InitializeNonExcelDocument(crossFireDocument);
                return crossFireDocument;
            }

            // Unlike CreateDocumentData, this Excel document gets no folio date and no
            // DisplayZeroForNoData default.
            return ExcelDocumentData.Create();
        }

        public static void InitializeNonExcelDocument(WordDocumentData wordDocument)
        {
            if(wordDocument == null)
                throw new ArgumentNullException(nameof(wordDocument));

            // Marks the data as a Word folio before the sheet and noteblock setup that follows.
            wordDocument.MyNuggetInfo.MyObjectType = ObjectType.WordFolio;

            // The noteblock below needs LinkDocument, so a missing document sheet is created
            // first.
            if (wordDocument.LinkDocument == null)
            {
                wordDocument.CreateDocumentSheet();
            }

            // Adds the single noteblock under the fixed key NoteblockInfo.Id, named after the
            // document sheet; both callers in this class pass a freshly created WordDocumentData.
            var noteblockSheet = wordDocument.LinkDocument;
            var noteblock = new NoteblockInfo { SheetName = noteblockSheet.Name };
            noteblockSheet.Noteblocks.Add(NoteblockInfo.Id, noteblock);
        }

        public WordDocumentData GetOrCreateWordDocumentData(DocumentContainerIdentity documentContainerId)
        {
            WordDocumentData wordDoc;
            // Creates and stores a Word document only when the identity is unknown; if Excel data
            // is already stored under it, the cast yields null and the stored data is not
            // replaced.
            if (!this.documents.TryGetValue(documentContainerId, out DocumentData l_Doc))
            {
                wordDoc = WordDocumentData.Create();
                InitializeNonExcelDocument(wordDoc);
                this.documents[documentContainerId] = wordDoc;
            }
            else
                wordDoc = l_Doc as WordDocumentData;

            return wordDoc;
        }

        /// <summary>
        /// Returns the <see cref="WordDocumentData"/> for the specified document. Returns null if the document
        /// could not be found or was not a Word Document.
        /// </summary>
        /// <param name="documentContainerId">
        /// Identifies the target document. Cannot be null.
        /// </param>
        /// <returns>
        /// The document object or null.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="documentContainerId"/> is null.
        /// </exception>
        public WordDocumentData GetWordDocumentData(DocumentContainerIdentity documentContainerId)
        {
            // Pure lookup with no creation; when the key is absent, doc stays null and the cast
            // returns null.
            this.documents.TryGetValue(documentContainerId, out DocumentData doc);
            return doc as WordDocumentData;
        }
        /// <summary>
        /// Returns the <see cref="ExcelDocumentData"/> for the default document. Returns null if the document
        /// could not be found or was not an Excel document.
        /// </summary>
        /// <returns>
        /// The document object or null.
        /// </returns>
        public ExcelDocumentData GetExcelDocumentData()
        {
            // GetDocumentData creates a document when none is stored, so a missing default
            // document is created here rather than reported. The cast is null only when the
            // default identity holds Word data.
            return GetDocumentData(defaultDocumentIdentity) as ExcelDocumentData;
        }

        /// <summary>
        /// Returns the <see cref="DocumentData"/> for the specified document.
        /// </summary>
        /// <param name="documentContainerId">
        /// Identifies the target document. Cannot be null.
        /// </param>
        /// <returns>
        /// The document object.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="documentContainerId"/> is null.
        /// </exception>
        public DocumentData GetDocumentData(DocumentContainerIdentity documentContainerId)
        {
            // On a miss, a new ExcelDocumentData is stored under the identity, so later calls
            // return the same instance.
            if (!this.documents.TryGetValue(documentContainerId, out DocumentData doc))
            {
                doc = CreateDocumentData();
                // The object type is copied from the static design template's document properties,
                // not derived from the identity.
                doc.MyNuggetInfo.MyObjectType = DocumentData.MyDesignTemplate.GetDocumentProperties().GetDocumentObjectType();
                this.documents[documentContainerId] = doc;
            }

            return doc;
        }

        public TemplateRegion GetSelectedTemplateRegion(DocumentContainerIdentity documentContainerId)
        {
            // Each step of the chain may yield null: no document, no active sheet or no sheet
            // template. The selection from the DesignTemplate member is used in any of those
            // cases, and also when the sheet has no selected region.
            return GetActiveDesignSheetInfo(documentContainerId)?.DesignTemplate?.GetSelectedTemplateRegion()
                ?? DesignTemplate?.GetSelectedTemplateRegion();
        }

        public TemplateRegion GetSelectedTemplateRegion()
        {
            return GetSelectedTemplateRegion(defaultDocumentIdentity);
        }

        /// <summary>
        /// Creates a new document.
        /// </summary>
        private ExcelDocumentData CreateDocumentData()
        {
            // New Excel documents default to the report date and to showing zero where there is no
            // data.
            var doc = ExcelDocumentData.Create();
            doc.MyFolioProperties.FolioDate = GetReportDate();
            doc.MyFolioProperties.DisplayZeroForNoData = true;

            return doc;
        }

        private DateTime GetReportDate()
        {
            // Today's date with the time part removed, used unchanged when the session is not yet
            // initialized.
            var result = DateTime.Now.Date;

            // Once initialized, the session maps today's date to a report date it accepts.
            if (session.IsInitialized)
            {
                result = session.GetValidReportDate(result);
            }

            return result;

        }

        internal void SetDocumentData(DocumentContainerIdentity documentContainerId, DocumentData dd)
        {
            // Replaces or adds the data without touching the content document stored for the same
            // identity.
            this.documents[documentContainerId] = dd;
        }

        public Jalvono.MAX.Crossfire.Data.SpreadsheetCellData GetSpreadsheetCellData(int row, int col)
        {
            return null;
        }

        /// <summary>
        /// This is used in serialization
        /// </summary>
        /// <returns></returns>
        public Jalvono.MAX.Crossfire.Data.DocumentData GetCrossfirePersistentData(DocumentContainerIdentity documentContainerId)
        {
            // For a stored document the object type is reset from GetLocalDocumentObjectType
            // before the data is prepared for serialization; an unknown identity returns null and
            // nothing is prepared.
            if (this.documents.TryGetValue(documentContainerId, out DocumentData dd))
            {
                dd.MyNuggetInfo.MyObjectType = DocumentData.MyDesignTemplate.GetDocumentProperties().GetLocalDocumentObjectType();
                dd.PrepareDocumentForSerialization();
            }

            return dd;
        }

        /// <summary>
        /// This is used in deserialization
        /// </summary>
        /// <returns></returns>
        public void SetCrossfirePersistentData(DocumentContainerIdentity documentContainerId, DocumentData documentData)
        {
            // A null payload means nothing was deserialized. The method then reuses or creates
            // Word data for the identity and stamps it with the design template's object type
            // before storing it.
            if(documentData == null)
            {
                documentData = GetOrCreateWordDocumentData(documentContainerId);
                documentData.MyNuggetInfo.MyObjectType = DocumentData.MyDesignTemplate.GetDocumentProperties().GetDocumentObjectType();
            }
            this.documents[documentContainerId] = documentData;
        }

        public void DisplayInvalidObjectsInFolioMessage()
        {
            ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Warning.FailureToFindObject"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
        }

        public ClientDesignSheetInfo GetActiveDesignSheetInfo()
        {
            return GetActiveDesignSheetInfo(defaultDocumentIdentity);
        }

        /// <summary>
        /// Returns active design sheet
        /// </summary>
        public ClientDesignSheetInfo GetActiveDesignSheetInfo(DocumentContainerIdentity documentContainerId)
        {
            // Returns null for an unknown identity instead of creating a document, unlike
            // GetDocumentData.
            if (this.documents.TryGetValue(documentContainerId, out DocumentData document))
            {
                return document.GetActiveDesignSheetInfo();
            }

            return null;
        }

        public List<ContentSection> AddContentSection(DocumentContainerIdentity documentId, string title, Guid id, Guid parentId, string userName, string userEmail, int index, bool xbrlOnly)
        {
            // The folio is marked changed before the section is added, and only Word data carries
            // the flag.
            SetFolioChanged(documentId, true);

            // Never null, because GetContentDocument creates an empty content document when none
            // exists. The section is added with ActivityState.Added.
            ContentDocument contentDocument = GetContentDocument(documentId);
            List<ContentSection> sections = contentDocument?.AddContentSection(title, id, parentId, userName, userEmail,
                true, index, xbrlOnly, ActivityState.Added);

            WordDocumentData wordDocument = GetWordDocumentData(documentId);
            // The Word folio properties receive the content document's section list, so the folio
            // saved for Word carries the same sections.
            if (wordDocument != null)
                wordDocument.MyFolioProperties.ContentSections = contentDocument?.ContentSections;

            return sections;
        }

        public void UpdateContentSection(DocumentContainerIdentity documentContainerId, ContentData data)
        {
            if (documentContainerId == null)
                throw new ArgumentNullException(nameof(documentContainerId));

            if(data == null)
                throw new ArgumentNullException(nameof(data));

            GetContentDocument(documentContainerId)?.UpdateSection(data.Id, data.UserName, data.UserEmail, data.Reason, data.Locked, 
                data.Index, data.State, data.OperationType, data.Status);
        }

        public List<ContentSection> GetContentSections(DocumentContainerIdentity documentContainerId)
        {
            return GetContentDocument(documentContainerId)?.ContentSections;
        }


        public List<ContentSection> RemoveContentSection(DocumentContainerIdentity documentId, Guid id, string userName)
        {
            var contentDocument = GetContentDocument(documentId);
            if (contentDocument == null)
                return null;

            // The section is looked up before removal so it can still be found in the Word folio
            // list after the content document drops it.
            var section = contentDocument.GetContentSection(id);
            var sections = contentDocument.RemoveContentSection(id, userName);

            var wordDocument = GetWordDocumentData(documentId);
            if (wordDocument != null)
            {
                // The folio is marked changed for any Word document, including when the removal is
                // refused.
                SetFolioChanged(documentId, true);
                // The Word list follows only a removal the content document made; a refused one
                // (the section is locked by another user) leaves it.
                if (sections != null && section != null)
                {
                    if (wordDocument.MyFolioProperties.ContentSections.Contains(section))
                        wordDocument.MyFolioProperties.ContentSections.Remove(section);
                }
            }

            return sections;
        }
        
        public void SetRangeFromNuggetFolioCache(string sheetName, NuggetFolioCache nfc, CellAddress ca)
        {
            // Reads the design template's view of the target cell so the cached nugget value and
            // the sheet can be reconciled.
            var cvi = DocumentData.MyDesignTemplate.GetCellValueInfo(sheetName, ca.Row, ca.Column);
            var setRange = true;

            // Formula cache entries follow the sheet. If the cell already holds a non-empty
            // formula, that formula overwrites the cached value and nothing is written back to the
            // sheet.
            if (nfc.MyExcelValue.MyValueType == ValueType.Formula)
            {
                if (cvi.IsFormula && cvi.Formula.Length > 0)
                {
                    nfc.MyExcelValue.MyValue = cvi.Formula.ToString();
                    setRange = false;
                }
                else
                {
                    // The cell has no formula, so it becomes a formula cell holding the cached
                    // formula text.
                    cvi.IsFormula = true;
                    cvi.Formula = nfc.MyExcelValue.MyValue;
                }
            }
            else
            {
                // Non-formula values always overwrite the cell as a plain value, clearing its
                // formula flag.
                cvi.IsFormula = false;
                cvi.Value2 = nfc.MyExcelValue.MyValue;
            }

            // When written, a single-item list with a selection at the address is sent. For
            // example, a cached value 12 at row 3, column 2 becomes Value2 = 12 at (3,2).
            if (setRange)
            {
                cvi.SelectionInfo = new SelectionInfo(ca);

                var cviList = new List<CellValueInfo> { cvi };
                DocumentData.MyDesignTemplate.SetCellValueInfo(sheetName, cviList);
            }
        }

        public void TryBuildDocument(DocumentContainerIdentity id, NuggetFolio folio)
        {
            // The Excel document built from the folio replaces any stored document for the
            // identity.
            var doc = ExcelDocumentData.BuildDocumentData(folio);
            documents[id] = doc;
            // Calls the private overload that derives a ContentDocument from the new data.
            SetContentDocument(id, doc);
        }

        private void SetContentDocument(DocumentContainerIdentity id, DocumentData dd)
        {
            // Data without an ObjectUniqueKey yields no content document, and any earlier one
            // stays in place. A key that is not in GUID format makes the Guid constructor throw
            // FormatException.
            if (string.IsNullOrEmpty(dd?.MyNuggetInfo.ObjectUniqueKey))
                return;

            // The content document takes its name from the friendly name and its RecId from the
            // unique key. The activity entity id is the RecId in string form.
            var content = new ContentDocument
            {
                Name = dd.MyNuggetInfo.FriendlyName,
                RecId = new Guid(dd.MyNuggetInfo.ObjectUniqueKey)
            };
            content.CurrentActivityInfo.EntityId = content.RecId.ToString();

            // Sections are copied only when the folio has them; otherwise the new content document
            // keeps its own default list.
            if (dd.MyFolioProperties.ContentSections != null)
                content.ContentSections = dd.MyFolioProperties.ContentSections;

            SetContentDocument(id, content);
        }

        public void OnDesignSheetDirtyStatusChanged(string worksheetName, bool isDirty)
        {
            DesignSheetDirtyStatusChangedEvent?.Invoke(worksheetName, isDirty);
        }

        public void OnDocumentChanged()
        {
            // The selection comes from the static design template, not from a particular document
            // identity.
            var region = DocumentData.MyDesignTemplate.GetSelectedTemplateRegion();

            if (region != null)
                OnDocumentChanged(new TemplateRegion[] { region });
            else
                OnDocumentChanged(null);
        }

        private void OnDocumentChanged(TemplateRegion[] selectedRegion)
        {
            // With no subscribers nothing happens, so neither the indicator refresh nor the
            // dirty-status event runs.
            if (DocumentChangedEvent != null)
            {
                // A non-empty selection is passed on and the design mode highlights are then
                // redrawn for the active sheet.
                if (selectedRegion != null && selectedRegion.Length > 0)
                {
                    DocumentChangedEvent.Invoke(selectedRegion);

                    TryDisplayDesignModeIndicators();
                }
                else
                {
                    // With no selection, listeners get null and are also told, through a null
                    // sheet name, that the design sheet is dirty.
                    DocumentChangedEvent(null);

                    OnDesignSheetDirtyStatusChanged(null, true);
                }
            }
        }

        public void RaiseLoadedDocumentChangedEvent(DocumentContainerIdentity documentContainerId)
        {
            // The region always comes from the default document, whatever identity is passed, and
            // the array may hold a single null element.
            var region = new TemplateRegion[] { GetSelectedTemplateRegion() };

            if (LoadedDocumentChangedEvent != null)
            {
                LoadedDocumentChangedEvent.Invoke(documentContainerId, region);
            }

            // DocumentChangedEvent is raised after LoadedDocumentChangedEvent, so listeners see
            // the load before the general change.
            OnDocumentChanged();
        }

        /// <summary>
        /// Let others know that we need to save
        /// </summary>
        public void OnFolioChanged()
        {
            // Highlights are redrawn only when someone listens for folio changes.
            if (FolioChangedEvent != null)
            {
                FolioChangedEvent.Invoke();

                TryDisplayDesignModeIndicators();
            }
        }

        /// <summary>
        /// Gets or sets the properties for the ActiveDocument.
        /// </summary>
        /// <remarks>
        /// Assumes you really mean the active document.  If you require a specific document, use
        /// the overload of this method that takes an explicit <see cref="DocumentContainerIdentity"/>.
        /// </remarks>
        public FolioProperties GetFolioProperties()
        {
            return GetFolioProperties(defaultDocumentIdentity);
        }

        /// <summary>
        /// Gets or sets the properties for the specified document.
        /// </summary>
        public FolioProperties GetFolioProperties(DocumentContainerIdentity documentContainerId)
        {
            // Only Word data yields properties; Excel data or an unknown identity returns null.
            DocumentData documentData = GetWordDocumentData(documentContainerId);

            return documentData?.MyFolioProperties;
        }

        /// <summary>
        /// This method will update the location information on all of the nuggets.  If this
        /// we have a nugget that doesn't have a valid location, that nugget will be removed.
        /// </summary>
        /// <param name="sheet">The sheet is used to update all of the NuggetFolioCaches </param>
        public static void UpdateNuggetLocations(BaseDesignSheetInfo sheet)
        {
            if(sheet == null)
                throw new ArgumentNullException(nameof(sheet));

            UpdateNuggetLocations(sheet, true);
        }

        /// <summary>
        /// This method will update the location information on all of the nuggets.  If this
        /// we have a nugget that doesn't have a valid location, that nugget will be removed.
        /// </summary>
        /// <param name="sheet">The sheet is used to update all of the NuggetFolioCaches </param>
        /// <param name="deleteNuggetsWithoutLocations">if this is true, remove the nuggets with no cached location so that it can be updated lazy </param>
        public static void UpdateNuggetLocations(BaseDesignSheetInfo sheet, bool deleteNuggetsWithoutLocations)
        {
            if (sheet == null)
                throw new ArgumentNullException(nameof(sheet));

            // One cache is shared by every lookup in the loop and cleared at the end, so its
            // entries do not outlive this call.
            var oldLocationCache = LocationManager.Instance.CreateCache();
            var nuggetsToBeDeleted = new List<NuggetFolioCache>();

            // Each nugget's location is resolved again through the sheet key, and the old and new
            // cell addresses are compared.
            foreach (var nugget in sheet.Nuggets)
            {
                // The address before re-resolving, needed to tell a nugget that lost its cell from
                // one that never had a cell.
                var oldCellAddress = nugget.Location.GetCellAddress();

                //This updates the cached location information
                var location = LocationManager.Instance.GetLocation(
                    LocationHelper.GetLocationInfo(null, sheet.SheetKey, nugget.Location.LocationInfo), oldLocationCache);
                var newCellAddress = location.GetCellAddress();

                // Only a nugget that had a cell and now resolves to none is queued. A nugget that
                // was empty before and after is left as it is.
                if (deleteNuggetsWithoutLocations
                        && oldCellAddress != CellAddress.Empty
                        && newCellAddress == CellAddress.Empty)
                {
                    nuggetsToBeDeleted.Add(nugget);
                }
                else if (newCellAddress != CellAddress.Empty)
                {
                    // A found address is written back to the nugget. A lost address with deletion
                    // turned off leaves the nugget's old location in place.
                    nugget.UpdateLocation(location);
                }

                // Label suppression rows are refreshed for every nugget, including those queued
                // for deletion.
                if (nugget.HasLabelSuppression)
                {
                    nugget.MyLabelSuppression.UpdateDependentRowLocations(null, sheet.Key);
                }
            }

            // Deletion waits until after the loop so sheet.Nuggets is not changed while it is
            // being enumerated.
            if (deleteNuggetsWithoutLocations)
            {
                foreach (var nugget in nuggetsToBeDeleted)
                {
                    sheet.DeleteNugget(nugget);
                }
            }

            oldLocationCache.Clear();
        }

        public void ClearDocument(DocumentContainerIdentity documentContainerId)
        {
            if (documentContainerId == null)
                throw new ArgumentNullException(nameof(documentContainerId));

            // Removing an identity that is not stored is a no-op for both maps.
            this.documents.Remove(documentContainerId);
            this.contentDocuments.Remove(documentContainerId);
        }

        /// <summary>
        /// Whether edits that reach beyond one content section (such as inserting a picture or a
        /// link outside a section) are allowed: a document without content sections is open to
        /// them, one with sections only while the current user holds the document's lock.
        /// </summary>
        public bool AllowDocumentLevelOperations(DocumentContainerIdentity documentContainerId)
        {
            var contentDocument = GetContentDocument(documentContainerId);
            // An identity never seen gets an empty content document from GetContentDocument, so it
            // counts as having no sections and returns true.
            if (contentDocument.ContentSections == null || contentDocument.ContentSections.Count == 0)
                return true;

            return contentDocument.IsLockedBy(LocalCacheManager.CurrentUserName);
        }

        public bool HasDocument(DocumentContainerIdentity documentContainerId)
        {
            if (documentContainerId == null)
                throw new ArgumentNullException(nameof(documentContainerId));

            // Checks only the documents map; a content document alone does not count.
            return this.documents.ContainsKey(documentContainerId);
        }

        public void ClearDocuments()
        {
            this.documents.Clear();
            this.contentDocuments.Clear();
        }

        public Boolean MyQueryDesignModeOn
        {
            get
            {
                // Reads the flag from the default document's active sheet; without one, the mode
                // reads as off and the setter does nothing.
                var info = GetActiveDesignSheetInfo();

                return info?.AnalyticsCrossTracksOn ?? false;
            }
            set 
            {
                var info = GetActiveDesignSheetInfo();
                if (info != null)
                {
                    info.AnalyticsCrossTracksOn = value;
                }
            }
        }

        public Boolean MyTaggingDesignModeOn
        {
            get
            {
                var info = GetActiveDesignSheetInfo();

                return info?.TaggingCrossTracksOn ?? false;
            }

            set 
            {
                var info = GetActiveDesignSheetInfo();
                if (info != null)
                {
                    info.TaggingCrossTracksOn = value;
                }
            }
        }

        private Boolean myDesignModeOn
        {
            // Design mode counts as on when either the query or the tagging mode is on for the
            // active sheet.
            get { return this.MyQueryDesignModeOn || this.MyTaggingDesignModeOn; }
        }

        //Helper function to remove redundant code
        static CellAddress GetCellAddressFromSpreadsheetCellDatas(
            SpreadsheetCellData rowSSCD,
            SpreadsheetCellData colSSCD,
            SpreadsheetCellData cellSSCD)
        {
            // Cell data wins. Otherwise the address takes its row from the row data and its column
            // from the column data; for example, row data at (5,1) and column data at (1,3) give
            // (5,3).
            if (cellSSCD != null)
            {
                return cellSSCD.GetCellAddressStruct();
            }
            else
            {
                // If either the row or the column data is missing, CellAddress.Empty is returned.
                return (rowSSCD != null && colSSCD != null)
                    ? new CellAddress(rowSSCD.GetCellAddressStruct().Row, colSSCD.GetCellAddressStruct().Column)
                        : CellAddress.Empty;
            }
        }
        public bool TryDisplayDesignModeIndicators()
        {
            // Only the default document's active sheet is considered, and it must be a
            // WorksheetInfo, or the private overload returns false.
            if (myDesignModeOn == false) return false; //Nothing displayed in Browse mode.

            var info = GetActiveDesignSheetInfo() as WorksheetInfo;
            if(TryDisplayDesignModeIndicators(info) == false)
            {
                return false;
            }

            return true;
        }

        private bool TryDisplayDesignModeIndicators(WorksheetInfo designSheet)
        {
            if (designSheet == null) return false;
            if (myDesignModeOn == false) return false;

            var newDesignModeResults = new DesignModeCollections<DesignDisplayBase>();
            var newDesignModeFormats = new DesignModeCollections<ExcelFormat>();
            var staleDisplayList = new DesignModeCollections<DesignDisplayBase>();
            var staleDisplayFormats = new DesignModeCollections<ExcelFormat>();

            // Refreshes and prunes nugget locations before any highlight is computed, so cells use
            // current addresses.
            UpdateNuggetLocations(designSheet);

            // Four cases depend on which header collections are empty. With neither rows nor
            // columns, each cell is judged alone.
            if (designSheet.HashRowDataCollection.Count == 0 && designSheet.HashColumnDataCollection.Count == 0)
            {
                if (designSheet.HashCellDataCollection.Count > 0)
                {
                    UpdateDesignModeCellsWithIntersect(designSheet.HashCellDataCollection.Values, Enumerable.Empty<SpreadsheetCellData>(), newDesignModeResults);
                }
            }
            else if (designSheet.HashRowDataCollection.Count == 0)
            {
                // With only column data present, each cell is paired with a column that shares its
                // row or column.
                UpdateDesignModeCellsWithIntersect(designSheet.HashCellDataCollection.Values, designSheet.HashColumnDataCollection.Values, newDesignModeResults);
            }
            else if (designSheet.HashColumnDataCollection.Count == 0)
            {
                // With only row data present, each cell is paired with a row in the same way.
                UpdateDesignModeCellsWithIntersect(designSheet.HashCellDataCollection.Values, designSheet.HashRowDataCollection.Values, newDesignModeResults);
            }
            else
            {
                // With both present, cell data is indexed by address. ToDictionary throws
                // ArgumentException if two cells share an address.
                var hashCellDataByAddress = designSheet.HashCellDataCollection.Values.ToDictionary(v => v.Location.GetCellAddress(), v => v);

                // True selects the query rules in BuildDesignModeResult, and false the tagging
                // rules. False is only reached here when tagging mode is on.
                var forMemory = MyQueryDesignModeOn;
                // Every row is crossed with every column: 2 rows and 3 columns give 6 candidate
                // cells, each combined with any cell data stored at that intersection.
                foreach (var rowData in designSheet.SpreadsheetRowDataList)
                {
                    var theRow = rowData.GetCellAddressStruct();
                    foreach (var columnData in designSheet.SpreadsheetColumnDataList)
                    {
                        var theColumn = columnData.GetCellAddressStruct();

                        SpreadsheetCellData cellData = null;
                        var intersectCellAddress = new CellAddress(theRow.Row, theColumn.Column);
                        // Cell data used at an intersection is removed from the index, so only
                        // cells off every intersection remain afterwards.
                        if (hashCellDataByAddress.TryGetValue(new CellAddress(theRow.Row, theColumn.Column), out cellData))
                        {
                            hashCellDataByAddress.Remove(intersectCellAddress);
                        }

                        // Results typed None are dropped; the others are added or update an
                        // existing item at the same cell.
                        var anyValidProp = BuildDesignModeResult(columnData, rowData, cellData, forMemory);
                        if (anyValidProp != null && anyValidProp.MyDataType != DesignDisplayBase.DataType.None)
                        {
                            newDesignModeResults.AddOrUpdateDesignModeItem(anyValidProp);
                        }
                    }
                }
                // The cells left over are judged alone, with an empty intersect list.
                if (hashCellDataByAddress.Count > 0)
                {
                    UpdateDesignModeCellsWithIntersect(hashCellDataByAddress.Values, Enumerable.Empty<SpreadsheetCellData>(), newDesignModeResults);
                }
            }

            //Compare after calculations are complete.
            foreach (var kvp in designSheet.DesignModeResults.GetAllDesignModeItems())
            {
                //Item no longer exists in the new display list.  Add it to the stale list.
                if (newDesignModeResults.TryGetDesignModeItem(kvp, out var dummy) == false)
                {
                    // An item shown before but missing from the new set becomes stale, and its
                    // saved original format is queued so the display can be restored.
                    staleDisplayList.AddOrUpdateDesignModeItem(kvp);
                    if (designSheet.DesignModeOrigFormats.TryGetDesignModeItem(new ExcelFormat(kvp.MyCellAddress), out var format))
                    {
                        staleDisplayFormats.AddOrUpdateDesignModeItem(format);
                    }
                }
            }

            //Go over items for format.
            foreach (var kvp in newDesignModeResults.GetAllDesignModeItems())
            {
                // New items reuse any original format already saved for their cell.
                if (designSheet.DesignModeOrigFormats.TryGetDesignModeItem(new ExcelFormat(kvp.MyCellAddress), out var format))
                {
                    newDesignModeFormats.AddOrUpdateDesignModeItem(format);
                }
            }

            //Clear stale displays.
            if (staleDisplayList.Count > 0)
            {
                // Stale highlights are cleared before the new ones are drawn, with false marking
                // removal.
                DocumentData.MyDesignTemplate.SetDesignModeDisplay(designSheet.Name, staleDisplayList, ref staleDisplayFormats, false);
            }

            //Craft new display.
            DocumentData.MyDesignTemplate.SetDesignModeDisplay(designSheet.Name, newDesignModeResults, ref newDesignModeFormats, true);

            // The new results and formats replace the old ones and become the baseline for the
            // next stale comparison; the formats may have been changed through ref by the display
            // call.
            designSheet.DesignModeResults = newDesignModeResults;
            designSheet.DesignModeOrigFormats = newDesignModeFormats;

            return true;
        }

        private void UpdateDesignModeCellsWithIntersect(IEnumerable<SpreadsheetCellData> cells, IEnumerable<SpreadsheetCellData> intersect, DesignModeCollections<DesignDisplayBase> designModeResults)
        {
            // A null list makes the method return without adding anything.
            if (cells == null || intersect == null) return;

            // Materialized once because it is scanned again for every cell.
            var intersectFinal = intersect.ToList();
            var forMemory = MyQueryDesignModeOn;
            foreach (var cellData in cells)
            {
                var theCellAddress = cellData.GetCellAddressStruct();
                var found = false;
                // Only the first header entry sharing the cell's row or column is used; the loop
                // stops at it.
                foreach (var intersection in intersectFinal)
                {
                    var theInterectAddress = intersection.GetCellAddressStruct();
                    if (theCellAddress.Column == theInterectAddress.Column || theCellAddress.Row == theInterectAddress.Row) //because by default intersect cells fill out extra Columns and Rows.
                    {
                        // The match is passed as column data when the columns agree and as row
                        // data when the rows agree. For example, cell (4,2) and header (1,2) give
                        // column data only, while a header at the same address fills both.
                        var anyValidProp = BuildDesignModeResult(
                            theCellAddress.Column == theInterectAddress.Column ? intersection : null,
                            theCellAddress.Row == theInterectAddress.Row ? intersection : null,
                            cellData, forMemory);
                        if (anyValidProp != null && anyValidProp.MyDataType != DesignDisplayBase.DataType.None)
                        {
                            designModeResults.AddOrUpdateDesignModeItem(anyValidProp);
                        }

                        found = true;
                        break;
                    }
                }
                // A cell with no matching header is judged alone.
                if (!found)
                {
                    var anyValidProp = BuildDesignModeResult(null, null, cellData, forMemory);
                    if (anyValidProp != null && anyValidProp.MyDataType != DesignDisplayBase.DataType.None)
                    {
                        designModeResults.AddOrUpdateDesignModeItem(anyValidProp);
                    }
                }
            }
        }


        /// <summary>
        /// Gets a design mode result of correct value which is what we will show in design mode
        /// for a cell.
        /// </summary>
        /// <param name="columnData"></param>
        /// <param name="rowData"></param>
        /// <param name="cellData"></param>
        /// <returns>a result or null if its not possible to ascertain a type</returns>
        private static DesignDisplayBase BuildDesignModeResult(SpreadsheetCellData columnData,
                SpreadsheetCellData rowData,
                SpreadsheetCellData cellData,
                bool isDesignModeOn)
        {

            // The address is computed before the null checks; when all three inputs are null it
            // comes out Empty and the method returns null.
            var cellAddress = GetCellAddressFromSpreadsheetCellDatas(rowData, columnData, cellData);
            var designObject = new DesignDisplayBase(cellAddress);

            //Don't do anything if there is no data.
            if (columnData == null && rowData == null && cellData == null) return null;
            // Addresses with a row or column below 1 produce no result.
            if (cellAddress.Row <= 0 || cellAddress.Column <= 0) return null;

            // Query rules: the cell's own type comes first, then labels on the column or row, then
            // the row's type when both headers exist.
            if (isDesignModeOn)
            {
                if (cellData != null)
                {
                    var addLabel = true;

                    // May leave the type as None, for example when the cache is null or is a Value
                    // without a category container or suppression attributes.
                    SetQueryDataTypeFromNuggetFolioCache(designObject, cellData.MyNuggetFolioCache);

                    //Check validity of the modeladd, Note we have to do a bunch of checks in the nfc and data type checks because of the way the data is store
                    if (designObject.MyDataType == DesignDisplayBase.DataType.None && cellData.MyNuggetFolioCache != null && cellData.MyNuggetFolioCache.MyDataType == NuggetFolioCache.DataType.Value)
                    {
                        // A Value cache that did not qualify does not stop the search, so header
                        // labels can still mark the cell. Any other cell result, even None, is
                        // returned directly.
                        addLabel = false;
                    }

                    if (addLabel)
                    {
                        return designObject;
                    }
                }

                //Then check merge values only for bordering..
                var intersect = 0;

                // A label on either the column or the row marks the cell as Label, and both may
                // count.
                if (columnData != null && columnData.DataType == NuggetFolioCache.DataType.Label)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.Label;
                    ++intersect;
                }
                if (rowData != null && rowData.DataType == NuggetFolioCache.DataType.Label)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.Label;
                    ++intersect;
                }
                if (intersect > 0) return designObject;

                // Without labels, a full row and column pair takes its type from the row's cache.
                // Having only one header yields null.
                if (columnData != null && rowData != null)
                {
                    SetQueryDataTypeFromNuggetFolioCache(designObject, rowData.MyNuggetFolioCache);
                    return designObject;
                }
            }
            else
            {
                // Tagging rules: only calendar nuggets with a date value produce Memo.
                if(cellData != null)
                {
                    SetTaggingDataTypeFromNuggetFolioCache(designObject, cellData.MyNuggetFolioCache);
                }

                // Without a cell result, both headers are needed. The row is tested first, and
                // only if it yields Memo is the type reset and the column tested, so both must be
                // dated calendar nuggets.
                if (designObject.MyDataType == DesignDisplayBase.DataType.None && columnData != null && rowData != null)
                {
                    SetTaggingDataTypeFromNuggetFolioCache(designObject, rowData.MyNuggetFolioCache);
                    if (designObject.MyDataType != DesignDisplayBase.DataType.None)
                    {
                        designObject.MyDataType = DesignDisplayBase.DataType.None;
                        SetTaggingDataTypeFromNuggetFolioCache(designObject, columnData.MyNuggetFolioCache);
                    }
                }

                // Tagging mode returns null rather than a None-typed result.
                if(designObject.MyDataType == DesignDisplayBase.DataType.None)
                    return null;
                return designObject;
            }

            return null;
        }

        private static void SetQueryDataTypeFromNuggetFolioCache(DesignDisplayBase designObject, NuggetFolioCache nfc)
        {
            if (nfc == null) return;

            // Precedence: label suppression wins over data type, then a valid Value, then Label,
            // then CalendarNugget. Any other type leaves the result unchanged.
            if (nfc.MyLabelSuppression != null)
            {
                designObject.MyDataType = DesignDisplayBase.DataType.LabelSuppression;
            }
            else if (nfc.MyDataType == NuggetFolioCache.DataType.Value)
            {
                // A Value counts only when it has a category nugget container or suppression
                // attributes.
                bool isValid = false;

                if (nfc.MyCategoryNuggetContainer != null) isValid = true;
                else if (nfc.MySuppressionAttributes != null) isValid = true;

                if (isValid)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.Value;
                }

            }
            else if (nfc.MyDataType == NuggetFolioCache.DataType.Label)
            {
                designObject.MyDataType = DesignDisplayBase.DataType.Label;
            }
            else if (nfc.MyDataType == NuggetFolioCache.DataType.CalendarNugget)
            {
                designObject.MyDataType = DesignDisplayBase.DataType.CalendarNugget;
            }
        }

        private static void SetTaggingDataTypeFromNuggetFolioCache(DesignDisplayBase designObject, NuggetFolioCache nfc)
        {
            if (nfc == null) return;

            // Other data types leave the result's type as it was.
            if (nfc.MyDataType == NuggetFolioCache.DataType.CalendarNugget)
            {
                if (nfc.MyExcelValue != null && nfc.MyExcelValue.MyValueType == ValueType.Date)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.Memo;
                }
            }
        }

        public bool SupportsRoundBasedWorkFlow()
        {
            // Read from the DesignTemplate member's document properties, not from a particular
            // document identity.
            return this.DesignTemplate.GetDocumentProperties().SupportsRoundBasedWorkFlow;
        }

        public IEnumerable<IExplorerItem> GetExplorerItems(DocumentContainerIdentity documentContainerId, FilterParameterPackage filterPackage, IComparer<IExplorerItem> comparerSheet, IComparer<IExplorerItem> comparerNoteBlock)
        {
            // Defaults rebuildData to true, so the tagging list is refilled from the document
            // before filtering.
            return GetExplorerItems(documentContainerId, 
                filterPackage, 
                comparerSheet, 
                comparerNoteBlock, 
                true);
        }

        public IEnumerable<IExplorerItem> GetExplorerItems(DocumentContainerIdentity documentContainerId , 
            FilterParameterPackage filterPackage, 
            IComparer<IExplorerItem> comparerSheet,
            IComparer<IExplorerItem> comparerNoteBlock,
            bool rebuildData)
        {
            return GetFilteredTaggingResults(documentContainerId, 
                filterPackage, 
                comparerSheet, 
                comparerNoteBlock,
                rebuildData);
        }

        private IEnumerable<IExplorerItem> GetFilteredTaggingResults(DocumentContainerIdentity documentContainerId , 
            FilterParameterPackage filterPackage, 
            IComparer<IExplorerItem> comparerSheet,
            IComparer<IExplorerItem> comparerNoteBlock,
            bool rebuildData)
        {
            // No filters at all, or an empty filter list without a predefined filter, returns an
            // empty array without touching the tagging list.
            if (filterPackage == null || filterPackage.Filters == null ||
                (filterPackage.Filters.Count == 0 && !filterPackage.PredefinedFilterType.HasValue))
                return Array.Empty<IExplorerItem>();

            // Built before the rebuild because it limits which linking infos the document returns.
            TaggingListFilter taggingListFilter = GetTaggingListFilter(documentContainerId, filterPackage);

            //This is built that last navigated to worksheet.
            if(rebuildData)
            {
                // Cleared and refilled through ref. If the identity holds no Word data, the list
                // stays empty and later results are empty.
                taggingInfoItems.Clear();
                GetWordDocumentData(documentContainerId)?.GetAllLinkingInfos(ref taggingInfoItems, taggingListFilter);
            }

            // Filters run over the shared tagging list; when rebuildData is false, this is the
            // list left by the previous rebuild.
            IEnumerable<IExplorerItem> filteredExplorerItems = 
                GetFilteredUnsortedExplorerItems(filterPackage);

            // Groups the filtered items under their worksheets in worksheet order.
            return OrganizeExplorerItems(comparerSheet,
                comparerNoteBlock,
                filteredExplorerItems);
        }

        private TaggingListFilter GetTaggingListFilter(DocumentContainerIdentity documentContainerId,
                FilterParameterPackage filterPackage)
        {
            // Excel documents get this default filter back unchanged; only Word documents are
            // filled in below.
            var taggingListFilter = new TaggingListFilter();
            
            if (filterPackage == null)
                filterPackage = new FilterParameterPackage();

            // Whether the document is Word is judged from the static design template, not from the
            // identity.
            var isWordDocument = DocumentData.MyDesignTemplate.GetDocumentProperties() is WordDocumentProperties;
            if (isWordDocument)
            {
                // A Word document must expose the noteblock named DocumentNoteBlock on the sheet
                // named Document, or an ApplicationException is thrown.
                if (!DocumentData.MyDesignTemplate.TryGetNoteblock("Document", "DocumentNoteBlock", out var taggerInfo))
                    throw new ApplicationException("Failed to find the Word document");

                // A section filter with a section id limits the ordered markup ids to that
                // section's markup.
                if (filterPackage.IsSectionBasedFilter && !string.IsNullOrEmpty(filterPackage.SectionId))
                {
                    taggingListFilter.OrderedBlockIds = taggerInfo.GetOrderedMarkupIdsFromSection(filterPackage.SectionId);
                    taggingListFilter.SectionId = filterPackage.SectionId;
                    taggingListFilter.IsSectionBasedFilter = true;
                }
                else
                {
                    // Without a section filter, every markup id in document order is used and
                    // block id filtering is turned off.
                    taggingListFilter.OrderedBlockIds = taggerInfo.GetOrderedMarkupIds();
                    taggingListFilter.FilterByBlockIds = false;
                    taggingListFilter.IsSectionBasedFilter = false;
                }                

                /*********** Let the document query and return the link info ***********/
                taggingListFilter.IncludeSectionInfo = filterPackage != null && filterPackage.Filters != null &&
                    filterPackage.Filters.Where(x => x.FieldName.Equals(ReviewFilterField.Section)).Any();

                // Content sections are looked up only when some filter targets the Section field.
                if (taggingListFilter.IncludeSectionInfo)
                    taggingListFilter.ContentSetions = GetContentSections(documentContainerId);
                
                // Null when the identity holds no Word data; in that case the ordered ids stay
                // unfiltered.
                var reviewFilterLinkedFolioInfo = GetWordDocumentData(documentContainerId)?
                    .GetReviewFilterLinkingInfo(filterPackage);

                if (reviewFilterLinkedFolioInfo != null)
                {
                    IEnumerable<string> taggingInfoIds =
                        reviewFilterLinkedFolioInfo.Select(li => li.DetailBlockId);

                    // Intersect keeps the order of OrderedBlockIds and drops duplicates. For
                    // example, ordered [a, b, c] with linked ids [c, a] gives [a, c].
                    List<string> orderedFilteredIds =
                        taggingListFilter.OrderedBlockIds.Intersect(taggingInfoIds).ToList();

                    taggingListFilter.OrderedBlockIds = orderedFilteredIds;
                }

                // The three link-checking predefined filters ask the document for linking entries
                // only.
                if (filterPackage.PredefinedFilterType == PredefinedFilterType.NoLink
                    || filterPackage.PredefinedFilterType == PredefinedFilterType.WrongLink
                    || filterPackage.PredefinedFilterType == PredefinedFilterType.WrongLinkType)
                {
                    taggingListFilter.IncludeLinkingOnly = true;
                }

                /*************************************************************************/               
                
            }
            return taggingListFilter;
        }

        public IEnumerable<string> GetSheetNames()
        {
            // Null when the static design template is missing, which
            // GetOrderedWorksheetsFromAllMarkup treats as having no workbook sheet list.
            return DocumentData.MyDesignTemplate?.GetSheetNames();
        }

        private IEnumerable<IExplorerItem> OrganizeExplorerItems(IComparer<IExplorerItem> comparerSheet, 
            IComparer<IExplorerItem> comparerNoteblock,
            IEnumerable<IExplorerItem> explorerItems)
        {
            // The sheet headers are only used to match sheet names; the header objects themselves
            // are not added to the result.
            var sheetHeaders = from ei in explorerItems
                               group ei by ei.RegionKey.SheetName into eig
                               select new ExplorerItem
                               {
                                   ExplorerType = ExplorerType.Worksheet,
                                   Label = eig.Key,
                                   Key = Guid.NewGuid(),
                                   ParentKey = null,
                                   RegionKey = new RegionKey(null, eig.Key)
                               };
            // Supplies the sheet order; sheets without tagged items are absent from it.
            Dictionary<string, string> workbookHeader = GetOrderedWorksheetsFromAllMarkup();

            List<IExplorerItem> organizedExplorerItems = new List<IExplorerItem>();
            foreach (var sheet in workbookHeader.Keys)
            {
                // Only sheets that actually have filtered items contribute, and only their
                // Noteblock items are added.
                var sH = sheetHeaders.Where(s => s.RegionKey.SheetName == sheet).FirstOrDefault();
                if (sH != null)
                {
                    organizedExplorerItems.AddRange(BuildSortedLeafCollection(explorerItems,
                                                                              sH,
                                                                              comparerSheet,
                                                                              comparerNoteblock,
                                                                              new List<ExplorerType>() { ExplorerType.Noteblock },
                                                                              "Note Block"));
                }
            }
            return organizedExplorerItems;
        }

        private Dictionary<string, string> GetOrderedWorksheetsFromAllMarkup()
        {
            var sNames = GetSheetNames();
            if (sNames == null)
            {
                // Without workbook sheet names, the tagged sheet names are sorted alphabetically
                // and deduplicated.
                var names = taggingInfoItems
                    .Select(t => t.RegionKey.SheetName)
                    .Distinct()
                    .OrderBy(x => x);

                return names.ToDictionary(x => x, x => x);
            }
            else
            {
                var names = taggingInfoItems
                    .Select(t => t.RegionKey.SheetName)
                    .Distinct()
                    .OrderBy(x => x);

                // With workbook names, Intersect keeps workbook order and uniqueness. For example,
                // ["Summary", "Notes", "Data"] with tags on ["Data", "Summary"] gives ["Summary",
                // "Data"].
                return sNames
                   .Intersect(names)
                   .ToDictionary(x => x, x => x);
            }
        }

        private List<IExplorerItem> BuildSortedLeafCollection(IEnumerable<IExplorerItem> explorerItems,
                                                              ExplorerItem sg,
                                                              IComparer<IExplorerItem> comparer,
                                                              IComparer<IExplorerItem> noteblockComparer,
                                                              List<ExplorerType> searchForTypes,
                                                              string label)
        {
            List<IExplorerItem> organizedExplorerItems = new List<IExplorerItem>();
            // Keeps items of the requested types that belong to the sheet named by the header's
            // label.
            var items = explorerItems.Where(ei => searchForTypes.Contains(ei.ExplorerType) &&
                                                  ei.RegionKey.SheetName == sg.Label);
            if (comparer != null)
            {
                items = items.OrderBy(ei => ei, comparer);
            }
            if (noteblockComparer != null)
            {
                items = items.OrderBy(ei => ei, noteblockComparer);
            }
            // Every kept item gets the same new parent key; an empty selection returns an empty
            // list.
            if (items.Count() > 0)
            {
                Guid key = Guid.NewGuid();

                foreach (var item in items)
                {
                    item.ParentKey = key;
                    organizedExplorerItems.Add(item);
                }
            }
            return organizedExplorerItems;
        }

        private bool TryDetermineExplorerTypeForTags(TaggingInfo ti, out ExplorerType ep)
        {
            // The checks run in order: a noteblock region wins; then dimension members without an
            // element give DimensionMember, and with one give ElementDimension. Otherwise an
            // element, calendar data, precision or scale gives Element.
            if (ti.RegionKey.IsNoteblockRegion)
            {
                ep = ExplorerType.Noteblock;
            }
            else if (ti.DimensionMemberIds.Count() > 0 && string.IsNullOrEmpty(ti.ElementId))
            {
                ep = ExplorerType.DimensionMember;
            }
            else if (ti.DimensionMemberIds.Count() > 0 && !string.IsNullOrEmpty(ti.ElementId))
            {
                ep = ExplorerType.ElementDimension;
            }
            else if (!string.IsNullOrEmpty(ti.ElementId))
            {
                ep = ExplorerType.Element;
            }
            else if (!string.IsNullOrEmpty(ti.CalendarData))
            {
                ep = ExplorerType.Element;
            }
            else if (!string.IsNullOrEmpty(ti.Precision) || !string.IsNullOrEmpty(ti.Scale))
            {
                ep = ExplorerType.Element;
            }
            else
            {
                ep = ExplorerType.NotSet;
            }

            // True only when a type was found; items typed NotSet are dropped by FilterTags.
            return ep != ExplorerType.NotSet;
        }


        private List<IExplorerItem> GetFilteredUnsortedExplorerItems(FilterParameterPackage filterPackage)
        {
            List<ExplorerGroup> groupedExplorerItems = new List<ExplorerGroup>();
            IEnumerable<IExplorerItem> scopedTags = new List<IExplorerItem>();
            try
            {
                // Callers have already returned when Filters is null, so this throw marks a call
                // made out of that order.
                if (filterPackage == null || filterPackage.Filters == null)
                {
                    //Should not be called.
                    throw new ArgumentException("Filter Params are required.");
                }
                
                // An empty filter list, allowed when a predefined filter is set, returns every
                // item from the tagging list.
                if (!filterPackage.Filters.Any())
                {
                    return FilterTags(null, ConditionalOperatorType.And, filterPackage).ToList();  //get everything
                }

                // Parameters are grouped by GroupId; items are joined within each group first and
                // the groups are combined afterwards.
                var filterGroups = 
                    filterPackage.Filters.GroupBy(fp => fp.GroupId)
                                         .Select(g => new { Key = g.Key, FilterParam = g });

                foreach (var gfp in filterGroups)
                {
                    IEnumerable<IExplorerItem> groupFilterExplorerItems = new List<IExplorerItem>();
                    
                    IEnumerable<IExplorerItem> filteredExplorerItems = new List<IExplorerItem>();
                    Expression<Func<TaggingInfo, bool>> exp = null;
                    
                    int gfpCount = 0;
                    // Parameters marked Tagging or Both add their items. Since the expression here
                    // is always null, FilterTags maps the whole tagging list each time.
                    foreach (var fp in gfp.FilterParam)
                    {
                        ReviewItemTypeAttribute gpItem = fp.GetReviewItemAttribute();
                        if (gpItem.ReviewItemField == ReviewItemTypeAttribute.ReviewItem.Tagging)
                        {
                            filteredExplorerItems = FilterTags(exp, fp.ConditionalOperator, filterPackage);
                            JoinFilteredToList(ref groupFilterExplorerItems, 
                                               filteredExplorerItems, 
                                               fp.ConditionalOperator, 
                                               gfpCount);
                        }
                        if (gpItem.ReviewItemField == ReviewItemTypeAttribute.ReviewItem.Both)
                        {
                            filteredExplorerItems = FilterTags(exp, fp.ConditionalOperator, filterPackage);
                            JoinFilteredToList(ref groupFilterExplorerItems, 
                                               filteredExplorerItems, 
                                               fp.ConditionalOperator, 
                                               gfpCount);
                        }
                        // Counts every parameter in the group, including ones that add nothing, so
                        // only the group's first parameter seeds the joined list.
                        ++gfpCount;
                    }
                    // The group takes the operator of its first parameter, which decides how it
                    // joins the groups before it.
                    ExplorerGroup eg = new ExplorerGroup(gfp.FilterParam.First().ConditionalOperator, groupFilterExplorerItems);
                    groupedExplorerItems.Add(eg);
                }
                
                // The first group seeds the result; each later group is unioned for Or or
                // intersected for And with everything before it.
                bool isFirstGroup = true;
                foreach(var eg in groupedExplorerItems)
                {
                    if(isFirstGroup == true)
                    {
                        scopedTags = eg.ExplorerItems;
                        isFirstGroup = false;

                        continue;
                    }
                    //Get the intersection or union of the items based on the previous logicial operator set
                    if(eg.Operator == ConditionalOperatorType.Or)
                    {
                        // The region comparer decides equality because every ExplorerItem gets a
                        // new Guid key, so equal tags from separate FilterTags calls would not
                        // match by key.
                        scopedTags = scopedTags.Union(eg.ExplorerItems, new ExplorerItemRegionComparer());
                    }
                    else if(eg.Operator == ConditionalOperatorType.And)
                    {
                        scopedTags = scopedTags.Intersect(eg.ExplorerItems, new ExplorerItemRegionComparer());
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown unchanged to the caller.
                Logger.LogException(e);
                throw;
            }
            return scopedTags.ToList();
        }

        private void JoinFilteredToList(ref IEnumerable<IExplorerItem> intoExplorerItems, 
                                        IEnumerable<IExplorerItem> filteredExplorerItems, 
                                        ConditionalOperatorType conditionalOperatorType,
                                        int filterParamIndex)
        {
            // The first parameter of a group replaces the list; later ones intersect for And or
            // union for Or. An operator that is neither leaves the list unchanged.
            if(filterParamIndex == 0)
            {
                intoExplorerItems = filteredExplorerItems;
            }
            else if(conditionalOperatorType == ConditionalOperatorType.And)
            {
                // Both set operations are deferred and use the region comparer; the final ToList
                // in GetFilteredUnsortedExplorerItems evaluates them.
                intoExplorerItems = intoExplorerItems.Intersect(
                                    filteredExplorerItems, 
                                    new ExplorerItemRegionComparer());
            }
            else if (conditionalOperatorType == ConditionalOperatorType.Or)
            {
                intoExplorerItems = intoExplorerItems.Union(
                                    filteredExplorerItems, 
                                    new ExplorerItemRegionComparer());
            }
        }

        private List<IExplorerItem> FilterTags(Expression<Func<TaggingInfo, bool>> predicate,
                                              ConditionalOperatorType logicalOperator,
                                              FilterParameterPackage filterPackage)
        {
            var filteredItems = new List<IExplorerItem>();
            // A null predicate takes the shared tagging list as it is.
            var filteredTaggingInfo = predicate == null ? taggingInfoItems: taggingInfoItems.Where(predicate.Compile());
            foreach (TaggingInfo ti in filteredTaggingInfo)
            {
                var label = string.Empty;
                var leafLabel = string.Empty;
                // Labels are filled only for the three link-checking predefined filters; otherwise
                // items carry empty labels.
                if (filterPackage.PredefinedFilterType == PredefinedFilterType.WrongLink ||
                    filterPackage.PredefinedFilterType == PredefinedFilterType.NoLink ||
                    filterPackage.PredefinedFilterType == PredefinedFilterType.WrongLinkType)
                {
                    label = ti.ElementStandardLabel;
                    leafLabel = ti.LeafLabel;
                }

                var eType = ExplorerType.NotSet;
                // Each kept tag becomes an item with a fresh key, its region key and its document
                // sort index.
                if (TryDetermineExplorerTypeForTags(ti, out eType))
                {
                    filteredItems.Add(new ExplorerItem()
                    {
                        Key = Guid.NewGuid(),
                        RegionKey = ti.RegionKey,
                        Label = label,
                        ExplorerType = eType,
                        LeafLabel = leafLabel,
                        SortIndex = ti.DocumentSortIndex
                    });
                }
            }
            return filteredItems;
        }

        /// <summary>
        /// One filter group's joined items and the operator that joins it to the groups before it.
        /// </summary>
        private class ExplorerGroup
        {
            public ConditionalOperatorType Operator;
            public IEnumerable<IExplorerItem> ExplorerItems;
            public ExplorerGroup(ConditionalOperatorType condOperator, IEnumerable<IExplorerItem> explorerItems)
            {
                this.ExplorerItems = explorerItems;
                this.Operator = condOperator;
            }
        }

        /// <summary>
        /// Signatures of the events above; a null worksheet name is raised when no selection
        /// exists.
        /// </summary>
        public delegate void DesignSheetDirtyStatusChangedDelegate(string worksheetName, bool isDirty);

        public delegate void DocumentChangedDelegate(TemplateRegion[] region);

        public delegate void FolioChangedDelegate();

        public delegate void LoadedDocumentChangedDelegate(DocumentContainerIdentity documentContainerId, TemplateRegion[] region);
    }
}
