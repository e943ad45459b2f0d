/*
 * Lists the named ranges of an Excel workbook loaded with Aspose.Cells, links a chosen range into
 * the Word document, refreshes existing links and records each link in the document's folio
 * properties. A multi-cell range becomes a Word table built from an exported docx, and a single
 * cell becomes a bookmarked text value. TryGetLinkableRangeNames loads a workbook and caches it in
 * LinkUpdateInfos, and TryCreateLink then finds that cached entry by header, so the two must be
 * called in that order. UpdateLinks replaces the cache with stored links, checks out the sections
 * involved, reloads each workbook and records a status detail for each destination it refreshes.
 * The display and status methods then turn those details into rows, text and a colour, while two
 * prompt answers stay on the instance between tables.
 */
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Tables;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.Data.Security;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Range = Aspose.Cells.Range;
using Row = Aspose.Cells.Row;
using LoadOptions = Aspose.Cells.LoadOptions;

namespace Jalvono.MAX.Crossfire.Managers.DataProviders
{
    /// <summary>
    /// One instance serves one document, named by documentId. The workbook cache, the two prompt
    /// answers and the section map below all live as long as the instance, so a new instance starts
    /// with both prompts armed again and an empty cache.
    /// </summary>
    public class LinkManagementProvider : BaseProvider
    {
        /// <summary>
        /// Base name handed to FindTempFilename with a ".docx" extension. Both table creation and
        /// table refresh write their exported range to a temp file made from it.
        /// </summary>
        public static readonly string EXPORT_TEMP_WORDFILENAME = "TempExcelLinkExport";
        private readonly DocumentContainerIdentity documentId;
        /// <summary>
        /// Converter used by TryCreateTableLevelLink. If it is null, ConvertExcelToWord fails
        /// inside its own try, and table creation reports a failed linked table instead of
        /// throwing.
        /// </summary>
        public IExcelLinkingWordConversion MyWordExporter;
        /// <summary>
        /// Per-source cache of loaded workbooks and refresh results. TryGetLinkableRangeNames adds
        /// one entry per header, TryCreateLink reads it, UpdateLinks replaces the whole list, and
        /// HasErrors and GetStatusMessage read whatever list is current.
        /// </summary>
        public List<LinkUpdateInfo> LinkUpdateInfos = new List<LinkUpdateInfo>();

        /// <summary>
        /// Starts true, so the first table refresh that would orphan query tags asks the user.
        /// After that it stays false and processEvenIfTagsAreLost answers silently.
        /// </summary>
        private bool showLosingTagsMessage = true;
        private bool processEvenIfTagsAreLost;
        /// <summary>
        /// Filled by UpdateLinks for table blocks before their content controls are stripped, and
        /// read by SetSectionInformation. It is never cleared, so entries from an earlier run stay
        /// until the same block id is captured again.
        /// </summary>
        private Dictionary<string, ContentSection> sectionByTableBlockId = new Dictionary<string, ContentSection>();

        /// <summary>
        /// Starts true, so the first destination-formatted table whose rows or columns changed
        /// triggers the question. The answer lands in processDestinationToSourceSwitch.
        /// </summary>
        private bool showDestinationToSourceSwitchingMessage = true;
        private bool processDestinationToSourceSwitch;

        /// <summary>
        /// Both table refresh paths index its DetailLevelBlocks by destination block id. It must
        /// therefore be set before UpdateLinks reaches a table link, or that table fails inside its
        /// method's catch.
        /// </summary>
        public INoteTagger CurrentNoteBlock { get; set; }

        /// <summary>
        /// Setting this back to true makes the next orphaning table ask again. While it is false,
        /// ProcessEvenIfTagsAreLost alone decides whether tables that lose tags are rebuilt.
        /// </summary>
        public bool ShowLosingTagsMessage
        {
            get { return showLosingTagsMessage; }
            set { showLosingTagsMessage = value; }
        }

        /// <summary>
        /// A caller can preset this together with ShowLosingTagsMessage = false to refresh without
        /// any prompt. True keeps rebuilding tables that orphan tags, and false skips them.
        /// </summary>
        public bool ProcessEvenIfTagsAreLost
        {
            get { return processEvenIfTagsAreLost; }
            set { processEvenIfTagsAreLost = value; }
        }

        /// <summary>
        /// Setting this back to true re-arms the formatting-loss question for the next
        /// destination-formatted table whose structure changed.
        /// </summary>
        public bool ShowDestinationToSourceSwitchingMessage
        {
            get { return showDestinationToSourceSwitchingMessage; }
            set { showDestinationToSourceSwitchingMessage = value; }
        }

        /// <summary>
        /// When the question is suppressed, true sends a changed destination-formatted table
        /// through the full rebuild, and false skips it with a message.
        /// </summary>
        public bool ProcessDestinationToSourceSwitch
        {
            get { return processDestinationToSourceSwitch; }
            set { processDestinationToSourceSwitch = value; }
        }

        /// <summary>
        /// Only the document id is stored. Aspose licensing is set up here, before any method in
        /// this class loads a workbook or builds a document.
        /// </summary>
        public LinkManagementProvider(DocumentContainerIdentity documentId)
        {
            this.documentId = documentId;

            LocalCacheMgr.TheMgr.InitializeAsposeLicense();
        }

        /// <summary>
        /// Same lookup as TryGetLinkableRangeNames, but grouped by sheet name with order kept
        /// inside each sheet. For example, names A and C on Sheet1 and B on Sheet2 give
        /// {Sheet1:[A,C], Sheet2:[B]}. Sheets without linkable names appear only in sheetNames.
        /// </summary>
        public bool TryGetLinkableRangeNamesBySheet(LibraryObjectHeader header,
                              out Dictionary<string, List<ExcelRangeInfo>> rangeInfosDt,
                              out List<string> sheetNames,
                              out string password,
                              out string errorMessage)
        {
            // TryGetLinkableRangeNames assigns sheetNames again, so on failure it holds the sheet
            // names already read, or an empty list, rather than null. rangeInfosDt stays null on
            // every failure.
            rangeInfosDt = null;
            sheetNames = null;

            List<ExcelRangeInfo> rangeInfos;
            if (!TryGetLinkableRangeNames(header, out rangeInfos, out sheetNames, out password, out errorMessage))
            {
                return false;
            }

            rangeInfosDt = new Dictionary<string, List<ExcelRangeInfo>>();
            foreach (ExcelRangeInfo rangeInfo in rangeInfos)
            {
                List<ExcelRangeInfo> ri;
                if (!rangeInfosDt.TryGetValue(rangeInfo.SheetName, out ri))
                {
                    ri = new List<ExcelRangeInfo>();
                    rangeInfosDt[rangeInfo.SheetName] = ri;
                }
                ri.Add(rangeInfo);
            }
            return true;
        }

