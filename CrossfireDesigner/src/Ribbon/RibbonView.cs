/*
 * Builds the add-in's Office custom UI: one ribbon tab with ten groups, plus additions to four
 * built-in context menus (row, column, cell and sheet tab). All of it is assembled once in the
 * constructor from two view models. Each control gets callbacks such as OnAction, IsEnabled,
 * IsVisible, IsPressed and GetLabel, which close over those view models. Because the callbacks
 * read RibbonState, LogOnViewModel and TaskPaneViewModel only when called, a control shows current
 * state whenever the base manager re-queries it. The public Invalidate* methods pass fixed control
 * ids to the base InvalidateControl. Sign-in and Apply instead invalidate every control. Async
 * refresh actions run through ExecuteAsync, which logs every failure and rethrows only critical
 * ones.
 */
namespace CrossfireDesigner.Ribbon
{
    using System.Runtime.InteropServices;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Drawing;
    using ElvaVio.Common;
    using ElvaVio.Common.Office.CustomUi;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Common.Configuration;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;

    /// <summary>
    /// ComVisible exposes this public sealed type to COM. That exposure is why a public
    /// parameterless constructor exists below, although it only throws.
    /// </summary>
    [ComVisible(true)]
    public sealed class RibbonView : GeneratedCustomUIManager, ISpreadsheetRibbonClient
    {
        #region Constants

        /// <summary>
        /// Control ids are passed to InvalidateControl in the Actions region. Office custom UI
        /// requires each id to be unique, so a renamed or new id must not collide with any other
        /// constant here.
        /// </summary>
        private const string OfficeConnectRibbonTabId = "BriterelAnalyticsTab";

        /// <summary>
        /// Connection group ids. The main refresh button, the refresh menu and the three menu items
        /// each get an id because InvalidateAllRefreshButtons re-queries them one by one. The split
        /// button container, RefreshSplitButtonId, is not among the ids that method passes.
        /// </summary>
        private const string ConnectionControlGroupId = "ConnectionGroup";
        /// <summary>
        /// No Invalidate method names this id. The login button's label, screen tip and enabled
        /// state are re-read only through a full invalidation, such as the one its own action
        /// triggers after Execute.
        /// </summary>
        private const string UserLoginButtonId = "UserLoginButton";
        /// <summary>
        /// Single target of InvalidateUpdateElementsButton. The button's enable rule is
        /// RibbonState.CanUpdateElements, which is false while RibbonState is null.
        /// </summary>
        private const string UpdateElementsButtonId = "UpdateElementsButton";
        /// <summary>
        /// Container id only. The split button sets no IsEnabled of its own, so each half is
        /// enabled separately: the main button by CanRefreshActiveSheet, the menu by
        /// CanRefreshWorkbook.
        /// </summary>
        private const string RefreshSplitButtonId = "RefreshSplit";
        /// <summary>
        /// Passed to InvalidateControl by two methods, InvalidateSelectedSheetsRefreshButtons and
        /// InvalidateAllRefreshButtons, so either call refreshes the main refresh button.
        /// </summary>
        private const string RefreshButtonId = "RefreshDataBriterelSplitButton";
        /// <summary>
        /// Menu half of the refresh split button. Its id is distinct from the main button's, so the
        /// two halves can be re-queried independently.
        /// </summary>
        private const string RefreshMenuId = "RefreshMenu";
        /// <summary>
        /// Targeted alone by InvalidateSelectionRefreshButton and also by
        /// InvalidateAllRefreshButtons.
        /// </summary>
        private const string RefreshCurrentSelectionButtonId = "RefreshSelectionBriterelToolbarButton";
        /// <summary>
        /// Targeted by InvalidateSelectedSheetsRefreshButtons, always together with the main
        /// refresh button, and by InvalidateAllRefreshButtons.
        /// </summary>
        private const string RefreshSelectedSheetsButtonId = "RefreshDataSheetBriterelToolbarButton";
        /// <summary>
        /// Only InvalidateAllRefreshButtons targets this all-sheets item. It reads the same
        /// CanRefreshWorkbook flag as the menu that holds it, so both change state together.
        /// </summary>
        private const string RefreshAllSheetsButtonId = "RefreshDataBriterelToolbarButton";

        /// <summary>
        /// Id of the group built by BookControlGroup. Neither of its two buttons has a dedicated
        /// Invalidate method, so changes to CanEditDocument reach them only through a full
        /// invalidation.
        /// </summary>
        private const string WorkbookControlGroupId = "WorkbookGroup";
        private const string DocumentPropertiesButtonId = "DocumentPropertiesButton";
        private const string UserSettingsButtonId = "UserSettingsButton";

        /// <summary>
        /// Design group ids. Labels, Label Suppression, Selection Properties and Clear Data each
        /// have their own single-id Invalidate method in the Actions region.
        /// </summary>
        private const string DesignControlGroupId = "DesignGroup";
        private const string LabelsButtonId = "LabelDefinitionBriterelToolbarButton";
        /// <summary>
        /// Single target of InvalidateLabelSuppressionButton. Both IsVisible and IsEnabled on this
        /// button are view-model method calls, so re-querying it re-runs both.
        /// </summary>
        private const string LabelSuppressionButtonId = "LabelSuppressionBriterelToolbarButton";
        /// <summary>
        /// Single target of InvalidateSelectionPropertiesButton. The button's enable flag is
        /// CanApplySelectionProperties.
        /// </summary>
        private const string SelectionPropertiesButtonId = "RowColumnCellPropertiesBriterelButton";
        /// <summary>
        /// Single target of InvalidateClearDataButton. The button is enabled by
        /// RibbonState.CanClearData.
        /// </summary>
        private const string ClearDataButtonId = "ResetDataWithDefault";

        /// <summary>
        /// Show group ids. The three checkbox ids and the Adaptive Cells id each have a single-id
        /// Invalidate method; Hide Zeros and Blanks has none.
        /// </summary>
        private const string ShowControlGroupId = "ShowGroup";
        private const string TaskPaneCheckboxId = "ShowTaskPane";
        private const string FiltersCheckboxId = "ShowFilterTab";
        private const string ReviewCheckboxId = "ShowReviewPane";
        /// <summary>
        /// No Invalidate method names this id. The pressed state, read from
        /// IsSuppressZerosAndBlanksPressed, and the two-flag enable rule are refreshed only by a
        /// full invalidation.
        /// </summary>
        private const string HideZerosAndBlanksButtonId = "SuppressionModeBriterelButton";
        /// <summary>
        /// Single target of InvalidateAdaptiveCellsButton, the only way to refresh this per-sheet
        /// toggle short of a full invalidation.
        /// </summary>
        private const string AdaptiveCellsButtonId = "CrossTracksBriterelButton";

        /// <summary>
        /// Used both as the Explore group's id and as the Tag of the cell context-menu explorer
        /// item. Changing the string changes both.
        /// </summary>
        private const string ExploreControlGroupId = "CellExplorer";
        /// <summary>
        /// Target of InvalidateCellExplorerButton. The cell context-menu explorer item uses
        /// CellExporerContextMenuButtonId instead, so that method does not re-query it.
        /// </summary>
        private const string ExploreCellButtonId = "CellExplorerButton";
        /// <summary>
        /// Ids of the expand split button and its parts. These controls reach the tab only when the
        /// expand/collapse feature flag is on while ExploreControlGroup runs in the constructor.
        /// </summary>
        private const string ExpandSplitButtonId = "ExpandSplitButton";
        private const string ExpandMenuId = "ExpanMenu";
        /// <summary>
        /// Top half of the expand split button. ExpandMenuButtonId is a second button with the same
        /// Expand action inside the menu half.
        /// </summary>
        private const string ExpandButtonId = "ExpandButton";
        private const string ExpandMenuButtonId = "ExpandMenuButton";
        private const string ExpandAllButtonId = "ExpandAllButton";
        private const string ExpandToLeafLevelButtonId = "ExpandToLeafLevelButton";
        /// <summary>
        /// Collapse, Keep Only and Remove Only have no Invalidate method. Their shared
        /// workbook-structure rule is re-read only on full invalidation.
        /// </summary>
        private const string CollapseButtonId = "CollapseButton";
        private const string KeepOnlyButtonId = "KeepOnlyButton";
        private const string RemoveOnlyButtonId = "RemoveOnlyButton";

        /// <summary>
        /// Filters group ids. Only RepeatingReportsButtonId has an Invalidate method; the worksheet
        /// filters button follows full invalidations only.
        /// </summary>
        private const string FiltersControlGroupId = "ParameterGroup";
        private const string WorksheetFiltersButtonId = "ParameterButton";
        private const string RepeatingReportsButtonId = "RepeatingReportsButton";
        /// <summary>
        /// The report groups group carries its own IsVisible callback. Hiding the group therefore
        /// hides Create, Manage and Update together, whatever their own IsVisible callbacks return.
        /// </summary>
        private const string ReportGroupsControlGroupId = "ReportGroupsGroup";
        /// <summary>
        /// Update and Manage are re-queried as a pair by InvalidateReportGroupButtons because both
        /// read CanUpdateGroups.
        /// </summary>
        private const string UpdateGroupsButtonId = "UpdateGroupsButton";
        /// <summary>
        /// Not passed by InvalidateReportGroupButtons. A change to this button's enable flag,
        /// CanEditWorkbookStructure, surfaces only on full invalidation.
        /// </summary>
        private const string CreateGroupsButtonId = "CreateGroupsButton";
        private const string ManageGroupsButtonId = "ManageGroupsButton";

