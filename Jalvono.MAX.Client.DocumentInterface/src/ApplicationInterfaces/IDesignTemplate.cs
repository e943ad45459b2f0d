namespace Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces
{
   using ElvaVio.OfficeConnect.Common;
   using ElvaVio.OfficeConnect.Reporting.Clients;
   using Jalvono.MAX.Client.DocumentInterface.Data;
   using Jalvono.MAX.Common.Data;
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// Abstraction of an Office2007 template.
   /// This abstraction enables model driven testing. In another version a Maui or testing spreadsheet
   /// could be selected and driven with user events.
   /// </summary>
   /// <remarks>use Excel2007InteropMediator for Excel driving</remarks>
   public interface IDesignTemplate
   {
      #region Adding actions here (from CrossfireAutomationSDK/ApplicationFacade
      /// <summary>
      /// Clear all names at the hidden sheet, including ParameterInfo and SummaryRow Position Info
      /// This method is called only when we are saving as a new workbook
      /// </summary>
      void ClearHiddenSheet();

      /// <summary>
      /// Update the hidden sheet with ParameterInfo and summary row position info
      /// </summary>
      void UpdateHiddenSheet();

      void InitializeSystemHooks();

      /// <summary>
      /// Returns true if the Excel application is in Cut or Copy mode
      /// </summary>
      bool IsExcelAppInCutOrCopyMode { get; }

      int MaximumRecentFilesCount { get; }

      void CreateRecentlyUsedMenusList();

      void EnableDisableSupressRows(bool enable);

      void EnableDisableLabels(bool enable);

      void EnableDisableSelectionRefresh(bool enable);

      void EnableDisableCellExplorer(bool enable);

      void ShowFindReplacePane();

      void CloseFindReplacePane();

      void EnableDisableVisibilityOptions(bool enable);


      void EnableDisableWorkbookPropertiesButton(bool enable);

      void EnableDisableParameterButton(bool enable);      
      #endregion
      void UndoExcelChange();
      bool IsSheetVisible(string sheetName);

      bool IsSheetSelected(string name);

      bool IsSheetProtected(string name);

      void ActivateSheet(string sheetName);

      void ActivateSheet(string name, bool forceReset);

      void SelectCell(string sheetName, int row, int col);

      void Select(string sheetName, RangeSelectionInfo range);

      void Activate(string sheetName, RangeSelectionInfo range);

      void Activate(string sheetName, DetailBlockKey blockKey);

      void ToggleRowColumnSuppression(string ws, int[] rowsToHide, int[] colsToHide, bool hide);

      void ClearValue(TemplateRegion region);

      void SetStatusBarMessage(string message);
      /// <summary>
      /// The set methods with an out origFlag return the previous value so callers can restore it
      /// afterwards, as ExecuteWithoutEvents does.
      /// </summary>
      void SetScreenUpdating(bool flag, out bool origFlag);

      void SetPagination(bool flag, out bool origFlag);

      /// <summary>
      /// Prevent cascading events from firing.
      /// Used as a second chance mechanism to prevent recursion or cascading
      /// when the event could not be explicitly removed; or to ensure events don't
      /// fire.
      /// </summary>
      void SetIgnoreEvents(bool flag, out bool origFlag);

      bool GetIgnoreEvents();

      void SetDisplayAlerts(bool flag, out bool origFlag);

      void SetIsOpeningWorkbook(bool flag, out bool origFlag);


      TemplateRegion[] GetSelectedRegions();

      TemplateRegion GetSelectedTemplateRegion();

      /// <summary>
      /// startPos and count describe a run of rows when isRow is true, otherwise columns; false
      /// means nothing was changed.
      /// </summary>
      bool TryInsert(string sheetName, int startPos, int count, bool isRow);

      bool TryDelete(string sheetName, int startPos, int count, bool isRow);

      bool TryAutoFitColumn(string sheetName, int col, double maxWidth);

      /// <summary>
      /// Apply Bold style to the cell at Row row
      /// </summary>
      void BoldCells(string sheetName, IEnumerable<CellAddress> cellAddresses);

      void ClearContents(string sheetName, TemplateRegion[] selection);

      void Clear(string sheetName, TemplateRegion[] selection);

      /// <summary>
      /// action picks whether the cell's formula or its Value2 is reset.
      /// </summary>
      void ResetCell(string sheetName, SelectionInfo si, RangeAction action);
      double GetColumnWidth(string sheetName, int col);

      void SetColumnWidth(string sheetName, int col, double width);

        /// <summary>
        /// Reports formula cells through the out parameter so the caller can treat them separately,
        /// e.g. for BoldCells.
        /// </summary>
        bool TryApplyQueryResults(NuggetFolio folio, Guid sheetKey, CellResult[] cellResults, Dictionary<string, DisplayCacheItem> displayCache, int firstRowOfMetadata, bool isSuppressionMode, out IEnumerable<CellAddress> formulaCells);

      /// <summary>
      ///  true if has yet to be saved to disk
      /// </summary>
      bool WorkbookSaved { get; set; }

      Dictionary<string, int> GetSheetIndexInfo();

      string[] GetSheetNames();

      string[] GetSelectedSheetNames();

      /// <summary>
      /// returns nf.TemplateKey according to the application type
      /// </summary>
      string GetTemplateKey();

      void AddWorksheets(List<string> sheetNames, FolioProperties fp, bool IsSummaryRowOnBottom, bool IsSummaryColOnRight);

      void DeleteWorksheets(string[] name);

      void ClearContents();

      /// <summary>
      /// isSumaryRowLast is passed by ref, so the caller's value is kept when the implementer does
      /// not set it.
      /// </summary>
      void GetSummaryRowPosInfo(string sheetName, bool isRow, ref bool isSumaryRowLast);

      string GetActiveSheetName();

      void SetDocumentSaved(DocumentContainerIdentity documentId, bool saved);

      void Unprotect();

      bool Protect();

      bool IsProtected();

      bool IsEditable { get; }

      CellValueInfo GetCellValueInfo(string sheetName, int row, int col);

      void SetNumberFormat(string sheetName, SelectionInfo selInfo, string format);

      void SetCellValueInfo(string sheetName, IEnumerable<CellValueInfo> cellValueInfo);

      #region results selection management
      TemplateRegion[] GetSelectedAreas();

      bool TryGetRangeFromAddressString(string sheetName, string address, out RangeSelectionInfo selectionInfo);
      #endregion


      /// <summary>
      /// Update the design mode results
      /// </summary>
      void UpdateDesignModeDisplay(string sheetName, DesignModeCollections<DesignDisplayBase> resultsColl, DesignModeCollections<ExcelFormat> origFormatsColl, bool designModeOn);

      /// <summary>
      /// origFormatCol is by ref so original formats captured on switching design mode on can be
      /// put back when it is switched off.
      /// </summary>
      void SetDesignModeDisplay(string sheetName, DesignModeCollections<DesignDisplayBase> designObjects, ref DesignModeCollections<ExcelFormat> origFormatCol, bool designOn);

      bool IsDraggingMetaData { get; set; }

      void EnableDisableSheetMenuButtons(bool designmode);

      void SetIsSavingWorkbook(bool flag, out bool origFlag);

      bool CurrentMenuButtonModeIsDesignMode { get; }
      void ResetFolio(bool initKeyListener);

      /// <summary>
      /// maxCol is by ref and acts as input and output.
      /// </summary>
      void GetMaxRowColInfo(ref int maxCol);

      void InvalidateRibbonControl(string controlID);

      bool TryGetNoteblock(string sheetName, string noteblockId, out INoteTagger noteblock);

      bool TryMergeSheets(List<string> sheetNames, NuggetFolio otherNF, out string errorMsg);

      IDocumentProperties GetDocumentProperties();

      void SetFolioInDesignDocument(string xmlFilePath);

      string GetDocumentContent();

      void SaveDesignDocument();

      void SetContentSectionTitle(Guid contentId, string newTitle);

      /// <summary>
      /// Gets the prarent ContentSection Ids for the specified detail block.
      /// </summary>
      IEnumerable<string> GetParentSectionIds(DetailBlockKey key);

      /// <summary>
      /// returns the id of the section where content resides. (Section IDs are the same if it is not a cell, or if the entire
      /// table is contained within one section).
      /// For non-multi-user documents, this is just the noteblockId.
      /// For MU documents, this would look up the documentId of the user-document containing the noteblock contents.
      /// </summary>
      /// <param name="noteblockId">Noteblock identifier</param>
      string GetParentSectionId(DetailBlockKey key);

      /// <summary>
      /// returns the id of the section where content resides. (Section IDs are the same if it is not a cell, or if the entire
      /// table is contained within one section).
      /// For non-multi-user documents, this is just the id of the content section containing itself.
      /// For MU documents, this would look up the documentId of the user-document containing content.
      /// </summary>
      /// <param name="noteblockId">Noteblock identifier</param>
      string GetParentSectionId(Guid blockId);

      void SetDesignerMultiUserMode(bool isMultiUserMode);

      /// <summary>
      /// tableBlockId is by ref so an existing table id can be reused or a new one returned;
      /// errorInfo explains a false result.
      /// </summary>
      bool PublishExcelLink(string myRangeName, string newFileName, object myRange,
      Dictionary<int, string> rowIds, Dictionary<int, string> colIds, ref string tableBlockId, out ErrorInfo errorInfo);

      void HighlightDestination(Guid blockId);

      bool CrossfireLinkInsideTable(Guid blockId);
      void HighlightDestinationParagraph(Guid blockId);

      /// <summary>
      /// newDetailTable is by ref and receives the refreshed table built from the source link.
      /// </summary>
      bool DisplayRefreshedExcelLinkData(DocumentContainerIdentity id, object lui, Common.Data.Linking.SourceExcelLinkDetail sourceExcelLinkDetail, Common.Data.Linking.DestinationWordLinkDetail destinationWordLink,
      Dictionary<int, string> rowIds, Dictionary<int, string> colIds, Common.Data.DetailTable oldDetailTable, ref Common.Data.DetailTable newDetailTable, out ErrorInfo errorInfo);

      /// <summary>
      /// Determine whether CurrentSelection.Tables.Count > 0
      /// </summary>
      bool CurrentSelectionInsideTable();

      bool TryUpdateTableWithAsposeExcelData(Common.Data.DetailTable detailTable, DocumentContainerIdentity id, object asposeWb, string rangeName,
   Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage);

      bool TryCreateCellLevelLink(string value, string sourceRangeName, bool isFromTaggingParagraph, out string cellId);

      bool UpdateBookMarkValue(string nfcId, string value);

      bool IsValidWordLocation(Guid id);

      bool IsSelectionCheckedOutToCurrentUser();

      /// <summary>
      /// Check if the Range object has contentControl
      /// </summary>
      /// <returns>OrphanedItem</returns>
      OrphanedItem BuildOrphanedItem(DocumentNuggetFolioCache nfc, string blockId, List<Common.Data.DocumentContent.ContentSection> contentSections);

      bool IsShowingDetailTaggingParagraph { get; }

      void ApplyCrossfireLinkTreeItem(object item);

      bool DoesSelectionContainMarkup();

      bool DoesSelectionSpanMarkup();

      Common.Data.DetailTable GetDetailTableFromSelection();

      /// <summary>
      /// Used for Multi-UIser performance fix:
      /// locate the ranges of the content selected by id.
      /// CUrrently, we just suspend contentControls.
      /// return true if any detailkeys were returned
      /// </summary>
      void RemoveContentControlsForPerformance(List<string> blockIds, out List<ReApplyContentControlInfo> removedCCs);

      void ReApplyContentControl(List<ReApplyContentControlInfo> removedCCs);

      void RunReviewFilter(Common.DataModel.FilterParameterPackage filterParameters);

      bool SetReportingSheetKey(string sheetName, Guid sheetKey);

      void UpdateSheetNames();

        bool IsCalculationAutomatic { get; }

        void PopulateSheet(string sheetName, ElvaVio.OfficeConnect.Spreadsheet.CellValueItemCollection cellValues, bool applyInMultipleBatches, bool overwrite, string numberFormat);

        void SetFolioInDesignDocument(DocumentContainerIdentity id, string xmlFilePath);
   }

   public enum RangeAction
   {
      /// <summary>
      /// Names the cell property RangeAction resets: its formula or its Value2.
      /// </summary>
      ResetFormula,
      ResetValue2
   }
}