        /// <summary>
        /// Returns the display rows whose block still exists, and deletes the stored link of every
        /// row whose block is gone. Exceptions are logged and rethrown, so deletions made before
        /// the failure stay in the folio properties.
        /// </summary>
        public List<LinkedFolioDisplayInfo> RemoveDeletedLinks(List<LinkedFolioDisplayInfo> lfdis)
        {
            List<LinkedFolioDisplayInfo> validDisplayInfo = new List<LinkedFolioDisplayInfo>();
            try
            {
                WordDocumentData docData = DocumentDataManager.TheMgr.GetWordDocumentData(documentId);

                foreach (LinkedFolioDisplayInfo di in lfdis)
                {
                    // Location holds the enum name as text. The transform methods set Paragraph
                    // for cell links and Table for table links, so every row that is not Paragraph
                    // is checked as a table block.
                    if (di.Location == CrossfireLinkingLocation.Paragraph.ToString())
                    {
                        bool found = DocumentData.MyDesignTemplate.IsValidWordLocation(di.BlockId);
                        if (found)
                        {
                            validDisplayInfo.Add(di);
                        }
                        else
                        {
                            // The stored link for this block under this link folio is deleted at
                            // once. The folio properties therefore change even though the caller
                            // only gets back the filtered list.
                            docData.MyFolioProperties.MyLinks.DeleteLink(di.BlockId.ToString(), di.LinkFolioId);
                        }
                    }
                    else
                    {
                        if (docData.DesignTemplate.CrossfireLinkInsideTable(di.BlockId))
                        {
                            validDisplayInfo.Add(di);
                        }
                        else
                        {
                            docData.MyFolioProperties.MyLinks.DeleteLink(di.BlockId.ToString(), di.LinkFolioId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                throw;
            }
            return validDisplayInfo;
        }

        /// <summary>
        /// Builds a fresh cache entry for header, resolves its local file, loads the workbook and
        /// collects every sheet name plus each visible workbook name that maps to a bounded range.
        /// On success the entry replaces any cached one for the same header. password is never
        /// filled in and stays empty on every path.
        /// </summary>
        public bool TryGetLinkableRangeNames(LibraryObjectHeader header,
                                            out List<ExcelRangeInfo> rangeInfos,
                                            out List<string> sheetNames,
                                            out string password,
                                            out string errorMessage)
        {
            rangeInfos = new List<ExcelRangeInfo>();
            sheetNames = new List<string>();
            password = string.Empty; 
            try
            {
                errorMessage = null;
                
                LinkUpdateInfo lui = null;
                lui = new LinkUpdateInfo();
                // IsValid starts true. SetSourceExcelFileName and OpenExcelUsingAspose only ever
                // set it to false, so each check below reflects the step just run, and the failing
                // step's Message becomes errorMessage.
                lui.MySourceLinkInfo = new LinkedFolioInfo { MyHeader = header };
                lui.IsValid = true;

                SetSourceExcelFileName(lui);
                if (!lui.IsValid)
                {
                    errorMessage = lui.Message;
                    return false;
                }

                // Aspose
                OpenExcelUsingAspose(lui);
                if (!lui.IsValid)
                {
                    errorMessage = lui.Message;
                    return false;
                }

                // The loaded workbook stays on lui, and TryCreateLink later reads ranges from this
                // same object without loading the file again.
                Workbook workbook = lui.AsposeWorkbook;

                foreach (Worksheet worksheet in workbook.Worksheets)
                {
                    sheetNames.Add(worksheet.Name);
                }

                // A name whose GetRange gives null is skipped. So are hidden names, names whose
                // range name holds "!", and ranges that span a whole sheet dimension.
                foreach (Name name in workbook.Worksheets.Names)
                {
                    if (name.IsVisible)
                    {
                        Range r = name.GetRange();
                        // Names with "!" are skipped, as are full-column or full-row ranges. Their
                        // row count is 1048576 and column count is 16384, the sheet limits of the
                        // xlsx format.
                        if ((r != null) && (!r.Name.Contains("!")) && (r.RowCount != 1048576) && (r.ColumnCount != 16384))
                        {
                            ExcelRangeInfo rangeInfo = new ExcelRangeInfo();
                            // RangeName is the name's text, as used later by GetRangeByName.
                            // Description is the RefersTo formula text, and SheetName comes from
                            // the worksheet the range lives on.
                            rangeInfo.RangeName = name.Text;
                            rangeInfo.SheetName = r.Worksheet.Name;
                            rangeInfo.Description = name.RefersTo;

                            // Multi-cell ranges keep IsCellLevel false and carry no value text. A
                            // 1x1 range is flagged and gets either its text or the empty flag.
                            if ((r.ColumnCount == 1) && (r.RowCount == 1))
                            {
                                rangeInfo.IsCellLevel = true;
                                // A single cell that was never created is left out entirely. A
                                // blank or whitespace-only cell is kept and flagged as empty.
                                if (r.GetCellOrNull(0, 0) == null)
                                {
                                    continue;
                                }
                                string str = r.GetCellOrNull(0, 0).StringValue;
                                if ((string.IsNullOrEmpty(str)) || (string.IsNullOrEmpty(str.Trim())))
                                {
                                    rangeInfo.IsEmptyCellValue = true;
                                }
                                else
                                {
                                    rangeInfo.CellValueText = str;
                                }
                            }
                            rangeInfos.Add(rangeInfo);
                        }
                    }
                }

                // A workbook with sheets but no usable names still fails. sheetNames is then
                // filled, rangeInfos is empty, and the workbook is not cached.
                if (rangeInfos.Count == 0)
                {
                    errorMessage = Strings.NoNamedRangesToLinkTo;
                    return false;
                }
                // errorMessage is still null on every path that reaches this line. So the cache is
                // always updated here and the method returns true.
                if (errorMessage == null)
                {
                    // Only one cached workbook is kept per source header. A repeated lookup
                    // replaces the earlier entry, and TryCreateLink later finds it by header.
                    var aa = LinkUpdateInfos.Where(a => a.MyHeader.SpecialEquals(lui.MyHeader)).FirstOrDefault();
                    if (aa != null)
                    {
                        LinkUpdateInfos.Remove(aa);
                    }

                    LinkUpdateInfos.Add(lui);
                }
                return (errorMessage == null);
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while reading names or cells, turns into
                // this composed message and false. The entry built above is then not cached.
                errorMessage = "Exception raised in getting the linkable range names from the Excel Document. Exp Message :" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks edit rights, picks the cached workbook for header, resets that entry to hold
        /// exactly one source for rangeName, and then sends a multi-cell range to table creation
        /// and anything else to cell creation. An unknown header throws out of the method, since
        /// there is only a finally here.
        /// </summary>
        public bool TryCreateLink(LibraryObjectHeader header, string rangeName, bool isFromTaggingParagraph, out string errorMessage)
        {
            try
            {
                // Creation goes ahead when either document-level operations are allowed or the
                // selection is checked out to the current user. The error is returned only when
                // both fail.
                if (!DocumentDataManager.TheMgr.AllowDocumentLevelOperations(documentId) && !DocumentData.MyDesignTemplate.IsSelectionCheckedOutToCurrentUser())
                {
                    errorMessage = "Current Selection is not editable. Please check out the  current section before creating links";
                    return false;
                }

                errorMessage = null;
                // When header is null, the first cached entry is used. The list must already be
                // filled by TryGetLinkableRangeNames, or indexing throws.
                LinkUpdateInfo lui = LinkUpdateInfos[0];

                if (header != null)
                {
                    // A header that is given but not cached leaves lui null, so the throw below
                    // happens even when the list holds other entries.
                    lui = LinkUpdateInfos.Where(a => a.MyHeader.SpecialEquals(header)).FirstOrDefault();
                }

                if (lui == null)
                {
                    throw new ApplicationException("Failed to find source.");
                }

                // Reset Source links
                lui.MySourceLinkInfo.SourceLinks.Clear();
                // Destinations are cleared along with sources, because the cached source info is
                // reused for each create. The folio lookup in BuildChangeSetItemsForLinkManagement
                // then finds no destination on it and adds a new one.
                lui.MySourceLinkInfo.DestinationLinks.Clear();

                SourceExcelLinkDetail sourceDetail = new SourceExcelLinkDetail();
                sourceDetail.MyRangeName = rangeName;
                lui.MySourceLinkInfo.SourceLinks.Add(sourceDetail);

                lui.IsValid = true;        
                // IsTableLevelLink gives false for a name that no longer resolves, so an unknown
                // name is sent down the cell-level path.
                if (IsTableLevelLink(lui, rangeName))
                {
                    return TryCreateTableLevelLink(lui, rangeName, out errorMessage);
                }
                return TryCreateCellLevelLink(lui, rangeName, isFromTaggingParagraph, out errorMessage);
            }
            finally
            {
                // A forced collection runs after each create, to release the Aspose workbook and
                // document objects.
                GC.Collect();
            }
        }

        /// <summary>
        /// Computes the sheet-offset ids, rejects row-spanning merges, exports the range to a temp
        /// docx, lets the design template insert it as a table, and records the link under the
        /// block id the template returns. Failure at any of the last three steps yields one message
        /// carrying that step's ErrorInfo text.
        /// </summary>
        private bool TryCreateTableLevelLink(LinkUpdateInfo lui, string rangeName, out string errorMessage)
        {
            errorMessage = null;
            var designTemplate = DocumentData.MyDesignTemplate;

            Workbook workbook = lui.AsposeWorkbook;
            var range = workbook.Worksheets.GetRangeByName(rangeName);
            Dictionary<int, string> nfcRowIds = new Dictionary<int, string>();
            Dictionary<int, string> nfcColIds = new Dictionary<int, string>();
            string detailBlockId = string.Empty;
            // The id maps come from the same workbook and name as the exported table, so
            // PublishExcelLink can tag each table row and column with its sheet offset. This call
            // throws for an unknown name, and nothing in this method catches it.
            GetExcelLinkIds(workbook, rangeName, ref nfcRowIds, ref nfcColIds);
           
            ErrorInfo errorInfo;
            // A new temp name is used for each create. ConvertExcelToWord writes the file and
            // PublishExcelLink reads it back.
            String fileName = LocalCacheMgr.TheMgr.FindTempFilename(EXPORT_TEMP_WORDFILENAME, ".docx");
            // The merge check runs before the temp docx is written. A range with row-spanning
            // merges never reaches the design template.
            if (DoesRangeHaveVerticallyMergedCells(lui, rangeName))
            {
                errorMessage = "Cannot create linked table as excel table has vertically merged cells";
                return false;
            }

            if (ConvertExcelToWord(workbook, fileName, rangeName, MyWordExporter, out errorInfo))
            {
                // detailBlockId comes back from PublishExcelLink and becomes the destination block
                // id stored in the folio properties.
                if (designTemplate.PublishExcelLink(rangeName, fileName, range, nfcRowIds, nfcColIds, ref detailBlockId, out errorInfo)) // Insert new data
                {
                    if (SaveExcelLinkingToFolioProperties(lui.MySourceLinkInfo, lui.MyHeader, workbook, rangeName, range.Worksheet.Name, detailBlockId, out errorInfo))
                    {
                        return true;
                    }
                }
            }
            // errorInfo holds the output of whichever of the three calls ran last, which is the
            // failing one. With no ErrorInfo the text simply ends after the prefix.
            errorMessage = "Failed to create linked table.  Error: ";
            if (errorInfo != null)
            {
                errorMessage += " ";
                errorMessage += errorInfo.ExceptionMsg;
            }
            return false;

        }

        /// <summary>
        /// Reads and trims the single cell's text, asks the design template to create the cell
        /// link, which returns the new cell id, and records the link with a new CellAddress() for
        /// both corners instead of the cell's sheet position.
        /// </summary>
        private bool TryCreateCellLevelLink(LinkUpdateInfo lui, string rangeName, bool isFromTaggingParagraph, out string errorMessage)
        {
            errorMessage = null;

            var designTemplate = DocumentData.MyDesignTemplate;
            Workbook workbook = lui.AsposeWorkbook;
            Range range = workbook.Worksheets.GetRangeByName(rangeName);
            // This throws if the single cell was never created, because GetCellOrNull returns
            // null. The listing path hides such cells beforehand.
            string cellContent = range.GetCellOrNull(0, 0).StringValue;
            // Only a non-null value is trimmed. The text, blank or not, is then handed to the
            // design template as is.
            if (cellContent != null)
            {
                cellContent = cellContent.Trim();
            }

            string cellId;
            ErrorInfo errorInfo = null; ;
            if (DocumentData.MyDesignTemplate.TryCreateCellLevelLink(cellContent, rangeName, isFromTaggingParagraph, out cellId))  //create PK
            {
                // lui.MySourceLinkInfo is passed as the existing link, so
                // BuildChangeSetItemsForLinkManagement looks there for a destination with this
                // cell id before adding one.
                if (SaveExcelLinkingToFolioProperties(lui.MySourceLinkInfo, lui.MyHeader, rangeName, range.Worksheet.Name, new CellAddress(), cellId, out errorInfo))
                {
                    return true;
                }
            }

            // The cell path reports ErrorInfo.ToBriefString, whereas the table path reports
            // ExceptionMsg.
            errorMessage = "Failed to create link.";
            if (errorInfo != null)
            {
                errorMessage += " ";
                errorMessage += errorInfo.ToBriefString();
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the cache from the stored links, prunes destinations whose blocks are gone,
        /// strips content controls from linked tables, and then handles each link in turn. For each
        /// link it checks out sections, reloads the workbook and refreshes each destination of each
        /// source, recording a status detail per pair. The finally block puts the content controls
        /// back, and the returned list is the new LinkUpdateInfos.
        /// </summary>
        public List<LinkUpdateInfo> UpdateLinks(CancellationToken cancellationToken, IProgress<ProgressStatus> progressReporter, List<LinkedFolioInfo> linksToUpdate, Object wordExporter)
        {
            // The whole cache is rebuilt from the given links, which discards any workbooks loaded
            // earlier by TryGetLinkableRangeNames.
            LinkUpdateInfos = LinkUpdateInfo.BuildStatusInfo(linksToUpdate);

            string message = string.Empty;   
            RemoveInvalidLinks();
            // totalCount counts destinations after pruning. Destinations in sections that could
            // not be checked out are counted but never visited, so the last progress report can
            // stop below the total.
            int totalCount = 0;

            List<string> tableBlockIds = new List<string>();
            foreach (LinkUpdateInfo lui in LinkUpdateInfos)
            {
                totalCount += lui.MySourceLinkInfo.DestinationLinks.Count;
                // A destination is treated as a table block when its MySourceLinkId is one of this
                // link's table source ids.
                List<Guid> tableSourceIds = new List<Guid>();
                foreach (SourceExcelLinkDetail sourceDetail in lui.MySourceLinkInfo.SourceLinks)
                {
                    if (sourceDetail.IsTableLink)
                    {
                        tableSourceIds.Add(sourceDetail.MyId);
                    }
                }

                foreach (DestinationWordLinkDetail destDetail in lui.MySourceLinkInfo.DestinationLinks)
                {
                    if (tableSourceIds.Contains(destDetail.MySourceLinkId))
                    {
                        tableBlockIds.Add(destDetail.MyBlockId);
                    }
                }
            }

            int linkCounter = 0;
            var designTemplate = DocumentData.MyDesignTemplate;
            if (progressReporter != null)
            {
                message = string.Format("Total Links to Refresh : {0}", totalCount);
                progressReporter.Report(new ProgressStatus(message));
            }

            // removedNFCs stays null when no table links exist, and the finally block then does
            // nothing.
            List<ReApplyContentControlInfo> removedNFCs=null;
            if (tableBlockIds.Count > 0)
            {
                foreach (string blockId in tableBlockIds)
                {
                    // The sections are captured before the controls are removed, so
                    // SetSectionInformation can label orphans later in the run.
                    ContentSection section = GetSection(blockId);
                    if (section != null)
                    {
                        sectionByTableBlockId[blockId] = section;
                    }
                }
                // Content controls on linked tables are stripped for speed during the refresh. The
                // finally block restores them even if an update throws.
                DocumentData.MyDesignTemplate.RemoveContentControlsForPerformance(tableBlockIds, out removedNFCs);
            }

            try
            {
                foreach (LinkUpdateInfo lui in LinkUpdateInfos)
                {
                    // Each link starts valid again. Any step below can set IsValid false, which
                    // skips only this link and leaves its failure text in lui.Message for
                    // HasErrors and the display rows.
                    lui.IsValid = true;
                    // The return value is not used. What matters are the section checkouts this
                    // call makes and the list of skipped source links it fills.
                    ValidateAllDestinationLocationsAreAvailableForUpdate(lui);

                    if (lui.IsValid)
                    {
                        // Each link resolves and loads its own workbook, even when several links
                        // point at the same file.
                        SetSourceExcelFileName(lui);
                        if (lui.IsValid)
                        {
                            OpenExcelUsingAspose(lui);
                            if (lui.IsValid)
                            {
                                if (lui.IsValid)
                                {
                                    int sourceLinkIndex = 0;
                                    foreach (SourceExcelLinkDetail sourceDetail in lui.MySourceLinkInfo.SourceLinks)
                                    {
                                        // Source links whose destination section could not be
                                        // checked out are skipped, and they get no status detail.
                                        if (!lui.SourceLinksSectionNotCheckedOut.Where(a => a.SourceLinkId == sourceDetail.MyId).Any())
                                        {
                                            // All destinations of the link are walked, and only
                                            // those whose MySourceLinkId equals this source are
                                            // refreshed, so each source-destination pair is
                                            // handled once.
                                            foreach (DestinationWordLinkDetail destDetail in lui.MySourceLinkInfo.DestinationLinks)
                                            {
                                                sourceLinkIndex++;
                                                if (cancellationToken.IsCancellationRequested)
                                                {
                                                    // On cancellation, each nested loop breaks in turn
                                                    // so the finally block still re-applies the removed
                                                    // content controls.
                                                    break;
                                                }
                                                if (destDetail.MySourceLinkId.Equals(sourceDetail.MyId))
                                                {
                                                    // linkCounter counts refreshed pairs across all
                                                    // links and is reported against totalCount, for
                                                    // example 3 of 7.
                                                    linkCounter++;
                                                    message = string.Format(CultureInfo.CurrentCulture, Strings.WordRefreshLinkStatus, linkCounter, totalCount);
                                                    if (progressReporter != null)
                                                    {
                                                        progressReporter.Report(new ProgressStatus(message));
                                                    }

                                                    LinkUpdateInfo.LinkStatusDetail statusDetail = new LinkUpdateInfo.LinkStatusDetail();
                                                    // The enum default is only a starting value. Every
                                                    // branch below sets MyStatus explicitly.
                                                    statusDetail.MyStatus = default(LinkUpdateInfo.Status);
                                                    statusDetail.SourceLinkId = sourceDetail.MyId;
                                                    statusDetail.DestinationLinkId = destDetail.MyId;

                                                    // Only the name's presence in the reloaded workbook
                                                    // is checked. A renamed or deleted name fails this
                                                    // pair without touching the document.
                                                    if (!IsValidLink(lui, sourceDetail.MyRangeName))
                                                    {
                                                        statusDetail.MyStatus = LinkUpdateInfo.Status.ExcelDocumentDataUpdateFailed;
                                                        statusDetail.Message = "Failed to find the source Range information";
                                                    }
                                                    else if (sourceDetail.IsTableLink)  // UpdateLinkTable
                                                    {
                                                        // Destination formatting first tries an in-place
                                                        // value update that keeps the Word table's look, and
                                                        // falls back to a full rebuild only after the
                                                        // prompt. Source formatting always rebuilds the
                                                        // table from a fresh export.
                                                        if (destDetail.UseDestinationFormating)
                                                        {
                                                            string tableUpdateMessage = null;
                                                            if (UpdateLinkTable_DestinationFormatting(lui, sourceDetail, destDetail, wordExporter, out tableUpdateMessage))
                                                            {
                                                                statusDetail.MyStatus = LinkUpdateInfo.Status.WordUpdatedSuccessfully;
                                                                // The date is set in UTC and only on success.
                                                                // TransformLinkUpdateToLinkDisplay converts it to
                                                                // local time for display.
                                                                statusDetail.DateLastUpdated = DateTime.UtcNow;
                                                                if (!string.IsNullOrEmpty(tableUpdateMessage))
                                                                {
                                                                    // A message on success is one of the "Success."
                                                                    // texts, which GetStatusMessage(List) treats as
                                                                    // success.
                                                                    statusDetail.Message = tableUpdateMessage;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                statusDetail.MyStatus = LinkUpdateInfo.Status.ExcelDocumentDataUpdateFailed;
                                                                statusDetail.Message = tableUpdateMessage;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            string tableUpdateMessage = null;
                                                            if (UpdateLinkTable(lui, sourceDetail, destDetail, wordExporter, ref tableUpdateMessage))
                                                            {
                                                                statusDetail.MyStatus = LinkUpdateInfo.Status.WordUpdatedSuccessfully;
                                                                statusDetail.DateLastUpdated = DateTime.UtcNow;
                                                                if (!string.IsNullOrEmpty(tableUpdateMessage))
                                                                {
                                                                    statusDetail.Message = tableUpdateMessage;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                statusDetail.Message = tableUpdateMessage;
                                                                statusDetail.MyStatus = LinkUpdateInfo.Status.ExcelDocumentDataUpdateFailed;
                                                            }
                                                        }
                                                    }
                                                    else  // UpdateLinkCell
                                                    {
                                                        string errorMessage;
                                                        // Cell links are rewritten through the bookmark of
                                                        // the destination block. An empty or reshaped source
                                                        // cell yields false with its own message.
                                                        if (UpdateLinkCell(lui, sourceDetail, destDetail, out errorMessage))
                                                        {
                                                            statusDetail.MyStatus = LinkUpdateInfo.Status.WordUpdatedSuccessfully;
                                                            statusDetail.DateLastUpdated = DateTime.UtcNow;
                                                        }
                                                        else
                                                        {
                                                            // A generic text is used only when UpdateLinkCell
                                                            // returned no message.
                                                            statusDetail.Message = string.IsNullOrEmpty(errorMessage) ? "Update cell level link failed." : errorMessage;
                                                            statusDetail.MyStatus = LinkUpdateInfo.Status.ExcelDocumentDataUpdateFailed;
                                                        }
                                                    }
                                                    // Every visited pair gets one status detail, and
                                                    // HasErrors and TransformLinkUpdateToLinkDisplay
                                                    // read these details.
                                                    lui.MyLinkStatusDetails.Add(statusDetail);
                                                    // The destination's stored status is written even on
                                                    // failure, with the default date and the error
                                                    // message.
                                                    DocumentDataManager.TheMgr.GetFolioProperties(documentId).MyLinks.SetDestinationStatus(statusDetail.DateLastUpdated, statusDetail.Message, statusDetail.DestinationLinkId);
                                                }
                                            }
                                            if (cancellationToken.IsCancellationRequested)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (removedNFCs != null && removedNFCs.Count > 0)
                {
                    // The controls removed at the start are re-applied once, after all links,
                    // whether the loop finished, broke on cancellation or threw.
                    DocumentData.MyDesignTemplate.ReApplyContentControl(removedNFCs);
                }
            }


            // The same list that LinkUpdateInfos now holds is returned, so later calls to
            // HasErrors or GetStatusMessage see these results.
            return LinkUpdateInfos;
        }

        /// <summary>
        /// Table overload: records the range's sheet, name and corner addresses, taken again from
        /// the named range in wb, and stores the link for detailBlockId. Any exception, including
        /// an unknown name, is logged and returned as ErrorInfo with false.
        /// </summary>
        public bool SaveExcelLinkingToFolioProperties(LinkedFolioInfo lfi,
                                                        LibraryObjectHeader header,
                                                        Workbook wb,
                                                        string rangeName,
                                                        string sheetName,
                                                        string detailBlockId,
                                                        out ErrorInfo errorInfo)
        {
            bool success = true;
            errorInfo = null;
            try
            {
                var newRange = wb.Worksheets.GetRangeByName(rangeName);
                SourceExcelLinkDetail source = new SourceExcelLinkDetail();
                source.MyRangeName = rangeName;
                source.MySheetName = sheetName;
                // For B2:D5, Aspose gives FirstRow 1, RowCount 4, FirstColumn 1 and ColumnCount 3.
                // The top-left is therefore stored as (1+1, 1+1) = (2,2), and the bottom-right
                // formula below gives (1+4+1, 1+3+1) = (6,5).
                source.MyTopLeftAddress = new CellAddress(newRange.FirstRow + 1, newRange.FirstColumn + 1);
                // Both addresses are 1-based, while Aspose FirstRow and FirstColumn are 0-based; a
                // range starting at A1 is stored as (1,1).
                source.MyBottomRightAddress = new CellAddress(newRange.FirstRow + newRange.RowCount + 1, newRange.FirstColumn + newRange.ColumnCount + 1);

                // lfi is searched for a destination with detailBlockId. During a refresh that is
                // the table's own destination, so it is re-pointed instead of duplicated.
                BuildChangeSetItemsForLinkManagement(header, source, detailBlockId, lfi);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                success = false;
                errorInfo = new ErrorInfo();
                errorInfo.ExceptionMsg = e.Message;
            }
            return success;
        }

        /// <summary>
        /// Cell overload: both corners are set to the given address and no workbook is read, so
        /// only the folio update itself can fail here.
        /// </summary>
        public bool SaveExcelLinkingToFolioProperties(LinkedFolioInfo lfi,
                                                        LibraryObjectHeader header,
                                                        string rangeName,
                                                        string sheetName,
                                                        CellAddress ca,
                                                        string cellId,
                                                        out ErrorInfo errorInfo)
        {

            bool success = true;
            errorInfo = null;
            try
            {
                SourceExcelLinkDetail source = new SourceExcelLinkDetail();
                source.MyRangeName = rangeName;
                source.MySheetName = sheetName;
                source.MyTopLeftAddress = ca;
                source.MyBottomRightAddress = ca;

                BuildChangeSetItemsForLinkManagement(header, source, cellId, lfi);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                success = false;
                errorInfo = new ErrorInfo();
                errorInfo.ExceptionMsg = e.Message;
            }
            return success;
        }

        /// <summary>
        /// Fills the two ref dictionaries in place, mapping table row and column indexes to each
        /// visible row's or column's offset inside the named range. Entries already in the passed
        /// dictionaries stay unless overwritten, so callers pass new ones. An unknown name throws,
        /// which the refresh paths catch and table creation does not.
        /// </summary>
        public void GetExcelLinkIds(Workbook wb, string myRangeName,
                                    ref Dictionary<int, string> nfcRowIds,
                                    ref Dictionary<int, string> nfcColIds)
        {
            Range range = wb.Worksheets.GetRangeByName(myRangeName);
            if (range == null)
            {
                throw new ApplicationException("Cannot update link. Failed to find briterel range name in the source document.");
            }

            Dictionary<int, string> rowRowIds = new Dictionary<int, string>();
            Dictionary<int, string> colRowIds = new Dictionary<int, string>();
            // endRowIndex is exclusive, so a range starting at row 9 with 3 rows covers rows 9, 10
            // and 11.
            int endRowIndex = range.FirstRow + range.RowCount;
            // The counter still advances past hidden rows, so each id stays the row's offset
            // inside the range. A row keeps its id when rows above it are hidden or shown.
            int counter = 0;
            for (int rowIndex = range.FirstRow; rowIndex < endRowIndex; rowIndex++)
            {
                Row row = range.Worksheet.Cells.GetRow(rowIndex);
                // A row that Aspose has never materialised is null and is treated as visible.
                if (row == null || !row.IsHidden)
                {
                    rowRowIds.Add(rowIndex, counter.ToString(CultureInfo.InvariantCulture));
                }
                counter++;
            }

            // Columns follow the same scheme. With columns C, D and E where D has width zero,
            // colRowIds is {2:"0", 4:"2"} and nfcColIds becomes {1:"0", 2:"2"}.
            int endColIndex = range.FirstColumn + range.ColumnCount;
            counter = 0;

            for (int colIndex = range.FirstColumn; colIndex < endColIndex; colIndex++)
            {
                // A column width of zero counts as hidden, so that column gets no id and no table
                // column.
                if (range.Worksheet.Cells.GetColumnWidth(colIndex) != 0)
                {
                    colRowIds.Add(colIndex, counter.ToString(CultureInfo.InvariantCulture));
                }
                counter++;
            }

            // The keys are sorted so that table indexes follow sheet order, rather than relying on
            // the order the dictionary enumerates its keys.
            List<int> rowIds = new List<int>(rowRowIds.Keys);
            rowIds.Sort();
            // Row keys in nfcRowIds start at 2 and column keys start at 1, so table row 1 is never
            // given an id. Visible sheet rows 10, 12 and 13 with row 11 hidden become {2:"0",
            // 3:"2", 4:"3"}.
            int tableRowIndex = 2;
            foreach (int rowId in rowIds)
            {
                nfcRowIds[tableRowIndex++] = rowRowIds[rowId];
            }

            List<int> colIds = new List<int>(colRowIds.Keys);
            colIds.Sort();
            int tableColumnIndex = 1;
            foreach (int colId in colIds)
            {
                nfcColIds[tableColumnIndex++] = colRowIds[colId];
            }
        }

        #region Private Methods

        /// <summary>
        /// Validates if a link exists for the given range name
        /// </summary>
        private bool IsValidLink(LinkUpdateInfo lui, string rangeName)
        {
            // Only the name's presence is checked, not its shape. A name that changed from one
            // cell to a block, or the other way, passes here, and the path chosen by IsTableLink
            // deals with it.
            Workbook workbook = lui.AsposeWorkbook;
            Range range = workbook.Worksheets.GetRangeByName(rangeName);
            return range != null;
        }

        /// <summary>
        /// only two range names are currently supported,
        /// single cell and contiguous range of cells
        /// </summary>
        private bool IsTableLevelLink(LinkUpdateInfo lui, string rangeName)
        {
            Workbook workbook = lui.AsposeWorkbook;
            Range range = workbook.Worksheets.GetRangeByName(rangeName);
            if (range != null)
            {
                // A 1x1 range is a cell link, and any larger rectangle, even one row or one
                // column, is a table link. An unknown name also counts as a cell link.
                if ((range.ColumnCount == 1) && (range.RowCount == 1))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Full rebuild of a linked table. It reads the current table's row and column link ids,
        /// computes the new ids, rejects row-spanning merges, exports the range, remaps the old
        /// NFCs onto the new layout, lets the design template redraw the table, records the link
        /// under the table's block id, and labels any orphans. message is ref, so a caller's
        /// "Success." text survives unless a step here overwrites it.
        /// </summary>
        private bool UpdateLinkTable(LinkUpdateInfo lui,
            SourceExcelLinkDetail sourceDetail,
            DestinationWordLinkDetail destDetail,
            Object wordExporter,
            ref string message)
        {
            bool success = false;
            try
            {
                // A missing block id throws in the indexer, and a block that is not a DetailTable
                // leaves existingTable null so the next line throws. Both end in the catch below
                // with the exception text.
                var existingTable = (CurrentNoteBlock.GetNoteblockInfo().DetailLevelBlocks[destDetail.MyBlockId]) as DetailTable;
                Dictionary<int, string> newRowIds = new Dictionary<int, string>();
                Dictionary<int, string> newColIds = new Dictionary<int, string>();
                Dictionary<int, string> currentRowIds = new Dictionary<int, string>(); //CreateExcelToWordMapForRows
                Dictionary<int, string> currentColIds = new Dictionary<int, string>(); // CreateExcelToWordMapForCols
                // currentRowIds maps each row header's table row to its stored link id, and
                // currentColIds does the same for columns. TryBuildNewDetailTable uses these old
                // maps to find where each body cell came from.
                foreach (DocumentNuggetFolioCache nfc in existingTable.GetRows())
                {
                    currentRowIds[nfc.Row] = nfc.ExcelLinkId;
                }

                foreach (DocumentNuggetFolioCache nfc in existingTable.GetColumns())
                {
                    currentColIds[nfc.Column] = nfc.ExcelLinkId;
                }

                IDesignTemplate designTemplate = DocumentData.MyDesignTemplate;
                ErrorInfo errorInfo = new ErrorInfo();

                // The temp file name is kept on lui, and each refreshed table of that link writes
                // a new file.
                lui.MyLocalWordFileName = LocalCacheMgr.TheMgr.FindTempFilename(EXPORT_TEMP_WORDFILENAME, ".docx");

                GetExcelLinkIds(lui.AsposeWorkbook,
                                            sourceDetail.MyRangeName,
                                            ref newRowIds,
                                            ref newColIds);

                if (DoesRangeHaveVerticallyMergedCells(lui, sourceDetail.MyRangeName))
                {
                    message = "Cannot update linked table as excel table has vertically merged cells";
                    return false;
                }
                if (ConvertExcelToWord(lui.AsposeWorkbook, lui.MyLocalWordFileName, sourceDetail.MyRangeName, (IExcelLinkingWordConversion)wordExporter, out errorInfo))
                {
                    DetailTable newTable;
                    var orphanedItems = new List<OrphanedItem>();
                    // When orphans appear and the user declines, TryBuildNewDetailTable returns
                    // false with its own skip message and the table is left as it was.
                    if (TryBuildNewDetailTable(existingTable, newRowIds, newColIds, currentRowIds, currentColIds, out newTable, ref message, ref orphanedItems))
                    {
                        // Insert new data
                        if (designTemplate.DisplayRefreshedExcelLinkData(documentId, lui, sourceDetail, destDetail, newRowIds, newColIds, existingTable, ref newTable, out errorInfo))
                        {
                            // The block id of the existing table is passed, so the stored
                            // destination for this table is found and re-pointed rather than added
                            // anew.
                            if (SaveExcelLinkingToFolioProperties(lui.MySourceLinkInfo, lui.MyHeader, lui.AsposeWorkbook, sourceDetail.MyRangeName, sourceDetail.MySheetName, existingTable.MyNuggetFolioCache.Id.ToString(), out errorInfo))
                            {
                                if (orphanedItems != null && orphanedItems.Count > 0)
                                {
                                    // Orphans are labelled only after the link is saved, using the
                                    // sections captured at the start of UpdateLinks.
                                    SetSectionInformation(destDetail.MyBlockId, orphanedItems);
                                }

                                success = true;
                            }
                            else
                            {
                                if (errorInfo != null)
                                {
                                    message = errorInfo.ToBriefString();
                                }
                                else
                                {
                                    message = "Unknown error in " + "executing SaveExcelLinkingToFolioProperties";
                                }
                                success = false;
                            }
                        }
                        else
                        {
                            if (errorInfo != null)
                            {
                                message = errorInfo.ExceptionMsg;
                            }
                            else
                            {
                                message = "Unknown error in " + "executing DisplayRefreshedExcelLinkData";
                            }
                            success = false;
                        }
                    }
                    else
                    {
                        // message was already set by TryBuildNewDetailTable.
                        success = false;
                    }
                }
                else
                {
                    if (errorInfo != null)
                    {
                        message = errorInfo.ExceptionMsg;
                    }
                    else
                    {
                        message = "Unknown error in " + "executing ConvertExcelToWord";
                    }
                    message = errorInfo.ExceptionMsg;
                    success = false;
                }
            }
            catch (Exception ex)
            {
                message = "Exception raised in updating table level link: " + ex.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Exports one named range to a standalone docx. A new Aspose.Words document is built, the
        /// exporter supplies the range as a Table owned by that document, the table is appended to
        /// the body, a leading non-table node is dropped, and the file is saved to newFileName. Any
        /// exception is logged and returned as ErrorInfo with false.
        /// </summary>
        public bool ConvertExcelToWord(Workbook wb, string newFileName, string myRangeName, IExcelLinkingWordConversion wordExporter,
                                                            out ErrorInfo errorInfo)
        {
            bool success = true;
            errorInfo = null;
            try
            {
                Aspose.Cells.Range range = wb.Worksheets.GetRangeByName(myRangeName);
                Aspose.Words.Document document = new Aspose.Words.Document();
                Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(document);

                //get the part of the Excel workbook specified by NamedRange
                
                // Initialize the spacesToDecrement dictionary to be used for Excel formatting
                if (wordExporter.SpacesToDecrement == null || wordExporter.SpacesToDecrement.Count > 0)
                {
                    // A null or non-empty dictionary is replaced and an existing empty one is
                    // kept, so each export starts from an empty SpacesToDecrement.
                    wordExporter.SpacesToDecrement = new Dictionary<double, double>();
                }

                // The document and builder are passed in so that the returned table belongs to
                // this document and can be appended to its body.
                Table docPart = wordExporter.GetDocumentPart(range.Worksheet, range, document, builder);

                builder.CurrentSection.Body.AppendChild(docPart); //add table to the end of table

                // A new document starts with an empty paragraph. When the table is not the only
                // child, a leading non-table node is removed so the saved file holds just the
                // table.
                if (builder.CurrentSection.Body.ChildNodes.Count > 1)
                {
                    Aspose.Words.Node nextChild = builder.CurrentSection.Body.FirstChild;
                    if (!(nextChild is Table))
                        nextChild.Remove();
                }
                document.Save(newFileName);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                success = false;
                errorInfo = new ErrorInfo();
                errorInfo.ExceptionMsg = e.Message;
            }
            return success;

        }


        /// <summary>
        /// Refreshes a cell link by writing the source cell's trimmed text into the destination
        /// bookmark. If the name is gone or no longer a single cell, the bookmark is left alone and
        /// a failure message is returned.
        /// </summary>
        private bool UpdateLinkCell(LinkUpdateInfo lui,
            SourceExcelLinkDetail sourceDetail,
            DestinationWordLinkDetail destDetail,
            out string errorMessage)
        {
            Range range = lui.AsposeWorkbook.Worksheets.GetRangeByName(sourceDetail.MyRangeName);

            bool success = true;
            errorMessage = null;
            if ((range != null) &&
                (range.ColumnCount == 1) &&
                (range.RowCount == 1))
            {
                string text = string.Empty;
                // A cell that was never created is read as empty text and ends up as "-".
                if (range.GetCellOrNull(0, 0) != null)
                {
                    text = range.GetCellOrNull(0, 0).StringValue;
                }

                if (!string.IsNullOrEmpty(text))
                {
                    text = text.Trim();
                }

                // An empty source cell still writes "-" into the bookmark, but the link is
                // reported as failed.
                if (string.IsNullOrEmpty(text))
                {
                    text = "-";
                    errorMessage = "Cell update Error. Info in excel maybe null or empty. Verify accuracy of data.";
                    success = false;
                }
                DocumentData.MyDesignTemplate.UpdateBookMarkValue(destDetail.MyBlockId, text);   // UpdateBookmarkValue
            }
            else
            {
                errorMessage = "Cell update Error. The named range is no longer a single cell.";
                success = false;
            }
            return success;
        }

        

        /// <summary>
        /// Walks each destination of the link and makes sure its section can be edited for the
        /// refresh. Blocks outside a section, missing sections and sections the user already holds
        /// are passed over. Unavailable or foreign-locked sections are recorded as skipped, and any
        /// other section is checked out through UpdateContentSection. It returns true when at least
        /// one checkout was requested.
        /// </summary>
        private bool ValidateAllDestinationLocationsAreAvailableForUpdate(LinkUpdateInfo lui)
        {
            bool checkedOut = false;
            IDesignTemplate designTemplate = DocumentData.MyDesignTemplate;
            User user = SessionManager.CurrentUser;

            var destinations = lui.MySourceLinkInfo.DestinationLinks;
            foreach (DestinationWordLinkDetail dest in destinations)
            {
                // A block with no parent section, a missing section, or a section already locked
                // by this user needs no checkout, and the loop goes on to the next destination of
                // the same link.
                string sectionId = designTemplate.GetParentSectionId(new Guid(dest.MyBlockId));
                // An empty section id means the block sits outside any section.
                if (sectionId == string.Empty)
                {
                    continue;
                }

                ContentSection section = DocumentDataManager.TheMgr.GetContentSections(documentId).GetSectionById(new Guid(sectionId));

                if (section == null)
                {
                    continue;
                }

                if (section.IsLockedForEdit(user.UserName))
                {
                    continue;
                }

                // A section that is locked by someone else, or otherwise unavailable, is recorded
                // so its links are skipped, and the loop goes on.
                if (section.IsUnavailableForEdit() || section.IsLockedForEditByOtherUser(user.UserName))
                {
                    AddLinksNotCheckedOut(lui, new Guid(dest.MyBlockId),dest.MySourceLinkId);
                    continue;
                }

                var headers = new List<ActivityHeader>();
                headers.Add(new ActivityHeader(OperationType.ExcelLinking, "Excel Linking refresh"));
                // The checkout request carries the section's record id and index, the current
                // user's name and email, Locked set to true, and the section's current progression
                // status, under an Excel-linking activity header.
                ContentData cd = new ContentData
                {
                    Id = section.RecId,
                    UserName = user.UserName,
                    UserEmail = user.EmailAddress,
                    Reason = "Excel Linking refresh",
                    Locked = true,
                    Index = section.Index,
                    State = ActivityState.Executing,
                    OperationType = OperationType.ExcelLinking,
                    Status = section.CurrentActivityInfo.ProgressionStatus,
                    ActivityHeaders = headers
                };

                // This checks out the section for the current user under an Excel-linking activity
                // before its links are refreshed.
                DocumentDataManager.TheMgr.UpdateContentSection(documentId, cd);
                checkedOut = true;
            }
            return checkedOut;
        }

        /// <summary>
        /// Records a skipped destination by block and source link id, creating the list on first
        /// use. The refresh loop matches on SourceLinkId only, so every destination of that source
        /// is left unrefreshed, including ones in sections that were available.
        /// </summary>
        private void AddLinksNotCheckedOut(LinkUpdateInfo lui, Guid blockId, Guid sourceLinkId)
        {
            if (lui.SourceLinksSectionNotCheckedOut == null)
            {
                lui.SourceLinksSectionNotCheckedOut = new List<LinkUpdateInfo.LinksNotCheckedOut>();
            }

            LinkUpdateInfo.LinksNotCheckedOut linkNotCheckedOut = new LinkUpdateInfo.LinksNotCheckedOut();
            linkNotCheckedOut.BlockId = blockId;
            linkNotCheckedOut.SourceLinkId = sourceLinkId;

            lui.SourceLinksSectionNotCheckedOut.Add(linkNotCheckedOut);
        }

        private void SetSourceExcelFileName(LinkUpdateInfo link)
        {
            try
            {
                // The name is cleared on every call, so the "previously downloaded" branch below
                // never returns early.
                link.MyLocalExcelFileName = null;
                if (!string.IsNullOrEmpty(link.MyLocalExcelFileName))
                {
                    // Previously downloaded
                    return;
                }
                // A rooted location is turned into the local file name by the header. The finally
                // block still requires that file to exist.
                if (Path.IsPathRooted(link.MySourceLinkInfo.MyHeader.ObjectRelativeLocation))
                {
                    link.MyLocalExcelFileName = link.MySourceLinkInfo.MyHeader.GetObjectLocation();
                    return;
                }
                // Only rooted paths are supported. The exception is caught below and the finally
                // block marks the link invalid.
                throw new ApplicationException("Unsupported excel source location");
            }
            catch (ApplicationException ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // The finally block runs on the early return too. A rooted location whose file is
                // missing is therefore marked invalid with the same message as an unsupported
                // location.
                if (string.IsNullOrEmpty(link.MyLocalExcelFileName) || !File.Exists(link.MyLocalExcelFileName))
                {
                    link.Message = "Failed to find source document";
                    link.IsValid = false;
                }
            }
        }

        /// <summary>
        /// Loads the resolved file into lui.AsposeWorkbook. Only Aspose CellsException is caught
        /// and turned into an invalid link with a message. The callers look at lui.IsValid rather
        /// than the return value.
        /// </summary>
        public bool OpenExcelUsingAspose(LinkUpdateInfo lui)
        {
            try
            {
                LoadOptions loadOptions = new LoadOptions();
                // The default LoadOptions carry no password, so an encrypted workbook fails to
                // load and goes to the catch below.
                Workbook sourceworkbook = new Workbook(lui.MyLocalExcelFileName, loadOptions);
                lui.AsposeWorkbook = sourceworkbook;
            }
            catch (Aspose.Cells.CellsException exp)
            {
                // A password-protected file is reported with a resource message instead of the
                // Aspose text.
                lui.Message = (exp.Message.Equals("Invalid password.", StringComparison.OrdinalIgnoreCase)) ? StringResourceUtility.GetString("Crossfire.Linking.PasswordFilesNotSupported") : exp.Message;
                lui.IsValid = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A table row with cell that spans more than one row is not supported.
        /// Table updated fails under such conditions.
        /// </summary>
        public bool DoesRangeHaveVerticallyMergedCells(LinkUpdateInfo lui, string rangeName)
        {
            // Returns false when no workbook is loaded, and the second null check below gives the
            // same result. Otherwise every visible cell is checked for a merged area spanning more
            // than one row.
            if (lui.AsposeWorkbook == null)
            {
                return false;
            }

            var workbook = lui.AsposeWorkbook;
            if (workbook == null)
            {
                return false;
            }
            // The lookup uses the Names collection by text, so an unknown name throws here instead
            // of returning false.
            var range = workbook.Worksheets.Names[rangeName].GetRange();
            if (range == null)
            {
                return false;
            }
            // Only row span matters. A horizontal merge such as B2:C2 passes, while B2:B3 makes
            // the range unusable.
            for (int rowIndex = range.FirstRow; rowIndex < range.FirstRow + range.RowCount; rowIndex++)
            {
                Row row = range.Worksheet.Cells.GetRow(rowIndex);
                if (row == null || !row.IsHidden)
                {
                    for (int colIndex = range.FirstColumn; colIndex < range.FirstColumn + range.ColumnCount; colIndex++)
                    {
                        // Hidden rows and columns are ignored, matching the ids from
                        // GetExcelLinkIds, so a merge only in hidden cells does not block the
                        // link.
                        if (range.Worksheet.Cells.GetColumnWidth(colIndex) != 0)   // if the column is hidden, ignore that cell
                        {
                            Aspose.Cells.Cell cell = range.Worksheet.Cells[rowIndex, colIndex];
                            Range cellRange = cell.GetMergedRange();
                            if (cellRange != null)
                            {
                                if (cellRange.RowCount > 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes a destination-formatted table. When the visible row and column ids sit where
        /// the table already has them, values are written in place and the Word formatting is kept.
        /// Otherwise the user is asked once whether to switch to a full rebuild, and
        /// UpdateLinkTable does the rebuild. Any exception becomes a failure message.
        /// </summary>
        private bool UpdateLinkTable_DestinationFormatting(LinkUpdateInfo lui,
    SourceExcelLinkDetail sourceDetail,
    DestinationWordLinkDetail destDetail,
    Object wordExporter,
    out string message)
        {
            message = null;
            bool success = false;
            try
            {
                List<OrphanedItem> orphanedItems = new List<OrphanedItem>();
                var wb = lui.AsposeWorkbook;
                Dictionary<int, string> rowRowIds = new Dictionary<int, string>();
                Dictionary<int, string> colRowIds = new Dictionary<int, string>();
                GetExcelLinkIds(wb, sourceDetail.MyRangeName,
                                        ref rowRowIds,
                                        ref colRowIds);


                var existingTable = (CurrentNoteBlock.GetNoteblockInfo().DetailLevelBlocks[destDetail.MyBlockId]) as DetailTable;
                // The results serve as id-to-table-index maps for rows and columns, the reverse
                // direction of the maps from GetExcelLinkIds, and HasRowColChanges compares the
                // two.
                Dictionary<string, int> existingRowIds = existingTable.GetRangeNameInfo(true);
                Dictionary<string, int> existingColRowIds = existingTable.GetRangeNameInfo(false);

                var canApplyChanges = false;

                if (!HasRowColChanges(rowRowIds, colRowIds, existingRowIds, existingColRowIds))
                {
                    canApplyChanges = true;
                }
                else
                {
                    WordTableChanges wordTableChanges;
                    if (TryBuildWordTableChanges(rowRowIds, colRowIds, existingRowIds, existingColRowIds, out wordTableChanges))
                    {
                        // The change lists come out empty only when the existing ids equal the new
                        // ones as sets while the positions differ. Such a refresh is still applied
                        // in place.
                        if (!wordTableChanges.Any())
                        {
                            canApplyChanges = true;
                        }
                    }
                }
                if (canApplyChanges)
                {
                    // The in-place update takes the same id maps, so each value lands on the row
                    // and column whose id matches. Its message becomes the status text.
                    success = DocumentData.MyDesignTemplate.TryUpdateTableWithAsposeExcelData(existingTable, documentId, wb, sourceDetail.MyRangeName, rowRowIds, colRowIds, out message);
                    if (success && orphanedItems != null && orphanedItems.Count > 0)
                    {
                        SetSectionInformation(destDetail.MyBlockId, orphanedItems);
                    }
                }
                else
                {
                    // The question is asked once per provider instance. The answer is then reused
                    // for every later table in the same refresh run until the public property is
                    // reset.
                    if (showDestinationToSourceSwitchingMessage)
                    {
                        DialogResult processRefresh = ApplicationMessageBox.Show(Strings.WordUpdateFormatingLossWarning, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                        processDestinationToSourceSwitch = (processRefresh == DialogResult.Yes);
                        showDestinationToSourceSwitchingMessage = false;
                    }

                    if (!processDestinationToSourceSwitch)
                    {
                        // A declined switch reports failure with a skip message and leaves the
                        // table untouched.
                        orphanedItems.Clear();
                        message = "Skipping table update due to changes in row or column structure.";
                        return false;
                    }

                    message = "Success.  Review table formatting on word surface.";
                    // The success text set here is passed by ref into UpdateLinkTable. It survives
                    // only if the rebuild writes no message of its own.
                    return UpdateLinkTable(lui, sourceDetail, destDetail, wordExporter, ref message);
                }
            }
            catch (Exception ex)
            {
                message = "Exception raised : " + ex.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns true when the visible structure differs. For example, new rows {2:"0", 3:"1",
        /// 4:"2"} against existing {"0":2, "1":3, "2":4} is no change, while hiding offset 1 gives
        /// {2:"0", 3:"2"}, whose count differs.
        /// </summary>
        private bool HasRowColChanges(Dictionary<int, string> rowRowIds, Dictionary<int, string> colRowIds, Dictionary<string, int> existingRowIds, Dictionary<string, int> existingColIds)
        {
            if (rowRowIds.Count != existingRowIds.Count)
            {
                return true;
            }

            if (colRowIds.Count != existingColIds.Count)
            {
                return true;
            }

            // The ids match only when every visible sheet row id sits at the same table index as
            // before. A count match alone is not enough, since reordered or swapped rows also
            // count as a change.
            foreach (var row in rowRowIds)
            {
                int index;
                if (!existingRowIds.TryGetValue(row.Value, out index))
                {
                    return true;
                }

                if (index != row.Key)
                {
                    return true;
                }
            }

            foreach (var col in colRowIds)
            {
                int index;
                if (!existingColIds.TryGetValue(col.Value, out index))
                {
                    return true;
                }

                if (index != col.Key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares ids both ways. Existing ids missing from the sheet add their old table index to
        /// the delete lists, and sheet ids missing from the table add their new table index to the
        /// add lists. With existing row ids "0", "1", "2" and new ones "0", "2", "3", RowsToDelete
        /// gets the index of "1" and RowsToAdd the index given to "3".
        /// </summary>
        private bool TryBuildWordTableChanges(Dictionary<int, string> rowRowIds, Dictionary<int, string> colRowIds, Dictionary<string, int> existingRowIds, Dictionary<string, int> existingColRowIds, out WordTableChanges wordTableChanges)
        {
            wordTableChanges = new WordTableChanges();

            List<string> excelRows = new List<string>(rowRowIds.Values);
            List<string> excelCols = new List<string>(colRowIds.Values);

            foreach (var existingRow in existingRowIds)
            {
                if (!excelRows.Contains(existingRow.Key))
                {
                    wordTableChanges.RowsToDelete.Add(existingRow.Value);
                }
            }

            foreach (var existingCol in existingColRowIds)
            {
                if (!excelCols.Contains(existingCol.Key))
                {
                    wordTableChanges.ColsToDelete.Add(existingCol.Value);
                }
            }

            foreach (var excelRow in rowRowIds)
            {
                int index;
                if (!existingRowIds.TryGetValue(excelRow.Value, out index))
                {
                    wordTableChanges.RowsToAdd.Add(excelRow.Key);
                }
            }

            foreach (var excelCol in colRowIds)
            {
                int index;
                if (!existingColRowIds.TryGetValue(excelCol.Value, out index))
                {
                    wordTableChanges.ColsToAdd.Add(excelCol.Key);
                }
            }

            // This always returns true because the object is created at the start, so the caller
            // only checks whether the change lists are empty.
            return wordTableChanges != null;
        }

        /// <summary>
        /// Remaps the old table's NFCs onto the new id layout. Row and column headers move to the
        /// new index of their link id. Body cells move to the new indexes of the ids their old row
        /// and column carried. Query NFCs that find no place become orphans, which may trigger the
        /// prompt, and each new sheet row or column gets an empty header NFC.
        /// </summary>
        internal bool TryBuildNewDetailTable(DetailTable oldDetailTable, 
                                             Dictionary<int, string> newRowIds, 
                                             Dictionary<int, string> newColIds, 
                                             Dictionary<int, string> oldRowIds, 
                                             Dictionary<int, string> oldColIds,
                                             out DetailTable newDetailTable, 
                                             ref string message, 
                                             ref List<OrphanedItem> orphanedItems)
        {
            // The old table is cloned first so that UpdateLocation rewrites the copies. The live
            // table's NFCs keep their positions if the rebuild is abandoned.
            oldDetailTable = oldDetailTable.Clone() as DetailTable;
            newDetailTable = new DetailTable();
            // The new table shares the clone's MyNuggetFolioCache, so it keeps the same block
            // identity.
            newDetailTable.MyNuggetFolioCache = oldDetailTable.MyNuggetFolioCache;
            bool found = false;

            // Reversing turns the new maps into id-to-table-index lookups. Ids are offsets within
            // the range and unique in each map, so no key collides.
            Dictionary<string, int> reversedNewRowIds = new Dictionary<string, int>();
            Dictionary<string, int> reversedNewColIds = new Dictionary<string, int>();
            foreach (KeyValuePair<int, string> row in newRowIds)
            {
                reversedNewRowIds[row.Value] = row.Key;
            }

            foreach (KeyValuePair<int, string> col in newColIds)
            {
                reversedNewColIds[col.Value] = col.Key;
            }

            var newRowExcelIds = new List<string>();
            var newColExcelIds = new List<string>();

            try
            {
                // Every NFC that is moved or created below is stamped with the active design
                // sheet's key.
                Guid sheetKey = DocumentDataMgr.GetActiveDesignSheetInfo(documentId).SheetKey;

                foreach (DocumentNuggetFolioCache nfc in oldDetailTable.AllNFCs)
                {
                    found = false;
                    // An NFC with Row > 0 and Column <= 0 is a row header, and one with Column > 0
                    // and Row <= 0 is a column header. An NFC with both above zero is a body cell,
                    // and an NFC with both at or below zero is skipped.
                    if (nfc.Row > 0 && nfc.Column <= 0)  //nfc is a row
                    {
                        if (!string.IsNullOrEmpty(nfc.ExcelLinkId) && reversedNewRowIds.ContainsKey(nfc.ExcelLinkId))
                        {
                            newRowExcelIds.Add(nfc.ExcelLinkId);
                            nfc.UpdateLocation(reversedNewRowIds[nfc.ExcelLinkId], nfc.Column, sheetKey);   // UpdateNFCNumbers
                            newDetailTable.SetNuggetFolioCache(nfc.Row, nfc.Column, nfc);
                            found = true;
                        }
                    }
                    else if (nfc.Column > 0 && nfc.Row <= 0) //nfc is a col
                    {
                        if (!string.IsNullOrEmpty(nfc.ExcelLinkId) && reversedNewColIds.ContainsKey(nfc.ExcelLinkId))
                        {
                            newColExcelIds.Add(nfc.ExcelLinkId);
                            nfc.UpdateLocation(nfc.Row, reversedNewColIds[nfc.ExcelLinkId], sheetKey);     // UpdateNFCNumbers
                            newDetailTable.SetNuggetFolioCache(nfc.Row, nfc.Column, nfc);
                            found = true;
                        }
                    }
                    else //check if hardCoded Cell
                    {
                        if (nfc.Column <= 0 || nfc.Row <= 0)
                        {
                            continue;
                        }

                        string sourceId;
                        string destId;
                        //check if hard coded cell
                        if (oldRowIds.TryGetValue(nfc.Row, out sourceId) && oldColIds.TryGetValue(nfc.Column, out destId))  //UpdateHardCodedCell
                        {
                            if (reversedNewRowIds.ContainsKey(sourceId) && reversedNewColIds.ContainsKey(destId))
                            {
                                nfc.UpdateLocation(reversedNewRowIds[sourceId], reversedNewColIds[destId], sheetKey);  //UpdateNFCNumbers
                                newDetailTable.SetNuggetFolioCache(nfc.Row, nfc.Column, nfc);
                                found = true;
                            }
                        }
                    }

                    // Only query NFCs that lost their position are kept as orphans. Other
                    // unmatched NFCs are dropped from the new table.
                    if (!found && nfc.IsQueryNFC())
                    {
                        // The orphan is a clone with its link id cleared, built with the old
                        // table's block id and the document's sections.
                        var newNfc = nfc.Clone() as DocumentNuggetFolioCache;
                        newNfc.ExcelLinkId = string.Empty;
                        OrphanedItem item = DocumentData.MyDesignTemplate.BuildOrphanedItem(newNfc, oldDetailTable.BlockId, DocumentDataMgr.GetContentSections(documentId));
                        orphanedItems.Add(item);
                    }
                }

                if (orphanedItems != null && orphanedItems.Count > 0)
                {
                    // The orphan prompt also shows once per provider instance. Declining it skips
                    // every later table that would lose tags in this run.
                    if (showLosingTagsMessage)
                    {
                        DialogResult processRefresh = ApplicationMessageBox.Show(Strings.WordMissingNamedRangesWarning, MessageBoxButtons.YesNo);
                        processEvenIfTagsAreLost = (processRefresh == DialogResult.Yes);
                        showLosingTagsMessage = false;
                    }

                    if (!processEvenIfTagsAreLost)
                    {
                        orphanedItems.Clear();
                        message = "Skipping table update to preserve the existing row and column tags and Comments.";
                        return false;
                    }
                    else if (string.IsNullOrEmpty(message))
                    {
                        message = "Success.  Review tables for orphan tags and comments.";
                    }
                    else
                    {
                        message = "Success.  Review tables for formatting and orphan tags and comments.";
                    }
                }

                // Rows and columns new in the sheet get empty header NFCs that carry only their
                // link id, so later refreshes can match them.
                foreach (KeyValuePair<int, string> newRowId in newRowIds)  //rows
                {
                    // newRowExcelIds holds the ids taken over from old row headers. Any other new
                    // id gets a fresh row header NFC at (index, 0), and columns below get one at
                    // (0, index).
                    if (!newRowExcelIds.Contains(newRowId.Value))
                    {
                        DocumentNuggetFolioCache newNfc = new DocumentNuggetFolioCache(newRowId.Key, 0, sheetKey);
                        newNfc.ExcelLinkId = newRowId.Value;
                        newDetailTable.SetNuggetFolioCache(newNfc.Row, newNfc.Column, newNfc);
                    }
                }

                foreach (KeyValuePair<int, string> newColId in newColIds)   //columns
                {
                    if (!newColExcelIds.Contains(newColId.Value))
                    {
                        DocumentNuggetFolioCache newNfc = new DocumentNuggetFolioCache(0, newColId.Key, sheetKey);
                        newNfc.ExcelLinkId = newColId.Value;
                        newDetailTable.SetNuggetFolioCache(newNfc.Row, newNfc.Column, newNfc);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                message = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// After a refresh, builds one display row per source-destination pair. Status comes from
        /// the matching status detail when there is one, and from the link-level message otherwise,
        /// for example a missing source file.
        /// </summary>
        public List<LinkedFolioDisplayInfo> TransformLinkUpdateToLinkDisplay( List<LinkUpdateInfo> luis)
        {
            List<LinkedFolioDisplayInfo> lfdi = new List<LinkedFolioDisplayInfo>();
            foreach (LinkUpdateInfo lui in luis)
            {
                foreach (SourceExcelLinkDetail seld in lui.MySourceLinkInfo.SourceLinks)
                {
                    var destinationLinks = lui.MySourceLinkInfo.DestinationLinks.Where(a => a.MySourceLinkId == seld.MyId).ToList();
                    foreach(DestinationWordLinkDetail wld in destinationLinks)
                    {
                        LinkedFolioDisplayInfo lfd = new LinkedFolioDisplayInfo();
                        // The status is matched by source and destination id, so each destination
                        // of one source shows its own status detail.
                        var statusDetail = lui.MyLinkStatusDetails.Where(a => a.SourceLinkId == seld.MyId && a.DestinationLinkId == wld.MyId).FirstOrDefault();
                        lfd.BlockId = new Guid( wld.MyBlockId);
                        lfd.LinkFolioId = lui.MySourceLinkInfo.MyId;
                        lfd.SourceId = seld.MyId;
                        // An empty location or "Source Files" is shown as SharePoint; any other
                        // location is shown as stored.
                        lfd.ObjectRelativeLocation = ((lui.MyHeader.ObjectRelativeLocation == string.Empty) || (lui.MyHeader.ObjectRelativeLocation == "Source Files")) ? "Sharepoint" : lui.MyHeader.ObjectRelativeLocation;
                        lfd.ObjectName = lui.MyHeader.ObjectName;
                        lfd.MyRangeName = seld.MyRangeName;
                        if (statusDetail != null)
                        {
                            lfd.DateLastUpdated = statusDetail.DateLastUpdated.ToLocalTime();
                            if (statusDetail.MyStatus == LinkUpdateInfo.Status.WordUpdatedSuccessfully &&
                                string.IsNullOrEmpty(statusDetail.Message))
                            {
                                // A success without text gets the enum name as its message, and
                                // that text is written back into the status detail itself.
                                statusDetail.Message = LinkUpdateInfo.Status.WordUpdatedSuccessfully.ToString();
                            }

                            lfd.Message = statusDetail.Message;
                        }
                        else
                        {
                            lfd.Message = lui.Message;
                        }
                        // Cell links always show destination formatting; only table links carry
                        // the per-destination choice.
                        if (seld.IsTableLink==false)
                        {
                            lfd.FormattingOption=CrossfireLinkingFormatting.Destination.ToString();
                        }
                        else
                        {
                            lfd.FormattingOption = wld.UseDestinationFormating ? CrossfireLinkingFormatting.Destination.ToString() : CrossfireLinkingFormatting.Source.ToString();
                        }
                        // The section name is looked up from the block's parent section and is
                        // empty for blocks outside any section.
                        lfd.MySectionName = GetSectionName(new Guid(wld.MyBlockId));
                        lfd.Location= seld.IsTableLink? CrossfireLinkingLocation.Table.ToString() : CrossfireLinkingLocation.Paragraph.ToString();
                        
                        lfdi.Add(lfd);
                    }
                }
            }
            return lfdi;
        }

        /// <summary>
        /// Builds the same display rows from stored link info without refreshing. The date and
        /// status come from what was saved on each destination.
        /// </summary>
        public List<LinkedFolioDisplayInfo> TransformLinkInfoToLinkDisplay(List<LinkedFolioInfo> lfis)
        {
            List<LinkedFolioDisplayInfo> lfdi = new List<LinkedFolioDisplayInfo>();
            foreach (LinkedFolioInfo lui in lfis)
            {
                foreach (SourceExcelLinkDetail seld in lui.SourceLinks)
                {
                    List<DestinationLinkDetailBase> destinationLinks = lui.DestinationLinks.Where(a => a.MySourceLinkId == seld.MyId).ToList();
                    foreach (DestinationWordLinkDetail wld in destinationLinks)
                    {
                        LinkedFolioDisplayInfo lfd = new LinkedFolioDisplayInfo();
                        lfd.BlockId = new Guid(wld.MyBlockId);
                        lfd.LinkFolioId = lui.MyId;
                        lfd.SourceId = seld.MyId;
                        lfd.ObjectRelativeLocation = ((lui.MyHeader.ObjectRelativeLocation == string.Empty) || (lui.MyHeader.ObjectRelativeLocation == "Source Files")) ? "Sharepoint" : lui.MyHeader.ObjectRelativeLocation;
                        lfd.ObjectName = lui.MyHeader.ObjectName;
                        lfd.MyRangeName = seld.MyRangeName;
                        lfd.DateLastUpdated = wld.DateLastUpdate.ToLocalTime();
                        lfd.Message = wld.MyStatus;
                        if (seld.IsTableLink == false)
                        {
                            lfd.FormattingOption = CrossfireLinkingFormatting.Destination.ToString();
                        }
                        else
                        {
                            lfd.FormattingOption = wld.UseDestinationFormating ? CrossfireLinkingFormatting.Destination.ToString() : CrossfireLinkingFormatting.Source.ToString();
                        }
                        lfd.MySectionName = GetSectionName(new Guid(wld.MyBlockId));
                        lfd.Location = seld.IsTableLink ? CrossfireLinkingLocation.Table.ToString() : CrossfireLinkingLocation.Paragraph.ToString();

                        lfdi.Add(lfd);
                    }
                }
            }
            return lfdi;
        }

        /// <summary>
        /// Reports the first invalid link, or else the first status detail that is not a success,
        /// with its message. That message can be null.
        /// </summary>
        public bool HasErrors(out string errorMessage)
        {
            errorMessage = null;
            foreach (LinkUpdateInfo lui in LinkUpdateInfos)
            {
                if (!lui.IsValid)
                {
                    errorMessage = lui.Message;
                    return true;
                }

                foreach (var statusDetail in lui.MyLinkStatusDetails)
                {
                    if (statusDetail.MyStatus != LinkUpdateInfo.Status.WordUpdatedSuccessfully)
                    {
                        errorMessage = statusDetail.Message;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// The first non-empty message that does not start with "Success" becomes the result, with
        /// the error suffix appended. Otherwise the success resource text is returned.
        /// </summary>
        public string GetStatusMessage(List<LinkedFolioDisplayInfo> lfdis)
        {
            string value = Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Crossfire.LinkingSuccess");

            foreach (LinkedFolioDisplayInfo lfdi in lfdis)
            {
                // Messages starting with "Success" count as success, which covers the
                // warning-style success texts set during table refresh.
                if (!string.IsNullOrEmpty(lfdi.Message) && (!lfdi.Message.StartsWith("Success")))
                {
                    value = lfdi.Message + Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Crossfire.LinkingError");
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Errors take precedence. An empty cache, for example after every link was pruned, gives
        /// the "nothing to update" text.
        /// </summary>
        public string GetStatusMessage()
        {
            string value = ("Successfully updated all links");
            string errorMessage;
            if (HasErrors(out errorMessage))
            {
                if (errorMessage == null)
                {
                    value = "Update links failed with unknown error";
                }
                else
                {
                    value = errorMessage + " - please see messages below for link error(s)";
                }
            }
            else if (LinkUpdateInfos.Count == 0)
            {
                value = "Nothing to update as there are no valid links";
            }
            return value;
        }

        public System.Drawing.Color GetStatusMessageColor()
        {
            System.Drawing.Color value = System.Drawing.Color.Blue;
            string errorMessage;
            if (HasErrors(out errorMessage))
            {
                // A failure with a null message keeps the blue colour, even though
                // GetStatusMessage reports it as an unknown error.
                if (errorMessage != null)
                {
                    value = System.Drawing.Color.Red;
                }
            }
            return value;
        }

        /// <summary>
        /// Red whenever GetStatusMessage(List) returns anything other than the success resource
        /// text.
        /// </summary>
        public System.Drawing.Color GetStatusMessageColor(List<LinkedFolioDisplayInfo> lfdis)
        {
            System.Drawing.Color value = System.Drawing.Color.Blue;
            if (GetStatusMessage(lfdis) != Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Crossfire.LinkingSuccess"))
            {
                value = System.Drawing.Color.Red;
            }
            return value;
        }

        /// <summary>
        /// Keeps only destinations at a valid Word location whose source is still listed, and only
        /// sources with at least one such destination. A destination whose source id matches no
        /// source is dropped too, because destinations are added only from inside the source loop.
        /// </summary>
        private void RemoveInvalidLinks()
        {
            List<LinkUpdateInfo> validLinkUpdateInfos = new List<LinkUpdateInfo>();
            foreach (LinkUpdateInfo lui in LinkUpdateInfos)
            {
                List<SourceLinkDetailBase> validSources = new List<SourceLinkDetailBase>();
                List<DestinationLinkDetailBase> validDestinations = new List<DestinationLinkDetailBase>();
                foreach (SourceExcelLinkDetail sourceDetail in lui.MySourceLinkInfo.SourceLinks)
                {
                    bool found = false;
                    foreach (DestinationWordLinkDetail destDetail in lui.MySourceLinkInfo.DestinationLinks)
                    {
                        if (destDetail.MySourceLinkId.Equals(sourceDetail.MyId))
                        {
                            if (DocumentData.MyDesignTemplate.IsValidWordLocation(new Guid(destDetail.MyBlockId)))
                            {
                                found = true;
                                validDestinations.Add(destDetail);
                            }
                        }
                    }
                    if (found)
                    {
                        validSources.Add(sourceDetail);
                    }
                }
                lui.MySourceLinkInfo.SourceLinks = validSources;
                lui.MySourceLinkInfo.DestinationLinks = validDestinations;
                // A link that keeps no source with a valid destination is removed from the update
                // list altogether.
                if (lui.MySourceLinkInfo.SourceLinks.Count > 0)
                {
                    validLinkUpdateInfos.Add(lui);
                }
            }
            LinkUpdateInfos = validLinkUpdateInfos;
        }

        /// <summary>
        /// Labels orphans with the section name and parent id captured before content controls were
        /// removed. With no cached section for the block, the orphans are left as they are.
        /// </summary>
        private void SetSectionInformation(string blockId, List<OrphanedItem> orphanedItems)
        {
            if (orphanedItems == null || orphanedItems.Count == 0 || string.IsNullOrEmpty(blockId))
            {
                return;
            }

            ContentSection section = null;
            if (sectionByTableBlockId.TryGetValue(blockId, out section) && section != null)
            {
                foreach (var item in orphanedItems)
                {
                    item.SectionName = section.Name;
                    item.OriginalRegion.MyBlockKeyWCF.SectionId = section.ParentId;
                }
            }
        }

        /// <summary>
        /// Deletes every stored destination whose block is no longer a valid Word location.
        /// Deletions happen after the scan, so the link lists being enumerated do not change
        /// mid-loop.
        /// </summary>
        public void RemoveInvalidFolioPropertyLinks()
        {
            Dictionary<string, Guid> linkFolioDestValues = new Dictionary<string, Guid>();
            WordDocumentData docData = DocumentDataManager.TheMgr.GetWordDocumentData(documentId);

            foreach (LinkedFolioInfo lfi in docData.MyFolioProperties.MyLinks.MyLinks)
            {
                foreach (DestinationWordLinkDetail wld in lfi.DestinationLinks)
                {
                    bool found = DocumentData.MyDesignTemplate.IsValidWordLocation(new Guid(wld.MyBlockId));
                    if (!found)
                    {
                        // This throws on a duplicate block id, which happens if one invalid block
                        // appears under two links.
                        linkFolioDestValues.Add(wld.MyBlockId, lfi.MyId);
                    }
                }
            }

            foreach (var a in linkFolioDestValues)
            {
                docData.MyFolioProperties.MyLinks.DeleteLink(a.Key, a.Value);
            }
        }

        /// <summary>
        /// Returns an empty string for a block outside any section or a section id that is not
        /// found.
        /// </summary>
        private string GetSectionName(Guid blockId)
        {
            string value = string.Empty;
            string sectionId = DesignTemplate.GetParentSectionId(blockId);
            if (sectionId != string.Empty)
            {
                ContentSection section = DocumentDataManager.TheMgr.GetContentSections(documentId).GetSectionById(new Guid(sectionId));
                if (section != null)
                {
                    value = section.Name;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns null for a block outside any section. It is used only while capturing sections
        /// for table blocks.
        /// </summary>
        private ContentSection GetSection(string blockId)
        {
            string value = string.Empty;
            string sectionId = DesignTemplate.GetParentSectionId(new Guid(blockId));
            if (sectionId != string.Empty)
            {
                return DocumentDataManager.TheMgr.GetContentSections(documentId).GetSectionById(new Guid(sectionId));
            }
            return null;
        }

        /// <summary>
        /// Finds the stored link by source id and its destination by block id, sets the formatting
        /// flag, writes the destination back, and marks the document unsaved. SingleOrDefault
        /// throws if two destinations of the link match the block.
        /// </summary>
        public void ChangeFormatting(Guid blockId, Guid linkFolioId, Guid sourceId, string newFormat)
        {
            WordDocumentData docData = DocumentDataManager.TheMgr.GetWordDocumentData(documentId);
            LinkedFolioInfo lfi;
            docData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateBySourceId(sourceId, out lfi);
            if (lfi != null)
            {
                DestinationWordLinkDetail wld = (DestinationWordLinkDetail)lfi.DestinationLinks.Where(a => a.Found(blockId.ToString())).SingleOrDefault();
                if (wld != null)
                {
                    wld.UseDestinationFormating = (newFormat == CrossfireLinkingFormatting.Destination.ToString());
                    docData.MyFolioProperties.MyLinks.UpdateDestination(wld, linkFolioId, sourceId);    // change bool to false in folio properties
                    DesignTemplate.SetDocumentSaved(documentId, false);
                }
            }
        }

        /// <summary>
        /// Sections are checked with IsLockedBy for the current user, which differs from the
        /// IsLockedForEdit check used before a refresh.
        /// </summary>
        public bool IsSectionLockedForEditByCurrentUser(Guid blockId)
        {
            bool value = false;
            string sectionId = DesignTemplate.GetParentSectionId(blockId);
            // A block outside any section follows the document-level permission, while a block
            // whose section is not found is treated as editable.
            if (sectionId == string.Empty)
            {
                value = DocumentDataManager.TheMgr.AllowDocumentLevelOperations(documentId);
            }
            else
            {
                ContentSection section = DocumentDataManager.TheMgr.GetContentSections(documentId).GetSectionById(new Guid(sectionId));
                if (section == null)
                {
                    return true;
                }
                if (section.IsLockedBy(SessionManager.CurrentUser.UserName))
                {
                    value = true;
                }
            }
            return value;
        }

        public void BuildChangeSetItemsForLinkManagement(LibraryObjectHeader header,
                                                         SourceExcelLinkDetail source,
                                                        string nfcId,
                                                        LinkedFolioInfo lfi)
        {
            // The password comes only from the existing link info and is empty when none is given.
            string password = (lfi == null) ? string.Empty : lfi.MyPassword;
            // The block key uses the fixed noteblock id "DocumentNoteBlock" with nfcId as the
            // detail block.
            DetailBlockKey blockKey = new DetailBlockKey
            {
                NoteblockId = "DocumentNoteBlock",
                DetailBlockId = nfcId
            };

            // When an existing destination is found, that object inside lfi is changed in place to
            // point at the new source.
            DestinationWordLinkDetail destination = null;
            if (lfi != null)
            {
                // An existing destination for this block is re-pointed at the new source, so a
                // replaced link does not make a second destination.
                destination = lfi.DestinationLinks.Where(a => a.Found(nfcId)).FirstOrDefault() as DestinationWordLinkDetail;
            }

            RegionKey regionKey = new RegionKey(blockKey, "Document");
            regionKey.MyBlockKey.SectionId = DesignTemplate.GetParentSectionId(new DetailBlockKey(regionKey.MyBlockKey));
            FolioLinks folioLinks = new FolioLinks();
            if (destination != null)
            {
                destination.MySourceLinkId = source.MyId;
                folioLinks.AddLink(header, source, destination, password);
            }
            else
            {
                folioLinks.AddLink(header, source, nfcId, password);
            }
            // The local FolioLinks serves as a dry run. If AddLink added nothing there, the
            // document's folio properties are left untouched.
            if (folioLinks.MyLinks.Count == 0)
            {
                return;
            }

            // With no folio properties for the document, nothing is stored and no error is
            // reported. A missing link list is created before the add.
            FolioProperties workbookFp = DocumentDataManager.TheMgr.GetFolioProperties(documentId);
            if (workbookFp != null)
            {
                if (workbookFp.MyLinks == null)
                {
                    workbookFp.MyLinks = new FolioLinks();
                }

                if (destination != null)
                {
                    workbookFp.MyLinks.AddLink(header, source, destination, password);
                }
                else
                {
                    workbookFp.MyLinks.AddLink(header, source, nfcId, password);
                }
            }
        }

        public static void OpenFileInExcel(string FullName)
        {
            // MainModule gives the full path of the running host executable.
            string thisWordAppPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.ToLower();
            // Excel is expected next to the host executable; the path is lower-cased, so only that
            // exact file name is swapped.
            thisWordAppPath = thisWordAppPath.Replace("winword.exe", "excel.exe");

            Process oProcess = new Process();
            // The file name is wrapped in quotes so that a path with spaces arrives as one
            // argument.
            ProcessStartInfo oParam = new ProcessStartInfo(thisWordAppPath, " \"" + FullName + "\"");
            oParam.WindowStyle = ProcessWindowStyle.Normal;
            oProcess.StartInfo = oParam;
            try
            {
                // Start failures are swallowed, so the caller is not told when Excel fails to
                // open.
                oProcess.Start();
            }
            catch
            {
                return;
            }
        }

        #endregion


        /// <summary>
        /// One linkable name as listed to the user. It implements IComparable so a list of these
        /// can be sorted by range name.
        /// </summary>
        public class ExcelRangeInfo : IComparable<ExcelRangeInfo>
        {
            public string RangeName;
            public string SheetName;
            public string Description;
            /// <summary>
            /// IsCellLevel is set only for 1x1 ranges. IsEmptyCellValue and CellValueText never
            /// both hold, and both stay unset for table ranges.
            /// </summary>
            public bool IsCellLevel;
            public bool IsEmptyCellValue;
            public string CellValueText;


            public int CompareTo(ExcelRangeInfo other)
            {
                // Ordering is by range name with culture-sensitive comparison, and a null
                // RangeName throws.
                return RangeName.CompareTo(other.RangeName);
            }
        }
    }
}