        /// <summary>
        /// Elements group ids. The two Apply ids below are invalidated as a pair by
        /// InvalidateApplyButton.
        /// </summary>
        private const string ElementsControlGroupId = "ElementsGroup";
        /// <summary>
        /// The split button container id is not passed to InvalidateApplyButton. Its IsVisible and
        /// IsEnabled, which read report-group settings and sign-in state, are re-read only on full
        /// invalidation.
        /// </summary>
        private const string ApplySplitButtonId = "ApplySplitButton";
        /// <summary>
        /// Inner Apply button of the split button, one of the two ids InvalidateApplyButton
        /// targets.
        /// </summary>
        private const string ApplySplitButtonApplyButtonId = "ApplySplitButtonApplyButton";
        /// <summary>
        /// Standalone Apply button id, shown whenever the split button is hidden. It is the other
        /// id InvalidateApplyButton targets.
        /// </summary>
        private const string AppyToSelectionButtonId = "ApplyButton";
        private const string ApplyMenuId = "ApplyMenu";
        /// <summary>
        /// Group-apply items in the Apply menu. No Invalidate method names them, so their
        /// CanEditDocument rule is re-read only on full invalidation.
        /// </summary>
        private const string ApplyChildrenGroupButtonId = "ApplyChildrenGroupButton";
        private const string ApplySelectionGroupButtonId = "ApplySelectionGroupButton";
        /// <summary>
        /// Find split button ids. The menu half between the Find button and its items is built with
        /// the literal "FindMenu" rather than a constant from this list.
        /// </summary>
        private const string FindSplitButtonId = "FindSplitButton";
        private const string FindButtonId = "FindButton";
        private const string FindSubButtonId = "FindMenuButton";
        /// <summary>
        /// The Replace item shares KeyTip "F" with the Find item in the same menu.
        /// </summary>
        private const string ReplaceButtonId = "ReplaceMenuButton";
        /// <summary>
        /// Ribbon clipboard ids. Of Cut, Copy and Paste, only PasteButtonId has an Invalidate
        /// method.
        /// </summary>
        private const string CutButtonId = "CutButton";
        private const string CopyButtonId = "CopyButton";
        /// <summary>
        /// Single target of InvalidatePasteButton. The three context-menu Paste items use pasteRow,
        /// pasteColumn and pasteCell ids, which that method does not pass.
        /// </summary>
        private const string PasteButtonId = "PasteButton";
        /// <summary>
        /// Single target of InvalidateCopyReportButton. The sheet-tab Copy Report item uses
        /// CopyReportCommandId and is not refreshed by that method.
        /// </summary>
        private const string CopyReportButtonId = "CopyReportButton";

        /// <summary>
        /// Help group ids. None is passed to any Invalidate method, and the help items set no
        /// IsEnabled callback.
        /// </summary>
        private const string HelpControlGroupId = "helpGroup";
        private const string HelpMenuButtonId = "HelpMenu";
        private const string OnlineHelpButtonId = "HelpButton";
        private const string CheckForUpdateButtonId = "UpdateButton";
        private const string AboutButtonId = "AboutButton";

        // ReSharper disable once InconsistentNaming
        private const string WorkbookContextMenuId = "ContextMenuWorkbookPly";
        /// <summary>
        /// Id of the add-in's Copy Report item placed in the sheet-tab context menu built by
        /// ReportSheetContextMenu.
        /// </summary>
        private const string CopyReportCommandId = "CopyReportCommand";
        /// <summary>
        /// Passed as the last constructor argument to both the Copy Report button and its separator
        /// in ReportSheetContextMenu. The two must carry the same value.
        /// </summary>
        private const string SheetInsertPageId = "SheetInsertPage";
        /// <summary>
        /// Separator id paired with CopyReportCommandId in the sheet-tab menu.
        /// </summary>
        private const string CopyReportSepratorId = "CopyReportSeprator";

        /// <summary>
        /// Ids of built-in Office context menus. The Reporting* ids are the add-in's own submenus
        /// placed inside them.
        /// </summary>
        private const string RowContextMenuId = "ContextMenuRow";
        /// <summary>
        /// Submenu holding every reporting row item. The button ids below are children of this
        /// submenu, not direct children of the built-in row menu.
        /// </summary>
        private const string ReportingRowMenuId = "reportingContextMenuRow";
        /// <summary>
        /// Row item ids. None of them is passed to any Invalidate method in this class.
        /// </summary>
        private const string CreateReportGroupRowContextButtonId = "createReportGroupRow";
        private const string ClearDesignElementsRowContextButtonId = "clearDesignElementsRow";
        private const string CutRowButtonId = "cutRow";
        private const string CopyRowButtonId = "copyRow";
        private const string PasteRowButtonId = "pasteRow";
        private const string ExpandRowButtonId = "expandRow";
        private const string ExpandAllRowButtonId = "expandAllRow";
        private const string ExpandToLeafLevelRowButtonId = "expandToLeafLevelRow";
        private const string CollapseRowButtonId = "collapseRow";
        private const string KeepOnlyRowButtonId = "keepOnlyRow";
        private const string RemoveOnlyRowButtonId = "removeOnlyRow";

        /// <summary>
        /// Column ids mirror the row ids one for one, so the same set of items can sit in both
        /// built-in menus while every id stays unique.
        /// </summary>
        private const string ColumnContextMenuId = "ContextMenuColumn";
        private const string ReportingColumnMenuId = "reportingContextMenuColumn";
        private const string CreateReportGroupColumnContextButtonId = "createReportGroupColumn";
        private const string ClearDesignElementsColumnContextButtonId = "clearDesignElementsColumn";
        private const string CutColumnButtonId = "cutColumn";
        private const string CopyColumnButtonId = "copyColumn";
        private const string PasteColumnButtonId = "pasteColumn";
        private const string ExpandColumnButtonId = "expandColumn";
        private const string ExpandAllColumnButtonId = "expandAllColumn";
        private const string ExpandToLeafLevelColumnButtonId = "ExpandToLeafLevelColumn";
        private const string CollapseColumnButtonId = "collapseColumn";
        private const string KeepOnlyColumnButtonId = "keepOnlyColumn";
        private const string RemoveOnlyColumnButtonId = "removeOnlyColumn";

        /// <summary>
        /// Cell menu ids. The cell submenu has no expand, collapse, keep-only, remove-only or
        /// create-group items, so it needs fewer ids than the row and column menus.
        /// </summary>
        private const string CellContextMenuId = "ContextMenuCell";
        private const string ReportingCellMenuId = "reportingContextMenuCell";
        /// <summary>
        /// Id of the cell context-menu explorer item, whose Tag is set to ExploreControlGroupId.
        /// </summary>
        private const string CellExporerContextMenuButtonId = "cellExplorer";
        private const string ClearDesignElementsCellContextButtonId = "clearDesignElementsCell";
        private const string CutCellButtonId = "cutCell";
        private const string CopyCellButtonId = "copyCell";
        private const string PasteCellButtonId = "pasteCell";

        /// <summary>
        /// Office accepts only "normal" and "large" as control sizes.
        /// </summary>
        private const string LargeSizeValue = "large";

        /// <summary>
        /// Used for the refresh menu, the Find menu and the help menu. The other sized controls on
        /// the tab pass LargeSizeValue.
        /// </summary>
        private const string NormalSizeValue = "normal";

        /// <summary>
        /// Besides the context-menu Menu and MenuSeparator constructors, these three names are the
        /// images of the ribbon and context-menu Cut, Copy and Paste buttons. CopyElementName is
        /// also the image of the ribbon Copy Report button.
        /// </summary>
        private const string CutElementName = "Cut";
        private const string CopyElementName = "Copy";
        private const string PasteElementName = "Paste";
        /// <summary>
        /// Built-in Office image names, used in place of bitmaps from Resources. CutElementName,
        /// CopyElementName and PasteElementName are also passed to the context-menu Menu and
        /// MenuSeparator constructors, so changing them affects more than the button icons.
        /// </summary>
        private const string WatchWindowImageMso = "WatchWindow";
        /// <summary>
        /// Image of both the help menu and its online help item.
        /// </summary>
        private const string HelpImageMso = "Help";
        private const string ReplaceDialogMso = "ReplaceDialog";
        /// <summary>
        /// Shared by the Find half of the find split button, the FindMenu menu and the Find item
        /// inside that menu.
        /// </summary>
        private const string FindDialogMso = "FindDialog";
        #endregion

        #region Fields

        /// <summary>
        /// Readonly reference captured by nearly every callback in this class. Because the lambdas
        /// read its properties only when invoked, each query sees the view model's RibbonState at
        /// that moment, not a value fixed at construction.
        /// </summary>
        private readonly RibbonViewModel ribbonViewModel;
        /// <summary>
        /// Used only by the context menus: the clear-design-elements items, the reporting submenus'
        /// IsEnabled rule and the sheet-tab Copy Report item.
        /// </summary>
        private readonly ContextMenuViewModel contextMenuViewModel;

        #endregion

        #region Properties

        /// <summary>
        /// Set once in the constructor to a one-element array holding the add-in's tab.
        /// </summary>
        public override IEnumerable<RibbonTab> RibbonTabs { get; }

        /// <summary>
        /// Set once in the constructor to four context menus, in order row, column, cell and sheet
        /// tab.
        /// </summary>
        public override IEnumerable<ContextMenu> ContextMenuItems { get; }

        public override IEnumerable<CommandControl> Commands { get; }

        /// <summary>
        /// Overridden hook for the base manager. ExecuteAsync also calls it for async refresh
        /// failures. It only logs; whether the exception goes further is decided by the caller.
        /// </summary>
        protected override Action<Exception> UnhandledExceptionHandler => ex => Logger.LogException(ex, "Unhandled exception caught on ribbon action.");

        #endregion

        #region Constructors

        /// <summary>
        /// COM-visible classes are expected to offer a public parameterless constructor. This view
        /// cannot work without its two view models, so that path always throws
        /// NotSupportedException. Instances must be created through the two-argument constructor.
        /// </summary>
        public RibbonView() => throw new NotSupportedException("This constructor is added because of COM visibility on this object. This constructor is not supported for constructor of this object.");

        /// <summary>
        /// Both view models are captured by the control callbacks built below. Checking them here
        /// makes a missing dependency fail at construction rather than on the first ribbon
        /// callback.
        /// </summary>
        public RibbonView(RibbonViewModel ribbonViewModel, ContextMenuViewModel contextMenuViewModel)
        {
            // Must be assigned before RibbonTabs is built, because the group builders read
            // ribbonViewModel while constructing controls. For example, the login button's Image
            // reads LogOnViewModel.IsLoggedIn immediately, and method groups like
            // ShowDocumentProperties bind to the instance at that moment.
            this.ribbonViewModel = ribbonViewModel ?? throw new ArgumentNullException(nameof(ribbonViewModel));
            // Also assigned before the context menus are built. Items there bind method groups
            // such as contextMenuViewModel.ClearDesignElements and CanClearDesignElements, which
            // dereference this field when the menu is constructed.
            this.contextMenuViewModel = contextMenuViewModel ?? throw new ArgumentNullException(nameof(contextMenuViewModel));

            // Tabs and context menus are built once, here. The group and menu getters construct
            // fresh objects on every read, and within this class only this constructor reads them,
            // so the ribbon holds a single instance of each.
            RibbonTabs = new[]
            {
                new RibbonTab(OfficeConnectRibbonTabId, Resources.OfficeConnectRibbonTabLabel, "OC", "TabHelp")
                {
                    // Array order is the left-to-right order of the groups on the tab.
                    Children = new[]
                    {
                        ConnectionControlGroup,
                        BookControlGroup,
                        DesignControlGroup,
                        ShowControlGroup,
                        ExploreControlGroup(),
                        FiltersControlGroup,
                        ReportGroupsControlGroup,
                        ElementsControlGroup,
                        HelpControlGroup,
                         DebugControlGroup,
                    }
                },
            };

            // Each entry targets an existing Office context menu (row, column, cell and sheet tab)
            // by its built-in id. The reporting items are added to those menus, not in place of
            // them.
            ContextMenuItems = new[]
            {
                ReportingRowContextMenu(),
                ReportingColumnContextMenu(),
                ReportingCellContextMenu,
                ReportSheetContextMenu
            };
        }

