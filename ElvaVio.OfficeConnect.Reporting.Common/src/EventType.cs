/*
 * Assigns each reportable event a fixed integer Id, set by the member's value, and a readable
 * label, set by its Description attribute, which is why System.ComponentModel is imported. An enum
 * value carries no text of its own, so getting the label means reading the attribute through
 * reflection on the member's field. Code that stores or sends events by number depends only on the
 * values. Code that shows events depends on the attribute text. Code that parses events by name,
 * as Enum.Parse does, depends on the member names.
 */
using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    // The event Ids
    public enum EventType
    {
        /// <summary>
        /// Each member's number is its event Id, and the Description text is its readable label,
        /// held in the System.ComponentModel attribute. The numbers are explicit, so reordering
        /// members keeps every Id, but renumbering a member changes the Id its events are reported
        /// under.
        /// </summary>
        [Description("Excel Add-in startup")]
        ExcelAddInStartup = 0,
        /// <summary>
        /// The startup Ids give one value to each host, 0 for Excel, 1 for Word and 2 for
        /// PowerPoint. Only Excel has a matching shutdown member, ExcelAddInShutdown at 36.
        /// </summary>
        [Description("Word Add-in startup")]
        WordAddInStartup = 1,
        [Description("PowerPoint Add-in startup")]
        PowerPointAddInStartup = 2,
        [Description("Report presentation")]
        ReportPresentation = 3,
        [Description("Initialize session")]
        InitializeSession = 4,
        [Description("Get report elements tree")]
        GetReportElementsTree = 5,
        [Description("Sheet presentation")]
        SheetPresentation = 6,
        /// <summary>
        /// WorkbookOpen at 7 is the last value before the gap, so the next member, RestoreDocument,
        /// starts at 10.
        /// </summary>
        [Description("Workbook open")]
        WorkbookOpen = 7,
        /// <summary>
        /// Ids 8 and 9 are not assigned, and numbering resumes at 10.
        /// </summary>
        [Description("Restore document")]
        RestoreDocument = 10,
        [Description("Upgrade document")]
        UpgradeDocument = 11,
        [Description("Upgrade document container")]
        UpgradeDocumentContainer = 12,
        [Description("Workbook save")]
        WorkbookSave = 13,
        [Description("Set document")]
        SetDocument = 14,
        /// <summary>
        /// Cut, copy and paste take 15, 16 and 17 in a row. Their labels say "report definition"
        /// while the member names end in Definition alone.
        /// </summary>
        [Description("Cut report definition")]
        CutDefinition = 15,
        [Description("Copy report definition")]
        CopyDefinition = 16,
        [Description("Paste report definition")]
        PasteDefinition = 17,
        [Description("Update review pane")]
        UpdateReviewPane = 18,
        [Description("Create repeating reports")]
        CreateRepeatingReports = 19,
        [Description("Copy sheet")]
        CopySheet = 20,
        [Description("Apply elements")]
        ApplyElements = 21,
        [Description("Clear elements")]
        ClearElements = 22,
        [Description("Toggle cell highlight")]
        ToggleCellHighlight = 23,
        [Description("Toggle suppress zero mode")]
        ToggleSuppressZeroMode = 24,
        [Description("Set tree data source")]
        SetTreeDataSource = 25,
        /// <summary>
        /// The label speaks of toggling the filter state, while the member name is
        /// FilterEnabledChanged. A lookup by name must use FilterEnabledChanged, and the label text
        /// will not match it.
        /// </summary>
        [Description("Toggle filter enabled state")]
        FilterEnabledChanged = 26,

        /// <summary>
        /// Ids 27 and 28 are not assigned. Find and replace take 29 to 32, while OpenFindReplace
        /// further down uses 39.
        /// </summary>
        [Description("Find")]
        Find = 29,
        [Description("Replace")]
        Replace = 30,
        [Description("Find All")]
        FindAll = 31,
        [Description("Replace All")]
        ReplaceAll = 32,

        /// <summary>
        /// Ids 33 to 35 cover loading and updating filters. Reloading sheet filters is a separate
        /// Id, ReloadFilters at 65.
        /// </summary>
        [Description("Load filter selection")]
        LoadFilterSelection = 33,
        [Description("Load applied filters")]
        LoadAppliedFilters = 34,
        [Description("Update filters")]
        UpdateFilters = 35,
        [Description("Excel Add-in shutdown")]
        ExcelAddInShutdown = 36,
        /// <summary>
        /// Id 37 is not assigned.
        /// </summary>
        [Description("Check running OfficeConnect processes")]
        CheckRunningOfficeConnectProcesses = 38,
        [Description("Open Find/Replace")]
        OpenFindReplace = 39,
        /// <summary>
        /// The label "Set Worksheet" and the name StoreWorksheet differ. A display shows the label,
        /// while parsing by name needs StoreWorksheet.
        /// </summary>
        [Description("Set Worksheet")]
        StoreWorksheet = 40,
        [Description("Remove content/properties.")]
        RemoveReportDefinition = 41,

        /// <summary>
        /// Ids 42 to 46 cover the service processing steps. Like most labels from 41 onward, these
        /// end with a full stop, unlike most earlier ones, and the text is shown as written.
        /// </summary>
        [Description("Apply service input transformation.")]
        ApplyInputTransformation = 42,
        [Description("Apply service validation processing.")]
        ApplyInputValidation = 43,
        [Description("Apply service UI processing.")]
        ApplyUserInterfaceProcessing = 44,
        [Description("Apply service document model processing.")]
        ApplyDocumentModelAction = 45,
        [Description("Apply service Grid surface processing.")]
        ApplyGridSurface = 46,
        [Description("Replace elements in a report part.")]
        ReplaceReportElementsAction = 47,
        [Description("Update or remove locations in the document.")]
        UpdateLocations = 48,
        [Description("Get or Create a reporting document.")]
        GetOrCreateReportingDocument = 49,
        [Description("Get or Create a reporting sheet.")]
        GetOrCreateReportingSheet = 50,
        [Description("Processing of location(s) in an apply action.")]
        ApplyLocationProcessing = 51,
        /// <summary>
        /// Ids 51 to 56 cover the location, model, sheet-change and row steps of an apply action.
        /// Apply steps for whole groups follow at 57 and again at 71 to 74.
        /// </summary>
        [Description("Document model processing in an apply action.")]
        DocumentModelProcessing = 52,
        [Description("Sheet Change event processing in an apply action.")]
        SheetChangeEventProcessing = 53,
        [Description("Insert row processing in an apply action.")]
        InsertRowConditionally = 54,
        [Description("Apply an element to a single location.")]
        ApplySingleLocation = 55,
        [Description("Apply an element to multiple location.")]
        ApplyMultipleLocations = 56,
        [Description("Apply group elements.")]
        ApplyGroupElements = 57,
        [Description("Activate workbook.")]
        ActivateWorkbook = 58,
        [Description("Set the workbook to active.")]
        SetActiveWorkbook = 59,
        [Description("Invalidate the workbook view.")]
        InvalidateWorkbook = 60,
        [Description("Set the sheet to active.")]
        SetActiveSheet = 61,
        [Description("Changed Document.")]
        DocumentChanged = 62,

        /// <summary>
        /// Labels for 63, 64, 67 and 68 are written as identifiers rather than phrases, so a
        /// display of these events shows that form.
        /// </summary>
        [Description("GetReportDefinitionTree")]
        GetReportDefinitionTree = 63,
        [Description("ReloadSelectionDefinition")]
        ReloadSelectionDefinition = 64,
        [Description("Reload Sheet Filters")]
        ReloadFilters = 65,
        [Description("TaskPane SetActiveSheet")]
        SetTaskPaneActiveSheet = 66,
        /// <summary>
        /// Both this label and the one for 68 add an Excel prefix that the member names lack.
        /// </summary>
        [Description("ExcelSelectionChanged")]
        SelectionChanged = 67,
        [Description("ExcelSetLocationContext")]
        SetLocationContext = 68,
        [Description("CriteriaProvider work.")]
        CriteriaProviderWork = 69,
        [Description("Can Apply.")]
        CanApply = 70,
        [Description("Apply ReportGroup elements.")]
        ApplyReportGroup = 71,
        [Description("Update ReportGroup elements in a workbook.")]
        UpdateReportGroupsInWorkbook = 72,
        [Description("Executing the ApplyReportGroupAction.")]
        ApplyReportGroupAction = 73,
        [Description("Update ReportGroup elements in a sheet.")]
        UpdateReportGroupsInSheet = 74,
        [Description("Apply Labels to a sheet.")]
        ApplyLabel = 75,
        [Description("Processing of location(s) as part of an action.")]
        LocationProcessing = 76,
        [Description("Create repeating report sheet.")]
        CreateRepeatingReportSheet = 77,
        /// <summary>
        /// This label is the same text as the one for ReplaceReportElementsAction at 47. The label
        /// alone cannot tell these two Ids apart, and only the number or the member name does.
        /// </summary>
        [Description("Replace elements in a report part.")]
        RemoveReportElementAction = 78,
        [Description("Enable and/or disable elements in a report group.")]
        EnableDisableElementsInReportGroup = 79,
        [Description("Expand.")]
        Expand = 80,
        [Description("Collapse.")]
        Collapse = 81,
        [Description("Update Hierarchies.")]
        UpdateHierarchies = 82,
        /// <summary>
        /// Every Id from 38 to 83 is in use. C# accepts a repeated number without error, so a new
        /// member must avoid every assigned value or two members become the same Id.
        /// </summary>
        [Description("Clear data.")]
        ClearData = 83,
        /// <summary>
        /// From 84 on the values run without a gap up to 125, the highest value. A value of 126 or
        /// more does not collide with any existing Id.
        /// </summary>
        [Description("Add report group")]
        AddGroup = 84,
        [Description("Add report part to group")]
        AddPartToGroup = 85,
        [Description("Clear report")]
        ClearReport = 86,
        [Description("Clear report content")]
        ClearReportContent = 87,
        [Description("Remove report definition click")]
        ClickRemove = 88,
        [Description("Create report group location")]
        CreateGroupLocation = 89,
        [Description("Create location")]
        CreateLocation = 90,
        [Description("Upgrade definition book and sheet names")]
        DefinitionBookAndSheetUpgrade = 91,
        [Description("Upgrade report definition on load")]
        DefinitionUpgrade = 92,
        [Description("Open document data")]
        DocumentDataOpen = 93,
        [Description("Edit report group elements")]
        EditReportGroupElements = 94,
        [Description("Get criteria at location")]
        GetCriteriaAtLocation = 95,
        [Description("Get document")]
        GetDocument = 96,
        [Description("Get elements at location")]
        GetElementsAtLocation = 97,
        [Description("Get elements for render")]
        GetElementsForRender = 98,
        [Description("Get elements from the data source")]
        GetElementsFromDb = 99,
        [Description("Get report sheet definition")]
        GetReportSheetDefinition = 100,
        [Description("Get selected locations")]
        GetSelectedLocations = 101,
        [Description("Get sheet")]
        GetSheet = 102,
        [Description("Highlight report references")]
        HighlightReportReferences = 103,
        [Description("Insert data")]
        InsertData = 104,
        [Description("Invalidate highlight")]
        InvalidateHighlight = 105,
        [Description("Load document")]
        LoadDocument = 106,
        [Description("Map addresses")]
        MapAddresses = 107,
        /// <summary>
        /// The label is plain text without the OC3090 part of the member name. A lookup by name
        /// needs the full name as written.
        /// </summary>
        [Description("Change workbook suppression state")]
        OC3090ChangingWorkbookSuppressionState = 108,
        [Description("Sheet changed")]
        OnSheetChanged = 109,
        [Description("Open report")]
        OpenReport = 110,
        [Description("Refresh content after an action")]
        PostActionContentRefresh = 111,
        [Description("Processing before an apply")]
        PreApplyProcessing = 112,
        [Description("Refresh ribbon on selection change")]
        RefreshRibbonOnSelectionChanged = 113,
        [Description("Report content tree")]
        ReportContentTree = 114,
        [Description("Save document")]
        SaveDocument = 115,
        [Description("Set report definition on save")]
        SaveDocumentSetReportDefinition = 116,
        [Description("Set report suppression")]
        SetReportSuppression = 117,
        [Description("Sheet activate")]
        SheetActivate = 118,
        [Description("Store document")]
        StoreDocument = 119,
        /// <summary>
        /// StoreDocument at 119 is followed by StoreDocument_Store at 120 and
        /// StoreDocument_StoreSheet at 121. The underscore names have plain labels, so these three
        /// read as separate events in any display.
        /// </summary>
        [Description("Store document data")]
        StoreDocument_Store = 120,
        [Description("Store sheet data")]
        StoreDocument_StoreSheet = 121,
        /// <summary>
        /// UpdateSheetGroupsEnd takes 122 and UpdateSheetGroupsStart takes 123. Ordering events by
        /// Id therefore places End before Start.
        /// </summary>
        [Description("Update sheet report groups")]
        UpdateSheetGroupsEnd = 122,
        [Description("Update sheet report groups in a workbook")]
        UpdateSheetGroupsStart = 123,
        [Description("Upgrade report definition")]
        UpgradeReportDefinition = 124,
        /// <summary>
        /// This member is the highest value, 125, and is followed by a trailing comma, which C#
        /// accepts, so a new member can go after it without editing this line. Any int can still be
        /// cast to EventType. A number with no member, such as 8 or 126, yields a value that
        /// Enum.IsDefined rejects and that has no Description to read.
        /// </summary>
        [Description("Upload report cells")]
        UploadReportCells = 125,
    }
}
