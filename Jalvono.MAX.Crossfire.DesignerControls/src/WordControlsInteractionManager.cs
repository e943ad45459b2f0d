/*
 * Links ranges of Excel workbooks into a Word document, refreshes those links, and runs review
 * filters for the document's task pane. To add a link, the user picks a workbook, a
 * LibraryObjectHeader is built from it, and a LinkCreatorPresenter cached for each document
 * container receives it. Each link update turns off screen updating, alerts, events and
 * pagination, confirms a save, runs LinkManagementProvider.UpdateLinks behind a cancellable
 * progress form, and restores all four settings in a finally block. Static helpers turn the
 * current selection into a linked block id through the design template's selected region and the
 * note tagger. The last review filter package run is kept so that a refresh can replay it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.ClientContracts.ExcelLinking;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters;
using Jalvono.MAX.Crossfire.DesignerControls.ProgressControls;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;


namespace Jalvono.MAX.Crossfire.DesignerControls
{
    using Jalvono.MAX.Crossfire.Data.Interfaces;

    public class WordControlsInteractionManager : ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>, IWordApp
    {
        /// <summary>
        /// Holds the drag state started by BeginDragDrop; the property is get-only, so every drag
        /// goes through this one instance.
        /// </summary>
        public DragDrop MyDragDrop { get; } = new DragDrop();

        /// <summary>
        /// Hands the data to MyDragDrop first and then raises IsDraggingMetaData on the shared
        /// design template, so the template sees the flag once a drag is under way.
        /// </summary>
        public void BeginDragDrop(object data, string commandDescriptionType)
        {
            MyDragDrop.BeginDragDrop(data, commandDescriptionType);
            DocumentData.MyDesignTemplate.IsDraggingMetaData = true;
        }

        /// <summary>
        /// One presenter per document container: CreateLinkPanel fills this map on the first link
        /// made in a container and reuses that entry later, and ApplyCrossfireLinkToSelectedRange
        /// works only for containers that have an entry.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, LinkCreatorPresenter> linkCreatorPresenters = new Dictionary<DocumentContainerIdentity, LinkCreatorPresenter>();

        /// <summary>
        /// Written by RunReviewFilter, set to null by ClearReviewFilterDefinition and replayed by
        /// RefreshReviewFilter; null means there is no filter to refresh.
        /// </summary>
        private FilterParameterPackage lastUsedFilterParameterPackage = null;

        /// <summary>
        /// The link panel opens only when GetNewExcelLinkSource accepts a file; after a cancel or
        /// an unsupported extension, header stays null and nothing else happens.
        /// </summary>
        public void InitiateNewExcelLink(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            LibraryObjectHeader header = null;
            if (GetNewExcelLinkSource(ref header))
                CreateLinkPanel(documentContainerId, noteTagger, header);
        }

        /// <summary>
        /// Returns false and leaves header untouched when the dialog gives an empty name or the
        /// extension isn't accepted; on true, header describes the chosen workbook.
        /// </summary>
        public bool GetNewExcelLinkSource(ref LibraryObjectHeader header)
        {
            var filename = PromptForOpenFileLocation(new ExcelDocumentProperties(), StringResourceUtility.GetString("Jalvono.MAX.Crossfire.DesignerControls.ControlsInteractionManager.GetNewExcelLinkSourceDialogTitle"));
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            // The comparison ignores case, so "Book.XLSM" passes, while "Book.xls" or "Book.csv"
            // shows the not-supported message and returns false.
            if (!filename.EndsWith(".xlsxai", StringComparison.OrdinalIgnoreCase)
                && !filename.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) && !filename.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase))
            {
                ApplicationMessageBox.Show(Strings.LinkingNotSupportedMessage);
                return false;
            }

            // The full path is split into folder and file name; for example, "C:\Data\Book.xlsx"
            // gives location "C:\Data" and name "Book.xlsx", typed as an Excel file.
            header = new LibraryObjectHeader()
            {
                ObjectRelativeLocation = System.IO.Path.GetDirectoryName(filename),
                ObjectName = System.IO.Path.GetFileName(filename),
                MyObjectType = ObjectType.ExcelFile
            };
            return true;
        }

        public void ShowLinkManager(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            // When the manager has no data for this container, a freshly created WordDocumentData
            // stands in, so the link manager still opens, showing that new object's links.
            WordDocumentData wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId) ?? WordDocumentData.Create();
            IWordDesignTemplate idt = DocumentData.MyDesignTemplate as IWordDesignTemplate;
            LinkManagementProvider lmp = new LinkManagementProvider(documentContainerId) { CurrentNoteBlock = noteTagger };
            // Links are turned into display rows, and rows for deleted links are dropped before
            // the manager is shown with the Menu path.
            idt.ShowLinkManager(CrossfireLinkingPath.Menu.ToString(),
                lmp.RemoveDeletedLinks(lmp.TransformLinkInfoToLinkDisplay(wordDocumentData.MyFolioProperties.MyLinks.MyLinks)), noteTagger);
        }

        /// <summary>
        /// Picks the subset of the document's links that an update option covers; the result may be
        /// null or empty, and callers must check it before use.
        /// </summary>
        private static FolioLinks DetermineLinksToUpdate(DocumentData document, UpdateLinkOptions value, bool showErrorMessage)
        {
            FolioLinks updateLinks = null;
            List<string> rangeNames = new List<string>(); ;
            bool includeRowRanges = false;
            bool includeColumnRanges = false;
            bool includeCellRanges = false;
            // Row ranges are included for every option; the switch below only decides column and
            // cell ranges.
            includeRowRanges = true;

            // Options outside the six cases leave both column and cell ranges off, the same as
            // UpdateCurrentSectionAll.
            switch (value)
            {
                // For example, UpdateCheckedOutTables gives rows plus cells,
                // UpdateCurrentSectionNaratives gives rows plus columns, and both "All" options
                // give rows only.
                case UpdateLinkOptions.UpdateCurrentSectionAll:
                case UpdateLinkOptions.UpdateCheckedOutAll:
                    includeColumnRanges = includeCellRanges = false;
                    break;
                case UpdateLinkOptions.UpdateCurrentSectionTables:
                case UpdateLinkOptions.UpdateCheckedOutTables:
                    includeColumnRanges = false;
                    includeCellRanges = true;
                    break;
                case UpdateLinkOptions.UpdateCurrentSectionNaratives:
                case UpdateLinkOptions.UpdateCheckedOutNaratives:
                    includeColumnRanges = true;
                    includeCellRanges = false;
                    break;
            }

            // BuildLinks runs on a clone rather than on the document's own link set, and its
            // result replaces updateLinks; rangeNames is passed empty.
            updateLinks = document.MyFolioProperties.MyLinks.Clone() as FolioLinks;
            updateLinks = updateLinks.BuildLinks(includeRowRanges, rangeNames, includeColumnRanges, includeCellRanges);

            // An empty result only shows a message when asked to; the empty or null collection is
            // still returned to the caller.
            if (updateLinks == null || updateLinks.MyLinks == null || updateLinks.MyLinks.Count == 0)
            {
                if (showErrorMessage)
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.CurrentSecErr"));
            }

            return updateLinks;
        }

        /// <summary>
        /// Returns false when there is no template, when the user declines to save, or when the
        /// save throws a COM error, and true when the document was already saved or the save
        /// succeeded.
        /// </summary>
        private bool ConfirmSaveBeforeUpdateLinks(IDesignTemplate designTemplate)
        {
            if (designTemplate == null)
                return false;
            if (!designTemplate.WorkbookSaved)
            {
                if (ApplicationMessageBox.Show(Strings.WordConfirmSaveBeforeUpdateLinks, MessageBoxButtons.YesNo) == DialogResult.No)
                    return false;
                else
                {
                    bool saveBefore;
                    // Callers have events ignored at this point; they are switched back on for the
                    // save so that save-related handlers run, and the finally block puts back the
                    // previous state.
                    DocumentData.MyDesignTemplate.SetIgnoreEvents(false, out saveBefore);
                    try
                    {
                        // OnBeforeSave is raised before SaveDesignDocument so that listeners can
                        // act before the document is written.
                        DesignerEventRouter.OnBeforeSave(this, EventArgs.Empty);
                        designTemplate.SaveDesignDocument();
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        Logger.LogException(ex);
                        ApplicationMessageBox.Show(Strings.WordSaveErrorBeforeUpdateLinks);
                        return false;
                    }
                    finally
                    {
                        DocumentData.MyDesignTemplate.SetIgnoreEvents(saveBefore, out saveBefore);
                    }
                }
            }
            return true;
        }

        public void UpdateLinks(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, UpdateLinkOptions value)
        {
            // Nothing in the design template is touched when the container has no document data;
            // the user gets the current-section error and the method returns.
            DocumentData wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            if (wordDocumentData == null)
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.CurrentSecErr"));
                return;
            }

            bool prevIgnoreEvents, screenUpdating, displayAlerts, pagination;

            // Each setter reports its old value through out; the finally block restores them in
            // the order pagination, screen updating, alerts, events, and early returns inside the
            // try still pass through it.
            DocumentData.MyDesignTemplate.SetScreenUpdating(false, out screenUpdating);
            DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out displayAlerts);
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out prevIgnoreEvents);
            DocumentData.MyDesignTemplate.SetPagination(false, out pagination);

            try
            {
                IWordDesignTemplate designTemplate = DocumentData.MyDesignTemplate as IWordDesignTemplate;
                // The open link manager is closed first; it is reopened below with the new results
                // only when the update isn't cancelled.
                designTemplate.CloseLinkManager();

                // Returning here still runs the finally block, so the suppressed settings come
                // back even when the user declines to save.
                if (!ConfirmSaveBeforeUpdateLinks(designTemplate))
                    return;

                using (ProgressFormWithCancel statusForm = new ProgressFormWithCancel())
                {
                    // The handler returns true only when the user answers Yes to the cancel
                    // confirmation.
                    statusForm.CancelRichFormWaitHandler += statusForm_CancelRichFormWaitHandler;
                    statusForm.Show(ApplicationMessageBox.DefaultOwner);

                    LinkManagementProvider lmp = new LinkManagementProvider(documentContainerId) { CurrentNoteBlock = noteTagger };
                    WordExporter wordExporter = new WordExporter();
                    // Passing true makes an empty selection show the current-section error before
                    // the method returns.
                    FolioLinks updateLinks = DetermineLinksToUpdate(wordDocumentData, value, true);
                    if (updateLinks == null || updateLinks.MyLinks.Count == 0)
                        return;

                    // The token and the form let the provider report progress and stop on cancel;
                    // the returned update records feed the display below.
                    List<LinkUpdateInfo> linkUpdateInfo = lmp.UpdateLinks(statusForm.CancellationTokenSource.Token, statusForm, updateLinks.MyLinks, wordExporter);

                    // When the user cancelled, the link manager stays closed; otherwise it shows
                    // the updated rows with the provider's status message and color.
                    if (!statusForm.CancellationTokenSource.IsCancellationRequested)
                        designTemplate.ShowLinkManager(CrossfireLinkingPath.Menu.ToString(),
                            lmp.RemoveDeletedLinks(lmp.TransformLinkUpdateToLinkDisplay(linkUpdateInfo)), noteTagger, lmp.GetStatusMessage(), lmp.GetStatusMessageColor());
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex, ex.Message);
                ApplicationMessageBox.Show(ex.Message);
            }
            finally
            {
                DocumentData.MyDesignTemplate.SetPagination(pagination, out pagination);
                DocumentData.MyDesignTemplate.SetScreenUpdating(screenUpdating, out screenUpdating);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(displayAlerts, out displayAlerts);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(prevIgnoreEvents, out prevIgnoreEvents);
            }
            // Reached only when the try block runs to its end; each early return above leaves the
            // method without collecting.
            GC.Collect();
        }

        public void OpenLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            // The header is the source workbook of the linked block under the selection; when
            // there is none, the user gets the unable-to-open message.
            var header = GetLinkedItemForSelection(documentContainerId, noteTagger);
            if (header != null)
                OpenLinkedExcelItem(header);
            else
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.UnableToOpenSource"));
        }

        /// <summary>
        /// Delegates to the shared design template to highlight the destination block with this id.
        /// </summary>
        public void HighlightDestination(Guid blockId)
        {
            IDesignTemplate idt = DocumentData.MyDesignTemplate;
            idt.HighlightDestination(blockId);
        }

        /// <summary>
        /// Same as HighlightDestination, but the template is asked to highlight the destination
        /// paragraph.
        /// </summary>
        public void HighlightDestinationParagraph(Guid blockId)
        {
            IDesignTemplate idt = DocumentData.MyDesignTemplate;
            idt.HighlightDestinationParagraph(blockId);
        }

        /// <summary>
        /// Every entry in blockIds must be a GUID string, or new Guid throws FormatException; ids
        /// with no link info, or with no matching destination, are skipped.
        /// </summary>
        public static List<LinkedFolioInfo> BreakExcelLink(DocumentContainerIdentity documentContainerId, List<string> blockIds)
        {
            if (documentContainerId == null)
                throw new ArgumentNullException(nameof(documentContainerId));

            if (blockIds == null)
                throw new ArgumentNullException(nameof(blockIds));

            WordDocumentData wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);

            foreach (var blockId in blockIds)
            {
                LinkedFolioInfo linkInfo;
                wordDocumentData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out linkInfo);

                if (linkInfo != null)
                {
                    // SingleOrDefault throws if more than one destination of the link matches the
                    // block id; the match is cast to a Word destination so its block id can be
                    // used to delete it.
                    DestinationWordLinkDetail link = (DestinationWordLinkDetail)linkInfo.DestinationLinks.Where(a => a.Found(blockId.ToString())).SingleOrDefault();
                    if (link != null)
                        wordDocumentData.MyFolioProperties.MyLinks.DeleteLink(link.MyBlockId.ToString(), linkInfo.MyId);
                }
            }
            // The document is marked unsaved even when nothing was deleted, including when
            // blockIds is empty; the caller gets back the full remaining link list.
            DocumentData.MyDesignTemplate.SetDocumentSaved(documentContainerId, false);
            return wordDocumentData.MyFolioProperties.MyLinks.MyLinks;
        }

        /// <summary>
        /// Points the links on the given blocks at a new source header and returns display rows
        /// only for blocks that have link info.
        /// </summary>
        public static List<LinkedFolioDisplayInfo> UpdateSourceInfo(DocumentContainerIdentity documentContainerId, List<string> blockIds, LibraryObjectHeader header)
        {
            if (documentContainerId == null)
                throw new ArgumentNullException(nameof(documentContainerId));

            if (blockIds == null)
                throw new ArgumentNullException(nameof(blockIds));

            if (header == null)
                throw new ArgumentNullException(nameof(header));

            WordDocumentData wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            LinkManagementProvider lmp = new LinkManagementProvider(documentContainerId);

            FolioLinks links = new FolioLinks();
            // For an Excel file, the caller's header object is changed in place through
            // ShareCollection.PathToUnc before it is stored on any link.
            if (header.MyObjectType == ObjectType.ExcelFile)
                header.ObjectRelativeLocation = ShareCollection.PathToUnc(header.ObjectRelativeLocation);
            foreach (var blockId in blockIds)
            {
                // The stored header is updated by block id first, then the link info is fetched
                // and given the same header object, so both places refer to the new source.
                wordDocumentData.MyFolioProperties.MyLinks.UpdateHeaderByBlockId(new Guid(blockId), header);

                LinkedFolioInfo linkInfo;
                wordDocumentData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out linkInfo);

                if (linkInfo != null)
                {
                    // MyLinks is created only when the first link is found; when no block has link
                    // info, it stays null and that null is what gets transformed for display.
                    if (links.MyLinks == null)
                        links.MyLinks = new List<LinkedFolioInfo>();

                    linkInfo.MyHeader = header;
                    links.MyLinks.Add(linkInfo);
                }
            }

            DocumentData.MyDesignTemplate.SetDocumentSaved(documentContainerId, false);
            return lmp.TransformLinkInfoToLinkDisplay(links.MyLinks);
        }

        /// <summary>
        /// Builds a link set limited to the given source ids and destination block ids, runs the
        /// update behind a progress form, and returns true only when display rows were produced in
        /// lfdi.
        /// </summary>
        public bool TryUpdateSelectedLinks(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, List<string> sourceIds, List<string> blockIds, out List<LinkedFolioDisplayInfo> lfdi)
        {
            if (documentContainerId == null)
                throw new ArgumentNullException(nameof(documentContainerId));

            if (noteTagger == null)
                throw new ArgumentNullException(nameof(noteTagger));

            if (sourceIds == null)
                throw new ArgumentNullException(nameof(sourceIds));

            if (blockIds == null)
                throw new ArgumentNullException(nameof(blockIds));

            bool prevIgnoreEvents, screenUpdating, displayAlerts, pagination;

            DocumentData.MyDesignTemplate.SetScreenUpdating(false, out screenUpdating);
            DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out displayAlerts);
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out prevIgnoreEvents);
            DocumentData.MyDesignTemplate.SetPagination(false, out pagination);
            // Set before the try block so that every exit, including an exception caught below,
            // leaves lfdi defined; the final return turns null into false.
            lfdi = null;

            try
            {

                // The save prompt runs while screen updating and alerts are already off; declining
                // to save returns false through the finally block.
                if (!ConfirmSaveBeforeUpdateLinks(DocumentData.MyDesignTemplate))
                    return false;

                var wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
                if (wordDocumentData == null)
                    return false;

                LinkManagementProvider lmp = new LinkManagementProvider(documentContainerId);
                lmp.CurrentNoteBlock = noteTagger;
                WordExporter wordExporter = new WordExporter();

                //Filter the links with the source and destination ids
                FolioLinks updateLinks = new FolioLinks();
                foreach (var sourceId in sourceIds)
                {
                    LinkedFolioInfo linkToUpdate;
                    wordDocumentData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateBySourceId(new Guid(sourceId), out linkToUpdate);

                    if (linkToUpdate != null)
                    {
                        // If no source id resolves, updateLinks.MyLinks stays null and is handed
                        // to the provider as null below.
                        if (updateLinks.MyLinks == null)
                            updateLinks.MyLinks = new List<LinkedFolioInfo>();

                        //If a link exists with the same source already, add the destinations to that one instead
                        LinkedFolioInfo link = updateLinks.MyLinks.SingleOrDefault(a => a.MyHeader == linkToUpdate.MyHeader);
                        // Entries are merged by header, so updateLinks holds at most one entry per
                        // header and the SingleOrDefault above never finds two; for example,
                        // sources A (blocks 1,2) and B (blocks 2,3) with one shared header and
                        // blockIds {1,3} end as a single entry with destinations 1 and 3.
                        if (link != null)
                        {
                            // The merged entry is removed and added back at the end; it takes only
                            // the new destinations that are in blockIds and not yet present, plus
                            // any source links it lacks.
                            updateLinks.MyLinks.Remove(link);
                            foreach (var dLink in linkToUpdate.DestinationLinks)
                            {
                                if (blockIds.Contains(((DestinationWordLinkDetail)dLink).MyBlockId) && !link.DestinationLinks.Contains(dLink))
                                    link.DestinationLinks.Add(dLink);
                            }

                            foreach (var sLink in linkToUpdate.SourceLinks)
                            {
                                if (!link.SourceLinks.Contains(sLink))
                                    link.SourceLinks.Add(sLink);
                            }
                            updateLinks.MyLinks.Add(link);
                        }
                        else
                        {
                            //Remove destinations that we don't want to update
                            List<DestinationLinkDetailBase> destRemoves = new List<DestinationLinkDetailBase>();
                            // Destinations outside blockIds are collected first and removed
                            // afterwards, so the list isn't changed while it is being enumerated;
                            // the removal acts on the object returned by the lookup.
                            foreach (var dLink in linkToUpdate.DestinationLinks)
                            {
                                if (!blockIds.Contains(((DestinationWordLinkDetail)dLink).MyBlockId))
                                    destRemoves.Add(dLink);
                            }
                            foreach (var remove in destRemoves)
                            {
                                linkToUpdate.DestinationLinks.Remove(remove);
                            }
                            updateLinks.MyLinks.Add(linkToUpdate);
                        }
                    }
                }

                using (ProgressFormWithCancel statusForm = new ProgressFormWithCancel())
                {
                    // Only this update path keeps its progress form TopMost.
                    statusForm.TopMost = true;
                    statusForm.CancelRichFormWaitHandler += statusForm_CancelRichFormWaitHandler;
                    statusForm.Show(ApplicationMessageBox.DefaultOwner);

                    List<LinkUpdateInfo> linkUpdateInfo = lmp.UpdateLinks(statusForm.CancellationTokenSource.Token, statusForm, updateLinks.MyLinks, wordExporter);
                    // On cancel, lfdi stays null and the method returns false through the finally
                    // block.
                    if (!statusForm.CancellationTokenSource.IsCancellationRequested)
                        lfdi = lmp.TransformLinkUpdateToLinkDisplay(linkUpdateInfo);
                    else
                        return false;
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex, ex.Message);
                ApplicationMessageBox.Show(ex.Message);
            }
            finally
            {
                DocumentData.MyDesignTemplate.SetPagination(pagination, out pagination);
                DocumentData.MyDesignTemplate.SetScreenUpdating(screenUpdating, out screenUpdating);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(displayAlerts, out displayAlerts);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(prevIgnoreEvents, out prevIgnoreEvents);
            }
            // A non-null lfdi is the only success signal; exceptions caught above also end here
            // with false.
            return lfdi != null;
        }

        /// <summary>
        /// True only when the selection resolves to a linked block id and the document's links have
        /// update info for that id.
        /// </summary>
        public bool IsCurrentSelectionExcelLinkedTable(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            string blockId = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);
            var wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            if (blockId == null || wordDocumentData == null)
                return false;

            LinkedFolioInfo link;
            if (!wordDocumentData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdate(blockId, out link))
                return false;

            return true;
        }

        /// <summary>
        /// Shows the link manager for the single link under the selection, opened with the
        /// RightMouseClick path; both failure cases show the same no-link message.
        /// </summary>
        public void ManageLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            string blockId = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);
            if (blockId == null)
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedManager"));
                return;
            }

            IWordDesignTemplate idt = DocumentData.MyDesignTemplate as IWordDesignTemplate;
            // Any open link manager is closed before it is reopened with this one link.
            idt.CloseLinkManager();

            DocumentData wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            LinkManagementProvider lmp = new LinkManagementProvider(documentContainerId);
            List<LinkedFolioInfo> linksToShow = new List<LinkedFolioInfo>();

            LinkedFolioInfo link;
            if (wordDocumentData == null || !wordDocumentData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out link))
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedManager"));
                return;
            }

            linksToShow.Add(link);

            idt.ShowLinkManager(CrossfireLinkingPath.RightMouseClick.ToString(),
                lmp.TransformLinkInfoToLinkDisplay(new List<LinkedFolioInfo>(linksToShow)), noteTagger);
        }

        public void UpdateLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            // The selection is checked before any application settings change, so this message
            // appears with alerts and screen updating still on.
            string blockId = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);
            if (blockId == null)
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedInfo"));
                return;
            }

            bool prevIgnoreEvents, screenUpdating, displayAlerts, pagination;

            DocumentData.MyDesignTemplate.SetScreenUpdating(false, out screenUpdating);
            DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out displayAlerts);
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out prevIgnoreEvents);
            DocumentData.MyDesignTemplate.SetPagination(false, out pagination);

            try
            {
                IWordDesignTemplate designTemplate = DocumentData.MyDesignTemplate as IWordDesignTemplate;
                if (!ConfirmSaveBeforeUpdateLinks(designTemplate))
                    return;

                LinkManagementProvider lmp = new LinkManagementProvider(documentContainerId);
                lmp.CurrentNoteBlock = noteTagger;

                WordExporter wordExporter = new WordExporter();
                // The link manager is closed only after the save prompt succeeds.
                designTemplate.CloseLinkManager();

                using (ProgressFormWithCancel statusForm = new ProgressFormWithCancel())
                {
                    statusForm.CancelRichFormWaitHandler += statusForm_CancelRichFormWaitHandler;
                    statusForm.Show(ApplicationMessageBox.DefaultOwner);

                    var wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);

                    LinkedFolioInfo link;
                    if (wordDocumentData == null || !wordDocumentData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(new Guid(blockId), out link))
                    {
                        ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedInfo"));
                        return;
                    }

                    // The exception is caught below, so the user sees this message instead of a
                    // crash.
                    if (link.SourceLinks.Count == 0)
                        throw new Exception(StringResourceUtility.GetString("Crossfire.Linking.NoLinkedInfo"));

                    // The first source link's range name is used below to count how many links
                    // share that range.
                    string defaultTab = ((SourceExcelLinkDetail)link.SourceLinks[0]).MyRangeName;

                    //Remove invalid row and column range links
                    lmp.RemoveInvalidFolioPropertyLinks();

                    // For example, two tables linked to the same range give a count of 2 and a
                    // Yes/No warning; No ends the update before anything is refreshed.
                    if (wordDocumentData.MyFolioProperties.MyLinks.RangeInUseCount(defaultTab) > 1)
                    {
                        if (ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.MultipleSameLinksWarning"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            return;
                    }

                    List<LinkedFolioInfo> links = new List<LinkedFolioInfo>();
                    links.Add(link);
                    // Only the one selected link is updated; the returned records are not used,
                    // and errors are read from the provider afterwards.
                    lmp.UpdateLinks(statusForm.CancellationTokenSource.Token, statusForm, links, wordExporter);

                    string statusMessage;
                    // Errors are reported only when the user didn't cancel.
                    if (!statusForm.CancellationTokenSource.IsCancellationRequested && lmp.HasErrors(out statusMessage))
                        ApplicationMessageBox.Show(statusMessage);
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex, ex.Message);
                ApplicationMessageBox.Show(ex.Message);
            }
            finally
            {
                DocumentData.MyDesignTemplate.SetPagination(pagination, out pagination);
                DocumentData.MyDesignTemplate.SetScreenUpdating(screenUpdating, out screenUpdating);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(displayAlerts, out displayAlerts);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(prevIgnoreEvents, out prevIgnoreEvents);
            }
        }

        /// <summary>
        /// Shared by all three update paths; returns true only when the user answers Yes to the
        /// cancel confirmation.
        /// </summary>
        private bool statusForm_CancelRichFormWaitHandler(object sender, EventArgs e)
        {
            return ApplicationMessageBox.Show(Strings.WordConfirmCancelUpdateLinks, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        private void OpenLinkedExcelItem(LibraryObjectHeader header)
        {
            try
            {
                OpenFileRequest request = new OpenFileRequest(); 
                request.FiletoOpen = header;
                //OSFILE ObjectType will result in just a non-managed link that can only be managed in Word.
                if (header.MyObjectType != ObjectType.OsFile && !header.ObjectName.EndsWith(".xlsxai", StringComparison.OrdinalIgnoreCase))
                {                    
                    string location = header.GetObjectLocation();
                    LinkManagementProvider.OpenFileInExcel(location);                    
                }

            }
            catch (ApplicationException ex)
            {
                ApplicationMessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                ApplicationMessageBox.Show(Strings.OpenLinkedFileException + ex.Message);
            }
        }

        /// <summary>
        /// Returns null when nothing linked is selected or when the container has no document data;
        /// otherwise it looks up the source header by block id.
        /// </summary>
        private static LibraryObjectHeader GetLinkedItemForSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            string blockId = GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);
            if (blockId != null)
            {
                var wordDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
                if (wordDocumentData == null)
                    return null;

                return wordDocumentData.MyFolioProperties.MyLinks.GetSourceHeader(blockId);
            }

            return null;
        }

        /// <summary>
        /// Looks only at the first region of the shared template's selection and returns null when
        /// there is no region, no tagger, no detail block id, or no block with that id.
        /// </summary>
        internal static DetailBlock GetCurrentlySelectedDetailBlock(INoteTagger noteTagger)
        {
            var templateRegion = DocumentData.MyDesignTemplate.GetSelectedTemplateRegion();
            // With no selected region, the null-conditional gives null, which compares as not
            // greater than 0 and skips the block.
            if (templateRegion?.MyRegions.Count > 0 && noteTagger != null)
            {
                string detailBlockId = templateRegion.MyRegions[0].BlockKey.DetailBlockId;
                if (!String.IsNullOrEmpty(detailBlockId))
                {
                    DetailBlock detail;
                    if (noteTagger.GetNoteblockInfo().DetailLevelBlocks.TryGetValue(detailBlockId, out detail))
                        return detail;
                    else
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the selection through the container's own document data and returns null when
        /// that data, a region, or the tagger is missing; only the first region's block key is
        /// used.
        /// </summary>
        public static string GetCurrentlySelectedLinkedStringId(DocumentContainerIdentity documentContainerId,
            INoteTagger noteTagger) =>
            DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId)?
                .DesignTemplate.GetSelectedTemplateRegion() is TemplateRegion region && region.MyRegions.Count > 0 && noteTagger != null ?
                GetLinkedBlockId(documentContainerId, noteTagger, region.MyRegions[0].BlockKey) : null;

        /// <summary>
        /// A detail carrying its own Excel link id returns its BlockId, but only if the container's
        /// links accept it as valid; when the id is invalid, the method returns null without trying
        /// the table-cell case.
        /// </summary>
        private static string GetLinkedBlockId(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, DetailBlockKey blockKey)
        {
            string detailBlockId = blockKey.DetailBlockId;
            if (!string.IsNullOrEmpty(detailBlockId) && noteTagger.MyNoteblockInfo.DetailLevelBlocks.TryGetValue(detailBlockId, out var detail))
            {
                // Parse out the possible excel link id from the detail photo or the detail wrapper
                DocumentNuggetFolioCache folioCache = default;
                // Only when the detail has no link id of its own is a table checked, using the
                // folio cache of the selected cell address; that cache's Id becomes the returned
                // string.
                if (!string.IsNullOrEmpty(detail.MyNuggetFolioCache?.ExcelLinkId))
                {
                    if (DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId)?
                        .MyFolioProperties.MyLinks.IsValidBlockId(detail.BlockId) ?? false)
                        return detail.BlockId;
                }
                else if (detail is DetailTable t && t.TryGetNuggetFolioCache(blockKey.DetailCellAddress, out folioCache))
                {
                    if (!string.IsNullOrEmpty(folioCache?.ExcelLinkId))
                        return folioCache.Id.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// After the base handling, the links tab is selected whenever a task pane exists.
        /// </summary>
        protected override void OnFolioOpened()
        {
            base.OnFolioOpened();
            GetTaskPaneControl()?.SelectCrossfireLinksTab();
        }

        private void CreateLinkPanel(DocumentContainerIdentity id, INoteTagger noteTagger, LibraryObjectHeader header)
        {
            // Without a task pane, the method only logs a warning and the chosen workbook is not
            // added.
            DynamicTabbedActionPane taskPaneControl = GetTaskPaneControl();
            if (taskPaneControl == null)
            {
                Logger.WriteWarning("Can't create LinkPanel because this.TaskPaneControl is not available.");
                return;
            }

            // The first call for a container builds a provider with a new exporter and an empty
            // update list, and links presenter and pane view both ways; later calls reuse the
            // cached presenter without reassigning the pane's MyPresenter.
            if (!linkCreatorPresenters.TryGetValue(id, out var presenter))
            {
                var model = new LinkManagementProvider(id)
                {
                    CurrentNoteBlock = noteTagger,
                    MyWordExporter = new WordExporter(),
                    LinkUpdateInfos = new List<LinkUpdateInfo>()
                };

                presenter = new LinkCreatorPresenter(model);
                linkCreatorPresenters[id] = presenter;

                taskPaneControl.CrossfireLinks.MyPresenter = presenter;
                presenter.PanelView = taskPaneControl.CrossfireLinks;
            }

            taskPaneControl.SelectCrossfireLinksTab();

            // Any error from TryAddLink is shown to the user; success needs no message.
            if (!presenter.TryAddLink(header, out var error))
                ApplicationMessageBox.Show(error);
        }

        public bool ApplyCrossfireLinkToSelectedRange(DocumentContainerIdentity id,
            CrossfireLinkTreeItem draggedItem, CrossfireLinkingDragDropPath path, bool isFromTaggingParagraph)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            // Only a range node at cell level can be applied; any other dragged item returns false
            // without touching a presenter.
            if (draggedItem == null || draggedItem.MyType != CrossfireLinkTreeItem.NodeType.Range || !draggedItem.MyRangeInfo.IsCellLevel)
                return false;

            // Returns false when no presenter exists for the container, that is, when no link
            // panel was ever created for it.
            return linkCreatorPresenters.TryGetValue(id, out var presenter)
                   && presenter.ApplyRangeName(draggedItem.MyHeader, draggedItem.MyRangeInfo, true, path, draggedItem.MyPassword, isFromTaggingParagraph);
        }

        public FilterParameterPackage BuildPredefinedReviewFilter(PredefinedFilterType filterType)
        {
            // The wait cursor is scoped by the using block; empty section name and id mean no
            // section filter is added.
            using (new CursorHelper(Cursors.WaitCursor))
            {
                return CreatePredefinedFilterPackage(filterType, string.Empty, string.Empty);
            }
        }

        public void ClearReviewFilterDefinition()
        {
            // Clearing the stored package makes later RefreshReviewFilter calls do nothing until
            // another filter runs.
            lastUsedFilterParameterPackage = null;
            GetTaskPaneControl()?.ClearFilterDefinition();
        }

        public void RefreshReviewFilter(DocumentContainerIdentity documentContainerId)
        {
            // Reruns the stored package against the container passed in now, which need not be the
            // one it first ran on.
            if (lastUsedFilterParameterPackage != null)
                RunReviewFilter(documentContainerId, lastUsedFilterParameterPackage);
        }

        /// <summary>
        /// Wraps the three values in a request and delegates to the request-based overload.
        /// </summary>
        public static FilterParameterPackage CreatePredefinedFilterPackage(PredefinedFilterType filterType, string contentSectionName, string sectionId)
        {
            CreatePredefinedFilterRequest request = new CreatePredefinedFilterRequest();
            request.FilterType = filterType;
            request.ContentSectionName = contentSectionName;
            request.SectionId = sectionId;
            return CreatePredefinedFilterPackage(request);
        }

        public static FilterParameterPackage CreatePredefinedFilterPackage(CreatePredefinedFilterRequest request)
        {
            // The predefined type and SectionId are always copied; a Section-equals filter is
            // added only when a content section name is given.
            var package = new FilterParameterPackage();

            var selectedTypes = request.FilterType;

            package.PredefinedFilterType = selectedTypes;

            if (!string.IsNullOrEmpty(request.ContentSectionName))
            {
				package.Filters.Add(new FilterParameter<ReviewFilterField>(new Guid(), ConditionalOperatorType.None, ReviewFilterField.Section, FilterOperatorType.Equals, request.ContentSectionName));
            }

            package.SectionId = request.SectionId;
            return package;
        }

        public IEnumerable<IRegionKey> RunReviewFilter(DocumentContainerIdentity documentContainerId, FilterParameterPackage filterParameters)
        {
            // The package is stored only after GetExplorerItems returns, so a failing query keeps
            // the previous package for refresh.
            var explorerItems = DocumentDataManager.TheMgr.GetExplorerItems(documentContainerId, filterParameters, new ExplorerComparer(), new ExplorerComparer());
            lastUsedFilterParameterPackage = filterParameters;

            // The pane shows the items, the review tab is selected, and the caller gets the region
            // keys as a list built at once.
            GetTaskPaneControl()?.SetReviewFilter(explorerItems);
            SelectFolioReviewTab();
            return explorerItems.Select(i => i.RegionKey).ToList();
        }

        /// <summary>
        /// Does nothing when there is no task pane.
        /// </summary>
        public override void SelectFolioReviewTab() => GetTaskPaneControl()?.SelectFolioReviewTab();
    }
}