        #endregion

        #region ControlGroupHelpers

        /// <summary>
        /// Sign-in, Update Elements and the refresh split button. Each enable rule here reads
        /// RibbonState through ?. with a ?? false fallback, so these controls report disabled while
        /// RibbonState is null.
        /// </summary>
        private Group ConnectionControlGroup
        {
            get
            {
                // Folder_32 is the group image; BookControlGroup uses the same resource.
                return new Group(ConnectionControlGroupId, Resources.ConnectionRibbonGroupLabel, Resources.Folder_32)
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new Button(UserLoginButtonId)
                        {
                            // Image is a plain value read once, when this group is built. GetLabel
                            // and GetScreenTip are callbacks that are re-read every time the
                            // control is invalidated.
                            Image = ribbonViewModel.LogOnViewModel.IsLoggedIn ? Resources.Logout : Resources.Login,
                            GetLabel = () => ribbonViewModel.LogOnViewModel.IsLoggedIn ? Resources.UserLoginLoggedInButtonLabel : Resources.UserLoginLoggedOutButtonLabel,
                            GetScreenTip = () => ribbonViewModel.LogOnViewModel.IsLoggedIn ? Resources.UserLoginLoggedInButtonScreentip : Resources.UserLoginLoggedOutButtonScreentip,
                            OnAction = () =>
                            {
                                // Runs before InvalidateAllControls, so the re-query that follows
                                // already sees the new IsLoggedIn value in every label, screen tip
                                // and enable rule.
                                ribbonViewModel.LogOnViewModel.Execute();
                                // Signing in or out changes IsLoggedIn and RibbonState, which many
                                // IsEnabled and IsVisible callbacks across the tab and context
                                // menus read. For that reason every control is re-queried, not
                                // just this button.
                                InvalidateAllControls();
                            },
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanLogOn ?? false,
                            Size = LargeSizeValue
                        },
                        new Button(UpdateElementsButtonId, Resources.UpdateElementsButtonLabel, image: Resources.UpdateElements)
                        {
                            OnAction = () => ribbonViewModel.UpdateElements(),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanUpdateElements ?? false,
                            Size = LargeSizeValue,
                            KeyTip = "U",
                        },
                        new SplitButton(RefreshSplitButtonId, LargeSizeValue)
                        {
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button(RefreshButtonId,
                                    Resources.RefreshButtonLabel,
                                    Resources.RefreshButtonScreenTip,
                                    Resources.RefreshButtonSuperTip,
                                    Resources.Refresh_32)
                                {
                                    // Refresh goes through ExecuteAsync rather than awaiting the
                                    // view model directly. That way a faulted refresh task is
                                    // logged through UnhandledExceptionHandler, and a non-critical
                                    // failure goes no further than this lambda.
                                    OnAction = async () => await ExecuteAsync(ribbonViewModel.RefreshActiveSheet).ConfigureAwait(false),
                                    IsEnabled = () => ribbonViewModel.RibbonState?.CanRefreshActiveSheet ?? false
                                },
                                new Menu(RefreshMenuId,
                                    Resources.RefreshMenuLabel,
                                    Resources.RefreshMenuScreenTip,
                                    Resources.RefreshmenuSuperTip,
                                    Resources.Refresh_32,
                                    NormalSizeValue)
                                {
                                    IsEnabled = () => ribbonViewModel.RibbonState?.CanRefreshWorkbook ?? false,
                                    Children = new GeneratedOfficeControl[]
                                    {
                                        new Button(
                                                RefreshCurrentSelectionButtonId,
                                                Resources.RefreshCurrentSelectionButtonLabel,
                                                Resources.RefreshCurrentSelectionButtonScreenTip,
                                                Resources.RefreshCurrentSelectionButtonSuperTip,
                                                Resources.RefreshSelection_32)
                                        {
                                            // This button and its two siblings sit inside a menu
                                            // whose own IsEnabled is CanRefreshWorkbook. A
                                            // disabled menu cannot be opened, so the children's
                                            // callbacks only decide anything while
                                            // CanRefreshWorkbook is true. The "all sheets" child
                                            // repeats that same condition.
                                            OnAction = async () => await ExecuteAsync(ribbonViewModel.RefreshSelectedRange).ConfigureAwait(false),
                                            IsEnabled = () => ribbonViewModel.RibbonState?.CanRefreshSelectedRange ?? false,
                                            KeyTip = "D"
                                        },
                                        new Button(
                                                RefreshSelectedSheetsButtonId,
                                                Resources.RefreshSelectedSheetsButtonLabel,
                                                Resources.RefreshSelectedSheetsButtonScreenTip,
                                                Resources.RefreshSelectedSheetsButtonSuperTip,
                                                Resources.Refresh_32)
                                        {
                                            OnAction = async () => await ExecuteAsync(ribbonViewModel.RefreshSelectedSheets).ConfigureAwait(false),
                                            IsEnabled = () => ribbonViewModel.RibbonState?.CanRefreshSelectedSheets ?? false,
                                            KeyTip = "D"
                                        },
                                        new Button(
                                                RefreshAllSheetsButtonId,
                                                Resources.RefreshAllSheetsButtonLabel,
                                                Resources.RefreshAllSheetsButtonScreenTip,
                                                Resources.RefreshAllSheetsButtonSuperTip,
                                                Resources.Folio_Refresh_16)
                                        {
                                            OnAction = async () => await ExecuteAsync(ribbonViewModel.RefreshActiveWorkbook).ConfigureAwait(false),
                                            IsEnabled = () => ribbonViewModel.RibbonState?.CanRefreshWorkbook ?? false,
                                            KeyTip = "D"
                                        }
                                    }
                                }
                            }
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Two large buttons for document properties and user settings. Both are enabled only when
        /// RibbonState.CanEditDocument is true, and a null RibbonState disables both.
        /// </summary>
        private Group BookControlGroup
        {
            get
            {
                // Same Folder_32 group image as the Connection group.
                return new Group(WorkbookControlGroupId, Resources.BookRibbonGroupLabel, Resources.Folder_32)
                {
                    Children = new[]
                    {
                        new Button(DocumentPropertiesButtonId,
                                   Resources.DocumentPropertiesButtonLabel,
                                   Resources.DocumentPropertiesButtonScreenTip,
                                   Resources.DocumentPropertiesButtonSuperTip,
                                   Resources.Folio_Properties_32)
                        {
                            // Method group, bound to the ribbonViewModel captured at construction.
                            // Both buttons in this group share the CanEditDocument condition.
                            OnAction = ribbonViewModel.ShowDocumentProperties,
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            Size = LargeSizeValue
                        },
                        new Button(UserSettingsButtonId,
                                   Resources.UserSettingsButtonLabel,
                                   Resources.UserSettingsButtonScreenTip,
                                   Resources.UserSettingsButtonSuperTip,
                                   Resources.User_Settings_32)
                        {
                            OnAction = () => ribbonViewModel.ShowUserSettings(),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            Size = LargeSizeValue
                        }
                    }
                };
            }
        }

        /// <summary>
        /// The group image is passed as a string, a built-in Office image name, while every button
        /// in the group uses a bitmap from Resources.
        /// </summary>
        private Group DesignControlGroup
        {
            get
            {
                return new Group(DesignControlGroupId, Resources.DesignRibbonGroupLabel, "CreateQueryInDesignView")
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new Button(LabelsButtonId,
                            Resources.LabelsButtonLabel,
                            Resources.LabelsButtonScreenTip,
                            Resources.LabelsButtonSuperTip,
                            Resources.Tag_32)
                        {
                            // Labels and Label Suppression are re-queried separately through
                            // InvalidateLabelApplyButton and InvalidateLabelSuppressionButton.
                            // Label Suppression is shown only where supported, and its enable rule
                            // is a view-model method rather than a RibbonState flag.
                            OnAction = ribbonViewModel.ShowLabelDefinitions,
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanApplyLabels ?? false,
                            ShowLabel = true,
                            Size = LargeSizeValue
                        },
                        new Button(
                                LabelSuppressionButtonId,
                                Resources.LabelSuppressionButtonLabel,
                                Resources.LabelSuppressionButtonScreenTip,
                                Resources.LabelSuppressionButtonSuperTip,
                                Resources.LabelSuppression)
                        {
                            OnAction = () => ribbonViewModel.ShowLabelSuppressions(),
                            IsVisible = () => ribbonViewModel.IsLabelSuppressionSupported(),
                            IsEnabled = () => ribbonViewModel.ShouldEnableLabelSuppressions(),
                            ShowLabel = true,
                            Size = LargeSizeValue
                        },
                        new Button(SelectionPropertiesButtonId,
                                   Resources.SelectionPropertiesButtonLabel,
                                   Resources.SelectionPropertiesButtonScreenTip,
                                   Resources.SelectionPropertiesButtonSuperTip,
                                   Resources.RowColCellProperties_32)
                        {
                            OnAction = () => ribbonViewModel.ShowSelectionProperties(),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanApplySelectionProperties ?? false,
                            Size = LargeSizeValue
                        },
                        new Button(ClearDataButtonId,
                                   Resources.ClearDataButtonLabel,
                                   Resources.ClearDataButtonScreenTip,
                                   Resources.ClearDataButtonSuperTip,
                                   Resources.ClearData_32)
                        {
                            OnAction = () => ribbonViewModel.ClearData(),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanClearData ?? false,
                            Size = LargeSizeValue
                        }
                    }
                };
            }
        }

