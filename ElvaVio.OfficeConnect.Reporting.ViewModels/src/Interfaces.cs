/*
 * Declares the contracts and enums the reporting view models are built on. IApplicationViewModel
 * is the hub: it exposes the session, storage, refresh runner and shared services, and offers task
 * pane and report group operations per workbook. The smaller interfaces each cover one concern:
 * cursors, opening document data, the report definition tree, log-on, report groups, content
 * dialogs and highlighting. Nothing here holds state or logic, so behaviour, and any call order,
 * is set by the implementations.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using ElvaVio.OfficeConnect.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Reporting.Services;
    using ElvaVio.OfficeConnect.Windows.Wpf;
    #endregion

    public interface IApplicationViewModel
    {
        ApplicationSession ApplicationSession { get; }

        ISpreadsheetApplicationClient ApplicationClient { get; }

        Common.ProductFeatures SupportedFeatures { get; }

        ICopyMoveSheetService CopyMoveSheetService { get; }

        ICellExplorerService CellExplorerService { get; }

        /// <summary>
        /// Returns the IReportHighlightViewModel declared below, so highlighting is reachable
        /// through the application view model as well as directly.
        /// </summary>
        IReportHighlightViewModel ReportHighlightViewModel { get; }

        ApplicationDataStorage ApplicationDataStorage { get; }

        void AddTaskPane(IWorkbookClient workbookClient);

        ITaskPaneContainerClient<TaskPaneViewModel> ElementsTaskPaneContainerClient { get; }

        IRefreshRunner RefreshRunner { get; }

        void ReloadSelectionDefinition();

        void SetTaskPaneVisibility(bool show);

        /// <summary>
        /// The global:: prefix resolves ElvaVio.Common from the root namespace, keeping it apart
        /// from the imported ElvaVio.OfficeConnect.Common.
        /// </summary>
        void CloseMessageList(global::ElvaVio.Common.Identity workbookIdentity);

        void CloseManageGroups(global::ElvaVio.Common.Identity workbookIdentity);

        /// <summary>
        /// Takes the same workbook client as UpdateReportGroups, so a caller can test before
        /// updating.
        /// </summary>
        bool CanUpdateReportGroups(IWorkbookClient workbookClient);

        void UpdateReportGroups(
            IWorkbookClient workbookClient,
            IEnumerable<IWorksheetClient> worksheets);

        void OnWorkbookBeforeSave(string bookName);

        bool IsWorkbookMissingDocument(IWorkbookClient workbookClient);
    }

    public interface ICursorProvider
    {
        WpfOverrideCursor GetWaitCursor();

        WpfOverrideCursor GetDefaultCursor();
    }

    public interface IDocumentDataProvider
    {
        /// <summary>
        /// Needs a DataSession as well as the workbook, while ContainsDocumentData checks the
        /// workbook alone without one.
        /// </summary>
        DocumentDataOpenResult Open(
            IWorkbookClient workbookClient,
            DataSession dataSession);

        bool ContainsDocumentData(IWorkbookClient workbookClient);
    }

    public interface ILocationDefinitionFacade
    {
        /// <summary>
        /// ObservableCollection raises change notifications, so a view bound to the returned tree
        /// sees items added or removed later.
        /// </summary>
        ObservableCollection<TreeItem> GetReportDefinitionTree();

        void Delete(ICollection<ReportContentTreeItem> items);

        void View(ReportContentTreeItem item);

        /// <summary>
        /// One signature serves both find and replace; the bool picks the mode.
        /// </summary>
        void Find(ICollection<ReportContentTreeItem> items, bool replace);

        /// <summary>
        /// The bool picks the direction of the switch, with true meaning toward relative.
        /// </summary>
        void SwitchCalendar(ICollection<ReportContentTreeItem> items, bool toRelative);
    }

    public interface ILogOnViewModel
    {
        /// <summary>
        /// Occurs when logging off has started.
        /// </summary>
        event EventHandler<LogOffStartedEventArgs> LogOffStarted;

        bool IsEnabled { get; }

        bool IsLoggedIn { get; }

        void Execute();
    }

    public interface IManageGroupsViewModel
    {
        bool HasReportGroups { get; }

        /// <summary>
        /// Takes the candidate items as input rather than reading the loaded list, so callers
        /// choose what is checked.
        /// </summary>
        IEnumerable<ManageGroupsViewModelItem> GetRemovableItems(IEnumerable<ManageGroupsViewModelItem> items);

        void LoadItems();

        void RemoveItems(IEnumerable<ManageGroupsViewModelItem> items);
    }

    public interface IManageGroupsViewModelItemCreator
    {
        /// <summary>
        /// The sheet's name and index are passed alongside the group info.
        /// </summary>
        ManageGroupsViewModelItem Create(
            ReportGroupInfo reportGroupInfo,
            string sheetName,
            int sheetIndex);
    }

    /// <summary>
    /// Values are implicit, so Net is 0 and the default, Cell 1, up to UserDefault 6.
    /// </summary>
    public enum ReportSection
    {
        Net,
        Cell,
        Row,
        Column,
        Sheet,
        Book,
        UserDefault,
    }

    public interface IReportContentHelper
    {
        void ShowLabelSuppressions();

        void ShowSelectionProperties();

        void ShowLabelDefinitions();
    }

    public interface IReportHighlightViewModel
    {
        /// <summary>
        /// The bool turns highlighting on or off for that workbook.
        /// </summary>
        void Apply(IWorkbookClient workbookClient, bool isHighlightingActive);

        /// <summary>
        /// SuppressFormatting and ResumeFormatting each take a workbook client, so they act per
        /// workbook.
        /// </summary>
        void SuppressFormatting(IWorkbookClient workbookClient);

        void ResumeFormatting(IWorkbookClient workbookClient);

        /// <summary>
        /// The overloads differ only in reach: the whole workbook, one worksheet within it, or a
        /// ReportScope.
        /// </summary>
        void ExecuteWithoutFormatting(IWorkbookClient workbookClient, Action action);

        void ExecuteWithoutFormatting(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, Action action);

        void ExecuteWithoutFormatting(IWorkbookClient workbookClient, ReportScope scope, Action action);

        void ClearAllFormatting();

        void ClearWorkbookFormatting(IWorkbookClient workbookClient);

        bool IsEnabled(IWorksheetClient worksheetClient);

        void InvalidateWorkbook(IWorkbookClient workbookClient);
    }

    /// <summary>
    /// Elements is 0 and so the default tab.
    /// </summary>
    public enum TaskPaneTab
    {
        Elements,
        Filters,
        SelectionDefinition,
    }

    /// <summary>
    /// Models the action that can be applied to a tree item.
    /// </summary>
    internal enum TreeItemMovement
    {
        /// <summary>
        /// Represents default value for enum.
        /// </summary>
        None,

        /// <summary>
        /// Represents an enum value that moves item to the top of the enclosing container.
        /// </summary>
        Top,

        /// <summary>
        /// Represents an enum value that moves item one level up from the enclosing container.
        /// </summary>
        Up,

        /// <summary>
        /// Represents an enum value that moves item one level down from the enclosing container.
        /// </summary>
        Down,

        /// <summary>
        /// Represents an enum value that moves item to the bottom in the enclosing container.
        /// </summary>
        Bottom,
    }

    /// <summary>
    /// Only None is given a value; the rest count up from it, so Skipped is 1, IsUpdating 2,
    /// SkippedMandatoryInstall 3 and IsCriticalError 4.
    /// </summary>
    public enum UpdateResult
    {
        None = 0,
        Skipped,
        IsUpdating,
        SkippedMandatoryInstall,
        IsCriticalError,
    }
}
