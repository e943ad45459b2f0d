namespace Briterel.Crossfire.VSTOCommon.Interfaces;

using System;
using System.Collections.Generic;
using System.Drawing;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.Data.Document;

/// <summary>
/// Contract for a single open design document, covering both spreadsheet and word-processor hosts.
/// </summary>
public interface IDesignDocument
{
    bool Saved { get; set; }

    String FullName { get; }
    
    string GetActiveSheetName();

    TemplateRegion[] GetSelectedAreas();
    
    TemplateRegion[] GetSelectedRegions();

    string[] GetSelectedSheetNames();

    /// <summary>
    /// Selects the given region in the document.
    /// </summary>
    void ActivateRegion(TemplateRegion region);

    /// <summary>
    /// Maps each sheet name to its index within the document.
    /// </summary>
    Dictionary<string, int> GetSheetIndexInfo();

    string[] GetSheetNames();

    string GetTemplateKey();

    void Protect();

    void Unprotect();

    bool IsProtected();

    /// <summary>
    /// Loads the folio from the XML file at the given path into this document.
    /// </summary>
    void SetFolioInDesignDocument(string xmlFilePath);

    string GetDocumentContent();

    DocumentContainerIdentity GetDocumentContainerIdentity();

    void ClearFolioInDesignDocument();

    void ShowDetailTaggingParagraph();

    void CloseDetailParagraphControl();

    void SaveDesignDocument();

    /// <summary>
    /// Returns false and sets noteblock to a default value when the sheet has no noteblock with
    /// that ID.
    /// </summary>
    bool TryGetNoteblock(string sheetName, string noteblockId, out INoteTagger noteblock);

    void UpdateContentSectionLock(ILockableItem section);

    /// <summary>
    /// withContent decides whether the section's content is removed along with it; returns whether
    /// anything was removed.
    /// </summary>
    bool RemoveContentSection(Guid sectionId, bool withContent);

    void OnBeforeDocumentSave();

    string GetCurrentSelectionSectionName(List<ContentSection> oContentSections);
    
    string GetCurrentSelectionSectionId(List<ContentSection> oContentSections);

    int GetCurrentSelectionRangeStartPosition();

    TableSelectionCoordinate GetTableSelectionCoordinates();

    DetailTable GetDetailTableFromSelection();

    /// <summary>
    /// tableBlockId is passed by ref; an existing ID can be supplied and the resulting ID is
    /// written back.
    /// </summary>
    bool PublishExcelLink(string myRangeName, string newFileName, object myRange,
        Dictionary<int, string> rowIds, Dictionary<int, string> colIds, ref string tableBlockId,
        out ErrorInfo errorInfo);

    void HighlightDestination(Guid blockId);
    
    bool CrossfireLinkInsideTable(Guid blockId);
    
    void HighlightDestinationParagraph(Guid blockId);

    void ClearReviewHighlighting(bool restoreOriginalFromCache);

    bool CurrentSelectionInsideTable();

    /// <summary>
    /// lui and the workbook argument below are typed as object so this contract does not depend on
    /// the host or library types.
    /// </summary>
    bool DisplayRefreshedExcelLinkData(object lui, SourceExcelLinkDetail sourceExcelLinkDetail,
        DestinationWordLinkDetail destinationWordLink, Dictionary<int, string> rowIds, Dictionary<int, string> colIds,
        DetailTable oldDetailTable, ref DetailTable newDetailTable, out ErrorInfo errorInfo);
    
    /// <summary>
    /// Returns false and sets errorMessage when the range cannot be applied to the table.
    /// </summary>
    bool TryUpdateTableWithAsposeExcelData(DetailTable detailTable, object asposeWb, string rangeName, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage);

    bool TryCreateCellLevelLink(string value, string sourceRangeName, bool isFromTaggingParagraph, out string cellId);

    bool UpdateBookMarkValue(string nfcId, string value);

    bool IsValidWordLocation(Guid id);

    OrphanedItem BuildOrphanedItem(DocumentNuggetFolioCache nfc, string blockId, List<ContentSection> contentSections);

    void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger);

    /// <summary>
    /// This overload also shows a status message in the given colour.
    /// </summary>
    void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger, string message, Color messageColor);

    void CloseLinkManager();
    
    bool IsShowingLinkManager { get; }

    bool IsShowingDetailTaggingParagraph { get; }

    void ApplyCrossfireLinkTreeItem(object item);
    
    /// <summary>
    /// Gets true when this document's automation performance optimization has been enabled.
    /// When enabled, perform optimizations on the document to facilitate large/complex performance changes.
    /// The document must call ExecuteWithAutomationPerformanceOptimization() to disable the performance optimization.
    /// </summary>
    bool AutomationPerformanceOptimizationEnabled { get; }
    
    /// <summary>
    /// Performance optimizations are just changes that can have side effects when enabled.
    /// This method will disable automation performance optimization before executing the specified action.
    /// Once the action is complete, performance optimization will be re-enabled.
    /// </summary>
    /// <param name="action">The automation performance action to execute.</param>
    void ExecuteWithAutomationPerformanceOptimization(Action action);

    /// <summary>
    /// Removes the content controls for each of the specified blocks IDs for the purpose of performance.
    /// The specified list of re-apply content control info will aide in re-applying the content controls.
    /// </summary>
    void RemoveContentControlsForPerformance(List<string> blockIds, out List<ReApplyContentControlInfo> removedCCs);

    /// <summary>
    /// Re-applies content controls that were removed for performance.
    /// </summary>
    void ReApplyContentControl(List<ReApplyContentControlInfo> removedCCs);

    /// <summary>
    /// Typed as object so callers are not tied to either host's window type.
    /// </summary>
    object TopWindow { get; }

    HighlightTypes CurrentHighlightTypes { get; set; }

    bool IsHighlightingEnabled { get; set; }
}