        /// <summary>
        /// The three checkboxes share CanChangeTaskPaneVisibility as their enable rule, so a single
        /// flag change enables or disables all three together. The two toggle buttons each combine
        /// two RibbonState flags with &amp;&amp;, so either flag being false or RibbonState being
        /// null disables the toggle.
        /// </summary>
        private Group ShowControlGroup
        {
            get
            {
                // Most pressed states are read back from the view model on each invalidation
                // rather than kept by the control. Adaptive Cells is per sheet: its pressed state
                // comes from IsAdaptiveCellsEnabledOnCurrentSheet, and it is enabled only on an
                // editable reporting worksheet. InvalidateAdaptiveCellsButton must therefore run
                // when the active sheet changes for the toggle to follow it. Hide Zeros and Blanks
                // needs an editable reporting workbook.
                return new Group(ShowControlGroupId, Resources.ShowRibbonGroupLabel, WatchWindowImageMso)
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new CheckBox(TaskPaneCheckboxId,
                                     Resources.TaskPaneCheckboxLabel,
                                     Resources.TaskPaneCheckboxScreenTip,
                                     Resources.TaskPaneCheckboxSuperTip)
                        {
                            // OnAction receives the checkbox's new state. IsPressed reads the pane
                            // state back from RibbonState, so the box shows what the view model
                            // reports. The Filters and Review boxes store their state on
                            // TaskPaneViewModel and are refreshed through
                            // InvalidateShowFiltersButton and InvalidateShowReviewPaneButton.
                            OnAction = isPressed => ribbonViewModel.SetTaskPaneVisibility(isPressed),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanChangeTaskPaneVisibility ?? false,
                            IsPressed = () => ribbonViewModel.RibbonState?.IsElementsTaskPaneVisible ?? false
                        },
                        new CheckBox(FiltersCheckboxId,
                                     Resources.FiltersCheckboxLabel,
                                     Resources.FiltersCheckboxScreenTip,
                                     Resources.FiltersCheckboxSuperTip)
                        {
                            OnAction = isPressed => ribbonViewModel.TaskPaneViewModel.FiltersVisible = isPressed,
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanChangeTaskPaneVisibility ?? false,
                            IsPressed = () => ribbonViewModel.TaskPaneViewModel?.FiltersVisible ?? false
                        },
                        new CheckBox(ReviewCheckboxId,
                                     Resources.ReviewCheckboxLabel,
                                     Resources.ReviewCheckboxScreenTip,
                                     Resources.ReviewCheckboxSuperTip)
                        {
                            OnAction = isPressed => ribbonViewModel.TaskPaneViewModel.SelectionDefinitionVisible = isPressed,
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanChangeTaskPaneVisibility ?? false,
                            IsPressed = () => ribbonViewModel.TaskPaneViewModel?.SelectionDefinitionVisible ?? false,
                        },
                        new ToggleButton(
                                HideZerosAndBlanksButtonId,
                                Resources.HideZerosAndBlanksButtonLabel,
                                Resources.HideZerosAndBlanksButtonScreenTip,
                                Resources.HideZerosAndBlanksButtonSuperTip,
                                Resources.Zero_Suppress_32,
                                LargeSizeValue)
                        {
                            OnAction = isPressed => ribbonViewModel.SetSuppressZerosAndBlanks(isPressed),
                            IsEnabled =
                                () => (ribbonViewModel.RibbonState?.CanEditDocument ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                            IsPressed = () => ribbonViewModel.IsSuppressZerosAndBlanksPressed,
                            Size = LargeSizeValue
                        },
                        new ToggleButton(
                                AdaptiveCellsButtonId,
                                Resources.AdaptiveCellsButtonLabel,
                                Resources.AdaptiveCellsButtonScreenTip,
                                Resources.AdaptiveCellsButtonSuperTip,
                                Resources.Crosstracks_32,
                                LargeSizeValue)
                        {
                            OnAction = isPressed => ribbonViewModel.EnableAdaptiveCells(isPressed),
                            IsEnabled =
                                () => (ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false) &&
                                        (ribbonViewModel.RibbonState?.IsActiveWorksheetReporting ?? false),
                            IsPressed = () => ribbonViewModel.IsAdaptiveCellsEnabledOnCurrentSheet(),
                            Size = LargeSizeValue
                        }
                    }
                };
            }
        }

        /// <summary>
        /// A method rather than a getter because it builds the controls into locals first and then
        /// decides which of them go into the group. With the feature flag on, Children holds 5
        /// controls: split button, Collapse, Keep Only, Remove Only, Explore Cell. With it off,
        /// Children holds 1: Explore Cell.
        /// </summary>
        private Group ExploreControlGroup()
        {
            // The split button's IsEnabled test is repeated on each of its children and on
            // Collapse, Keep Only and Remove Only below. It requires an editable workbook
            // structure in a reporting workbook. When the condition changes, update every copy.
            var expandSplitButton = new SplitButton(ExpandSplitButtonId, LargeSizeValue)
            {
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                Children = new GeneratedOfficeControl[]
                {
                    new Button(ExpandButtonId, Resources.ExpandButtonLabel, Resources.ExpandButtonScreenTip, Resources.ExpandButtonSuperTip, Resources.Expand)
                    {
                        // Top half of the split button runs Expand directly. The menu half offers
                        // Expand, Expand All and Expand to Leaf Level.
                        OnAction = () => ribbonViewModel.Expand(),
                        IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                    },
                    new Menu(ExpandMenuId, Resources.ExpandButtonLabel) {
                        KeyTip = "YX",
                        Children = new GeneratedOfficeControl[]
                        {
                            new Button(ExpandMenuButtonId, Resources.ExpandButtonLabel, Resources.ExpandButtonScreenTip, Resources.ExpandButtonSuperTip)
                            {
                                // The menu half sets no IsEnabled of its own. Each of its three
                                // children repeats the split button's workbook-structure and
                                // reporting-workbook condition.
                                OnAction = () => ribbonViewModel.Expand(),
                                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                            },
                            new Button(ExpandAllButtonId, Resources.ExpandAllButtonLabel, Resources.ExpandAllButtonScreenTip, Resources.ExpandAllButtonSuperTip)
                            {
                                OnAction = () => ribbonViewModel.ExpandAll(),
                                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                            },
                            new Button(ExpandToLeafLevelButtonId, Resources.ExpandToLeafLevelButtonLabel, Resources.ExpandToLeafLevelButtonScreenTip, Resources.ExpandToLeafLevelButtonSuperTip)
                            {
                                OnAction = () => ribbonViewModel.ExpandToLeafLevel(),
                                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                            }
                        }
                    }
                }
            };
            // Collapse sits beside the split button as a separate large button. KeyTips in this
            // group are "YX" for the expand menu, "YC" for Collapse, "YY" for Keep Only and "YZ"
            // for Remove Only, with "E" for Explore Cell.
            var collapseButton = new Button(
                    CollapseButtonId,
                    Resources.CollapseButtonLabel,
                    Resources.CollapseButtonScreenTip,
                    Resources.CollapseButtonSuperTip,
                    Resources.Collapse)
            {
                OnAction = () => ribbonViewModel.Collapse(),
                IsEnabled =
                    () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                KeyTip = "YC",
                Size = LargeSizeValue
            };
            // Unlike the row and column context-menu versions, the ribbon Keep Only and Remove
            // Only buttons add no selection-specific CanKeepOrRemoveOnly check to the
            // workbook-level rule.
            var keepOnlyButton = new Button(
                    KeepOnlyButtonId,
                    Resources.KeepOnlyButtonLabel,
                    Resources.KeepOnlyButtonScreenTip,
                    Resources.KeepOnlyButtonSuperTip,
                    Resources.KeepOnly32)
            {
                OnAction = () => ribbonViewModel.KeepOnly(),
                IsEnabled =
                    () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                Size = LargeSizeValue,
                KeyTip = "YY",
            };
            // Enabled under the same condition as Keep Only and placed in the group only in the
            // same flag-on case.
            var removeOnlyButton = new Button(
                    RemoveOnlyButtonId,
                    Resources.RemoveOnlyButtonLabel,
                    Resources.RemoveOnlyButtonScreenTip,
                    Resources.RemoveOnlyButtonSuperTip,
                    Resources.RemoveOnly32)
            {
                OnAction = () => ribbonViewModel.RemoveOnly(),
                IsEnabled =
                    () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                Size = LargeSizeValue,
                KeyTip = "YZ",
            };
            // Explore Cell is shown only where the view model reports cell-explorer support. It is
            // the one control this group keeps when the expand/collapse feature flag is off.
            var exploreCellButton = new Button(ExploreCellButtonId,
                    Resources.ExploreCellButtonLabel,
                    Resources.ExploreCellButtonScreenTip,
                    Resources.ExploreCellButtonSuperTip,
                    Resources.CellExplorer_32)
            {
                OnAction = ribbonViewModel.ExploreSelection,
                IsVisible = () => ribbonViewModel.IsCellExplorerSupported(),
                IsEnabled = () => ribbonViewModel.RibbonState?.CanExploreSelection ?? false,
                KeyTip = "E",
                Size = LargeSizeValue
            };
            // FeatureFlags is read once, when the constructor builds the tab, and Children is a
            // fixed array. Changing the flag later has no effect until a new RibbonView is built.
            // With the flag off, only the Explore Cell button is shown. The expand, collapse,
            // keep-only and remove-only controls built above are then discarded unused.
            return new Group(ExploreControlGroupId, Resources.ExploreRibbonGroupLabel, WatchWindowImageMso)
            {
                Children = FeatureFlags.Instance.IsAdHocAnalysisExpandCollapseEnabled
                           ? new GeneratedOfficeControl[]
                           {
                               expandSplitButton,
                               collapseButton,
                               keepOnlyButton,
                               removeOnlyButton,
                               exploreCellButton
                           }
                           :
                           new GeneratedOfficeControl[] { exploreCellButton }
            };
        }

