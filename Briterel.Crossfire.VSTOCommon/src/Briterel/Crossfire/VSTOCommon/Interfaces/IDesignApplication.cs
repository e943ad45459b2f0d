namespace Briterel.Crossfire.VSTOCommon.Interfaces;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Service.Contract;
using Jalvono.MAX.Common.Data.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Presenters.Events;

/// <summary>
/// Host-side contract for the design application; implementations raise the document lifecycle and
/// selection events below.
/// </summary>
public interface IDesignApplication
{
    event MetaDataDroppedHandler MetaDataDropped;

    event SelectionChangedHandler SelectionChanged;

    event SelectedRegionChangedHandler SelectedRegionChanged;

    event SelectedSectionChangedHandler SelectedSectionChanged;

    event EventHandler<DocumentOperationEventArgs> NewDocument;

    event EventHandler<DocumentOperationEventArgs> DocumentOpen;

    event EventHandler<DocumentAfterCloseEventArgs> DocumentClosed;

    event EventHandler<DocumentOperationEventArgs> DocumentActivated;

    event EventHandler<DocumentBeforeSaveEventArgs> DocumentBeforeSave;

    bool EnableSmartSelect { get; set; }

    bool ActiveDocumentSavedState { get; set; }

    bool IsDraggingMetaData { get; set; }
    
    /// <summary>
    /// When true, implementations are expected to suppress their own handling of host events.
    /// </summary>
    bool IgnoreEvents { get; set; }

    // Flag to check if Crossfire is opening design document
    bool IsOpeningWorkbook { get; set; }

    // Flag to check if Crossfire is saving design document
    bool IsSavingWorkbook { get; set; }

    /// <summary>
    /// Gets the hWnd of the current application window.
    /// </summary>
    IWin32Window ApplicationWindow { get; }

    /// <summary>
    /// Gets the hWnd of the current document window.
    /// </summary>
    IWin32Window ActiveDocumentWindow { get; }
    
    /// <summary>
    /// Gets whether there are any Folios open in the current session.
    /// </summary>
    bool AreFoliosOpen { get; }

    /// <summary>
    /// Each Set method applies the new flag and returns the previous one, so callers can restore it
    /// afterwards.
    /// </summary>
    void SetScreenUpdating(bool flag, out bool origFlag);

    void SetPagination(bool flag, out bool origFlag);

    void SetDisplayAlerts(bool flag, out bool origFlag);

    /// <summary>
    /// Pair each call with a later call passing origFlag back, so nested callers do not lose an
    /// outer setting.
    /// </summary>
    void SetIgnoreEvents(bool flag, out bool origFlag);

    void SetStatusBarMessage(string message);

    bool IsFolioInMultiUserMode { get; set; }

    /// <summary>
    /// Gets the document properties of the current active document.
    /// </summary>
    /// <returns>A IDocumentProperties instance.</returns>
    IDocumentProperties GetDocumentProperties();

    /// <summary>
    /// Gets a INoteTagger instance for the given Noteblock region.
    /// </summary>
    /// <param name="region">The noteblock region.</param>
    /// <returns>The instance of the noteblock; null when the region isn't a noteblock.</returns>
    INoteTagger GetNoteblock(TemplateRegion region);

    /// <summary>
    /// Gets the current active document
    /// </summary>
    /// <returns>A IDesignDocument</returns>
    IDesignDocument GetActiveDesignDocument();
    
    /// <summary>
    /// Gets a document from the specified container
    /// </summary>
    /// <returns>A IDesignDocument</returns>
    IDesignDocument GetDesignDocument(DocumentContainerIdentity containerIdentity);

    /// <summary>
    /// keyCode and lastKeyPressed are passed through as given; the response tells the caller
    /// whether to go ahead with the delete.
    /// </summary>
    ConfirmDeleteContentResponse ConfirmDeleteSelectedContent(ShiftTableType shiftTableType, int keyCode, int lastKeyPressed);

    /// <summary>
    /// Returns whether the edit may proceed; orphanedItems lists items the edit would leave without
    /// a home.
    /// </summary>
    bool ConfirmContentEdit(KeyEventArgs args, out List<OrphanedItem> orphanedItems);
    
    HighlightStage ApplyReviewHighlighting(List<TemplateRegion> regions);

    void ClearReviewHighlighting();

    void HideReviewHighlighting();

    void RestoreReviewHighlighting();

    bool PerformPreCutValidations();

    /// <summary>
    /// The sections passed in are the ones cut earlier; the out lists report what the paste touched
    /// or orphaned.
    /// </summary>
    bool PerformPasteAfterCut(List<ContentSection> oContentSections, out List<ContentSection> affectedContentSections, out List<OrphanedItem> orphanedItems);

    bool PerformPasteAfterCopy(out List<OrphanedItem> orphanedItems);

    void UpdateContentSectionTitle(Guid contentId, string newTitle);

    void UpdateContentSection(ILockableItem item);

    /// <summary>
    /// Returns the IDs of the sections that hold the given detail block, taken from the supplied
    /// section list.
    /// </summary>
    IEnumerable<string> GetParentSectionIds(List<ContentSection> oContentSections, DetailBlockKey key);

    /// <summary>
    /// Overloads find the parent section by detail block key or by block ID.
    /// </summary>
    string GetParentSectionId(DetailBlockKey key);

    string GetParentSectionId(Guid blockId);

    void NavigateToSection(ContentSection section);

    void ProcessShiftTableType(ShiftTableType shiftTableType);

    bool DoesSelectionContainMarkup();

    bool DoesSelectionSpanMarkup();

    bool DocumentTrackChanges { get; set; }

    /// <summary>
    /// Protect and Unprotect act on the active document only; see IDesignDocument for
    /// single-document protection.
    /// </summary>
    void ProtectActiveDocument();

    void UnprotectActiveDocument();

    void CollapseSelection();

    void AdjustingBookmark(KeyEventArgs arg);

    /// <summary>
    /// Returns whether the edit is allowed; sectionDeletion reports whether the key would remove a
    /// whole section.
    /// </summary>
    bool CheckingSectionSelectionWithEditing(int keyValue, out bool sectionDeletion);

    /// <summary>
    /// Gets the identity of the active document.
    /// </summary>
    /// <returns>The identity of the active document.</returns>
    DocumentContainerIdentity GetDocumentContainerIdentity();

    /// <summary>
    /// Add and Remove should be called in pairs so host events are not handled twice.
    /// </summary>
    void AddApplicationEventHandlers();

    void RemoveApplicationEventHandlers();

    IEnumerable<IDesignDocument> GetAllDesignDocuments();
}