        /// <summary>
        /// Worksheet filters and repeating reports. Only the repeating-reports button has an
        /// Invalidate method, InvalidateRepeatingReportsButton.
        /// </summary>
        private Group FiltersControlGroup
        {
            get
            {
                return new Group(FiltersControlGroupId, Resources.FiltersRibbonGroupLabel, WatchWindowImageMso)
                {
                    Children = new[]
                    {
                        new Button(WorksheetFiltersButtonId,
                                   Resources.WorksheetFiltersButtonLabel,
                                   Resources.WorksheetFiltersButtonScreenTip,
                                   Resources.WorksheetFiltersButtonSuperTip,
                                   Resources.Parameters_32)
                        {
                            // Worksheet filters need CanApplyToActiveSheet, and repeating reports
                            // need CanCreateRepeatingReports. The group icon and the
                            // repeating-reports image are built-in Office image names.
                            OnAction = ribbonViewModel.ShowSheetCriteriaSelectionDialog,
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanApplyToActiveSheet ?? false,
                            Size = LargeSizeValue
                        },
                        new Button(RepeatingReportsButtonId,
                                   Resources.RepeatingReportsButtonLabel,
                                   Resources.RepeatingReportsButtonScreenTip,
                                   Resources.RepeatingReportsButtonSuperTip,
                                   "CompareAndCombine")
                        {
                            OnAction = ribbonViewModel.ShowRepeatingReportsDialog,
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanCreateRepeatingReports ?? false,
                            Size = LargeSizeValue
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Children order is Create, Manage, Update, so Update sits to the right of Manage on the
        /// tab. AreReportGroupsEnabled is read through the RibbonViewModel type, while
        /// AreReportGroupsSupported is called on the instance held in ribbonViewModel.
        /// </summary>
        private Group ReportGroupsControlGroup
        {
            get
            {
                // The whole group is hidden when report groups are not supported. Inside it,
                // Create and Update also require the static AreReportGroupsEnabled, while Manage
                // is always visible. With support on but groups not enabled, only Manage shows.
                return new Group(ReportGroupsControlGroupId, Resources.ReportGroupsRibbonGroupLabel, Resources.Apply)
                {
                    IsVisible = () => ribbonViewModel.AreReportGroupsSupported(),
                    Children = new[]
                    {
                        new Button(CreateGroupsButtonId,
                                   Resources.CreateGroupsButtonLabel,
                                   Resources.CreateGroupsButtonScreenTip,
                                   Resources.CreateGroupsButtonSuperTip,
                                   Resources.CreateGroup)
                        {
                            // Enabled by workbook-structure edit rights only; Manage and Update
                            // use CanUpdateGroups instead. InvalidateReportGroupButtons re-queries
                            // Update and Manage but not this button.
                            OnAction = () => ribbonViewModel.CreateReportGroup(),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false,
                            IsVisible = () => RibbonViewModel.AreReportGroupsEnabled,
                            Size = LargeSizeValue,
                            KeyTip = "E"
                        },
                        new Button(ManageGroupsButtonId,
                                   Resources.ManageGroupsButtonLabel,
                                   Resources.ManageGroupsButtonScreenTip,
                                   Resources.ManageGroupsButtonSuperTip,
                                   Resources.ManageGroups)
                        {
                            OnAction = () => ribbonViewModel.ShowManageGroupsDialog(),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanUpdateGroups ?? false,
                            IsVisible = () => true,
                            Size = LargeSizeValue,
                            KeyTip = "M"
                        },
                        new Button(UpdateGroupsButtonId,
                                   Resources.UpdateGroupsButtonLabel,
                                   Resources.UpdateGroupsButtonScreenTip,
                                   Resources.UpdateGroupsButtonSuperTip,
                                   Resources.UpdateGroups)
                        {
                            OnAction = () => ribbonViewModel.UpdateGroups(),
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanUpdateGroups ?? false,
                            IsVisible = () => RibbonViewModel.AreReportGroupsEnabled,
                            Size = LargeSizeValue,
                            KeyTip = "G"
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Apply in one of two forms, Find/Replace, the Cut, Copy and Paste buttons for report
        /// definitions, and Copy Report. Cut and Copy both call CopyReportDefinition, passing true
        /// for cut and false for copy.
        /// </summary>
        private Group ElementsControlGroup
        {
            get
            {
                // Resources.Apply is the image of this group, of the Report Groups group and of
                // both Apply buttons.
                return new Group(ElementsControlGroupId, Resources.ElementsRibbonGroupLabel, Resources.Apply)
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new SplitButton(ApplySplitButtonId, LargeSizeValue)
                        {
                            // This split button and the plain Apply button after it have
                            // complementary IsVisible conditions. The split button shows only when
                            // report groups are both enabled (static AreReportGroupsEnabled) and
                            // supported. The plain button's condition is the exact negation, so
                            // exactly one Apply control is visible at a time and the shared KeyTip
                            // "A" never appears twice. Change both conditions together.
                            IsVisible =
                                () => RibbonViewModel.AreReportGroupsEnabled && ribbonViewModel.AreReportGroupsSupported(),
                            IsEnabled = () => ribbonViewModel.LogOnViewModel.IsLoggedIn,
                            Size = LargeSizeValue,
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button(
                                        ApplySplitButtonApplyButtonId,
                                        Resources.ApplyToSelectionButtonLabel,
                                        Resources.ApplyToSelectionButtonScreenTip,
                                        Resources.ApplyToSelectionButtonSuperTip,
                                        Resources.Apply)
                                {
                                    // Apply is enabled only when elements can be applied, the
                                    // elements task pane is visible and its Elements tab is
                                    // selected. A null RibbonState or TaskPaneViewModel makes the
                                    // whole condition false.
                                    OnAction = ApplyToSelection,
                                    IsEnabled = () => (ribbonViewModel.RibbonState?.CanApplyElements ?? false) &&
                                                      (ribbonViewModel.RibbonState?.IsElementsTaskPaneVisible ?? false) &&
                                                      ribbonViewModel.TaskPaneViewModel?.SelectedTab == TaskPaneTab.Elements,
                                    KeyTip = "A"
                                },
                                new Menu(
                                    ApplyMenuId,
                                    Resources.ApplyToSelectionButtonLabel,
                                    Resources.ApplyToSelectionButtonScreenTip,
                                    Resources.ApplyToSelectionButtonSuperTip)
                                {
                                    IsEnabled = () => ribbonViewModel.LogOnViewModel.IsLoggedIn,
                                    Children = new GeneratedOfficeControl[]
                                    {
                                        new Button(ApplyChildrenGroupButtonId,
                                                   Resources.ApplyChildrenGroupButtonLabel,
                                                   Resources.ApplyChildrenGroupButtonScreenTip,
                                                   Resources.ApplyChildrenGroupButtonSuperTip)
                                        {
                                            // Both group-apply items are under the Apply menu,
                                            // which is enabled by sign-in alone. The split button
                                            // they belong to is shown only when report groups are
                                            // enabled and supported.
                                            OnAction = () => ribbonViewModel.ApplyImmediateDescendantsAsGroup(),
                                            IsEnabled = () => ribbonViewModel.RibbonState.CanEditDocument
                                        },
                                        new Button(ApplySelectionGroupButtonId,
                                                   Resources.ApplySelectionGroupButtonLabel,
                                                   Resources.ApplySelectionGroupButtonScreenTip,
                                                   Resources.ApplySelectionGroupButtonSuperTip)
                                        {
                                            OnAction = () => ribbonViewModel.ApplySiblingsAsGroup(),
                                            IsEnabled = () => ribbonViewModel.RibbonState.CanEditDocument
                                        }
                                    }
                                }
                            }
                        },
                        new Button(
                                AppyToSelectionButtonId,
                                Resources.ApplyToSelectionButtonLabel,
                                image: Resources.Apply)
                        {
                            OnAction = ApplyToSelection,
                            IsVisible = () => !RibbonViewModel.AreReportGroupsEnabled || !ribbonViewModel.AreReportGroupsSupported(),
                            IsEnabled = () => (ribbonViewModel.RibbonState?.CanApplyElements ?? false) &&
                                              (ribbonViewModel.RibbonState?.IsElementsTaskPaneVisible ?? false) &&
                                              ribbonViewModel.TaskPaneViewModel?.SelectedTab == TaskPaneTab.Elements,
                            Size = LargeSizeValue,
                            KeyTip = "A"
                        },
                        new SplitButton(FindSplitButtonId, LargeSizeValue)
                        {
                            Size = LargeSizeValue,
                            IsEnabled = () => ribbonViewModel.RibbonState?.AreElementsAvailable ?? false,
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button(
                                    FindButtonId,
                                    Resources.FindButtonLabel,
                                    Resources.FindButtonScreenTip,
                                    null,
                                    FindDialogMso)
                                {
                                    // Find needs only read access to the reporting document. The
                                    // Replace item in the menu below requires
                                    // CanEditReportingDocument. The split button itself is enabled
                                    // only when elements are available.
                                    OnAction = () => ribbonViewModel.ShowFindReplaceDialog(FindReplaceViewMode.Find),
                                    IsEnabled = () => ribbonViewModel.RibbonState?.CanReadReportingDocument ?? false,
                                },
                                new Menu("FindMenu", Resources.FindButtonLabel, Resources.FindButtonScreenTip, null, FindDialogMso, NormalSizeValue)
                                {
                                    IsEnabled = () => ribbonViewModel.RibbonState?.CanReadReportingDocument ?? false,
                                    Children = new GeneratedOfficeControl[]
                                    {
                                        new Button(FindSubButtonId,
                                            Resources.FindSubButtonLabel,
                                            Resources.FindButtonScreenTip,
                                            null,
                                            FindDialogMso)
                                        {
                                            // Same action as the Find half of the split button,
                                            // repeated inside the menu so it can be reached from
                                            // the keyboard through KeyTip "F".
                                            OnAction = () => ribbonViewModel.ShowFindReplaceDialog(FindReplaceViewMode.Find),
                                            IsEnabled = () => ribbonViewModel.RibbonState?.CanReadReportingDocument ?? false,
                                            KeyTip = "F"
                                        },
                                        new Button(
                                            ReplaceButtonId,
                                            Resources.ReplaceButtonLabel,
                                            Resources.ReplaceButtonScreenTip,
                                            null,
                                            ReplaceDialogMso)
                                        {
                                            OnAction = () => ribbonViewModel.ShowFindReplaceDialog(FindReplaceViewMode.Replace),
                                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
                                            KeyTip = "F"
                                        },
                                    }
                                }
                            }
                        },
                        new Button(
                                CutButtonId,
                                Resources.CutButtonLabel,
                                Resources.CutButtonScreenTip,
                                null,
                                CutElementName)
                        {
                            OnAction = () => ribbonViewModel.CopyReportDefinition(true),
                            IsEnabled =
                                    () => (ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false) &&
                                            (ribbonViewModel.RibbonState?.IsActiveWorksheetReporting ?? false),
                            KeyTip = "X"
                        },
                        new Button(
                                CopyButtonId,
                                Resources.CopyButtonLabel,
                                Resources.CopyButtonScreenTip,
                                null,
                                CopyElementName)
                        {
                            OnAction = () => ribbonViewModel.CopyReportDefinition(false),
                            IsEnabled =
                                    () => (ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false) &&
                                            (ribbonViewModel.RibbonState?.IsActiveWorksheetReporting ?? false),
                            KeyTip = "C"
                        },
                        new Button(
                            PasteButtonId,
                            Resources.PasteButtonLabel,
                            Resources.PasteButtonScreenTip,
                            null,
                            PasteElementName)
                        {
                            OnAction = ribbonViewModel.PasteReportDefinition,
                            IsEnabled = ribbonViewModel.CanPasteReportDefinition,
                            KeyTip = "V"
                        },
                        new Button(CopyReportButtonId,
                                   Resources.CopyReportLabel,
                                   Resources.CopyReportScreenTip,
                                   Resources.CopyReportSuperTip,
                                   CopyElementName)
                        {
                            OnAction = () => ribbonViewModel.ShowCopyMoveSheetDialog(),
                            IsEnabled =
                                    () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) &&
                                            (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                            KeyTip = "R",
                            Size = LargeSizeValue
                        },
                    }
                };
            }
        }

        /// <summary>
        /// Help menu with online help, a separator, an update check and About. None of its items
        /// reads RibbonState or LogOnViewModel, so sign-in and document state do not affect this
        /// group.
        /// </summary>
        private Group HelpControlGroup
        {
            get
            {
                // Group created without a label; it holds only the help menu.
                return new Group(HelpControlGroupId)
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new Menu(HelpMenuButtonId, Resources.HelpButtonLabel, image: HelpImageMso, superTip: Resources.HelpButtonSuperTip)
                        {
                            // The help menu is sized normal, unlike the large buttons elsewhere on
                            // the tab.
                            Size = NormalSizeValue,
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button(OnlineHelpButtonId,
                                    Resources.OnlineHelpButtonLabel,
                                    image: HelpImageMso,
                                    superTip: Resources.OnlineHelpButtonSuperTip)
                                {
                                    // OnAction is the only callback set on each help item; none
                                    // sets IsEnabled or IsVisible.
                                    OnAction = () => ribbonViewModel.OpenOnlineHelp()
                                },
                                new MenuSeparator("separator"),
                                new Button(CheckForUpdateButtonId,
                                    Resources.CheckForUpdateButtonLabel,
                                    superTip: Resources.CheckForUpdateButtonSuperTip)
                                {
                                    OnAction = () => ribbonViewModel.CheckForUpdates()
                                },
                                new Button(AboutButtonId,
                                    Resources.AboutButtonLabel,
                                    image: Resources.About_16,
                                    superTip: Resources.AboutButtonSuperTip)
                                {
                                    OnAction = () => ribbonViewModel.ShowAbout()
                                }
                            }
                        }

                    }
                };
            }
        }

        #endregion

        #region contextmenu

        /// <summary>
        /// Builds the row submenu. Each control is created in a local first, so the same objects
        /// can be placed into either the flag-on or the flag-off child list chosen at the end.
        /// </summary>
        private ContextMenu ReportingRowContextMenu()
        {
            // CanExpandCollapse takes true for the expand items and false for Collapse. The
            // context-menu items add this selection-specific check on top of the ribbon's
            // workbook-level condition.
            var expandControl = new Button(ExpandRowButtonId,
                                                Resources.ExpandContextButtonLabel)
            {
                Tag = "Expand",
                OnAction = () => ribbonViewModel.Expand(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(true),
            };
            // Tag strings name each item's action and repeat across the row and column menus,
            // while the ids differ.
            var expandAllControl = new Button(ExpandAllRowButtonId,
                                                Resources.ExpandAllContextButtonLabel)
            {
                Tag = "ExpandAll",
                OnAction = () => ribbonViewModel.ExpandAll(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(true),
            };
            // Expand to Leaf Level passes true to CanExpandCollapse, like Expand and Expand All.
            var expandToLeafLevelControl = new Button(ExpandToLeafLevelRowButtonId,
                                                        Resources.ExpandToLeafLevelContextButtonLabel)
            {
                Tag = "ExpandToLeafLevel",
                OnAction = () => ribbonViewModel.ExpandToLeafLevel(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(true),
            };
            // Example: on a reporting workbook with editable structure, if CanExpandCollapse(true)
            // returns true and CanExpandCollapse(false) returns false, the three expand items are
            // enabled and Collapse is disabled.
            var collapseControl = new Button(CollapseRowButtonId,
                                                Resources.CollapseContextButtonLabel)
            {
                Tag = "Collapse",
                OnAction = () => ribbonViewModel.Collapse(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(false),
            };
            // Separator ids carry a row prefix. The column menu uses the same names with a column
            // prefix, so the ids do not collide.
            var separator1 = new MenuSeparator("rowMenuSeparator1");

            // CanKeepOrRemoveOnly takes true for Keep Only and false for Remove Only.
            var keepOnlyControl = new Button(KeepOnlyRowButtonId,
                                                Resources.KeepOnlyContextMenuLabel)
            {
                Tag = "KeepOnly",
                OnAction = () => ribbonViewModel.KeepOnly(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanKeepOrRemoveOnly(true),
            };
            // Remove Only mirrors Keep Only but passes false to CanKeepOrRemoveOnly.
            var removeOnlyControl = new Button(RemoveOnlyRowButtonId,
                                                Resources.RemoveOnlyContextMenuLabel)
            {
                Tag = "RemoveOnly",
                OnAction = () => ribbonViewModel.RemoveOnly(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanKeepOrRemoveOnly(false),
            };
            // separator2 is used in both child lists, so it is created whatever the flag says.
            var separator2 = new MenuSeparator("rowMenuSeparator2");
            // Action and enable rule come from the context-menu view model, not the ribbon view
            // model, unlike the other items in this menu.
            var clearDesignElementsControl = new Button(
                                                    ClearDesignElementsRowContextButtonId,
                                                    Resources.ClearDesignElementsContextMenuButtonCaption)
            {
                Tag = "ClearDesignElements",
                OnAction = contextMenuViewModel.ClearDesignElements,
                IsEnabled = contextMenuViewModel.CanClearDesignElements,
            };
            // The bool passed to CopyReportDefinition selects cut (true) or copy (false). These
            // context-menu items check only CanEditReportingDocument. The ribbon Cut and Copy
            // buttons additionally require the active worksheet to be a reporting sheet.
            var cutControl = new Button(
                    CutRowButtonId,
                    Resources.CutContextMenuLabel,
                    null,
                    null,
                    CutElementName)
            {
                Tag = "CutElements",
                OnAction = () => ribbonViewModel.CopyReportDefinition(true),
                IsEnabled = () => ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
            };
            // Copy mirrors Cut: it passes false to CopyReportDefinition and has the same
            // CanEditReportingDocument rule.
            var copyControl = new Button(
                    CopyRowButtonId,
                    Resources.CopyContextMenuLabel,
                    null,
                    null,
                    CopyElementName)
                    {
                Tag = "CopyElements",
                OnAction = () => ribbonViewModel.CopyReportDefinition(false),
                IsEnabled = () => ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
            };
            // PasteReportDefinition and CanPasteReportDefinition are method groups. The condition
            // is evaluated each time the control is queried, not once here. InvalidatePasteButton
            // re-queries only the ribbon Paste button.
            var pasteControl = new Button(
                    PasteRowButtonId,
                    Resources.PasteContextMenuLabel,
                    null,
                    null,
                    PasteElementName)
            {
                Tag = "PasteElements",
                OnAction = ribbonViewModel.PasteReportDefinition,
                IsEnabled = ribbonViewModel.CanPasteReportDefinition,
            };
            // Divides the clipboard items from create-report-group, and appears only in the
            // flag-on list.
            var seperator3 = new MenuSeparator("rowMenuSeparator3");
            // IsVisible is the method group AreReportGroupsSupported. Unlike the ribbon Create
            // button, it does not also require the static AreReportGroupsEnabled.
            var createReportGroupRowControl =
                    new Button(
                            CreateReportGroupRowContextButtonId,
                            Resources.CreateGroupsContextMenuLabel)
                    {
                        Tag = "CreateReportGroup",
                        OnAction = ribbonViewModel.CreateReportGroup,
                        IsVisible = ribbonViewModel.AreReportGroupsSupported,
                        IsEnabled = () => ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false
                    };
            // The built-in row menu receives two children: the reporting submenu and a separator
            // after it. With the flag on, the submenu holds 14 items (four expand/collapse items,
            // a separator, Keep Only, Remove Only, a separator, clear, Cut, Copy, Paste, a
            // separator, create group). With the flag off, it holds 6.
            return new ContextMenu(RowContextMenuId)
            {
                Children = new GeneratedOfficeControl[]
                {
                    new Menu(
                            ReportingRowMenuId,
                            Resources.OfficeConnectMenuCaption,
                            CutElementName)
                    {
                        // The whole reporting submenu is hidden when the user is signed out or the
                        // active worksheet is a planning sheet. It is disabled when the
                        // context-menu view model reports no elements. Its children's own
                        // conditions only matter once it is shown. FeatureFlags is read once here,
                        // at construction, as for the ribbon group. With the flag off, the list
                        // starts at the clear-design-elements item, and separator2 alone divides
                        // the clipboard items from create-report-group.
                        Tag = "ReportingContextMenu",
                        IsVisible = () => ribbonViewModel.LogOnViewModel.IsLoggedIn && !ribbonViewModel.RibbonState.IsActiveWorksheetPlanning,
                        IsEnabled = () => contextMenuViewModel.AreElementsAvailable,
                        Children = FeatureFlags.Instance.IsAdHocAnalysisExpandCollapseEnabled ?
                                                new GeneratedOfficeControl[]
                                                {
                                                    expandControl,
                                                    expandAllControl,
                                                    expandToLeafLevelControl,
                                                    collapseControl,
                                                    separator1,
                                                    keepOnlyControl,
                                                    removeOnlyControl,
                                                    separator2,
                                                    clearDesignElementsControl,
                                                    cutControl,
                                                    copyControl,
                                                    pasteControl,
                                                    seperator3,
                                                    createReportGroupRowControl
                                                }
                                                :
                                                new GeneratedOfficeControl[]
                                                {
                                                    clearDesignElementsControl,
                                                    cutControl,
                                                    copyControl,
                                                    pasteControl,
                                                    separator2,
                                                    createReportGroupRowControl
                                                }
                    },
                    new MenuSeparator("OfficeConnectRowMenuSeparator", CutElementName)
                }
            };
        }

        private ContextMenu ReportingColumnContextMenu()
        {
            // Column counterpart of the row menu. The actions and enable rules match the row
            // version, and the ids are column-specific.
            var expandControl = new Button(ExpandColumnButtonId,
                                                Resources.ExpandContextButtonLabel)
            {
                Tag = "Expand",
                OnAction = () => ribbonViewModel.Expand(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(true),
            };
            // Expand All checks CanExpandCollapse(true), as in the row menu.
            var expandAllControl = new Button(ExpandAllColumnButtonId,
                                                Resources.ExpandAllContextButtonLabel)
            {
                Tag = "ExpandAll",
                OnAction = () => ribbonViewModel.ExpandAll(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(true),
            };
            var expandToLeafLevelControl = new Button(ExpandToLeafLevelColumnButtonId,
                                                        Resources.ExpandToLeafLevelContextButtonLabel)
            {
                Tag = "ExpandToLeafLevel",
                OnAction = () => ribbonViewModel.ExpandToLeafLevel(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(true),
            };
            // Collapse passes false to CanExpandCollapse, the one expand/collapse item that does.
            var collapseControl = new Button(CollapseColumnButtonId,
                                                Resources.CollapseContextButtonLabel)
            {
                Tag = "Collapse",
                OnAction = () => ribbonViewModel.Collapse(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanExpandCollapse(false),
            };
            // Column separators use a column prefix, so they do not collide with the row
            // separators.
            var separator1 = new MenuSeparator("columnMenuSeparator1");

            // Keep Only passes true to CanKeepOrRemoveOnly; Remove Only below passes false.
            var keepOnlyControl = new Button(KeepOnlyColumnButtonId,
                                                Resources.KeepOnlyContextMenuLabel)
            {
                Tag = "KeepOnly",
                OnAction = () => ribbonViewModel.KeepOnly(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanKeepOrRemoveOnly(true),
            };
            var removeOnlyControl = new Button(RemoveOnlyColumnButtonId,
                                                Resources.RemoveOnlyContextMenuLabel)
            {
                Tag = "RemoveOnly",
                OnAction = () => ribbonViewModel.RemoveOnly(),
                IsEnabled = () => (ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) && (ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false) && ribbonViewModel.CanKeepOrRemoveOnly(false),
            };
            // Present in both the flag-on and flag-off child lists.
            var separator2 = new MenuSeparator("columnMenuSeparator2");
            // Action and enable rule come from contextMenuViewModel, as for the row menu's
            // clear-design-elements item.
            var clearDesignElementsControl = new Button(
                                                ClearDesignElementsColumnContextButtonId,
                                                Resources.ClearDesignElementsContextMenuButtonCaption)
            {
                Tag = "ClearDesignElements",
                OnAction = contextMenuViewModel.ClearDesignElements,
                IsEnabled = contextMenuViewModel.CanClearDesignElements,
            };
            // Same CanEditReportingDocument-only rule as the row Cut item.
            var cutControl = new Button(
                            CutColumnButtonId,
                            Resources.CutContextMenuLabel,
                            null,
                            null,
                            CutElementName)
            {
                Tag = "CutElements",
                OnAction = () => ribbonViewModel.CopyReportDefinition(true),
                IsEnabled = () => ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
            };
            var copyControl = new Button(
                            CopyColumnButtonId,
                            Resources.CopyContextMenuLabel,
                            null,
                            null,
                            CopyElementName)
            {
                Tag = "CopyElements",
                OnAction = () => ribbonViewModel.CopyReportDefinition(false),
                IsEnabled = () => ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
            };
            // Both are method groups bound to ribbonViewModel now. CanPasteReportDefinition still
            // runs on each query of this item.
            var pasteControl = new Button(
                                PasteColumnButtonId,
                                Resources.PasteContextMenuLabel,
                                null,
                                null,
                                PasteElementName)
            {
                Tag = "PasteElements",
                OnAction = ribbonViewModel.PasteReportDefinition,
                IsEnabled = ribbonViewModel.CanPasteReportDefinition,
            };
            // Appears only in the flag-on list.
            var seperator3 = new MenuSeparator("columnMenuSeparator3");
            // Visible through AreReportGroupsSupported alone, as in the row menu, and enabled by
            // CanEditWorkbookStructure.
            var createReportGroupColumnControl =
                    new Button(
                                CreateReportGroupColumnContextButtonId,
                                Resources.CreateGroupsContextMenuLabel)
                    {
                        Tag = "CreateReportGroups",
                        OnAction = ribbonViewModel.CreateReportGroup,
                        IsVisible = ribbonViewModel.AreReportGroupsSupported,
                        IsEnabled = () => ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false
                    };
            // Column menu children are the reporting submenu, then a separator. With the flag on,
            // the submenu holds 14 items; with it off, 6.
            return new ContextMenu(ColumnContextMenuId)
            {
                Children = new GeneratedOfficeControl[]
                {
                    new Menu(
                            ReportingColumnMenuId,
                            Resources.OfficeConnectMenuCaption,
                            CutElementName)
                    {
                        // Mirror of the row menu in ReportingRowContextMenu, with the same
                        // visibility, enable rule and flag handling. Keep the two child lists in
                        // the same order when adding or moving items.
                        Tag = "ReportingContextMenu",
                        IsVisible = () => ribbonViewModel.LogOnViewModel.IsLoggedIn && !ribbonViewModel.RibbonState.IsActiveWorksheetPlanning,
                        IsEnabled = () => contextMenuViewModel.AreElementsAvailable,
                        Children = FeatureFlags.Instance.IsAdHocAnalysisExpandCollapseEnabled ?
                                                new GeneratedOfficeControl[]
                                                {
                                                    expandControl,
                                                    expandAllControl,
                                                    expandToLeafLevelControl,
                                                    collapseControl,
                                                    separator1,
                                                    keepOnlyControl,
                                                    removeOnlyControl,
                                                    separator2,
                                                    clearDesignElementsControl,
                                                    cutControl,
                                                    copyControl,
                                                    pasteControl,
                                                    seperator3,
                                                    createReportGroupColumnControl
                                                }
                                                :
                                                new GeneratedOfficeControl[]
                                                {
                                                    clearDesignElementsControl,
                                                    cutControl,
                                                    copyControl,
                                                    pasteControl,
                                                    separator2,
                                                    createReportGroupColumnControl
                                                }
                    },
                    new MenuSeparator("OfficeConnectColumnMenuSeparator", CutElementName)
                }
            };
        }

        /// <summary>
        /// A property rather than a method. The cell menu has a single fixed child list with no
        /// flag choice, so its items are built inline.
        /// </summary>
        private ContextMenu ReportingCellContextMenu
        {
            get
            {
                // The cell submenu lists the explorer item, clear design elements, a separator,
                // then Cut, Copy and Paste.
                return new ContextMenu(CellContextMenuId)
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new Menu(
                                ReportingCellMenuId,
                                Resources.OfficeConnectMenuCaption,
                                CutElementName)
                        {
                            // Same visibility and enable rules as the row and column submenus. The
                            // cell menu never has expand, collapse, keep-only or remove-only
                            // items, whatever the feature flag says.
                            Tag = "ReportingContextMenu",
                            IsVisible = () => ribbonViewModel.LogOnViewModel.IsLoggedIn && !ribbonViewModel.RibbonState.IsActiveWorksheetPlanning,
                            IsEnabled = () => contextMenuViewModel.AreElementsAvailable,
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button(
                                        CellExporerContextMenuButtonId,
                                        Resources.CellExplorerContextMenuButtonCaption)
                                {
                                    // Shares its visibility and enable rules with the ribbon
                                    // Explore Cell button, so both appear and enable together.
                                    Tag = ExploreControlGroupId,
                                    OnAction = ribbonViewModel.ExploreSelection,
                                    IsVisible = () => ribbonViewModel.IsCellExplorerSupported(),
                                    IsEnabled = () => ribbonViewModel.RibbonState?.CanExploreSelection ?? false,
                                },
                                new Button(
                                    ClearDesignElementsCellContextButtonId,
                                    Resources.ClearDesignElementsContextMenuButtonCaption)
                                {
                                    Tag = "ClearDesignElements",
                                    OnAction = contextMenuViewModel.ClearDesignElements,
                                    IsEnabled = contextMenuViewModel.CanClearDesignElements,
                                },
                                new MenuSeparator("cellMenuSprator1"),
                                new Button(
                                        CutCellButtonId,
                                        Resources.CutContextMenuLabel,
                                        null,
                                        null,
                                        CutElementName)
                                {
                                    Tag = "CutElements",
                                    OnAction = () => ribbonViewModel.CopyReportDefinition(true),
                                    IsEnabled = () => ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
                                },
                                new Button(
                                        CopyCellButtonId,
                                        Resources.CopyContextMenuLabel,
                                        null,
                                        null,
                                        CopyElementName)
                                {
                                    Tag = "CopyElements",
                                    OnAction = () => ribbonViewModel.CopyReportDefinition(false),
                                    IsEnabled = () => ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
                                },
                                new Button(
                                        PasteCellButtonId,
                                        Resources.PasteContextMenuLabel,
                                        null,
                                        null,
                                        PasteElementName)
                                {
                                    Tag = "PasteElements",
                                    OnAction = ribbonViewModel.PasteReportDefinition,
                                    IsEnabled = ribbonViewModel.CanPasteReportDefinition,
                                },
                            }
                        },
                        new MenuSeparator("OfficeConnectCellMenuSeparator", CutElementName)
                    }
                };
            }
        }

        /// <summary>
        /// Sheet-tab menu with one Copy Report item and a separator after it. It adds no reporting
        /// submenu.
        /// </summary>
        private ContextMenu ReportSheetContextMenu
        {
            get
            {
                // The (Bitmap)null cast selects the Button constructor overload whose image
                // parameter is a Bitmap. The command and its separator both pass
                // SheetInsertPageId, so keep them matching if the position changes.
                return new ContextMenu(WorkbookContextMenuId)
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new Button(CopyReportCommandId,
                            Resources.CopyReportContextMenuLabel,
                            null,
                            null,
                            (Bitmap)null,
                            SheetInsertPageId)
                        {
                            // Unlike the ribbon Copy Report button, this item goes through
                            // ContextMenuViewModel and is enabled by its CanCopyReport. It is
                            // shown only while the user is signed in.
                            OnAction = () => contextMenuViewModel.ShowCopyMoveSheetDialog(),
                            IsVisible = () => ribbonViewModel.LogOnViewModel.IsLoggedIn,
                            IsEnabled = () => contextMenuViewModel.CanCopyReport
                        },
                        new MenuSeparator(CopyReportSepratorId, SheetInsertPageId)                        
                    }
                };
            }
        }
        #endregion

        #region Debug
        /// <summary>
        /// Debug group, placed last in the tab's Children array, so when visible it sits at the
        /// right end of the tab. It is public, while the other group builders are private.
        /// </summary>
        public Group DebugControlGroup
        {
            get
            {
               // Hidden unless RibbonState enables debug features; a null RibbonState hides it.
               // Labels are fixed strings, not taken from Resources. Restore Hidden Sheets is the
               // only item enabled while signed out, and only then. The other items require
               // CanEditDocument.
               return new Group("DebugGroup", "Debug")
                {
                    IsVisible = () => ribbonViewModel.RibbonState?.EnableDebugFeatures ?? false,
                    Children = new GeneratedOfficeControl[]
                    {
                        new Button("ShowDocumentXml", "Show Document Xml")
                        {
                            // A new group instance is built on every read of this property. The
                            // constructor reads it once.
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.ShowDocumentXml()
                        },
                        new Button("RestoreHiddenSheets", "Restore Hidden Sheets")
                        {
                            IsEnabled = () => !ribbonViewModel.LogOnViewModel.IsLoggedIn,
                            OnAction = () => ribbonViewModel.RestoreHiddenSheets()
                        },
                        new Button("ShuffleRowsColumns", "Shuffle Selected Rows/Columns")
                        {
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.ShuffleRowsColumns()
                        },
                        new Button("UpdateGroupsInSelection", "Update Groups Current Selection")
                        {
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.UpdateGroupsInSelection()
                        },
                        new Button("UpdateGroupsSheets", "Update Groups Selected Sheet(s)")
                        {
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.UpdateGroupsInSelectedSheets()
                        },
                        new Button("UpdateGroupsDocument", "Update Groups All Sheets")
                        {
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.UpdateGroups()
                        },
                        new Button("UpdateHierarchiesInSelection", "Update Hierarchies Current Selection")
                        {
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.UpdateHierarchiesInSelection()
                        },
                        new Button("UpdateHierarchiesSheets", "Update Hierarchies Selected Sheet(s)")
                        {
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.UpdateHierarchiesInSelectedSheets()
                        },
                        new Button("UpdateHierarchiesDocument", "Update Hierarchies All Sheets")
                        {
                            IsEnabled = () => ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                            OnAction = () => ribbonViewModel.UpdateHierarchies()
                        },
                    }
                 };
            }
        }
        #endregion

        #region Actions

        /// <summary>
        /// Both Apply controls are invalidated because which one is visible depends on report-group
        /// settings. Callers therefore need not know which one is on screen.
        /// </summary>
        public void InvalidateApplyButton()
        {
            // Targets the inner Apply button of the split button, not ApplySplitButtonId. The
            // split button's own IsVisible and IsEnabled are therefore not re-read here.
            InvalidateControl(ApplySplitButtonApplyButtonId);
            // Standalone Apply button. Its IsVisible is the negation of the split button's, so
            // both ids are passed and whichever is on screen picks up the new enable state.
            InvalidateControl(AppyToSelectionButtonId);
        }

        public void InvalidateSelectionRefreshButton()
        {
            // Only the selection item. The menu holding it is not re-queried here, so a change to
            // CanRefreshWorkbook needs InvalidateAllRefreshButtons.
            InvalidateControl(RefreshCurrentSelectionButtonId);
        }

        public void InvalidateUpdateElementsButton()
        {
            // The button reads CanUpdateElements; no other control shares this id.
            InvalidateControl(UpdateElementsButtonId);
        }

        /// <summary>
        /// Also re-queries the main refresh button (CanRefreshActiveSheet) along with the
        /// selected-sheets item, so both are refreshed together whenever the sheet selection
        /// changes.
        /// </summary>
        public void InvalidateSelectedSheetsRefreshButtons()
        {
            // Selected-sheets item first, then the main refresh button, which reads
            // CanRefreshActiveSheet.
            InvalidateControl(RefreshSelectedSheetsButtonId);
            InvalidateControl(RefreshButtonId);
        }

        /// <summary>
        /// RefreshMenuId is included because the menu's own enabled state gates access to its three
        /// child buttons. Re-querying only the children would leave the menu itself stale.
        /// </summary>
        public void InvalidateAllRefreshButtons()
        {
            // The main button, the menu and its three items together cover every control in the
            // refresh split button except the container itself.
            InvalidateControl(RefreshButtonId);
            InvalidateControl(RefreshMenuId);
            InvalidateControl(RefreshCurrentSelectionButtonId);
            InvalidateControl(RefreshSelectedSheetsButtonId);
            InvalidateControl(RefreshAllSheetsButtonId);
        }

        public void InvalidateLabelApplyButton()
        {
            // Only the Labels button, which reads CanApplyLabels. Label Suppression has its own
            // method.
            InvalidateControl(LabelsButtonId);
        }

        public void InvalidateCopyReportButton()
        {
            // Ribbon Copy Report only. The sheet-tab Copy Report item, enabled by
            // contextMenuViewModel.CanCopyReport, is not re-queried here.
            InvalidateControl(CopyReportButtonId);
        }

        public void InvalidateLabelSuppressionButton()
        {
            // Re-reads both IsVisible (IsLabelSuppressionSupported) and IsEnabled
            // (ShouldEnableLabelSuppressions) for this button.
            InvalidateControl(LabelSuppressionButtonId);
        }

        public void InvalidateSelectionPropertiesButton()
        {
            // The button reads CanApplySelectionProperties.
            InvalidateControl(SelectionPropertiesButtonId);
        }

        public void InvalidateShowTaskPaneButton()
        {
            // The checkbox's pressed state comes from RibbonState.IsElementsTaskPaneVisible.
            // Calling this after that flag changes brings the box back in step.
            InvalidateControl(TaskPaneCheckboxId);
        }

        public void InvalidateShowFiltersButton()
        {
            // Filters checkbox. IsPressed reads TaskPaneViewModel.FiltersVisible, and a null
            // TaskPaneViewModel reads as unpressed.
            InvalidateControl(FiltersCheckboxId);
        }

        public void InvalidateShowReviewPaneButton()
        {
            // Review checkbox. IsPressed reads TaskPaneViewModel.SelectionDefinitionVisible, and a
            // null TaskPaneViewModel reads as unpressed.
            InvalidateControl(ReviewCheckboxId);
        }

        public void InvalidateAdaptiveCellsButton()
        {
            // Re-runs IsAdaptiveCellsEnabledOnCurrentSheet and the two-flag enable rule for the
            // Adaptive Cells toggle.
            InvalidateControl(AdaptiveCellsButtonId);
        }

        public void InvalidateCellExplorerButton()
        {
            // Only the ribbon button. The cell context-menu explorer item shares its rules but not
            // its id.
            InvalidateControl(ExploreCellButtonId);
        }

        public void InvalidateRepeatingReportsButton()
        {
            // The button reads CanCreateRepeatingReports.
            InvalidateControl(RepeatingReportsButtonId);
        }

        public void InvalidateClearDataButton()
        {
            // The button reads CanClearData.
            InvalidateControl(ClearDataButtonId);
        }

        public void InvalidateReportGroupButtons()
        {
            // Create is left out; its enable rule, CanEditWorkbookStructure, differs from the
            // CanUpdateGroups rule these two share.
            InvalidateControl(UpdateGroupsButtonId);
            InvalidateControl(ManageGroupsButtonId);
        }

        /// <summary>
        /// Shared wrapper for the async refresh buttons. Every exception is first passed to
        /// UnhandledExceptionHandler, so failures in async refreshes are logged the same way as
        /// other ribbon actions. Only exceptions for which IsCriticalException returns true are
        /// rethrown. All others are swallowed, so a failed refresh leaves the ribbon usable and the
        /// next click runs normally.
        /// </summary>
        private async Task ExecuteAsync(Func<Task> func)
        {
            // The try covers both an exception thrown by func.Invoke before it returns a task and
            // a fault in the awaited task.
            try
            {
                // ConfigureAwait(false) means the catch block, and anything later added after this
                // await, may run on a thread other than the one that raised the ribbon callback.
                // Code that needs the Office UI thread does not belong after this line.
                await func.Invoke().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Called before the critical check, so a critical exception is logged once here
                // and then rethrown.
                UnhandledExceptionHandler(ex);

                // Which exceptions count as critical is decided by the IsCriticalException
                // extension; for anything else the method completes normally.
                if (ex.IsCriticalException())
                {
                    // A bare throw keeps the original stack trace of the critical exception; throw
                    // ex would reset it to this method.
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies the items currently selected in the task pane's element list, not anything read
        /// from the worksheet.
        /// </summary>
        private void ApplyToSelection()
        {
            // Read before Execute and passed as its parameter, so the command acts on the
            // selection as it stood when the button was clicked.
            var selectedItems = ribbonViewModel.TaskPaneViewModel?.ReportElementsViewModel.SelectedItems;

            // When TaskPaneViewModel is null, selectedItems is already null and this ?. skips
            // Execute entirely. Controls are still invalidated afterwards.
            ribbonViewModel.TaskPaneViewModel?.ReportElementsViewModel.ApplyCommand.Execute(selectedItems);
            // Applying elements changes state that many enable callbacks read, so every control is
            // re-queried, not only the Apply buttons.
            InvalidateAllControls();
        }

        public void InvalidatePasteButton()
        {
            // Re-runs CanPasteReportDefinition for the ribbon Paste button only.
            InvalidateControl(PasteButtonId);
        }

        #endregion

        #region ISpreadsheetRibbonClient members

        /// <summary>
        /// Explicit implementations expose invalidation through the client interface and forward to
        /// the base manager. An id that is not declared in this view matches no control here.
        /// </summary>
        void IRibbonClient.InvalidateControl(string controlId)
        {
            // Explicit implementation, so only callers holding the interface type reach this
            // forwarder; code inside RibbonView calls the base InvalidateControl directly.
            InvalidateControl(controlId);
        }

        void IRibbonClient.InvalidateAllControls()
        {
            // Full invalidation, the same step the sign-in and Apply actions perform themselves.
            InvalidateAllControls();
        }

        #endregion
    }
}
